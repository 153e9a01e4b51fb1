/*
 * Holds the pieces that CreateHtmlDocument assembles into a page: title, extra head markup, body
 * markup and page-level options. GenerateEmpty builds a styled placeholder page for a single
 * message.
 */
using System;
using System.Drawing;
using System.Text;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	class HtmlParts
	{
		public HtmlParts(string title, string headerPart, string bodyPart)
		{
			Title = title;
			HeaderPart = headerPart;
			BodyPart = bodyPart;
		}

		public string Title;
		public string HeaderPart;
		public string BodyPart;
		/// <summary>
		/// Resource names of the stylesheets to inline into the head; reports.css unless replaced.
		/// </summary>
		public string[] EmbeddedStylesheets = { "reports.css" };
		public Color BackgroundColor = Color.Empty;
		public string BodyOnLoad;
		public bool NoBorder;

		public static HtmlParts GenerateEmpty(string emptyText)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<div class=\"emptytext\">");
			// Encoding runs before the newline replacement, so the inserted <br /> tags stay
			// markup.
			sb.Append(HtmlOutput.HtmlEncode(emptyText).Replace("\r\n", "<br />"));
			sb.AppendLine("</div>");
			HtmlParts html = new HtmlParts(string.Empty, string.Empty, sb.ToString());
			html.EmbeddedStylesheets = new[] { "general.css" };
			html.BackgroundColor = ColorUtility.White;
			return html;
		}
	}
}
