/*
 * Combines two zip back ends behind one IZipWrapper and falls back from one to the next. The
 * constructor builds a FastZipWrapper and a FastZipWrapper2 for the same archive path and
 * re-raises every event either of them fires, so subscribers attach once to this object.
 * CompressDirectory and ExtractArchive hand the call to each wrapper in order and stop at the
 * first that returns without throwing. Dispose passes on to both.
 */
using System;
using VZUtils.IO.SevenZip;

namespace PriviRel.Core.Helper
{
    public class AllZipWrapper : IZipWrapper
    {
        public string FileName { get; private set; }

        public event EventHandler<EventArgs> ExtractionFinished;
        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<ProgressEventArgs> Compressing;
        public event EventHandler<EventArgs> CompressionFinished;

        /// <summary>
        /// Order matters: FastZipWrapper is tried first, and FastZipWrapper2 only after it throws.
        /// </summary>
        private IZipWrapper[] zips;

        public AllZipWrapper(string fileName)
        {
            FileName = fileName;
            zips = new IZipWrapper[] { new FastZipWrapper(fileName), new FastZipWrapper2(fileName) };
            foreach (var zip in zips)
            {
                // Handlers pass the inner wrapper's sender through unchanged, so a subscriber sees
                // the inner wrapper, not this object, as sender. A first attempt that throws
                // midway may already have raised progress, so subscribers can see progress from
                // both wrappers in one call.
                zip.ExtractionFinished += (object sender, EventArgs e) => { ExtractionFinished?.Invoke(sender, e); };
                zip.Extracting += (object sender, ProgressEventArgs e) => { Extracting?.Invoke(sender, e); };
                zip.FileExists += (object sender, FileOverwriteEventArgs e) => { FileExists?.Invoke(sender, e); };
                zip.Compressing += (object sender, ProgressEventArgs e) => { Compressing?.Invoke(sender, e); };
                zip.CompressionFinished += (object sender, EventArgs e) => { CompressionFinished?.Invoke(sender, e); };
            }
        }

        public void CompressDirectory(string folder, string fullPath)
        {
            foreach (var zip in zips)
            {
                // Any exception moves on to the next wrapper. If every wrapper throws, the method
                // still returns and no exception reaches the caller.
                try
                {
                    zip.CompressDirectory(folder, fullPath);
                    break;
                }
                catch { continue; }
            }
        }

        public void ExtractArchive(string folder)
        {
            foreach (var zip in zips)
            {
                // Same fallback as CompressDirectory: the first wrapper that returns normally ends
                // the loop.
                try
                {
                    zip.ExtractArchive(folder);
                    break;
                }
                catch { continue; }
            }
        }

        /// <summary>
        /// Disposes both wrappers, including any that was not used.
        /// </summary>
        public void Dispose()
        {
            foreach (var zip in zips)
            {
                zip.Dispose();
            }
        }
    }

    public class FastZipWrapper2 : IZipWrapper
    {
        public string FileName { get; private set; }

        public event EventHandler<EventArgs> ExtractionFinished;
        public event EventHandler<ProgressEventArgs> Extracting;
        public event EventHandler<FileOverwriteEventArgs> FileExists;
        public event EventHandler<ProgressEventArgs> Compressing;
        public event EventHandler<EventArgs> CompressionFinished;

        private SevenZipExtractor zip;
        private long total;
        private long done;
        private bool isCompressing;

        public FastZipWrapper2(string fileName)
        {
            FileName = fileName;
            zip = new SevenZipExtractor(fileName);
            zip.Extracting += (object sender, ProgressEventArgs e) => { Extracting?.Invoke(sender, e); };
            zip.FileExists += (object sender, FileOverwriteEventArgs e) => { FileExists?.Invoke(sender, e); };
            zip.ExtractionFinished += (object sender, EventArgs e) => { ExtractionFinished?.Invoke(sender, e); };
        }

        public void ExtractArchive(string folder)
        {
            try
            {
                zip.ExtractArchive(folder);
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
        }

        public void Dispose()
        {
        }
    }
}
