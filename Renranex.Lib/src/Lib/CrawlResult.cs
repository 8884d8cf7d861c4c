using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class CrawlResult
    {
        public static ICrawlResult create(ILink[] links, string error)
        {
            return new Result(links, error);
        }

        /// <summary>
        /// Adds a passed link that is not there yet (a listing may name a file twice) to both
        /// lists and reports it to onFileFound; a failed one is only logged.
        /// </summary>
        public static bool tryAddLink(List<ILink> validLinks, ObservableCollection<ILink> target, Pass<ILink> link, FSharpFunc<string, Unit> onFileFound)
        {
            if (link is Pass<ILink>.Fail fail)
            {
                Log.warn(fail.item);
                return false;
            }
            var item = ((Pass<ILink>.Success)link).item;
            if (validLinks.Any(l => l.Url == item.Url))
                return false;
            validLinks.Add(item);
            target.Add(item);
            onFileFound.Invoke(item.Name);
            return true;
        }

        [Serializable]
        private sealed record Result(ILink[] Links, string Error) : ICrawlResult;
    }
}
