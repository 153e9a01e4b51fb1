/*
 * Helpers for building HTML reports. CreateHtmlDocument wraps an HtmlParts body in a full page,
 * inlining stylesheets read from embedded assembly resources and optionally adding trial overlays.
 * The other methods produce encoded text, CSS fragments, PNG data URIs and multi-column layouts
 * whose rows come from caller callbacks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
	static class HtmlOutput
	{
		public static string CreateHtmlDocument(HtmlParts html, bool trialWatermark)
		{
			// Same page, without the trial fade.
			return CreateHtmlDocument(html, trialWatermark, false);
		}

		public static string CreateHtmlDocument(HtmlParts html, bool trialWatermark, bool trialFade)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("<!DOCTYPE html>");
				sb.AppendLine("<html>");
				sb.AppendLine("<head>");
				sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
				sb.AppendLine("<title>" + HtmlEncode(html.Title) + "</title>");

				// Each stylesheet name is appended to a fixed resource prefix and its text is
				// inlined, so the page needs no external files.
				foreach (string resName in html.EmbeddedStylesheets)
				{
					sb.AppendLine("<style>");
					using (Stream s = typeof(HtmlOutput).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources." + resName))
					using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
					{
						sb.AppendLine(sr.ReadToEnd());
					}
					sb.AppendLine("</style>");
				}

				sb.AppendLine(html.HeaderPart);
				sb.AppendLine("</head>");

				// position:relative on the body gives the absolutely positioned watermark div its
				// reference box.
				sb.Append("<body style='position:relative;");

				if (html.NoBorder)
				{
					sb.Append(" border: 0px; margin: 0px;");
				}

				if (!html.BackgroundColor.IsEmpty)
				{
					sb.Append(" background: " + ColorUtility.GetHtmlColor(html.BackgroundColor) + ";");
				}

				sb.Append("' ");

				if (html.BodyOnLoad != null)
				{
					sb.Append("onload='" + html.BodyOnLoad + "'");
				}

				sb.AppendLine(">");

				sb.Append("<div id=\"bodyContent\"");
				sb.Append(" style=\"font-size: 10.5pt\"");
				sb.Append(">");

				// With trialFade the body is wrapped in a trialcontainer div and followed by a
				// notice whose text includes a distance of 50, formatted in the user's units.
				if (trialFade)
					sb.AppendLine("<div class=\"trialcontainer\">");
				sb.AppendLine(html.BodyPart);
				if (trialFade)
				{
					sb.AppendLine("</div>");
					sb.AppendLine("<div class=\"trialmessage\">" + HtmlEncode(string.Format(LanguageStrings.NoticeTrialBriefingFade, FormattingOptions.Default.FormatDistance(50))) + "</div>");
				}

				if (trialWatermark)
					sb.AppendLine("<div style='position:absolute; top: 0px; left: 0px; right: 0px; font-size:96pt; text-align: center; color: black; opacity: 0.3'>Trial Version</div>");
				sb.AppendLine("</div>");
				sb.AppendLine("</body>");
				sb.AppendLine("</html>");

				return sb.ToString();
			}
			catch (OutOfMemoryException)
			{
				// Building a very large page can run out of memory; a short fixed page is returned
				// instead, so the caller still has something to show.
				return "<html><body>Not enough memory. Close other apps that might be running, then restart SkyDemon.</body></html>";
			}
		}

		public static string HtmlEncode(string s)
		{
			return System.Web.HttpUtility.HtmlEncode(s);
		}

		public static string GetStandardPadding(float multiplier)
		{
			// Invariant culture keeps a dot as the decimal sign in CSS; for example 1.5f gives
			// "1.5mm".
			return multiplier.ToString("f1", CultureInfo.InvariantCulture) + "mm";
		}

		public static string GetMultiColumnStyle(string columnWidth, string columnRule)
		{
			// Each property is repeated with the -webkit- and -moz- prefixes, so browsers that
			// only know a prefixed form still lay out columns.
			return
				"-webkit-column-width: " + columnWidth + "; " +
				"-moz-column-width: " + columnWidth + "; " +
				"column-width: " + columnWidth + "; " +
				"-webkit-column-rule: " + columnRule + "; " +
				"-moz-column-rule: " + columnRule + "; " +
				"column-rule: " + columnRule + "; "
				;
		}

		/// <summary>
		/// Encodes the image as PNG inside a data URI that can be used directly as an img src; a
		/// null image gives an empty string.
		/// </summary>
		public static string GenerateEmbeddedImageSource(System.Drawing.Image image)
		{
			if (image == null)
			{
				return string.Empty;
			}

			byte[] data;

			using (MemoryStream ms = new MemoryStream())
			{
				image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
				data = ms.ToArray();
			}

			return "data:image/png;base64," + Convert.ToBase64String(data);
		}

		public delegate int DynamicColumnContentCallback();
		public delegate void DynamicColumnHeaderFooterCallback();

		/// <summary>
		/// Splits totalEntries over the columns, recomputing each column's quota from what remains.
		/// With 10 entries and 3 columns the quotas are 10/3=3, then 7/2=3, then 4/1=4. rowCallback
		/// writes output and returns how many entries it used, or -1 to end all rows. A return
		/// above 1 can overshoot the quota. The start and finish callbacks still run for every
		/// column, so later columns may be empty.
		/// </summary>
		public static void CreateDynamicColumnFlex(StringBuilder html, int columns, int totalEntries, DynamicColumnHeaderFooterCallback startColumnCallback, DynamicColumnHeaderFooterCallback finishColumnCallback, DynamicColumnContentCallback rowCallback, string openColumn = "<div style=\"flex-grow: 1\">", string closeColumn = "</div>")
		{
			int entryIndex = 0;

			for (int columnIndex = 0; columnIndex < columns; columnIndex++)
			{
				html.AppendLine(openColumn);

				startColumnCallback();

				int maxEntriesInColumn = (totalEntries - entryIndex) / (columns - columnIndex);
				int entriesInColumn = 0;

				while (entryIndex < totalEntries && entriesInColumn < maxEntriesInColumn)
				{
					int rowsTaken = rowCallback();
					if (rowsTaken == -1)
					{
						// End 'em all.
						entryIndex = totalEntries;
						break;
					}

					entriesInColumn += rowsTaken;
					entryIndex += rowsTaken;
				}

				finishColumnCallback();

				html.AppendLine(closeColumn);
			}
		}

		/// <summary>
		/// As CreateDynamicColumnFlex, for a caller that has opened a table: the columns are the
		/// cells of one row, each an equal share of the width.
		/// </summary>
		public static void CreateDynamicColumnTable(StringBuilder html, int columns, int totalEntries, DynamicColumnHeaderFooterCallback startColumnCallback, DynamicColumnHeaderFooterCallback finishColumnCallback, DynamicColumnContentCallback rowCallback)
		{
			html.AppendLine("<tr>");
			CreateDynamicColumnFlex(html, columns, totalEntries, startColumnCallback, finishColumnCallback, rowCallback,
				"<td valign=\"top\" width=\"" + (100 / columns).ToString(CultureInfo.InvariantCulture) + "%\">", "</td>");
			html.AppendLine("</tr>");
		}

		/// <summary>
		/// Adds &lt;wbr /&gt; after each slash that has a letter or digit on both sides, so text
		/// can wrap there; "RWY09/27" becomes "RWY09/&lt;wbr /&gt;27".
		/// </summary>
		public static string InsertWordBreaks(string s)
		{
			for (int i = s.IndexOf('/', 0); i != -1; i = s.IndexOf('/', i + 1))
			{
				if (i > 0 && i < s.Length - 1 && char.IsLetterOrDigit(s, i - 1) && char.IsLetterOrDigit(s, i + 1))
				{
					s = s.Substring(0, i + 1) + "<wbr />" + s.Substring(i + 1);
					// Moves past the seven inserted characters; the loop's IndexOf then starts one
					// further on.
					i += 7;
				}
			}

			return s;
		}
	}
}
