/*
 * Download, transfer and archive states, numbered in order from None = 0 up to Waiting = 17.
 * Adding a member mid-list shifts every later value.
 */
namespace PriviRel.Core.Downloader
{
    public enum FileDownloadStatus
    {
        None = 0,
        Downloading,
        Completed,
        Paused,
        Error,
        Decompressing,
        DecompressCompleted,
        Uploading,
        UploadCompleted,
        Compressing,
        CompressCompleted,
        AllCompleted,
        DownloadSchedule,
        DownloadPause,
        DownloadCancel,
        DownloadComplated,
        Imported,
        Waiting
    }
}
