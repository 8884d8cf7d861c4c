/*
 * Pairs a version string with a path string for one file; both fields are internal and have no
 * initializer, so each starts as null.
 */
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Web;
using FluentFTP;
using Microsoft.FSharp.Core;
using HtmlAgilityPack;

namespace Renranex.Lib
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class ReleaseFile
  {
    internal string version;

    internal string path;
  }
}
