/*
 * Disposable archive wrapper bound to one file name. ExtractArchive and CompressDirectory report
 * progress through events. FileExists lets a handler decide about overwrites during extraction.
 */
using System;
using VZUtils.IO.SevenZip;

namespace PriviRel.Core.Helper
{
    public interface IZipWrapper:IDisposable
    {
        string FileName { get; }

        event EventHandler<EventArgs> ExtractionFinished;
        event EventHandler<ProgressEventArgs> Extracting;
        event EventHandler<FileOverwriteEventArgs> FileExists;

        event EventHandler<ProgressEventArgs> Compressing;
        event EventHandler<EventArgs> CompressionFinished;


        void ExtractArchive(string folder);
        void CompressDirectory(string folder, string fullPath);
    }
}
