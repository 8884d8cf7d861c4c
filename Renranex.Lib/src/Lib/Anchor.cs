using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Anchor
    {
        /// <summary>
        /// A named entry is valid when it is a folder (no extension), or when its path matches one
        /// of the filters, regexes such as ".*\.mp4", ignoring case.
        /// </summary>
        public static bool isValidHref(string localPath, string name, string[] filters)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
                return false;
            if (localPath.EndsWith("/") || !Path.HasExtension(localPath))
                return true;
            return filters.Any(f => System.Text.RegularExpressions.Regex.IsMatch(localPath, f, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// A file link for url named after partFile, cancelled through tokenSource; it fails for a
        /// url that is not absolute.
        /// </summary>
        public static Pass<ILink> tryToLink(string url, string partFile, CancellationTokenSource tokenSource, CancellationToken token)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return Pass<ILink>.NewFail("Invalid url : " + url);
            ILink link = new Link(url, Path.GetFileName(partFile), true, "");
            link.CancelSource = tokenSource;
            link.Download.CancelSource = tokenSource;
            return Pass<ILink>.NewSuccess(link);
        }

        /// <summary>
        /// As tryToLink, with null for an invalid url.
        /// </summary>
        public static ILink toLink(string url, string fileName, CancellationTokenSource tokenSource, CancellationToken token)
        {
            return tryToLink(url, fileName, tokenSource, token) is Pass<ILink>.Success link ? link.item : null;
        }
    }
}
