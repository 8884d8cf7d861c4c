/*
 * Read-only view of a page anchor: text, href, XPath, URL and validity.
 */
using System;

namespace Renranex.Lib;

public interface IAnchor
{
    String InnerText { get; }
    String Href { get; }
    String XPath { get; }
    String Url { get; }
    Boolean IsValid { get; }
}
