// Stand-in for NortaRix.FileDownloader's HttpFileDownloader: HTTP download to a local file that resumes with Range.
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix.FileDownloader
{
    public class HttpFileDownloader : BaseFileDownloader
    {
        private static readonly HttpClient client = new HttpClient();

        public HttpFileDownloader(string uri, string localPath) : base(uri, localPath)
        {
        }

        /// <summary>
        /// The bytes on disk count only while their .resumetask marker is beside them. The file is held open from the start, so
        /// a run stopped by Pause has let go of it before another writes.
        /// </summary>
        protected override async Task DownloadAsync(CancellationToken token)
        {
            var markerPath = LocalPath + ".resumetask";
            var marker = ResumeTaskMarker.ReadFrom(markerPath);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LocalPath)));
            using (var output = new FileStream(LocalPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                long done = marker != null ? output.Length : 0;
                if (marker == null || done != marker.ContentLength)
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, Uri);
                    if (done > 0)
                    {
                        request.Headers.Range = new RangeHeaderValue(done, null);
                    }
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        response.EnsureSuccessStatusCode();
                        if (response.StatusCode != HttpStatusCode.PartialContent)
                        {
                            done = 0;
                        }
                        output.SetLength(done);
                        output.Position = done;
                        long total = response.Content.Headers.ContentLength is long length ? done + length : -1;
                        new ResumeTaskMarker { ContentLength = total }.SaveTo(markerPath);
                        using (var input = await response.Content.ReadAsStreamAsync(token))
                        {
                            var buffer = new byte[81920];
                            int read;
                            while ((read = await input.ReadAsync(buffer, token)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, read, token);
                                done += read;
                                Report(done, total);
                            }
                        }
                    }
                }
            }
            File.Delete(markerPath);
        }
    }
}
