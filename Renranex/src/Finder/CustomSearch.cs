/*
 * Search whose extensions the user sets as comma-separated text. It starts with a single "*",
 * which gives a query with no extension group.
 */
using System.Collections.Generic;

namespace Renranex.Finder
{
    public class CustomSearch : FileTypeSearch
    {
        public CustomSearch() : base("Custom")
        {
            extensions = new List<string> { "*" };
        }

        private List<string> extensions;
        public override string[] Extensions
        {
            get
            {
                return extensions.ToArray();
            }
        }

        /// <summary>
        /// Splits on commas and drops empty pieces before trimming, so "pdf, epub,,txt" gives pdf,
        /// epub and txt. It then raises both extension notices.
        /// </summary>
        public void SetExtensions(string csv)
        {
            var extensions = csv.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            this.extensions.Clear();
            foreach (var extension in extensions)
            {
                this.extensions.Add(extension.Trim());
            }
            OnPropertyChanged("Extensions");
            OnPropertyChanged("AllExtensions");
        }
    }

}
