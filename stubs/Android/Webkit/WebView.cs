// Part of the stand-in for the Android platform (Mono.Android): Android.Webkit.WebView. The stand-in
// has no web engine: it shows the text of a page (given as data, read from a file: URL or fetched off the
// UI thread from an http(s) URL) in reading order, each block element and table row on lines of its own,
// and hands a tap on a link's text to the WebViewClient as Android does. Styles, images and scripts are
// left out. Each load tells the WebViewClient that the page started and finished, as Android does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Print;
using Android.Views;

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		const int TouchSlop = 8;
		const float FontSize = 16, Margin = 8;

		static readonly Regex Hidden = new Regex(@"<!--.*?-->|<![^>]*>|<(script|style|head|title|noscript)\b.*?</\1\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		static readonly Regex Token = new Regex(@"<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|[^<]+|<", RegexOptions.Singleline);
		static readonly Regex Link = new Regex(@"\bhref\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>'""]+))|\blocation(?:\.href)?\s*=\s*(?:'((?:[^'\\]|\\.)*)'|""((?:[^""\\]|\\.)*)"")", RegexOptions.IgnoreCase);
		static readonly HashSet<string> VoidTags = new HashSet<string> { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };
		static readonly HashSet<string> BlockTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"address", "article", "blockquote", "body", "br", "caption", "center", "dd", "div", "dl", "dt", "fieldset", "footer", "form",
			"h1", "h2", "h3", "h4", "h5", "h6", "header", "hr", "html", "legend", "li", "nav", "ol", "p", "pre", "section", "table",
			"tbody", "tfoot", "thead", "tr", "ul",
		};

		/// <summary>A word of the page: its text, the link it belongs to, and where it was laid out.</summary>
		sealed class Word
		{
			internal string Text, Link;
			internal bool SpaceBefore, CellStart;
			internal float X, Y, Width;
		}

		WebViewClient webViewClient;
		WebSettings settings = new WebSettings();
		string url;
		List<List<Word>> blocks = new List<List<Word>>();
		int laidOutWidth = -1;
		float contentHeight, downY, lastY;
		bool dragging;

		public WebView(Context context) : base(context)
		{
		}

		public WebSettings Settings
		{
			get { return settings; }
		}

		/// <summary>The text of the shown page's &lt;title&gt;, empty when it has none.</summary>
		public string Title { get; private set; }

		public void SetWebViewClient(WebViewClient client)
		{
			webViewClient = client;
		}

		public void SetWebChromeClient(WebChromeClient client)
		{
		}

		public void LoadUrl(string url)
		{
			string html = null;
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					html = File.ReadAllText(new Uri(url).LocalPath);
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is UriFormatException)
				{
				}
			}
			else if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
			{
				this.url = url;
				ThreadPool.QueueUserWorkItem(_ =>
				{
					string page = null;
					try
					{
						using (WebClient client = new WebClient())
							page = client.DownloadString(url);
					}
					catch (WebException)
					{
					}
					Post(() => { if (this.url == url) Load(url, page); });
				});
				return;
			}
			Load(url, html);
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Load(baseUrl ?? "about:blank", data);
		}

		public void Reload()
		{
			if (url != null)
				Post(() => Finish(url));
		}

		/// <summary>No script runs; the callback, if any, gets no value.</summary>
		public void EvaluateJavascript(string script, IValueCallback resultCallback)
		{
		}

		public PrintDocumentAdapter CreatePrintDocumentAdapter()
		{
			return new PrintDocumentAdapter();
		}

		public PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName)
		{
			return new PrintDocumentAdapter();
		}

		void Load(string url, string html)
		{
			this.url = url;
			Title = WebUtility.HtmlDecode(Regex.Match(html ?? string.Empty, @"<title\b[^>]*>(.*?)</title\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value.Trim());
			blocks = Parse(html ?? string.Empty);
			laidOutWidth = -1;
			ScrollY = 0;
			Invalidate();
			Post(() => Finish(url));
		}

		void Finish(string url)
		{
			if (webViewClient == null || this.url != url)
				return;
			webViewClient.OnPageStarted(this, url, null);
			webViewClient.OnPageFinished(this, url);
		}

		/// <summary>The page's words in blocks: a block element or a table row starts a new block. A word
		/// inside an element with an href, or an onclick that sets the location, belongs to that link.</summary>
		static List<List<Word>> Parse(string html)
		{
			var result = new List<List<Word>>();
			var block = new List<Word>();
			var open = new List<KeyValuePair<string, string>>();
			bool cellStart = false, space = false;
			for (Match m = Token.Match(Hidden.Replace(html, " ")); m.Success; m = m.NextMatch())
			{
				string tag = m.Groups[2].Value.ToLowerInvariant();
				string link = open.Count > 0 ? open[open.Count - 1].Value : null;
				if (tag.Length == 0)
				{
					// A browser also reads a character reference without its semicolon ("&#8211").
					string text = Regex.Replace(Regex.Replace(m.Value, @"\s+", " "), @"&#(x[0-9a-fA-F]+|[0-9]+)(?![0-9a-fA-F;])", "&#$1;");
					string[] parts = WebUtility.HtmlDecode(text).Split(' ');
					for (int i = 0; i < parts.Length; i++)
						if (!string.IsNullOrWhiteSpace(parts[i]))
						{
							block.Add(new Word { Text = parts[i], Link = link, SpaceBefore = i > 0 || space, CellStart = cellStart });
							cellStart = false;
							space = false;
						}
					// White space before a tag still parts the next text's first word from the last word.
					space |= text.EndsWith(" ");
					continue;
				}
				if (BlockTags.Contains(tag))
				{
					if (block.Count > 0)
						result.Add(block);
					block = new List<Word>();
					cellStart = false;
				}
				else if (tag == "td" || tag == "th")
					cellStart = block.Count > 0;
				if (m.Groups[1].Value.Length > 0)
				{
					int index = open.FindLastIndex(e => e.Key == tag);
					if (index >= 0)
						open.RemoveRange(index, open.Count - index);
				}
				else if (!VoidTags.Contains(tag) && !m.Groups[3].Value.EndsWith("/"))
				{
					Match target = Link.Match(WebUtility.HtmlDecode(m.Groups[3].Value));
					if (target.Success)
						link = Regex.Replace(target.Groups[1].Value + target.Groups[2].Value + target.Groups[3].Value + target.Groups[4].Value + target.Groups[5].Value, @"\\(.)", "$1");
					open.Add(new KeyValuePair<string, string>(tag, link));
				}
			}
			if (block.Count > 0)
				result.Add(block);
			return result;
		}

		Paint CreatePaint()
		{
			return new Paint(PaintFlags.AntiAlias) { Color = Color.Black, TextSize = FontSize };
		}

		float LineHeight
		{
			get { return (float)Math.Ceiling(FontSize * 1.3f); }
		}

		/// <summary>Places the words in lines as wide as the view.</summary>
		void LayOutWords()
		{
			laidOutWidth = Width;
			float y = Margin;
			using (Paint paint = CreatePaint())
			{
				float space = paint.MeasureText(" "), cellGap = FontSize * 2;
				foreach (List<Word> block in blocks)
				{
					float x = Margin;
					foreach (Word word in block)
					{
						word.Width = paint.MeasureText(word.Text);
						float gap = x == Margin ? 0 : word.CellStart ? cellGap : word.SpaceBefore ? space : 0;
						if (x > Margin && x + gap + word.Width > Width - Margin)
						{
							x = Margin;
							gap = 0;
							y += LineHeight;
						}
						word.X = x + gap;
						word.Y = y;
						x = word.X + word.Width;
					}
					y += LineHeight;
				}
			}
			contentHeight = y + Margin;
		}

		protected override void OnDraw(Canvas canvas)
		{
			if (laidOutWidth != Width)
				LayOutWords();
			int save = canvas.Save();
			canvas.Translate(0, -ScrollY);
			using (Paint paint = CreatePaint())
			using (Paint linkPaint = CreatePaint())
			{
				linkPaint.Color = Color.Argb(255, 0, 0, 238);
				foreach (List<Word> block in blocks)
					foreach (Word word in block)
					{
						if (word.Y + LineHeight < ScrollY || word.Y > ScrollY + Height)
							continue;
						float baseline = word.Y + FontSize;
						canvas.DrawText(word.Text, word.X, baseline, word.Link != null ? linkPaint : paint);
						if (word.Link != null)
							canvas.DrawLine(word.X, baseline + 2, word.X + word.Width, baseline + 2, linkPaint);
					}
			}
			canvas.RestoreToCount(save);
		}

		/// <summary>A drag scrolls the page; a tap on a link's text goes to the WebViewClient, and the
		/// link is loaded unless the client takes it, as Android does.</summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					downY = lastY = e.GetY();
					dragging = false;
					break;
				case MotionEventActions.Move:
					if (!dragging && Math.Abs(e.GetY() - downY) > TouchSlop)
						dragging = true;
					if (dragging)
					{
						ScrollTo(0, (int)Math.Max(0, Math.Min(contentHeight - Height, ScrollY + lastY - e.GetY())));
						lastY = e.GetY();
					}
					break;
				case MotionEventActions.Up:
					if (!dragging)
					{
						string link = LinkAt(e.GetX(), e.GetY() + ScrollY);
						if (link != null && (webViewClient == null || !webViewClient.ShouldOverrideUrlLoading(this, link)))
							LoadUrl(link);
					}
					break;
			}
			return true;
		}

		string LinkAt(float x, float y)
		{
			foreach (List<Word> block in blocks)
				foreach (Word word in block)
					if (word.Link != null && x >= word.X && x < word.X + word.Width && y >= word.Y && y < word.Y + LineHeight)
						return word.Link;
			return null;
		}
	}

	public sealed class WebSettings : Java.Lang.Object
	{
		internal WebSettings()
		{
			TextZoom = 100;
		}

		public bool JavaScriptEnabled { get; set; }
		public bool BuiltInZoomControls { get; set; }
		public int TextZoom { get; set; }
	}

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
		{
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}

		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
		{
			return null;
		}
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			return false;
		}

		public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result)
		{
			return false;
		}
	}

	/// <summary>The answer a page waits for after an alert or confirm; none is ever asked here.</summary>
	public sealed class JsResult : Java.Lang.Object
	{
		JsResult()
		{
		}

		public void Confirm()
		{
		}

		public void Cancel()
		{
		}
	}

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, Stream data)
		{
		}
	}
}
