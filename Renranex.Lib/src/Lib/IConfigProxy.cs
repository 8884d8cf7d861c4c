/*
 * Read-only proxy settings: on/off switch, default-credentials flag, username, password, domain
 * and server.
 */
namespace Renranex.Lib;

public interface IConfigProxy
{
    bool UseProxyServer { get;}
    bool UseDefaultCredentials { get;}
    string Username { get;}
    string Password { get;}
    string Domain { get;}
    string ProxyServer { get;}
}
