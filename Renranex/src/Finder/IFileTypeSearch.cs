/*
 * Contract that the finder's list and view model use for every file-type search.
 */
namespace Renranex.Finder
{
    public interface IFileTypeSearch
    {
        string[] Extensions { get; }

        string Name { get; set; }

        string AllExtensions { get; }

        string GetQuery(string searchText);
    }

}
