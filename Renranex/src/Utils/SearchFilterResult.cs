using System;
using Renranex.Finder;
using Renranex.Lib;

namespace Renranex.Utils
{
    /// <summary>
    /// A file type filter of the crawl view: whether it is selected and enabled, and how many
    /// found files it matches. Only the custom filter's extensions can be edited.
    /// </summary>
    public class SearchFilterResult : NotifyBase
    {
        private readonly Action<bool> onCheckedChanged;
        private bool isCustom;
        private bool isSelected = true;
        private bool isEnabled = true;
        private int count;

        public SearchFilterResult(IFileTypeSearch searchFilter, Action<bool> onCheckedChanged)
        {
            SearchFilter = searchFilter;
            this.onCheckedChanged = onCheckedChanged;
        }

        public IFileTypeSearch SearchFilter { get; private set; }

        public bool IsCustom
        {
            get { return isCustom; }
            set
            {
                RaiseAndSet(ref isCustom, value);
                OnPropertyChanged(nameof(IsFixed));
            }
        }

        public bool IsFixed
        {
            get { return !isCustom; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                RaiseAndSet(ref isSelected, value);
                onCheckedChanged?.Invoke(value);
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { RaiseAndSet(ref isEnabled, value); }
        }

        public int Count
        {
            get { return count; }
            set { RaiseAndSet(ref count, value); }
        }

        /// <summary>
        /// The extensions as comma-separated text; only a custom filter takes new ones.
        /// </summary>
        public string Extensions
        {
            get { return SearchFilter.AllExtensions; }
            set
            {
                (SearchFilter as CustomSearch)?.SetExtensions(value);
                OnPropertyChanged(nameof(Extensions));
            }
        }
    }
}
