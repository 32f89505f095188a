// Stand-in for NortaRix.FileDownloader's download task: status, retries, progress and completion events.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix.FileDownloader
{
    public enum TaskStatus
    {
        Ready,
        Running,
        Paused,
        Completed,
        Failed
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public long Received { get; set; }

        public int Precent { get; set; }
    }

    public abstract class BaseFileDownloader
    {
        private readonly object sync = new object();
        private CancellationTokenSource cts;
        private Task task = Task.CompletedTask;
        private int lastPrecent;

        protected BaseFileDownloader(string uri, string localPath)
        {
            Uri = uri;
            LocalPath = localPath;
        }

        protected string Uri { get; }

        protected string LocalPath { get; }

        public int RetryCount { get; set; } = 3;

        public TaskStatus TaskStatus { get; private set; }

        /// <summary>
        /// Why the task ended Failed.
        /// </summary>
        public Exception Error { get; private set; }

        public event EventHandler<DownloadProgressEventArgs> OnProgress2;

        /// <summary>
        /// Raised when the task ends Completed or Failed, not when paused.
        /// </summary>
        public event EventHandler OnCompleted;

        /// <summary>
        /// The returned task ends when the download ends; a run stopped by Pause is let finish before the next starts.
        /// </summary>
        public Task StartAsync()
        {
            lock (sync)
            {
                if (TaskStatus != TaskStatus.Running)
                {
                    TaskStatus = TaskStatus.Running;
                    Error = null;
                    cts = new CancellationTokenSource();
                    var token = cts.Token;
                    task = task.ContinueWith(_ => RunAsync(token)).Unwrap();
                }
                return task;
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                if (TaskStatus == TaskStatus.Running)
                {
                    TaskStatus = TaskStatus.Paused;
                    cts.Cancel();
                }
            }
        }

        protected abstract Task DownloadAsync(CancellationToken token);

        protected void Report(long received, long total)
        {
            int precent = total > 0 ? (int)(received * 100 / total) : 0;
            if (precent != lastPrecent)
            {
                lastPrecent = precent;
                OnProgress2?.Invoke(this, new DownloadProgressEventArgs { Received = received, Precent = precent });
            }
        }

        private async Task RunAsync(CancellationToken token)
        {
            lastPrecent = -1;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    await DownloadAsync(token);
                    TaskStatus = TaskStatus.Completed;
                    break;
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception ex) when (attempt >= RetryCount)
                {
                    Error = ex;
                    TaskStatus = TaskStatus.Failed;
                    break;
                }
                catch (Exception)
                {
                    await Task.Delay(1000);
                }
            }
            OnCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
