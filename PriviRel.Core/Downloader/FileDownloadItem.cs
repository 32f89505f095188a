namespace PriviRel.Core.Downloader
{
    /// <summary>
    /// One file to fetch from Url into LocalPath; two items with the same Id are the same job.
    /// </summary>
    public class FileDownloadItem
    {
        public FileDownloadItem(string id, string url, string localPath)
        {
            Id = id;
            Url = url;
            LocalPath = localPath;
        }

        public string Id { get; }
        public string Url { get; }
        public string LocalPath { get; }
        public bool Decompression { get; set; }
        public bool DeleteAfterDecompress { get; set; }
        public string DecompressPath { get; set; }
        public object ExtraData { get; set; }

        public override bool Equals(object obj)
        {
            return obj is FileDownloadItem item && item.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id?.GetHashCode() ?? 0;
        }
    }
}
