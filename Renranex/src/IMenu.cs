/*
 * Describes a menu entry: display info, texts, submenu and removal flags, a remove-favorite
 * command and the view it opens.
 */
using System.Windows.Controls;
using Renranex.Lib;

namespace Renranex
{
    public interface IMenu
    {
        bool CanRemove { get; set; }

        DisplayInfo Display { get; }

        bool IsSubMenu { get; set; }

        RelayCommand RemoveFavoriteCommand { get; }

        string SubText { get; set; }

        string Text { get; set; }

        string ToolTip { get; set; }

        UserControl View { get; }
    }
}
