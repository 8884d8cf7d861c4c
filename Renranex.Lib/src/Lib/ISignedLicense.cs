/*
 * Declares two checks that each return a bool-and-string pair: one takes a secret string, the
 * other takes an IBraviNoLicense.
 */
using System;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface ISignedLicense
  {
    Tuple<bool, string> VerifySignature(string secret);

    Tuple<bool, string> Validate(IBraviNoLicense license);
  }
}
