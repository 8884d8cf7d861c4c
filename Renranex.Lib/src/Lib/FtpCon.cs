using System;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class FtpCon
    {
        /// <summary>
        /// A client connected to the url's host and port with the saved FTP settings: anonymous, or
        /// the saved user and password, and the saved data connection mode.
        /// </summary>
        public static FluentFTP.FtpClient create(string url)
        {
            var uri = new Uri(url);
            var settings = Config.current.FtpSettings;
            var client = new FluentFTP.FtpClient(uri.Host) { Port = uri.Port, DataConnectionType = settings.Mode };
            if (!settings.LoginAnonymously)
                client.Credentials = new System.Net.NetworkCredential(settings.Username, settings.Password);
            client.Connect();
            return client;
        }
    }
}
