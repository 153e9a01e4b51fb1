using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// One request to a server: a POST of UploadBytes when they are set, otherwise a GET. It goes
    /// through the HttpClient that InternetConnectivity sets up (proxy and user agent), or, with no
    /// connectivity given, a plain client with Proxy.
    /// </summary>
    internal class ServerQuery
    {
        private string url;
        private string expectedMimeType;
        private HttpClient httpClient;

        public ServerQuery(string url, string expectedMimeType)
        {
            this.url = url;
            this.expectedMimeType = expectedMimeType;
        }

        public string Url
        {
            get { return url; }
        }

        /// <summary>
        /// Anything the caller wants back with the result.
        /// </summary>
        public object Data { get; set; }

        public byte[] UploadBytes { get; set; }

        /// <summary>
        /// The type of UploadBytes; application/octet-stream when not set.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Used only when the query runs without an InternetConnectivity.
        /// </summary>
        public WebProxy Proxy { get; set; }

        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Returns the reply when the server answers with success. A reply with another status
        /// throws HttpStatusCodeException, one that marks the device's data token invalid throws
        /// DataTokenInvalidException, and a failure to reach the server throws as HttpClient does.
        /// The two flags are for platforms that run transfers apart from the app (in the background
        /// or as a file); on Android the query runs the same way in every case.
        /// </summary>
        public async Task<ServerQueryFinishedEventArgs> ExecuteAsync(InternetConnectivity connectivity, bool runInBackground = false, bool downloadAsFileOnIPhone = false)
        {
            if (connectivity != null)
            {
                connectivity.CreateOrUpdateHttpClient(ref httpClient);
            }
            else if (httpClient == null)
            {
                httpClient = Proxy != null ? new HttpClient(new HttpClientHandler { Proxy = Proxy }) : new HttpClient();
            }

            HttpRequestMessage request = new HttpRequestMessage(UploadBytes != null ? HttpMethod.Post : HttpMethod.Get, url);
            if (expectedMimeType != null)
            {
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(expectedMimeType));
            }
            if (UploadBytes != null)
            {
                request.Content = new ByteArrayContent(UploadBytes);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(ContentType ?? "application/octet-stream");
            }

            using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, CancellationToken))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpStatusCodeException(response.StatusCode, response.ReasonPhrase);
                }

                ServerQueryHeaders headers = new ServerQueryHeaders(response);
                // Only the exact text "true" marks the data invalid, as for DownloadDataJob.
                if (headers["X-PelroZo-DataInvalid"] == "true")
                {
                    throw new DataTokenInvalidException(headers["X-PelroZo-DataInvalidMessage"]);
                }

                byte[] downloadedBytes = await ReadContentAsync(response.Content);
                return new ServerQueryFinishedEventArgs(null, downloadedBytes, headers);
            }
        }

        protected virtual async Task<byte[]> ReadContentAsync(HttpContent content)
        {
            return await content.ReadAsByteArrayAsync();
        }
    }
}
