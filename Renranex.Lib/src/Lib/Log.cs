using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    /// <summary>
    /// Writes a message to the console and publishes it on the Hub as an ILog, which the log tab
    /// of the crawl view lists. The message can be any value, such as a string or an exception.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Log
    {
        public static Task error<T>(T message)
        {
            return write(LogType.Error, message);
        }

        public static Task info<T>(T message)
        {
            return write(LogType.Info, message);
        }

        public static Task warn<T>(T message)
        {
            return write(LogType.Warn, message);
        }

        internal static Task write<T>(LogType type, T message)
        {
            ILog log = new LogEntry(type, Convert.ToString(message));
            Hub.send<ILog>(log);
            return Console.Out.WriteLineAsync(log.ToString());
        }

        [Serializable]
        internal sealed class LogEntry : ILog
        {
            private readonly LogType type;
            private readonly string message;

            internal LogEntry(LogType type, string message)
            {
                this.type = type;
                this.message = message;
            }

            LogType ILog.Type
            {
                get { return type; }
            }

            string ILog.Message
            {
                get { return message; }
            }

            public override string ToString()
            {
                return "[" + type + "] " + message;
            }
        }
    }
}
