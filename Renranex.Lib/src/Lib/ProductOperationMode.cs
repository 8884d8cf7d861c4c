/*
 * Lists four operation modes numbered 0 to 3; Unknown comes last, so a default-initialized value
 * is Lite, not Unknown.
 */
using System;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public enum ProductOperationMode
  {
    Lite,
    FeaturesAndSupport,
    FeaturesOnly,
    Unknown
  }
}
