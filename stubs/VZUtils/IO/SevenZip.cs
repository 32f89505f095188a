// Stands in for VZUtils.IO.SevenZip (archive extraction, here over SharpCompress).
using SharpCompress.Archives;
using SharpCompress.Common;
using System;
using System.IO;
using System.Linq;

namespace VZUtils.IO.SevenZip
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone, byte percentDelta)
        {
        }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Extracts any archive SharpCompress reads (7z, zip, rar, tar...).
    /// </summary>
    public class SevenZipExtractor
    {
        private readonly string fileName;

        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<EventArgs> ExtractionFinished;

        public SevenZipExtractor(string fileName)
        {
            this.fileName = fileName;
        }

        public void ExtractArchive(string folder)
        {
            using (var archive = ArchiveFactory.OpenArchive(fileName, null))
            {
                var entries = archive.Entries.Where(e => !e.IsDirectory).ToList();
                long total = entries.Sum(e => e.Size), done = 0;
                byte percent = 0;
                var options = new ExtractionOptions { ExtractFullPath = true, Overwrite = true };
                foreach (var entry in entries)
                {
                    if (File.Exists(Path.Combine(folder, entry.Key)))
                        FileExists?.Invoke(this, new FileOverwriteEventArgs());
                    entry.WriteToDirectory(folder, options);
                    done += entry.Size;
                    var now = (byte)(total > 0 ? done * 100 / total : 100);
                    Extracting?.Invoke(this, new ProgressEventArgs(now, (byte)(now - percent)));
                    percent = now;
                }
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
