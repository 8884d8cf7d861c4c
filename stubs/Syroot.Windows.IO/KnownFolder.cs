// Stand-in for Syroot.Windows.IO.KnownFolders (not served here): only the Downloads folder that
// AppPaths asks for. On Windows that is the user's Downloads folder; here it is $XDG_DOWNLOAD_DIR
// when set, else ~/Downloads.
using System;
using System.IO;

namespace Syroot.Windows.IO
{
    public enum KnownFolderType
    {
        Downloads
    }

    public class KnownFolder
    {
        private readonly KnownFolderType type;

        public KnownFolder(KnownFolderType type)
        {
            this.type = type;
        }

        public string Path
        {
            get
            {
                var xdg = Environment.GetEnvironmentVariable("XDG_DOWNLOAD_DIR");
                if (!string.IsNullOrWhiteSpace(xdg))
                    return xdg;
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return System.IO.Path.Combine(home, type.ToString());
            }
        }
    }
}
