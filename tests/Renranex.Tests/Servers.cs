/*
 * Starts short-lived servers for the tests. WebServer answers HTTP from a folder through
 * HttpListener on a background loop, and FtpServer runs pyftpdlib as a child process. Both take a
 * port from FreePort and expose a Url ending in '/', to which tests append file names. Dispose
 * stops each one, and the tests hold them in using blocks so a server ends with its test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Renranex.Tests
{
    /// <summary>
    /// A local HTTP server over a folder: a folder is served as a listing with a parent link and
    /// column-sort links, as listing servers do; a file honours Range requests when ranges is set.
    /// </summary>
    internal sealed class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;
        private readonly bool ranges;
        internal readonly string Url;

        internal WebServer(string root, bool ranges = true)
        {
            this.root = root;
            this.ranges = ranges;
            // HttpListener prefixes must end in '/', which is also why Url ends with one.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // Start comes before the loop, so the listener accepts requests as soon as the
            // constructor returns while Serve runs on the thread pool.
            Task.Run(Serve);
        }

        /// <summary>
        /// Binding port 0 lets the system choose a free port, which is read and then released for
        /// the caller to use.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Requests are answered one at a time. The loop ends when GetContextAsync throws after
        /// Dispose stops the listener.
        /// </summary>
        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                // Any error while answering is swallowed. The response is always closed, so the
                // client gets whatever status was set and is not left waiting.
                try { Answer(ctx); } catch { } finally { ctx.Response.Close(); }
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            // The path is unescaped so that names with escaped characters map to the files on
            // disk.
            var urlPath = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
            // The leading '/' is trimmed because Path.Combine would otherwise return the rooted
            // second part and ignore root.
            var path = Path.Combine(root, urlPath.TrimStart('/'));
            var res = ctx.Response;
            if (Directory.Exists(path))
            {
                if (!urlPath.EndsWith("/"))
                {
                    // A folder asked for without its trailing '/' is redirected, so the relative
                    // links in its listing resolve inside it.
                    res.Redirect(ctx.Request.Url.AbsolutePath + "/");
                    return;
                }
                var html = new StringBuilder("<html><body><h1>Index of " + urlPath + "</h1><table>");
                html.Append("<tr><th><a href=\"?C=N;O=D\">Name</a></th><th><a href=\"?C=M;O=A\">Last modified</a></th><th><a href=\"?C=S;O=A\">Size</a></th></tr>");
                // The parent link comes from the path without its trailing '/': "/a/b/" gives
                // "/a/", and "/a/" gives "/". The backslashes are replaced for paths on Windows.
                html.Append("<tr><td><a href=\"" + Path.GetDirectoryName(urlPath.TrimEnd('/'))?.Replace('\\', '/').TrimEnd('/') + "/\">Parent Directory</a></td></tr>");
                foreach (var dir in Directory.GetDirectories(path).OrderBy(d => d))
                    html.Append("<tr><td><a href=\"" + Uri.EscapeDataString(Path.GetFileName(dir)) + "/\">" + Path.GetFileName(dir) + "/</a></td></tr>");
                foreach (var file in Directory.GetFiles(path).OrderBy(f => f))
                    html.Append("<tr><td><a href=\"" + Uri.EscapeDataString(Path.GetFileName(file)) + "\">" + Path.GetFileName(file) + "</a></td></tr>");
                Write(res, 200, Encoding.UTF8.GetBytes(html.Append("</table></body></html>").ToString()), ctx.Request.HttpMethod);
                return;
            }
            if (!File.Exists(path))
            {
                res.StatusCode = 404;
                return;
            }
            var bytes = File.ReadAllBytes(path);
            var range = ctx.Request.Headers["Range"];
            if (ranges)
                res.AddHeader("Accept-Ranges", "bytes");
            // Only "bytes=from-to" and "bytes=from-" are read. For example, "bytes=4000-9999" on a
            // 40_000-byte file answers 206 with 6_000 bytes and "bytes 4000-9999/40000", and an
            // open end or an end past the file stops at the last byte.
            if (ranges && range != null && range.StartsWith("bytes="))
            {
                var bounds = range.Substring(6).Split('-');
                long from = long.Parse(bounds[0]);
                long to = bounds[1] == "" ? bytes.Length - 1 : Math.Min(long.Parse(bounds[1]), bytes.Length - 1);
                res.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + bytes.Length);
                Write(res, 206, bytes.Skip((int)from).Take((int)(to - from + 1)).ToArray(), ctx.Request.HttpMethod);
                return;
            }
            // With ranges off, or with no Range header, the whole file goes out with 200.
            Write(res, 200, bytes, ctx.Request.HttpMethod);
        }

        private static void Write(HttpListenerResponse res, int status, byte[] body, string method)
        {
            res.StatusCode = status;
            // The length is set even for HEAD, so a HEAD request learns the size without receiving
            // a body.
            res.ContentLength64 = body.Length;
            if (method != "HEAD")
                res.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// Debian's pyftpdlib serving a folder on this machine, anonymously or to one user.
    /// </summary>
    internal sealed class FtpServer : IDisposable
    {
        private readonly Process process;
        internal readonly string Url;

        internal FtpServer(string root, string user = null, string password = null)
        {
            var port = WebServer.FreePort();
            // Without a user, no -u or -P is passed, so the server allows anonymous login.
            var args = "-m pyftpdlib -i 127.0.0.1 -p " + port + " -d " + root + (user == null ? "" : " -u " + user + " -P " + password);
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", args) { RedirectStandardError = true, RedirectStandardOutput = true });
            process.ErrorDataReceived += (s, e) => { };
            // Both redirected streams are read asynchronously and thrown away, so the child is not
            // held up by a full pipe.
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            Url = "ftp://127.0.0.1:" + port + "/";
            // It tries to connect up to 100 times, 100 ms apart, which is about ten seconds. It
            // returns on the first connection that succeeds and throws with the arguments if none
            // does.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The FTP server did not start: " + args);
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
