/*
 * Bundles a previous and a new IBraviNoLicense with an error flag and an error message, all as
 * read-only results.
 */
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface IValidateLicenseOutput
  {
    IBraviNoLicense PreviousLicense { get; }

    IBraviNoLicense NewLicense { get; }

    bool HasError { get; }

    string ValidationError { get; }
  }
}
