/*
 * Shared fan-out point for download messages: each observer added through the single Instance gets
 * every later Dispatch, in the order the observers were added. An observer added twice gets each
 * message twice.
 */
using System.Collections.Generic;

namespace PriviRel.Core.Downloader
{
    /// <summary>
    /// Hands each message to every observer, on the thread that dispatches it.
    /// </summary>
    public class FileDownloadEventDispatcher
    {
        public static FileDownloadEventDispatcher Instance { get; } = new FileDownloadEventDispatcher();

        private readonly List<FileDownloadEventHandler> observers = new List<FileDownloadEventHandler>();

        public void AddObserver(FileDownloadEventHandler observer)
        {
            lock (observers)
            {
                observers.Add(observer);
            }
        }

        public void Dispatch(FileDownloadEventMessage e)
        {
            FileDownloadEventHandler[] list;
            lock (observers)
            {
                // The list is copied under the lock and the observers are called outside it, so an
                // observer can add another observer during a dispatch without changing the list
                // being read.
                list = observers.ToArray();
            }
            foreach (var observer in list)
            {
                observer.OnFileDownloadEvent(e);
            }
        }
    }
}
