/*
 * Describes a license through read-only properties: a start and end date, a LicenseMode and a
 * ProductOperationMode, two flags, and the raw license as an XmlDocument.
 */
using System;
using System.Runtime.CompilerServices;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Microsoft.FSharp.Core;
using System.Xml;

namespace Renranex.Lib
{
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public interface IBraviNoLicense
  {
    DateTime StartDate { get; }

    DateTime EndDate { get; }

    LicenseMode Mode { get; }

    bool IsAboutToExpire { get; }

    XmlDocument RawLicense { get; }

    bool MustRegister { get; }

    ProductOperationMode OperationMode { get; }
  }
}
