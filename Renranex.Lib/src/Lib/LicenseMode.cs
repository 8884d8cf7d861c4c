/*
 * Lists four license kinds numbered 0 to 3 in declared order, so a default-initialized LicenseMode
 * is Trial.
 */
using System;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public enum LicenseMode
  {
    Trial,
    Personal,
    Professional,
    Tester
  }
}
