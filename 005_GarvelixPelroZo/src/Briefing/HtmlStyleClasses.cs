/*
 * Renders a list of key, value and qualifier entries as nested divs for the report stylesheets,
 * with the strip laid out horizontally or vertically by CSS class. Callers add to Entries and then
 * call GenerateHtml; all three texts are HTML-encoded.
 */
using System.Collections.Generic;
using System.Text;

namespace Garvelix.PelroZo.Briefing
{
	class HtmlKeyValueStrip
	{
		public HtmlKeyValueStrip(HtmlKeyValueStripStyle style)
		{
			Style = style;
			Entries = new List<HtmlKeyValue>();
		}

		public HtmlKeyValueStripStyle Style { get; set; }

		public List<HtmlKeyValue> Entries { get; private set; }

		public string GenerateHtml()
		{
			StringBuilder sb = new StringBuilder();

			// Any style other than Horizontal falls back to the vertical classes, both here and
			// for each entry below.
			switch (Style)
			{
				case HtmlKeyValueStripStyle.Horizontal:
					sb.AppendLine("<div class=\"infoappearance horizontalkeyvaluestrip\">");
					break;

				case HtmlKeyValueStripStyle.Vertical:
				default:
					sb.AppendLine("<div class=\"infoappearance verticalkeyvaluestrip\">");
					break;
			}

			foreach (HtmlKeyValue kv in Entries)
			{
				sb.Append("<div class=\"keyvaluelayout\">");
				sb.Append("<div class=\"key\">" + HtmlOutput.HtmlEncode(kv.Key) + "</div>");
				switch (Style)
				{
					case HtmlKeyValueStripStyle.Horizontal:
						sb.Append("<div class=\"value\">" + HtmlOutput.HtmlEncode(kv.Value) + "</div>");
						sb.Append("<div class=\"qualifier\">" + HtmlOutput.HtmlEncode(kv.Qualifier) + "</div>");
						break;

					case HtmlKeyValueStripStyle.Vertical:
					default:
						// In the vertical style, value and qualifier are grouped in one extra div
						// beside the key.
						sb.Append("<div>");
						sb.Append("<div class=\"value\">" + HtmlOutput.HtmlEncode(kv.Value) + "</div>");
						sb.Append("<div class=\"qualifier\">" + HtmlOutput.HtmlEncode(kv.Qualifier) + "</div>");
						sb.Append("</div>");
						break;
				}
				sb.AppendLine("</div>");
			}
			sb.AppendLine("</div>");

			return sb.ToString();
		}
	}

	class HtmlKeyValue
	{
		public HtmlKeyValue(string key, string value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>
		/// The two-argument constructor leaves Qualifier null.
		/// </summary>
		public HtmlKeyValue(string key, string value, string qualifier)
			: this(key, value)
		{
			Qualifier = qualifier;
		}

		public string Key { get; set; }
		public string Value { get; set; }
		public string Qualifier { get; set; }
	}
}
