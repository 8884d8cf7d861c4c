/*
 * Base for the finder's file-type searches: each subclass supplies a name and an extension list,
 * and GetQuery turns user text into a search-engine query aimed at directory listing pages holding
 * those extensions. Name and IsSelected raise change notices. Create builds the fixed set of six
 * searches offered in the finder.
 */
using System;
using System.Collections.ObjectModel;

namespace Renranex.Finder
{
    public abstract class FileTypeSearch : Lib.NotifyBase, IFileTypeSearch
    {
        /// <summary>
        /// Excludes result URLs that contain common web page extensions, so ordinary pages drop
        /// out.
        /// </summary>
        public const string urlSearchFragment =
            "-inurl:(jsp|pl|php|html|aspx|htm|cf|shtml)";

        public const string urlSearchFragmentEnd =
            "-inurl:(listen77|mp3raid|mp3toss|mp3drug|index_of|wallywashis)";

        /// <summary>
        /// Asks for page titles matching index.of, as found on directory listings.
        /// </summary>
        public const string inTitleFragment = "intitle:index.of";

        private string name;
        public abstract string[] Extensions { get; }

        private string othersSearch = "{0} {1} {2} {3}";

        public string AllExtensions
        {
            get
            {
                return String.Join(", ", Extensions);
            }
        }

        private bool isSelected = true;

        public FileTypeSearch(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
            set
            {
                RaiseAndSet(ref name, value, nameof(Name));
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                RaiseAndSet(ref isSelected, value, nameof(IsSelected));
            }
        }

        /// <summary>
        /// Two or more extensions become a +(a|b|c) group. For example, MusicSearch with "x" gives
        /// "x +(mp3|wav|ac3|ogg|flac|wma|m4a)" followed by the three fragments. With one extension
        /// or none, including the lone "*" of OthersSearch, no group is added and othersSearch
        /// joins the text and the fragments.
        /// </summary>
        public string GetQuery(string searchText)
        {
            if (Extensions.Length > 1)
            {
                var exts = String.Format("+({0})", String.Join("|", Extensions));
                return String.Format("{0} {1} {2} {3} {4}", searchText, exts, urlSearchFragment,
                    inTitleFragment, urlSearchFragmentEnd);
            }
            else
            {
                return String.Format(othersSearch, searchText,
                    urlSearchFragment, inTitleFragment, urlSearchFragmentEnd);
            }
        }

        /// <summary>
        /// Each call builds new instances, VideoSearch first; CustomSearch is not part of this set.
        /// </summary>
        public static ObservableCollection<IFileTypeSearch> Create()
        {
            return new ObservableCollection<IFileTypeSearch>()
            {
                new VideoSearch(),
                new MusicSearch(),
                new BookSearch(),
                new SoftwareSearch(),
                new ImageSearch(),
                new OthersSearch(),
            };
        }

    }
}
