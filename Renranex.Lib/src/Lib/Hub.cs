/*
 * A process-wide message bus keyed by the static type of each message. HubF keeps one synchronized
 * Rx subject per type, created on first request. send pushes into the subject for T, and
 * listenOnDispatcher subscribes to it and moves each message onto the WPF dispatcher. Subjects
 * keep no history, so a message sent before anyone listens for its type is lost.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Media.Imaging;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    /// <summary>
    /// One subject per message type, made on first use and shared by the whole process.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class HubF
    {
        private static readonly ConcurrentDictionary<Type, ISubject<object>> subjects = new ConcurrentDictionary<Type, ISubject<object>>();

        /// <summary>
        /// GetOrAdd stores one subject per type even when callers race. Synchronize serializes
        /// OnNext calls that come from several threads.
        /// </summary>
        public static readonly FSharpFunc<Type, ISubject<object>> cache = FSharpFunc<Type, ISubject<object>>.FromConverter(
            t => subjects.GetOrAdd(t, _ => Subject.Synchronize(new Subject<object>())));
    }

    /// <summary>
    /// Publishes messages under their static type and delivers them to listeners.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Hub
    {
        public static void send<T>(T message)
        {
            // The key is typeof(T), not the runtime type, so send<object>(x) reaches only
            // listeners registered for object.
            HubF.cache.Invoke(typeof(T)).OnNext(message);
        }

        /// <summary>
        /// The handler runs on the WPF dispatcher, so it may touch the screen.
        /// </summary>
        public static IDisposable listenOnDispatcher<T>(Action<T> handler)
        {
            // Disposing the returned subscription stops delivery to this handler.
            return HubF.cache.Invoke(typeof(T)).Subscribe(message => onDispatcher(() => handler((T)message)));
        }

        private static void onDispatcher(Action action)
        {
            // InvokeAsync queues the action and returns at once, so send does not wait for
            // handlers to run.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(action);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class HubMessages
    {
        public static INewDownload createNewDownload(IDownloadInfo download, BitmapSource icon, CancellationToken token)
        {
            return new NewDownload(download, icon, token);
        }

        private sealed class NewDownload : INewDownload
        {
            private readonly IDownloadInfo download;
            private readonly BitmapSource icon;
            private readonly CancellationToken token;
            private readonly DateTime startedOn;

            internal NewDownload(IDownloadInfo download, BitmapSource icon, CancellationToken token)
            {
                this.download = download;
                this.icon = icon;
                this.token = token;
                // The start time is fixed when the message is created, while the other properties
                // read the download's current values.
                this.startedOn = DateTime.Now;
            }

            public BitmapSource Icon => icon;
            public string ActualFile => download.TargetFile;
            public DateTime StartedOn => startedOn;
            public IDownloadInfo DownloadInfo => download;
            public bool IsScheduled => download.IsScheduled;
            public IDownloadSchedule DownloadSchedule => download.DownloadSchedule;
            public CancellationToken CancelToken => token;
        }
    }
}
