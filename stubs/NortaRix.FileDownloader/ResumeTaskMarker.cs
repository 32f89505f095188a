// Stand-in for NortaRix.FileDownloader's ResumeTaskMarker: the <file>.resumetask note kept while a download is incomplete.
using System.IO;
using System.Text.Json;

namespace NortaRix.FileDownloader
{
    public class ResumeTaskMarker
    {
        public long ContentLength { get; set; }

        /// <summary>
        /// Null when the marker is missing or unreadable.
        /// </summary>
        public static ResumeTaskMarker ReadFrom(string path)
        {
            try
            {
                return JsonSerializer.Deserialize<ResumeTaskMarker>(File.ReadAllText(path));
            }
            catch
            {
                return null;
            }
        }

        internal void SaveTo(string path)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(this));
        }
    }
}
