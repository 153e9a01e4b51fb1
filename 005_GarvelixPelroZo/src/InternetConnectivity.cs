/*
 * Holds the settings shared by server requests. It builds API URLs from environment-overridable
 * host and scheme values. It also builds a user agent naming the product, version, device and,
 * once signed in, the sign-in token. HttpClient and WebClient objects are created or adjusted to
 * use the configured proxy and that user agent. Static helpers compress and decompress raw deflate
 * data.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Collections.Generic;
using System.IO.Compression;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo
{
	class InternetConnectivity
	{
		public static string UrlEncode(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public InternetConnectivity(
			string productName, string version, LicensingService licensing,
			InternetConnectionMonitor connectionMonitor = null
			)
		{
			this.productName = productName;
			this.version = version;
			this.licensing = licensing;
			this.connectionMonitor = connectionMonitor;
		}

        public ProxyServerOptions ProxyServerOptions
        {
            get { return proxyServerOptions; }
            set { proxyServerOptions = value; }
        }

        public InternetConnectionMonitor ConnectionMonitor
        {
            get { return this.connectionMonitor; }
        }

        public string ProductName => productName;

        public string Version => version;

        public LicensingService Licensing => licensing;

		public static string GetUrlForApi(string api)
		{
			return ServerScheme + "://" + ServerAddress + "/core/" + api;
		}

		// The environment variables PELROZO_SERVER (host[:port]) and PELROZO_SERVER_SCHEME point the program at another server, such as the local replacement in stubs/Server.
		public static string ServerAddress => Environment.GetEnvironmentVariable("PELROZO_SERVER") ?? "api.flightservice.example";

		public static string ServerScheme => Environment.GetEnvironmentVariable("PELROZO_SERVER_SCHEME") ?? "https";

		/// <summary>
		/// With a proxy configured, the caller's client is always replaced by a new one that uses
		/// the proxy and keeps the default timeout. Without a proxy, an existing client is reused,
		/// and only a newly created one gets an infinite timeout. The user agent is replaced on
		/// every call, so a client refreshed after sign-in carries the new token. The lock is
		/// static, so it serializes this work across all instances.
		/// </summary>
		public void CreateOrUpdateHttpClient(ref HttpClient httpClient)
		{
			lock (sync)
			{
				WebProxy proxy = ProxyServerOptions != null ? ProxyServerOptions.GetProxy() : null;

				if (proxy != null)
				{
					// We've got proxy options - make a new client with the proxy in place
					httpClient = new HttpClient(new HttpClientHandler { Proxy = proxy });
				}

				if (httpClient == null)
				{
					// No proxy options in place and no existing client in use - create a new one without proxy
					httpClient = new HttpClient();
					httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
				}

				// In any case, set the user agent and other options
				httpClient.DefaultRequestHeaders.UserAgent.Clear();
				httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(GetUserAgent());
			}
		}

		/// <summary>
		/// A web client for DownloadDataJob, with this connection's proxy and user agent.
		/// </summary>
		public WebClient CreateWebClient(int timeoutSeconds)
		{
			// The timeout is passed to the client's constructor; the proxy and user agent follow
			// the same rules as CreateOrUpdateHttpClient.
			WebClient webClient = new WebClientWithTimeout(timeoutSeconds);
			WebProxy proxy = ProxyServerOptions != null ? ProxyServerOptions.GetProxy() : null;
			if (proxy != null)
			{
				webClient.Proxy = proxy;
			}
			webClient.Headers[HttpRequestHeader.UserAgent] = GetUserAgent();
			return webClient;
		}

		/// <summary>
		/// Gives, for example, "Name (Version x; Device d)" before sign-in and "Name (Version x;
		/// Device d; Key token)" after; licensing must not be null.
		/// </summary>
		public string GetUserAgent()
		{
			string userAgent = productName + " (Version " + version + "; Device ";
			userAgent += StorageServices.Instance.UniqueDeviceIdentifier;
			if (licensing.DeviceLogin != null)
			{
				userAgent += "; Key " + licensing.DeviceLogin.AuthenticationToken.ToString();
			}
			userAgent += ")";
			return userAgent;
		}

		/// <summary>
		/// Produces raw deflate data with no zip or gzip header. The DeflateStream must be disposed
		/// before ToArray so that its final block is flushed into the output.
		/// </summary>
		public static byte[] CompressDataZipFormat(byte[] uncompressedData)
		{
			using (MemoryStream uncompressed = new MemoryStream(uncompressedData))
			{
				using (MemoryStream compressed = new MemoryStream())
				{
					using (DeflateStream compressedStream = new DeflateStream(compressed, CompressionMode.Compress))
					{
						uncompressed.CopyTo(compressedStream);
					}

					return compressed.ToArray();
				}
			}
		}

		/// <summary>
		/// The inverse of CompressDataZipFormat; the input must be raw deflate data, and other data
		/// makes the DeflateStream throw.
		/// </summary>
		public static byte[] UncompressDataZipFormat(byte[] compressedData)
		{
			using (MemoryStream compressed = new MemoryStream(compressedData))
			{
				using (MemoryStream uncompressed = new MemoryStream())
				{
					using (DeflateStream compresedStream = new DeflateStream(compressed, CompressionMode.Decompress))
					{
						compresedStream.CopyTo(uncompressed);
					}

					return uncompressed.ToArray();
				}
			}
		}

        private string productName;
		private string version;
		private LicensingService licensing;

		private static object sync = new object();
        private ProxyServerOptions proxyServerOptions;
        private InternetConnectionMonitor connectionMonitor;
	}
}
