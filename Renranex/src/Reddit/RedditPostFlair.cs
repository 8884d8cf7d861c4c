/*
 * Holds a post's flair state for the view: whether it shows, its text, an icon picked from the
 * text, and a colour that follows the dead-link flag.
 */
namespace Renranex.Reddit
{
    using System.Windows;
    using Renranex.Lib;

    public class RedditPostFlair : NotifyBase
    {
        /// <summary>
        /// Default colour, used until IsLinkDead is set.
        /// </summary>
        private string color = "DarkGray";
        private bool show;
        private bool isLinkDead;
        private string text;
        private object icon;

        public RedditPostFlair()
        {
        }

        public bool Show
        {
            get => this.show;
            set => this.RaiseAndSet(ref this.show, value);
        }

        public string Color
        {
            get => this.color;
            set => this.RaiseAndSet(ref this.color, value);
        }

        public bool IsLinkDead
        {
            get => this.isLinkDead;
            set
            {
                this.RaiseAndSet(ref this.isLinkDead, value);
                // Red when the link is marked dead, otherwise the default DarkGray.
                this.Color = this.IsLinkDead ? "#FF6D68" : "DarkGray"; ;
            }
        }

        public string Text
        {
            get { return text; }
            set
            {
                this.RaiseAndSet(ref this.text, value);

                if (!string.IsNullOrWhiteSpace(text))
                {
                    // The checks run in order and later matches overwrite earlier ones, so "dead"
                    // wins over everything else and "book music" ends with the music icon; text
                    // matching none of them leaves Icon unchanged.
                    var tag = text.ToLowerInvariant();
                    if (tag.Contains("movie"))
                    {
                        this.Icon = Menu.icons[@"icon_video"];
                    }
                    if (tag.Contains("book"))
                    {
                        this.Icon = Menu.icons[@"icon_book"];
                    }
                    if (tag.Contains("music"))
                    {
                        this.Icon = Menu.icons[@"icon_music"];
                    }
                    if(tag.Contains("dead"))
                    {
                        this.Icon = Menu.icons[@"icon_hesDeadJim_fixedColor_red"];
                    }
                }
            }
        }

        public object Icon
        {
            get { return icon; }
            set { RaiseAndSet(ref icon, value); }
        }
    }
}
