using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Renranex.Lib
{
    /// <summary>
    /// Reads the release manifest, a Release as JSON, and compares its version with this one.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ReleaseCheck
    {
        /// <summary>
        /// The address of the release manifest on the download site.
        /// </summary>
        public static string manifestUrl = "http://downloads.example/release.json";

        public static async Task<Tuple<bool, Release>> isNewReleaseAvailable()
        {
            var resp = await FSharpAsync.StartAsTask(Html.sendGet(manifestUrl, HttpCompletionOption.ResponseContentRead, null, null), null, null);
            if (resp is Pass<HttpResponseMessage>.Fail fail)
                throw new InvalidDataException(fail.item);
            using (var message = ((Pass<HttpResponseMessage>.Success)resp).item)
            {
                var release = JsonConvert.DeserializeObject<Release>(await message.Content.ReadAsStringAsync());
                var current = typeof(ReleaseCheck).Assembly.GetName().Version;
                return Tuple.Create(Version.Parse(release.Version) > current, release);
            }
        }
    }
}
