/*
 * Runs downloads through a bounded queue. Start wraps an item in a FileDownloadTask, publishes
 * Waiting and calls Next, which starts waiting tasks while fewer than LIMIT are in another state.
 * A task that pauses, fails or completes raises RemoveTaskEvent. The handler drops that task,
 * calls Next to fill the slot and then disposes the task. Every access to the tasks list happens
 * inside lock(tasks).
 */
using NortaRix.FileDownloader;
using PriviRel.Core.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TaskStatus = NortaRix.FileDownloader.TaskStatus;

namespace PriviRel.Core.Downloader
{
    /// <summary>
    /// Download queue: at most LIMIT jobs run at once, the rest wait in order. A job leaves the
    /// queue when it is paused, fails or completes.
    /// </summary>
    public static class FileDownloadManager
    {
        /// <summary>
        /// This is compared with the count of tasks that are not Waiting, so DownloadSchedule and
        /// Decompressing hold slots too. Of five started items, three run and two wait.
        /// </summary>
        private const int LIMIT = 3;
        private static readonly List<FileDownloadTask> tasks = new List<FileDownloadTask>();

        public static void Start(FileDownloadItem item)
        {
            lock (tasks)
            {
                // If a job with the same Id is still in the list, nothing happens. Once that job
                // has left the list, a fresh task is made.
                if (Find(item) != null)
                {
                    return;
                }
                var task = new FileDownloadTask(item);
                task.RemoveTaskEvent += Task_RemoveTaskEvent;
                tasks.Add(task);
                task.Publish(FileDownloadStatus.Waiting);
                // This runs under the lock, so the first messages of each started task are
                // dispatched while the lock is held.
                Next();
            }
        }

        public static void Pause(FileDownloadItem item)
        {
            FileDownloadTask task;
            lock (tasks)
            {
                task = Find(item);
            }
            // The task is paused outside the lock, because Pause raises RemoveTaskEvent and its
            // handler takes the lock itself to drop the task.
            task?.Pause();
        }

        public static bool Exist(FileDownloadItem item)
        {
            lock (tasks)
            {
                return Find(item) != null;
            }
        }

        /// <summary>
        /// A job not in the queue is Waiting.
        /// </summary>
        public static FileDownloadStatus GetStatus(FileDownloadItem item)
        {
            lock (tasks)
            {
                // Tasks leave the list when they are paused, fail or complete, so those items also
                // report Waiting.
                return Find(item)?.Status ?? FileDownloadStatus.Waiting;
            }
        }

        private static FileDownloadTask Find(FileDownloadItem item)
        {
            return tasks.Find(t => t.Data.Equals(item));
        }

        private static void Task_RemoveTaskEvent(object sender, EventArgs e)
        {
            var task = sender as FileDownloadTask;
            lock (tasks)
            {
                tasks.Remove(task);
                Next();
            }
            task.Dispose();
        }

        private static void Next()
        {
            // The loop ends because task.Start publishes Downloading before its first await, so
            // the chosen task stops counting as Waiting before the next pass. With one running and
            // three waiting, two are started and the count reaches 3.
            while (tasks.Count(t => t.Status != FileDownloadStatus.Waiting) < LIMIT)
            {
                var task = tasks.Find(t => t.Status == FileDownloadStatus.Waiting);
                if (task == null)
                {
                    return;
                }
                _ = task.Start();
            }
        }
    }

    /// <summary>
    /// Downloads one item, then unpacks it into DecompressPath when asked; every step is
    /// published through FileDownloadEventDispatcher.
    /// </summary>
    internal class FileDownloadTask : LimitTaskItem<FileDownloadItem>
    {
        private readonly BaseFileDownloader downloader;
        /// <summary>
        /// Last reported progress, carried by every later message, including Error and completion.
        /// </summary>
        private int percent;
        private long bytes;

        public event EventHandler RemoveTaskEvent;
        public FileDownloadItem Data { get; }
        public FileDownloadStatus Status { get; private set; } = FileDownloadStatus.Waiting;

        public FileDownloadTask(FileDownloadItem item)
        {
            Data = item;
            downloader = new HttpFileDownloader(item.Url, item.LocalPath);
            // Progress is dropped after Pause, so a late report cannot overwrite DownloadPause.
            downloader.OnProgress2 += (sender, e) =>
            {
                if (Status == FileDownloadStatus.DownloadPause)
                {
                    return;
                }
                percent = e.Precent;
                bytes = e.Received;
                Publish(FileDownloadStatus.DownloadSchedule);
            };
        }

        public void Publish(FileDownloadStatus status)
        {
            // Status is set before dispatching, so observers that call GetStatus see the new
            // status.
            Status = status;
            FileDownloadEventDispatcher.Instance.Dispatch(new FileDownloadEventMessage { type = status, Data = Data, i1 = percent, d1 = bytes });
        }

        public async Task Start()
        {
            Publish(FileDownloadStatus.Downloading);
            try
            {
                await downloader.StartAsync();
                if (downloader.TaskStatus == TaskStatus.Paused)
                {
                    // Pause has already published DownloadPause and raised RemoveTaskEvent. Going
                    // on would report Error and remove the task a second time.
                    return;
                }
                if (downloader.TaskStatus != TaskStatus.Completed)
                {
                    throw downloader.Error ?? new Exception("下载失败");
                }
                if (Data.Decompression)
                {
                    Publish(FileDownloadStatus.Decompressing);
                    var finished = false;
                    using (var zip = new AllZipWrapper(Data.LocalPath))
                    {
                        zip.ExtractionFinished += (sender, e) => finished = true;
                        zip.ExtractArchive(Data.DecompressPath);
                    }
                    // Extraction counts as done only if ExtractionFinished was raised before
                    // ExtractArchive returned.
                    if (!finished)
                    {
                        throw new InvalidDataException("解压失败");
                    }
                    if (Data.DeleteAfterDecompress)
                    {
                        File.Delete(Data.LocalPath);
                    }
                }
                Publish(FileDownloadStatus.DownloadComplated);
            }
            catch
            {
                // Any exception in the try, including one from File.Delete or from an observer,
                // ends as Error and is not rethrown.
                Publish(FileDownloadStatus.Error);
            }
            RemoveTaskEvent?.Invoke(this, EventArgs.Empty);
        }

        public Task Pause()
        {
            downloader.Pause();
            Publish(FileDownloadStatus.DownloadPause);
            // This is also raised for a task that is still Waiting, so pausing such a task drops
            // it from the queue.
            RemoveTaskEvent?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            downloader.Pause();
        }
    }
}
