/*
 * Sends HTTP HEAD and GET requests as F# async workflows and returns each outcome as a Pass value.
 * Each request gets its own HttpClient from getHttpClient, which applies the configured proxy. The
 * builder's Using disposes that client and the request when the body finishes. sendHttpHeadAsync
 * chains sendHead into ToHeadInfo and starts it as a Task, which yields an IHttpHead with
 * validity, range support, size and a file name. Exceptions inside either send come back as Fail
 * instead of being thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
  public static partial class Html
  {
    /// <summary>
    /// Wraps a C# lambda as the FSharpFunc that the async builder methods take.
    /// </summary>
    private static FSharpFunc<T, TResult> Fun<T, TResult>(Converter<T, TResult> f)
    {
      return FSharpFunc<T, TResult>.FromConverter(f);
    }

    public static FSharpAsync<Pass<HttpResponseMessage>> sendHead(string parentUrl, CancellationToken token)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      // Delay holds back all the work, including the console line and creating the client, until
      // the async is started. TryWith then turns any exception thrown inside, such as a timeout, a
      // cancelled token or a failed connection, into Fail.
      return builder.Delay(Fun((Unit unused) =>
        builder.TryWith(
          builder.Delay(Fun((Unit unitVar) =>
          {
            Console.WriteLine("HEAD : " + parentUrl);
            return builder.Using(Html.getHttpClient(), Fun((HttpClient client) =>
            {
              client.Timeout = TimeSpan.FromMilliseconds(10000);
              return builder.Using(new HttpRequestMessage(HttpMethod.Head, parentUrl), Fun((HttpRequestMessage req) =>
                builder.Bind(FSharpAsync.AwaitTask(client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, token)), Fun((HttpResponseMessage resp) =>
                {
                  if (resp.IsSuccessStatusCode)
                    return builder.Return(Pass<HttpResponseMessage>.NewSuccess(resp));
                  // Non-2xx codes become Fail text, so a 404 gives "HTTP HEAD Response : 404
                  // NotFound".
                  int status = (int)resp.StatusCode;
                  return builder.Return(Pass<HttpResponseMessage>.NewFail("HTTP HEAD Response : " + status.ToString() + " " + resp.StatusCode.ToString()));
                }))));
            }));
          })),
          Fun((Exception ex) =>
          {
            Log.error("HEAD failed. " + Util.findInnermostError(ex));
            return builder.Return(Pass<HttpResponseMessage>.NewFail(ex.ToString()));
          }))));
    }

    public static FSharpAsync<Pass<HttpResponseMessage>> sendGet(string parentUrl, HttpCompletionOption option, long? fromRange, long? toRange)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(Fun((Unit unused) =>
        builder.TryWith(
          builder.Delay(Fun((Unit unitVar) =>
            builder.Using(Html.getHttpClient(), Fun((HttpClient client) =>
            {
              // The range goes on this new client's default headers, so it affects only this
              // request. Both 0 and 499 send bytes=0-499, only 500 as fromRange sends bytes=500-,
              // and only 500 as toRange sends bytes=-500, which is the last 500 bytes. With
              // neither set, the whole body is asked for.
              if (fromRange.HasValue && toRange.HasValue)
                client.DefaultRequestHeaders.Range = new RangeHeaderValue(fromRange, toRange);
              else if (fromRange.HasValue)
                client.DefaultRequestHeaders.Range = new RangeHeaderValue(fromRange, null);
              else if (toRange.HasValue)
                client.DefaultRequestHeaders.Range = new RangeHeaderValue(null, toRange);

              return builder.Using(new HttpRequestMessage(HttpMethod.Get, parentUrl), Fun((HttpRequestMessage req) =>
                builder.Bind(FSharpAsync.AwaitTask(client.SendAsync(req, option)), Fun((HttpResponseMessage resp) =>
                {
                  if (resp.IsSuccessStatusCode)
                    return builder.Return(Pass<HttpResponseMessage>.NewSuccess(resp));
                  int status = (int)resp.StatusCode;
                  return builder.Return(Pass<HttpResponseMessage>.NewFail("HTTP Response : " + status.ToString() + " " + resp.StatusCode.ToString()));
                }))));
            })))),
          Fun((Exception ex) => builder.Return(Pass<HttpResponseMessage>.NewFail(ex.ToString()))))));
    }

    /// <summary>
    /// Reads the body as a stream and returns whatever processContent makes of it, so callers can
    /// wrap or copy the raw stream.
    /// </summary>
    public static FSharpAsync<Stream> getResp(HttpResponseMessage resp, FSharpFunc<Stream, Stream> processContent)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return builder.Delay(Fun((Unit unitVar) =>
        builder.Bind(FSharpAsync.AwaitTask(resp.Content.ReadAsStreamAsync()), Fun((Stream httpStream) =>
          builder.Return(processContent.Invoke(httpStream))))));
    }

    internal static IHttpHead CreateHeadInfo(bool isValid, HttpResponseMessage resp, bool canSupportRange, string error)
    {
      return new HttpHeadInfo(isValid, resp, canSupportRange, error);
    }

    internal static IHttpHead ToHeadInfo(Pass<HttpResponseMessage> headResp)
    {
      // Pass has a Fail case and a Success case, and anything that is not Fail goes through the
      // cast to Success below.
      Pass<HttpResponseMessage>.Fail fail = headResp as Pass<HttpResponseMessage>.Fail;
      if (fail != null)
        return CreateHeadInfo(false, null, false, fail.item);

      HttpResponseMessage resp = ((Pass<HttpResponseMessage>.Success)headResp).item;
      // This is true only when some Accept-Ranges value contains "bytes". A missing header gives
      // an empty list and false, and so does "none".
      bool canSupportRange = resp.Headers.AcceptRanges.Any(c => c.Contains("bytes"));
      return CreateHeadInfo(true, resp, canSupportRange, "");
    }

    /// <summary>
    /// A new client that goes through the saved proxy when one is set.
    /// </summary>
    public static HttpClient getHttpClient()
    {
      var handler = new HttpClientHandler();
      // The setting is read on every call, so a changed proxy setting applies to the next client
      // that is made.
      if (Config.current.Proxy.UseProxyServer)
      {
        handler.Proxy = Config.getServerProxy();
        handler.UseProxy = true;
      }
      return new HttpClient(handler);
    }

    public static System.Threading.Tasks.Task<IHttpHead> sendHttpHeadAsync(string url, CancellationToken token)
    {
      FSharpAsyncBuilder builder = ExtraTopLevelOperators.DefaultAsyncBuilder;
      var head = builder.Bind(sendHead(url, token), Fun((Pass<HttpResponseMessage> resp) => builder.Return(ToHeadInfo(resp))));
      // StartAsTask gets no task options and no cancellation token, so the caller's token reaches
      // only SendAsync inside sendHead.
      return FSharpAsync.StartAsTask(head, null, null);
    }

    /// <summary>
    /// Whether the host answers a ping within the timeout; a host that cannot be resolved does not.
    /// </summary>
    public static bool isDomainAlive(string host, double timeoutMs)
    {
      try
      {
        using (var ping = new Ping())
        {
          // The millisecond timeout is cut down to an int, so 1500.9 becomes 1500.
          return ping.Send(host, (int)timeoutMs).Status == IPStatus.Success;
        }
      }
      catch (PingException)
      {
        return false;
      }
    }

    /// <summary>
    /// Holds the result of a HEAD check that cannot be changed; FileSize and FileName are worked
    /// out from the stored response each time they are read.
    /// </summary>
    internal sealed class HttpHeadInfo : IHttpHead
    {
      private readonly bool isValid;
      private readonly HttpResponseMessage resp;
      private readonly bool canSupportRange;
      private readonly string error;

      internal HttpHeadInfo(bool isValid, HttpResponseMessage resp, bool canSupportRange, string error)
      {
        this.isValid = isValid;
        this.resp = resp;
        this.canSupportRange = canSupportRange;
        this.error = error;
      }

      bool IHttpHead.IsValid
      {
        get { return isValid; }
      }

      HttpResponseMessage IHttpHead.Response
      {
        get { return resp; }
      }

      bool IHttpHead.CanSupportRangeDownload
      {
        get { return canSupportRange; }
      }

      string IHttpHead.Error
      {
        get { return error; }
      }

      long? IHttpHead.FileSize
      {
        get { return resp.Content.Headers.ContentLength; }
      }

      string IHttpHead.FileName
      {
        get
        {
          if (isValid)
          {
            Uri uri = resp.RequestMessage.RequestUri;
            if (!string.IsNullOrEmpty(uri.Query))
              return Path.GetFileName(uri.AbsoluteUri.Replace(uri.Query, "").TrimEnd('/'));
            return Path.GetFileName(uri.AbsoluteUri.TrimEnd('/'));
          }
          // A failed HEAD has no response, and so no file name.
          return Path.GetFileName(System.Web.HttpUtility.UrlDecode(resp?.RequestMessage.RequestUri.AbsoluteUri ?? ""));
        }
      }
    }
  }
}
