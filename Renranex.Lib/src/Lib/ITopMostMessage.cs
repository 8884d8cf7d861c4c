/*
 * Exposes a single read-only Message string and nothing else.
 */
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface ITopMostMessage
  {
    string Message { get; }
  }
}
