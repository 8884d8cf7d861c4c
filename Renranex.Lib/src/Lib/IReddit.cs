/*
 * Exposes a RedditSharp Reddit client and a RedditAgent as two read-only properties, so callers
 * can share both.
 */
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface IReddit
  {
    RedditSharp.Reddit Reddit { get; }

    RedditAgent Agent { get; }
  }
}
