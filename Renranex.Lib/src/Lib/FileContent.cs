/*
 * Asks the Windows shell for small icons, either by file name or for a folder, and turns them into
 * frozen WPF bitmaps. Every request goes through shellIcon. It passes a name and an attribute to
 * SHGetFileInfo, converts the returned icon handle to a bitmap and then releases the handle. Each
 * property read or getIcon call queries the shell again, and it returns a new bitmap, or null when
 * the shell gives no icon.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    /// <summary>
    /// The shell's small icons for a file name and for folders.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class FileContent
    {
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_OPENICON = 0x2;
        /// <summary>
        /// With this flag, the shell goes by the given name and attribute alone, so no such file
        /// needs to exist.
        /// </summary>
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;

        public static BitmapSource folderIcon
        {
            get { return shellIcon("folder", FILE_ATTRIBUTE_DIRECTORY, 0); }
        }

        public static BitmapSource openFolderIcon
        {
            get { return shellIcon("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_OPENICON); }
        }

        /// <summary>
        /// The icon of the file's type, found from its name alone.
        /// </summary>
        public static BitmapSource getIcon(string fileName)
        {
            // Only the name part is passed, so "C:\dl\clip.mp4" asks for "clip.mp4". A null name
            // becomes empty.
            return shellIcon(Path.GetFileName(fileName ?? ""), FILE_ATTRIBUTE_NORMAL, 0);
        }

        private static BitmapSource shellIcon(string name, uint attributes, uint flags)
        {
            var info = new SHFILEINFO();
            var found = SHGetFileInfo(name, attributes, ref info, (uint)Marshal.SizeOf(info), SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES | flags);
            if (found == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                return null;
            try
            {
                var icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                icon.Freeze();
                return icon;
            }
            finally
            {
                // The caller must destroy the icon handle that the shell returns; finally releases
                // it on both the success path and the failure path.
                DestroyIcon(info.hIcon);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
