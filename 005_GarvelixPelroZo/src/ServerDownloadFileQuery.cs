using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// A server query whose reply is written to a temporary file rather than kept in memory,
    /// reporting its progress as it goes. The caller then moves the file into place with
    /// CommitFile or drops it with DeleteFile.
    /// </summary>
    internal class ServerDownloadFileQuery : ServerQuery
    {
        public ServerDownloadFileQuery(string url)
            : this(url, null)
        {
        }

        public ServerDownloadFileQuery(string url, string expectedMimeType)
            : base(url, expectedMimeType)
        {
        }

        public IProgress<ServerDownloadProgressEventArgs> DownloadProgress { get; set; }

        /// <summary>
        /// The downloaded file; null until the reply has started to arrive.
        /// </summary>
        public string TempFile { get; private set; }

        protected override async Task<byte[]> ReadContentAsync(HttpContent content)
        {
            TempFile = Path.GetTempFileName();
            int totalBytes = (int)(content.Headers.ContentLength ?? 0);
            int bytesDownloaded = 0;
            byte[] buffer = new byte[65536];
            try
            {
                using (Stream input = await content.ReadAsStreamAsync())
                using (FileStream output = File.Create(TempFile))
                {
                    int read;
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length, CancellationToken)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read, CancellationToken);
                        bytesDownloaded += read;
                        if (DownloadProgress != null)
                        {
                            DownloadProgress.Report(new ServerDownloadProgressEventArgs(this, bytesDownloaded, totalBytes));
                        }
                    }
                }
            }
            catch
            {
                DeleteFile();
                throw;
            }
            return null;
        }

        /// <summary>
        /// Moves the downloaded file to path, replacing any file there.
        /// </summary>
        public void CommitFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(TempFile, path);
            TempFile = null;
        }

        public void DeleteFile()
        {
            if (TempFile != null && File.Exists(TempFile))
            {
                File.Delete(TempFile);
            }
            TempFile = null;
        }
    }
}
