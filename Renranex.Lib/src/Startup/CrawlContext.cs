/*
 * Holds static state shared across the process: one Random, an F# function returning its next
 * non-negative int, and a mutable counter.
 */
namespace Renranex.Startup
{
    using Microsoft.FSharp.Core;
    using System;

    internal static class CrawlContext
    {
        internal static readonly FSharpFunc<Unit, int> ValueSource;

        internal static readonly Random RandomSource;

        internal static int Counter;

        static CrawlContext()
        {
            RandomSource = new Random();
            // The lambda ignores its Unit argument and reads RandomSource on each call, so every
            // call draws from the same generator.
            ValueSource = FuncConvert.ToFSharpFunc(new Converter<Unit, int>(_arg1 => RandomSource.Next()));
        }
    }
}
