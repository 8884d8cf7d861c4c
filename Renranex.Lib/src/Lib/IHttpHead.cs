/*
 * Probe result wrapping an HttpResponseMessage: validity, range support, error, file name and
 * nullable size.
 */
using System;
using System.Net.Http;

namespace Renranex.Lib;
public interface IHttpHead
{
    bool IsValid { get; }
    HttpResponseMessage Response { get; }
    bool CanSupportRangeDownload { get;}
    String Error { get;}
    String FileName { get; }
    Nullable<Int64> FileSize { get; }
}
