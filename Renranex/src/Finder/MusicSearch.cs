/*
 * Music search for the finder; its seven audio extensions form the query's extension group.
 */
namespace Renranex.Finder
{
    public class MusicSearch : FileTypeSearch
    {
        public MusicSearch() : base("Music")
        {

        }

        public override string[] Extensions => new[] { "mp3", "wav", "ac3", "ogg", "flac", "wma", "m4a" };
    }

}
