/*
 * Decides whether a URI's host should be skipped by checking it against a fixed list of domains.
 */
using System;

namespace Renranex.Lib
{
  public static class HostIgnoreList
  {
    private static readonly string[] IgnoredDomains =
    {
      "www.reddit.com",
      "www.google.com",
      "www.sample-site.example"
    };

    public static string[] domainsToIgnore
    {
      get { return IgnoredDomains; }
    }

    public static bool shouldIgnore(Uri uri)
    {
      return Array.Find(HostIgnoreList.domainsToIgnore, c => uri.Host.Contains(c)) != null;
    }
  }
}
