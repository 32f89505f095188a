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
            PercentDone = percentDone;
            PercentDelta = percentDelta;
        }

        public byte PercentDone { get; }
        public byte PercentDelta { get; }
    }

    public class FileOverwriteEventArgs : EventArgs
    {
        public FileOverwriteEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
        /// <summary>
        /// Set by a handler to keep the existing file.
        /// </summary>
        public bool Cancel { get; set; }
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
                    var target = Path.Combine(folder, entry.Key);
                    var exists = new FileOverwriteEventArgs(target);
                    if (File.Exists(target))
                        FileExists?.Invoke(this, exists);
                    if (!exists.Cancel)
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
