/*
 * Video search for the finder, listed first by Create and so selected by default.
 */
namespace Renranex.Finder
{
    public class VideoSearch : FileTypeSearch
    {
        public VideoSearch() : base("Movies/Videos")
        {

        }

        public override string[] Extensions => new[] { "mkv", "mp4", "avi", "mov", "mpg", "wmv" };
    }

}
