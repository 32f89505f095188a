/*
 * Extends log4net's rolling file appender with cleanup. When options are activated, each .txt file
 * in the log file's folder whose last write time is older than OutDateDays days is deleted.
 */
using log4net.Appender;
using log4net.Core;
using System;
using System.IO;

namespace PriviRel.Core.Helper
{
    public class NortaRixRollingFileAppender : RollingFileAppender
    {
        /// <summary>
        /// log4net sets this from a matching parameter in the appender's configuration.
        /// </summary>
        public int OutDateDays { get; set; }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            // This runs after the base call, so File already holds the resolved log path.
            var files = Helper.Utils.FindFilesByTypes(Path.GetDirectoryName(File), ".txt");
            foreach (var item in files)
            {
                DeleteLogFiles(item);
            }
        }

        /// <summary>
        /// Errors are ignored for each file, so one locked file does not stop the cleanup of the
        /// rest.
        /// </summary>
        private void DeleteLogFiles(string file)
        {
            try
            {
                var day = OutDateDays;
                if (string.IsNullOrWhiteSpace(file))
                {
                    return;
                }
                if (!System.IO.File.Exists(file))
                {
                    return;
                }
                var fileInfo = new FileInfo(file);
                // For example, with OutDateDays = 7, a file last written 8 days ago is deleted and
                // one written 6 days ago is kept.
                if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-day))
                {
                    System.IO.File.Delete(file);
                }
            }
            catch { }
        }
    }
}
