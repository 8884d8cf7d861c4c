/*
 * Response header summary: content type, nullable content length, and whether it is a file.
 */
using System;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;

namespace Renranex.Lib;

public interface IHeaderInfo
{
    string ContentType { get; }
    Nullable<long> ContentLength { get; }
    bool IsFile { get; }
}
