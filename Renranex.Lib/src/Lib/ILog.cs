/*
 * One log entry: its LogType and its message text.
 */
using System;


namespace Renranex.Lib;
public interface ILog
{
    LogType Type { get; }
    string Message { get; }
}
