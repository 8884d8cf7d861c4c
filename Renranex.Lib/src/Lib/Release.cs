/*
 * Holds one release: a version string, readable and writable through the Version property, and a
 * list of ReleaseFile entries kept in an internal field.
 */
using System;
using System.Collections.Generic;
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
  public class Release
  {
    internal string version;

    public string Version
    {
      get { return version; }
      set { version = value; }
    }

    /// <summary>
    /// No property wraps this list and nothing initializes it, so it stays null until something
    /// assigns it.
    /// </summary>
    internal List<ReleaseFile> files;
  }
}
