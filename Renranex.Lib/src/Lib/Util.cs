using System;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Util
    {
        private static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Bytes in the largest unit that keeps the value at or above 1, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string prettySize(long size)
        {
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024.0 && unit < units.Length - 1)
            {
                value /= 1024.0;
                unit++;
            }
            return value.ToString("0.##") + " " + units[unit];
        }

        /// <summary>
        /// Hours and minutes, minutes and seconds, or seconds, e.g. "2h 5m", "3m 20s", "42s".
        /// </summary>
        public static string prettyTimespan(TimeSpan span)
        {
            if (span.TotalHours >= 1.0)
                return string.Format("{0}h {1}m", (int)span.TotalHours, span.Minutes);
            if (span.TotalMinutes >= 1.0)
                return string.Format("{0}m {1}s", span.Minutes, span.Seconds);
            return string.Format("{0}s", span.Seconds);
        }

        public static string findInnermostError(Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex.Message;
        }
    }
}
