/*
 * Search for books and documents, supplying the finder's Books entry and its extension list,
 * rebuilt as a new array on each read.
 */
namespace Renranex.Finder
{
    public class BookSearch : FileTypeSearch
    {
        public BookSearch() : base("Books")
        {

        }

        public override string[] Extensions => new[]
                                {
                                        "MOBI", "CBR", "CHM", "EPUB", "ODT", "PDF", "PRC", "PDB", "RTF", "DOC", "DOCX"
                                };
    }

}
