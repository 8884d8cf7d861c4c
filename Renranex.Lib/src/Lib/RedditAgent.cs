/*
 * Web agent for the Reddit client that builds each request exactly as the base agent does, then
 * attaches the configured proxy when enabled.
 */
using RedditSharp;
using System;
using System.Net;

namespace Renranex.Lib
{
    [Serializable]
    public class RedditAgent : WebAgent
    {
        public override HttpWebRequest CreateRequest(string url, string methodName)
        {
            var req = base.CreateRequest(url, methodName);

            if (Config.current.Proxy.UseProxyServer)
            {
                req.Proxy = Config.getServerProxy();
            }

            return req;
        }
    }
}
