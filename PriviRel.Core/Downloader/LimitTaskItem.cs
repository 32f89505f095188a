/*
 * Disposable task item holding data, with asynchronous start and pause, and a removal
 * notification.
 */
using System;
using System.Threading.Tasks;

namespace PriviRel.Core.Downloader
{
    public interface LimitTaskItem<T> : IDisposable
    {
        event EventHandler RemoveTaskEvent;
        T Data { get; }
        Task Start();
        Task Pause();
    }
}
