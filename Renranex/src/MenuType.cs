/*
 * Kinds of menu entry; FinderMenu passes FinderHeader to GetIconFor to pick its icon.
 */
namespace Renranex
{
    public enum MenuType
    {
        ConfigHeader,
        RedditHeader,
        DownloadsHeader,
        DownloadActive,
        DownloadsCompleted,
        FinderHeader,
        FinderSubItem,
        FavoriteHeader,
        FavoriteSubItem,
    }
}
