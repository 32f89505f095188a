namespace PriviRel.Core.Downloader
{
    /// <summary>
    /// type is the step, i1 the percent and d1 the bytes done.
    /// </summary>
    public class FileDownloadEventMessage : BaseEventMessage<FileDownloadStatus>
    {
        public FileDownloadItem Data { get; set; }
    }
}
