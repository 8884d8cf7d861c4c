/*
 * Downloads a link's content into a file. It sends a GET request, with an optional byte range,
 * reads only the headers first, then streams the body in fixed-size chunks and appends it to the
 * target file while adding to the link's downloaded size. The call chain runs from
 * downloadFileAsync through downloadFileSection, downloadToFile and ProcessResponse down to
 * saveNewFile and CopyContent. Results come back as a string: empty when the body was saved or the
 * range was empty, otherwise a failure or cancellation message. The file also checks and renames
 * target files and deletes leftover part files in the app data folder.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Renranex.IO;
using System.Collections.Generic;

namespace Renranex.Lib
{
  public static partial class Download
  {
    /// <summary>
    /// Loops until a read returns zero bytes, running each read and each write synchronously under
    /// the token. DownloadedSize grows by each read count before the write happens, so progress
    /// counts bytes read rather than bytes written. The token is checked before every read and
    /// every write, and a cancellation surfaces as OperationCanceledException to the caller.
    /// </summary>
    internal static void CopyContent(
      Stream contentStream,
      FileStream fs,
      CancellationToken token,
      byte[] buffer,
      ILink link)
    {
      while (true)
      {
        token.ThrowIfCancellationRequested();
        var read = FSharpAsync.AwaitTask(contentStream.ReadAsync(buffer, 0, buffer.Length));
        int bytesRead = FSharpAsync.RunSynchronously(read, null, new FSharpOption<CancellationToken>(token));
        // The final zero-byte read adds nothing, so the total ends equal to the body length.
        link.Download.DownloadedSize += Convert.ToInt64(bytesRead);
        if (bytesRead <= 0)
          break;
        token.ThrowIfCancellationRequested();
        var write = FSharpAsync.AwaitTask(fs.WriteAsync(buffer, 0, bytesRead));
        FSharpAsync.RunSynchronously(write, null, new FSharpOption<CancellationToken>(token));
      }
    }

    /// <summary>
    /// Reads the body as a stream and hands it to saveFile inside a try/with. On success it stops
    /// the download info and yields an empty string. A cancellation, including one thrown by
    /// CopyContent inside saveFile, yields a fixed message and does not mark the download
    /// interrupted. Any other exception is logged, marks the download interrupted, and yields the
    /// exception's message.
    /// </summary>
    internal static FSharpAsync<string> ProcessResponse(
      ILink link,
      FSharpFunc<Uri, FSharpFunc<Stream, Unit>> saveFile,
      HttpResponseMessage resp
      )
    {
      var computationExpression = ExtraTopLevelOperators.DefaultAsyncBuilder;

      return computationExpression.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
        computationExpression.TryWith<string>(
          computationExpression.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar2 =>
          {
            // The URI is taken from the request message so saveFile receives the address that was
            // actually requested.
            Uri requestUri = resp.RequestMessage.RequestUri;
            return computationExpression.Bind<Stream, string>(FSharpAsync.AwaitTask(resp.Content.ReadAsStreamAsync()), FSharpFunc<Stream, FSharpAsync<string>>.FromConverter(content =>
            {
              saveFile.Invoke(requestUri).Invoke(content);
              DownloadInfoModule.stop(link.Download);
              return computationExpression.Return<string>("");
            }));
          })),
          FSharpFunc<Exception, FSharpAsync<string>>.FromConverter(ex =>
          {
            if (ex is OperationCanceledException)
              return computationExpression.Return<string>("downloading was cancelled");
            Log.error(ex);
            DownloadInfoModule.interrupt(link.Download);
            return computationExpression.Return<string>(ex.Message);
          }))));
    }

    /// <summary>
    /// Asks Html.sendGet for only the headers, so the body can be streamed afterwards. A Fail
    /// result is returned as its message, and no callback runs in that case.
    /// </summary>
    internal static FSharpAsync<string> downloadToFile(
      ILink link,
      long? fromRange,
      long? toRange,
      CancellationTokenSource tokenSource,
      CancellationToken token,
      FSharpFunc<Uri, FSharpFunc<Stream, Unit>> saveFile,
      FSharpFunc<Unit, Unit> beforeDownload,
      bool isDownloadingPartialContent)
    {
      var computationExpression = ExtraTopLevelOperators.DefaultAsyncBuilder;
      return computationExpression.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter
      (unitVar => computationExpression.Bind<Pass<HttpResponseMessage>, string>(Html.sendGet(link.Url, HttpCompletionOption.ResponseHeadersRead, fromRange, toRange),
        FSharpFunc<Pass<HttpResponseMessage>, FSharpAsync<string>>.FromConverter(response =>
        {
          Pass<HttpResponseMessage>.Fail fail;
          if ((fail = response as Pass<HttpResponseMessage>.Fail) != null)
            return computationExpression.Return<string>(fail.item);
          HttpResponseMessage resp = ((Pass<HttpResponseMessage>.Success)response).item;
          // Runs as soon as headers arrive, before the status check, so it also runs when a
          // partial request is then rejected.
          beforeDownload.Invoke(null);
          // When resuming, only a 206 response is accepted; any other status means the server sent
          // the whole file, which would corrupt a resumed part.
          // The response is disposed once it has been handled, whatever the outcome.
          return computationExpression.Using<HttpResponseMessage, string>(resp, FSharpFunc<HttpResponseMessage, FSharpAsync<string>>.FromConverter(_ => isDownloadingPartialContent 
            ? (resp.StatusCode == System.Net.HttpStatusCode.PartialContent 
                ? Download.ProcessResponse(link, saveFile, resp) 
                : computationExpression.Return<string>("server does not support resume")) 
            : Download.ProcessResponse(link, saveFile, resp)));
        }))));
    }  // downloadToFile

    /// <summary>
    /// Logs the target and downloads into it through a saveFile closure that appends the stream to
    /// targetFile. When either range bound is null, the lifted comparison is false, so a whole-file
    /// request goes ahead. For example, fromRange 1000 with toRange 999 returns an empty string
    /// without sending a request.
    /// </summary>
    public static FSharpAsync<string> downloadFileSection<TIcon>(
            string targetFile,
            ILink link,
            TIcon icon,
            long? fromRange,
            long? toRange,
            FSharpFunc<Unit, Unit> beforeDownload,
            bool isDownloadingPartialContent,
            CancellationTokenSource tokenSource,
            CancellationToken token)
    {
      var computationExpression = ExtraTopLevelOperators.DefaultAsyncBuilder;

      return computationExpression.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
      {
        // A resumed section whose start lies past its end is already whole on disk, and an empty
        // range cannot be asked for.
        if (fromRange > toRange)
          return computationExpression.Return<string>("");
        Log.info("Downloading : " + targetFile);

        return downloadToFile(
          link,
          fromRange,
          toRange,
          tokenSource,
          token,
          FSharpFunc<Uri, FSharpFunc<Stream, Unit>>.FromConverter(
            reqUri => FSharpFunc<Stream, Unit>.FromConverter(destStream =>
            {
              Download.saveNewFile(
                targetFile,
                link,
                reqUri,
                destStream,
                token
                );
              // Null stands for F# unit here.
              return null;
            })
          ),
          beforeDownload,
          isDownloadingPartialContent);
      }));
    }  // downloadFileSection

    /// <summary>
    /// Wraps the download, icon and token in a new-download message and pushes it into the observer
    /// cached for the INewDownload type.
    /// </summary>
    public static void publishDownload(
      IDownloadInfo download, 
      System.Windows.Media.Imaging.BitmapSource icon, 
      CancellationToken token)
    {
      INewDownload value = HubMessages.createNewDownload(download, icon, token);
      HubF.cache.Invoke(typeof(INewDownload)).OnNext(value);
    }

    /// <summary>
    /// Downloads the whole file, with both range bounds null and partial content off. The
    /// before-download step sets InitialSize to the count already downloaded, starts the stopwatch,
    /// and only then publishes the download.
    /// </summary>
    public static Task<string> downloadFileAsync(
      string targetFile,
      ILink link,
      System.Windows.Media.Imaging.BitmapSource icon,
      CancellationTokenSource tokenSource,
      CancellationToken token)
    {
      var computationExpression = ExtraTopLevelOperators.DefaultAsyncBuilder;

      var sectionDownload = computationExpression.Delay<string>(FSharpFunc<Unit, FSharpAsync<string>>.FromConverter(unitVar =>
        Download.downloadFileSection<System.Windows.Media.Imaging.BitmapSource>(
          targetFile,
          link,
          icon,
          null,
          null,
          FSharpFunc<Unit, Unit>.FromConverter(unitVar0 =>
          {
            var download = link.Download;
            download.InitialSize = download.DownloadedSize;
            download.Stopwatch.Start();
            publishDownload(link.Download, icon, token);
            return null;
          }),
          false,
          tokenSource,
          token
          )
        ));

      // The token given here is the same one the copy loop checks, so cancelling it stops both the
      // workflow and the copy.
      return FSharpAsync.StartAsTask(sectionDownload,
          new FSharpOption<TaskCreationOptions>(TaskCreationOptions.None), 
          new FSharpOption<CancellationToken>(token));
    }  // downloadFileAsync

    /// <summary>
    /// Only checks whether the file exists. A missing file passes with an empty error, and an
    /// existing file fails with a message naming it.
    /// </summary>
    public static IDownloadCheck canDownload(string targetFile, ILink link)
    {
      bool exists = System.IO.File.Exists(targetFile);

      return CreateCheckResult(!exists, exists 
            ? targetFile + " already exists"
            : "");
    }  // canDownload

    /// <summary>
    /// A name for targetFile that no file has yet, as GetUniqueFileName makes it.
    /// </summary>
    public static string getTargetFilename(string targetFile)
    {
      // Starts the counter at 1 with the name minus its extension. If "a.txt" exists, the result
      // is "a_(1).txt", then "a_(2).txt" if that one is also taken.
      return GetUniqueFileName(Path.GetFileNameWithoutExtension(targetFile), targetFile, 1);
    }

    /// <summary>
    /// Appends the body to targetFile, so a part that is resumed grows from where it stopped. The
    /// file may be moved while it is written, as a manual stop keeps it for the resume.
    /// </summary>
    public static void saveNewFile(string targetFile, ILink link, Uri uri, Stream content, CancellationToken token)
    {
      // Append mode adds to any existing bytes, and the sharing flags let other handles read,
      // write or delete the file while it is open.
      using (var fs = new FileStream(targetFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
      {
        // One 81920-byte buffer is reused for every chunk of this body.
        CopyContent(content, fs, token, new byte[81920], link);
      }
    }

    internal static IDownloadCheck CreateCheckResult(bool ok, string err)
    {
        return new DownloadCheckResult(ok, err);
    }

    /// <summary>
    /// Returns file unchanged if it does not exist. Otherwise it keeps the original directory and
    /// extension and tries bare_(counter) with rising counters until a free name is found.
    /// </summary>
    internal static string GetUniqueFileName(string bare, string file, int counter)
    {
      while (File.Exists(file))
      {
        string extension = Path.GetExtension(file);
        string directoryName = Path.GetDirectoryName(file);
        file = Path.Combine(directoryName, $"{bare}_({counter}){extension}");
        ++counter;
      }
      return file;
    }

    /**
    searches the app data folder for part files ("_part" in the name)
    and deletes each one whose name does not belong to an active download.
    **/
    public static void cleanupExtraFiles(string[] activedownloads)
    {
      // Searches all subfolders. Only the text before the first "_part" is compared, exactly, with
      // each active name, so "movie_part2" is kept when "movie" is active.
      foreach (string fullname in Directory.GetFiles(AppData.path, "*_part*", SearchOption.AllDirectories))
      {
        string filename = Path.GetFileName(fullname);
        string bare = filename.Substring(0, filename.IndexOf("_part"));
        var activeDownload = SeqModule
                 .TryFind(FSharpFunc<string, bool>.FromConverter(n => string.Equals(n, bare)), activedownloads);

        // An F# None option appears as null in C#, so null here means no active download matched.
        if (activeDownload == null)
        {
          Console.WriteLine($"deleting {fullname}");
          try
          {
            File.Delete(fullname);
          }
          catch (Exception ex)
          {
            // A failed delete is logged and the loop moves on to the remaining files.
            Log.info(string.Format("Unable to delete {0}. {1}", filename, ex.Message));
          }
        }
      }
    }  // cleanupExtraFiles

    internal sealed partial class DownloadCheckResult : IDownloadCheck
    {
      /// <summary>
      /// CanDownload and Error on IDownloadCheck read these two fields straight back.
      /// </summary>
      internal DownloadCheckResult(bool succeeded, string err)
      {
        this.Succeeded = succeeded;
        this.err = err;
      }

      public bool Succeeded;
      public string err;

      bool IDownloadCheck.CanDownload
      {
        get { return Succeeded; }
      }

      string IDownloadCheck.Error
      {
        get { return err; }
      }
    }
  }
}
