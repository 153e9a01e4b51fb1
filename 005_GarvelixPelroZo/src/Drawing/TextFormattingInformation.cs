using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// How <see cref="IndependentText"/> lays text out in a rectangle: its alignments and whether
	/// it wraps, held as a GDI+ string format.
	/// </summary>
	internal class TextFormattingInformation : IDisposable
	{
		private readonly StringFormat format;

		/// <summary>
		/// Shared formats, never disposed.
		/// </summary>
		public static readonly TextFormattingInformation CentreCentreTextFormat = CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, false);
		public static readonly TextFormattingInformation LeftCentreTextFormat = CreateFormattingInformation(false, false, StringAlignment.Near, StringAlignment.Center, false);

		private TextFormattingInformation(StringFormat format)
		{
			this.format = format;
		}

		/// <summary>
		/// A format with the given alignments; noClip lets text run past its rectangle, wrap
		/// breaks it at words to the rectangle's width, ellipsis ends cut text with "...".
		/// </summary>
		public static TextFormattingInformation CreateFormattingInformation(bool noClip, bool wrap, StringAlignment horizontal, StringAlignment vertical, bool ellipsis)
		{
			StringFormat format = new StringFormat();
			if (noClip)
				format.FormatFlags |= StringFormatFlags.NoClip;
			if (!wrap)
				format.FormatFlags |= StringFormatFlags.NoWrap;
			format.Alignment = horizontal;
			format.LineAlignment = vertical;
			format.Trimming = ellipsis ? StringTrimming.EllipsisCharacter : StringTrimming.None;
			return new TextFormattingInformation(format);
		}

		public bool Wrap
		{
			get { return (format.FormatFlags & StringFormatFlags.NoWrap) == 0; }
		}

		public TextHAlign HAlign
		{
			get { return format.Alignment == StringAlignment.Near ? TextHAlign.Left : format.Alignment == StringAlignment.Center ? TextHAlign.Center : TextHAlign.Right; }
		}

		public TextVAlign VAlign
		{
			get { return format.LineAlignment == StringAlignment.Near ? TextVAlign.Top : format.LineAlignment == StringAlignment.Center ? TextVAlign.Middle : TextVAlign.Bottom; }
		}

		public void Dispose()
		{
			// The shared formats stay usable.
			if (this != CentreCentreTextFormat && this != LeftCentreTextFormat)
				format.Dispose();
		}
	}
}
