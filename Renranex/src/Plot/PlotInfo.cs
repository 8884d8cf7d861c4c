using System;
using System.Windows.Threading;
using LiveCharts;
using Renranex.Lib;

namespace Renranex.Plot
{
    /// <summary>
    /// One point of the speed graph: seconds since the plot started, and KB per second.
    /// </summary>
    public class PlotPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Samples a download's speed once a second, from construction until Stop, keeping the last
    /// minute of points for the graph.
    /// </summary>
    public class PlotInfo
    {
        private const int maxPoints = 60;
        private readonly DispatcherTimer timer;
        private double seconds;

        public PlotInfo(IDownloadInfo downloadInfo)
        {
            DownloadInfo = downloadInfo;
            Values = new ChartValues<PlotPoint>();
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, arg) =>
            {
                seconds += 1;
                Values.Add(new PlotPoint { X = seconds, Y = DownloadInfo.DownloadSpeedKbPerSec });
                if (Values.Count > maxPoints)
                    Values.RemoveAt(0);
            };
            timer.Start();
        }

        public IDownloadInfo DownloadInfo { get; set; }

        public ChartValues<PlotPoint> Values { get; private set; }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }
}
