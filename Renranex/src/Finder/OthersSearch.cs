/*
 * Three more file-type searches for the finder: images, software and games, and a catch-all. The
 * catch-all's single "*" entry makes GetQuery add no extension filter.
 */
namespace Renranex.Finder
{
    public class ImageSearch : FileTypeSearch
    {
        public ImageSearch() : base("Images")
        {

        }

        public override string[] Extensions => new[]
        {
            "jpg", "png", "bmp", "gif", "tif", "tiff", "psd",
        };
    }

    public class SoftwareSearch : FileTypeSearch
    {
        public SoftwareSearch() : base("Software/Games")
        {

        }

        public override string[] Extensions => new[] { "exe", "iso", "tar", "rar", "zip", "apk" };
    }
    public class OthersSearch : FileTypeSearch
    {
        public OthersSearch() : base("Others")
        {

        }

        public override string[] Extensions => new[] { "*" };
    }
}
