// Local replacement for the program's server (InternetConnectivity.ServerAddress): a small HTTP
// server on 127.0.0.1 that answers the endpoints the program calls, in the layouts its client
// classes write and read, computing each answer from a data folder and the request. Its login
// always refuses. Start: mono Server.exe <port> <data folder> (see README, "Local server").
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Garvelix.PelroZo.Server
{
	/// <summary>
	/// One request as the handlers see it: the path after /core/ (or the legacy page path), the
	/// query, the body and the response to fill.
	/// </summary>
	class Request
	{
		public string Api;
		public NameValueCollection Query;
		public byte[] Body;
		public string UserAgent;
		public string Host;
		public HttpListenerResponse Response;

		public Dictionary<string, object> Json()
		{
			return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(Body));
		}

		public void Reply(byte[] data, string contentType, int status = 200)
		{
			Response.StatusCode = status;
			Response.ContentType = contentType;
			Response.ContentLength64 = data.Length;
			Response.OutputStream.Write(data, 0, data.Length);
		}

		public void Reply(string text, string contentType = "text/plain", int status = 200)
		{
			Reply(Encoding.UTF8.GetBytes(text), contentType + "; charset=utf-8", status);
		}

		public void ReplyFile(string path, string contentType)
		{
			if (!File.Exists(path))
				Reply("Not found: " + Path.GetFileName(path), "text/plain", 404);
			else
				Reply(File.ReadAllBytes(path), contentType);
		}
	}

	static class Program
	{
		public static string DataFolder;

		/// <summary>
		/// The message the program shows when its device login is refused.
		/// </summary>
		public const string LoginRefused = "This is a local replacement of the server: it does not log devices in, so no licence can be had from it.";

		static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: mono Server.exe <port> <data folder>");
				return 2;
			}
			DataFolder = Path.GetFullPath(args[1]);

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Listening on http://127.0.0.1:" + port + "/ serving " + DataFolder);

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		static void Handle(HttpListenerContext context)
		{
			Request request = new Request
			{
				Query = context.Request.QueryString,
				UserAgent = context.Request.UserAgent,
				Host = context.Request.Url.Authority,
				Response = context.Response,
			};
			try
			{
				using (MemoryStream body = new MemoryStream())
				{
					context.Request.InputStream.CopyTo(body);
					request.Body = body.ToArray();
				}
				// Names in paths are escaped by WebUtility.UrlEncode, which writes a space as "+".
				string path = context.Request.RawUrl.Split('?')[0];
				path = Uri.UnescapeDataString(path.Replace("+", "%20"));
				Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
				if (path.StartsWith("/core/", StringComparison.OrdinalIgnoreCase))
				{
					request.Api = path.Substring(6);
					Route(request);
				}
				else
				{
					request.Api = path;
					Legacy.Handle(request);
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				try
				{
					request.Reply(ex.Message, "text/plain", 500);
				}
				catch
				{
				}
			}
			finally
			{
				context.Response.Close();
			}
		}

		static void Route(Request request)
		{
			string api = request.Api;
			string head = api.IndexOf('/') == -1 ? api : api.Substring(0, api.IndexOf('/'));
			switch (head)
			{
				case "Login":
					Pages.Login(request);
					break;
				case "Chart":
					Charts.Handle(request);
					break;
				case "Bulletin":
					Bulletins.Handle(request);
					break;
				case "Cloud":
					Cloud.Handle(request);
					break;
				case "Plate":
					Plates.Handle(request);
					break;
				case "Gfs":
					Briefing.ModelData(request);
					break;
				case "CompositeWeather":
					Composite.Images(request, false);
					break;
				case "Rainfall":
					Composite.Images(request, true);
					break;
				case "AirfieldFeedback":
					Briefing.FeedbackForAirfield(request);
					break;
				default:
					Pages.Handle(request, head);
					break;
			}
		}

		public static string Data(params string[] parts)
		{
			string path = DataFolder;
			foreach (string part in parts)
				path = Path.Combine(path, part);
			return path;
		}

		/// <summary>
		/// A name from the request, kept to one file of its folder.
		/// </summary>
		public static string SafeName(string name)
		{
			if (string.IsNullOrEmpty(name) || name != Path.GetFileName(name) || name == "." || name == "..")
				throw new ArgumentException("Bad file name: " + name);
			return name;
		}
	}
}
