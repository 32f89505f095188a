/*
 * Callback contract for receiving download progress messages as they happen.
 */
namespace PriviRel.Core.Downloader
{
    public interface FileDownloadEventHandler
    {
        void OnFileDownloadEvent(FileDownloadEventMessage e);
    }
}
