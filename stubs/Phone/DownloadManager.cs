// Stand-in for Plugin.DownloadManager (not served on NuGet here): downloads over HTTP, for real, to
// the path that PathNameForDownloadedFile gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PENDING,
        RUNNING,
        PAUSED,
        COMPLETED,
        CANCELED,
        FAILED
    }

    /// <summary>
    /// The plugin's IDownloadFile also raises PropertyChanged on status and progress; this stub has
    /// no change events, so status and bytes can only be polled.
    /// </summary>
    public interface IDownloadFile
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
        float TotalBytesExpected { get; }
        float TotalBytesWritten { get; }
    }
}

namespace Plugin.DownloadManager
{
    public class DownloadFileImplementation : IDownloadFile
    {
        public DownloadFileImplementation(string url)
        {
            Url = url;
        }

        public string Url { get; }
        public DownloadFileStatus Status { get; set; } = DownloadFileStatus.INITIALIZED;
        public float TotalBytesExpected { get; set; }
        public float TotalBytesWritten { get; set; }
        public CancellationTokenSource Cancel { get; } = new CancellationTokenSource();
    }

    public class DownloadManagerImplementation
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly List<DownloadFileImplementation> queue = new List<DownloadFileImplementation>();

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFileImplementation(url);
        }

        public void Start(IDownloadFile i, bool autoDeleteInvalidFile = false)
        {
            var file = (DownloadFileImplementation)i;
            lock (queue)
            {
                queue.Add(file);
            }
            file.Status = DownloadFileStatus.PENDING;
            // Fetches the file itself with HttpClient on a thread-pool task, where the plugin on
            // Android hands it to the system download service.
            Task.Run(() => Download(file, autoDeleteInvalidFile));
        }

        private async Task Download(DownloadFileImplementation file, bool autoDeleteInvalidFile)
        {
            var path = PathNameForDownloadedFile(file);
            try
            {
                using (var response = await client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, file.Cancel.Token))
                {
                    response.EnsureSuccessStatusCode();
                    file.TotalBytesExpected = response.Content.Headers.ContentLength ?? 0;
                    file.Status = DownloadFileStatus.RUNNING;
                    using (var input = await response.Content.ReadAsStreamAsync(file.Cancel.Token))
                    using (var output = File.Create(path))
                    {
                        var buffer = new byte[16384];
                        int read;
                        while ((read = await input.ReadAsync(buffer, file.Cancel.Token)) > 0)
                        {
                            await output.WriteAsync(buffer.AsMemory(0, read), file.Cancel.Token);
                            file.TotalBytesWritten += read;
                        }
                    }
                }
                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception)
            {
                file.Status = file.Cancel.IsCancellationRequested ? DownloadFileStatus.CANCELED : DownloadFileStatus.FAILED;
                if (autoDeleteInvalidFile && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            finally
            {
                lock (queue)
                {
                    queue.Remove(file);
                }
            }
        }

        public void AbortAll()
        {
            lock (queue)
            {
                queue.ForEach(file => file.Cancel.Cancel());
            }
        }
    }

    public static class CrossDownloadManager
    {
        public static DownloadManagerImplementation Current { get; } = new DownloadManagerImplementation();
    }
}
