/*
 * Declares two operations over the same start and end dates: one produces a secret string, the
 * other checks a given secret against those dates.
 */
using System;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface ITrialKey
  {
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    string GenerateSecret(DateTime startDate, DateTime endDate);

    /// <summary>
    /// This returns void, so a failed check cannot be reported through a return value.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    void ValidateSecret(DateTime startDate, DateTime endDate, string secret);
  }
}
