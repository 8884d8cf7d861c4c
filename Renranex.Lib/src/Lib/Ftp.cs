/*
 * Crawls a single FTP directory listing asynchronously and turns its files and subdirectories into
 * crawl-result links. crawlAsync starts a delayed workflow as a task, and that workflow wraps
 * connecting and listing in a try/with so that an exception becomes an empty result carrying the
 * exception message. Inside the workflow, a client is opened from the request's parent URL and
 * disposed after the listing. Each listed item is filtered and added to a shared link list, and
 * the list becomes the result only after the loop over items finishes. Small function objects
 * carry the request, URI and list between these steps.
 */
using System;
using System.Collections.Generic;
using FluentFTP;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Renranex.Lib
{
	/// <summary>
	///   Ftp crawler code.
	/// </summary>
	///
	[CompilationMapping(SourceConstructFlags.Module)]
	public static class Ftp
	{
		/// <summary>
		/// StartAsTask is given no task options and no cancellation token, so it uses the defaults;
		/// the task completes with either the found links or an error result.
		/// </summary>
		public static Task<ICrawlResult> crawlAsync(ICrawlRequest req)
		{
			var result = DefaultAsyncBuilder.Delay<ICrawlResult>(new CrawlWorkflow(req));
			return FSharpAsync.StartAsTask<ICrawlResult>(result, null, null);
		}

		[Serializable]
		internal class FileFoundHandler : FSharpFunc<string, Unit>
		{
			public ICrawlRequest req;

			internal FileFoundHandler(ICrawlRequest req)
			{
				this.req = req;
			}

			/// <summary>
			/// Handed to tryAddLink for files; passes the file's path on to the request's
			/// OnFileFound callback.
			/// </summary>
			public override Unit Invoke(string targetFile)
			{
				req.OnFileFound.Invoke(targetFile);
				return null;
			}
		}

		[Serializable]
		internal class NoOpFileHandler : FSharpFunc<string, Unit>
		{
			internal NoOpFileHandler()
			{
			}

			/// <summary>
			/// Handed to tryAddLink for directories, so adding a directory raises no file-found
			/// callback.
			/// </summary>
			public override Unit Invoke(string targetFile)
			{
				return null;
			}
		}

		[Serializable]
		internal class ListItemProcessor : FSharpFunc<FtpListItem, FSharpAsync<Unit>>
		{
			public ICrawlRequest req;
			public Uri uri;
			public List<ILink> validLinks;

			internal ListItemProcessor(ICrawlRequest req, Uri uri, List<ILink> validLinks)
			{
				this.req = req;
				this.uri = uri;
				this.validLinks = validLinks;
			}

			public override FSharpAsync<Unit> Invoke(FtpListItem item)
			{
				// Only files and directories produce links; any other listing entry type is
				// skipped.
				switch (item.Type)
				{
					case FtpFileSystemObjectType.File:
					{
						// The link is rebuilt from the host with its port and the item's full path; user
						// details in the parent URL are not carried over.
						var url = String.Format("ftp://{0}{1}", uri.Authority, item.FullName);
						var localPath = new Uri(url).LocalPath;
						Console.WriteLine(item.Name);
						// The filter sees the unescaped path from Uri.LocalPath together with the
						// bare item name; a rejected file adds nothing.
						if (Anchor.isValidHref(localPath, item.Name, req.Filters))
						{
							ILink targetFile = new Link(url, item.Name, true, "ftp/file");
							// The size reported by the listing sets both the content length and
							// the size the download expects.
							targetFile.ContentLength = item.Size;
							targetFile.Download.ExpectedSize = item.Size;
							targetFile.CancelSource = req.TokenSource;
							CrawlResult.tryAddLink(validLinks, req.TargetCollection, Pass<ILink>.NewSuccess(targetFile), new FileFoundHandler(req));
							return DefaultAsyncBuilder.Zero();
						}
						return DefaultAsyncBuilder.Zero();
					}
					case FtpFileSystemObjectType.Directory:
					{
						var url = String.Format("ftp://{0}{1}", uri.Authority, item.FullName);
						var localPath = new Uri(url).LocalPath;
						if (Anchor.isValidHref(localPath, item.Name, req.Filters))
						{
							// Directories get false where files get true, and both use the same
							// "ftp/file" kind string.
							ILink directory = new Link(url, item.Name, false, "ftp/file");
							directory.CancelSource = req.TokenSource;
							CrawlResult.tryAddLink(validLinks, req.TargetCollection, Pass<ILink>.NewSuccess(directory), new NoOpFileHandler());
							return DefaultAsyncBuilder.Zero();
						}
						return DefaultAsyncBuilder.Zero();
					}
					default:
						return DefaultAsyncBuilder.Zero();
				}
			}
		}

		[Serializable]
		internal class ResultBuilder : FSharpFunc<Unit, FSharpAsync<ICrawlResult>>
		{
			public List<ILink> validLinks;

			internal ResultBuilder(List<ILink> validLinks)
			{
				this.validLinks = validLinks;
			}

			public override FSharpAsync<ICrawlResult> Invoke(Unit unit)
			{
				// This runs after the item loop, so the array holds every link that
				// ListItemProcessor added.
				return DefaultAsyncBuilder.Return<ICrawlResult>(CrawlResult.create(SeqModule.ToArray<ILink>(validLinks), ""));
			}
		}

		[Serializable]
		internal class ListingCrawler : FSharpFunc<FtpClient, FSharpAsync<ICrawlResult>>
		{
			public ICrawlRequest req;
			public Uri uri;

			internal ListingCrawler(ICrawlRequest req, Uri uri)
			{
				this.req = req;
				this.uri = uri;
			}

			public override FSharpAsync<ICrawlResult> Invoke(FtpClient client)
			{
				// The listing is fetched synchronously for the parent URL's path and query, which
				// blocks before the per-item loop starts.
				var listing = client.GetListing(uri.PathAndQuery);
				var validLinks = new List<ILink>();
				// Combine runs the per-item loop first and then the delayed ResultBuilder, so the
				// result is built after all items are processed rather than when this expression
				// is created.
				return DefaultAsyncBuilder.Combine<ICrawlResult>(DefaultAsyncBuilder.For<FtpListItem>(listing, new ListItemProcessor(req, uri, validLinks)), DefaultAsyncBuilder.Delay<ICrawlResult>(new ResultBuilder(validLinks)));
			}
		}

		[Serializable]
		internal class ConnectedCrawler : FSharpFunc<Unit, FSharpAsync<ICrawlResult>>
		{
			public ICrawlRequest req;

			internal ConnectedCrawler(ICrawlRequest req)
			{
				this.req = req;
			}

			public override FSharpAsync<ICrawlResult> Invoke(Unit unit)
			{
				var uri = new Uri(req.ParentUrlRaw);
				// Using disposes the client whether the listing crawl finishes or throws, and it
				// does so before ErrorHandler sees the exception.
				return DefaultAsyncBuilder.Using<FtpClient, ICrawlResult>(FtpCon.create(req.ParentUrlRaw), new ListingCrawler(req, uri));
			}
		}

		[Serializable]
		internal class ErrorHandler : FSharpFunc<Exception, FSharpAsync<ICrawlResult>>
		{
			internal ErrorHandler()
			{
			}

			public override FSharpAsync<ICrawlResult> Invoke(Exception exception)
			{
				// Any failure, such as a bad URL, a failed connection or a failed listing, yields
				// no links and only the message.
				return DefaultAsyncBuilder.Return<ICrawlResult>(CrawlResult.create(new ILink[] { }, exception.Message));
			}
		}

		[Serializable]
		internal class CrawlWorkflow : FSharpFunc<Unit, FSharpAsync<ICrawlResult>>
		{
			public ICrawlRequest req;

			internal CrawlWorkflow(ICrawlRequest req)
			{
				this.req = req;
			}

			public override FSharpAsync<ICrawlResult> Invoke(Unit unit)
			{
				// Delaying ConnectedCrawler puts URI parsing and connecting inside the try, so
				// their exceptions reach ErrorHandler instead of escaping crawlAsync.
				return DefaultAsyncBuilder.TryWith<ICrawlResult>(DefaultAsyncBuilder.Delay<ICrawlResult>(new ConnectedCrawler(req)), new ErrorHandler());
			}
		}
	}
}
