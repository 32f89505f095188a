/*
 * Zips and unzips one archive with SharpZipLib's FastZip and turns its per-file callbacks into
 * percent progress. Before each run, ExtractArchive or CompressDirectory counts the files involved
 * into total, resets done and sets isCompressing. OnCompleted then counts each finished file and
 * raises Extracting or Compressing. Exceptions from either run reach the caller, which
 * AllZipWrapper relies on to try its next wrapper.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils.IO.SevenZip;
using ProgressEventArgs = VZUtils.IO.SevenZip.ProgressEventArgs;

namespace PriviRel.Core.Helper
{
    public class FastZipWrapper : IZipWrapper
    {
        public string FileName { get; private set; }

        public event EventHandler<EventArgs> ExtractionFinished;
        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<ProgressEventArgs> Compressing;
        public event EventHandler<EventArgs> CompressionFinished;

        private FastZipEvents events;
        private FastZip zip;
        /// <summary>
        /// Number of files the current run is expected to finish. Zero turns off progress events.
        /// </summary>
        private long total;
        private long done;
        /// <summary>
        /// Set by CompressDirectory and cleared by ExtractArchive. While false, per-file progress is
        /// raised through Extracting. While true, it goes through Compressing.
        /// </summary>
        private bool isCompressing;

        public FastZipWrapper(string fileName)
        {
            FileName = fileName;
            events = new FastZipEvents();
            zip = new FastZip(events);

            events.Progress = OnProgress;
            events.CompletedFile = OnCompleted;
            events.ProcessFile = OnProcessFile;
            events.ProcessDirectory += Events_ProcessDirectory;
        }

        private void Events_ProcessDirectory(object sender, DirectoryEventArgs e)
        {
        }

        private void OnProcessFile(object sender, ScanEventArgs e)
        {
        }

        /// <summary>
        /// Example: with total 4, the third completed file gives 3 / 4 * 100 = 75, sent as
        /// ProgressEventArgs(75, 100). Completions past total are dropped, which keeps the byte
        /// cast at 100 or below.
        /// </summary>
        private void OnCompleted(object sender, ScanEventArgs e)
        {
            if (total == 0)
                return;
            done++;
            if (done > total)
                return;
            var percentDone = (float)done / total * 100;
            Console.WriteLine("percentDone " + percentDone);
            if (!isCompressing)
            {
                Extracting?.Invoke(this, new ProgressEventArgs((byte)percentDone, 100));
            }
            else
            {
                Compressing?.Invoke(this, new ProgressEventArgs((byte)percentDone, 100));
            }
        }

        private void OnProgress(object sender, ICSharpCode.SharpZipLib.Core.ProgressEventArgs e)
        {
        }

        public void ExtractArchive(string folder)
        {
            try
            {
                isCompressing = false;
                done = 0;
                ZipFile zipFile = new ZipFile(FileName);
                // The file entry count comes from a separately opened ZipFile, closed before
                // FastZip opens the same file; folder entries complete no file.
                total = zipFile.Cast<ZipEntry>().Count(e => e.IsFile);
                zipFile.Close();
                // An empty filter string is passed to ExtractZip. The finished event is raised
                // only when extraction returns normally.
                zip.ExtractZip(FileName, folder, "");
                Console.WriteLine("ExtractZip OK ");
                ExtractionFinished?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                throw;
            }
        }

        public void CompressDirectory(string folder, string fullPath)
        {
            isCompressing = true;
            done = 0;
            DirectoryInfo dir = new DirectoryInfo(folder);

            // Counts every file under folder, in all subdirectories, to match the recursive
            // CreateZip below. Empty folders add nothing.
            IEnumerable<FileInfo> fileInfos = dir.EnumerateFiles("*.*", SearchOption.AllDirectories);
            total = fileInfos.Count();

            // Writes the archive to FileName, the path given at construction, recursing into
            // subfolders with an empty filter.
            zip.CreateZip(FileName, folder, true, "");
            CompressionFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
        }
    }
}
