/*
 * Names four log levels numbered in declared order, Debug as 0 through Error as 3, so a comparison
 * such as level >= Warn can filter by level.
 */
using System;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;
using LiteDB;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics;
using System.Security.Principal;
using Syroot.Windows.IO;
using static System.Environment;

namespace Renranex.Lib
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public enum LogType
  {
    Debug,
    Info,
    Warn,
    Error
  }
}
