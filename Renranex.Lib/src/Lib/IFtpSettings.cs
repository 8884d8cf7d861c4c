/*
 * Read-only FTP login settings, plus a FluentFTP data connection mode.
 */
using FluentFTP;

namespace Renranex.Lib;

public interface IFtpSettings
{
    bool LoginAnonymously { get; }
    string Username { get; }
    string Password { get; }
    FtpDataConnectionType Mode { get; }
}
