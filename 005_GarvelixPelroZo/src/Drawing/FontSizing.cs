using System;
using System.Drawing;
using Android.Graphics;

using Font = System.Drawing.Font;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Creates the fonts of the user interface, sized in pixels for this device: a nominal size (in
	/// pixels at 96 dpi) is scaled by the display scale and by the font scale.
	/// </summary>
	internal static class FontSizing
	{
		/// <summary>
		/// The sizes of reading text, as <see cref="SdFontSize"/> has them.
		/// </summary>
		public enum NormalFontType
		{
			ExtraSmall = SdFontSize.ExtraSmall,
			Small = SdFontSize.Small,
			Medium = SdFontSize.Medium,
			Large = SdFontSize.Large,
			ExtraLarge = SdFontSize.ExtraLarge,
			Huge = SdFontSize.Huge,
			ExtraHuge = SdFontSize.ExtraHuge,
		}

		/// <summary>
		/// Font family of reading text.
		/// </summary>
		public static readonly string ReadingFontFamily = "Droid Sans";

		/// <summary>
		/// Font family of serif text.
		/// </summary>
		public static readonly string SerifFontFamily = "serif";

		/// <summary>
		/// Extra scale for fonts when the reported DPI differs from the device's (set by
		/// ScaledRendering.SetDpi), 1 otherwise.
		/// </summary>
		public static float FontScale = 1f;

		/// <summary>
		/// A nominal size (pixels at 96 dpi) as pixels on this device, e.g. 16 at a scale of 1.5
		/// gives 24.
		/// </summary>
		public static float ScaleFontSize(float size)
		{
			return size * ScaledRendering.Scale * FontScale;
		}

		/// <summary>
		/// The size on this device of reading text of the given size.
		/// </summary>
		public static float GetNormalFontSize(SdFontSize size)
		{
			switch (size)
			{
				case SdFontSize.ExtraSmall:
					return ScaleFontSize(11);
				case SdFontSize.Small:
					return ScaleFontSize(13);
				case SdFontSize.Large:
					return ScaleFontSize(19);
				case SdFontSize.ExtraLarge:
					return ScaleFontSize(22);
				case SdFontSize.Huge:
					return ScaleFontSize(28);
				case SdFontSize.ExtraHuge:
					return ScaleFontSize(36);
				default:
					return ScaleFontSize(16);
			}
		}

		/// <summary>
		/// The font's size in the units of <see cref="GetNormalFontSize"/>.
		/// </summary>
		public static float GetSize(Font font)
		{
			return IndependentText.GetPixelSize(font);
		}

		/// <summary>
		/// The height of the capital letters of reading text whose lines measure the given height.
		/// </summary>
		public static float GetActualCharacterHeightFromMeasuredTextHeight(float measuredHeight)
		{
			// Capitals stand about 0.7 of the em, and a line is the family's line spacing tall.
			FontFamily family = FontFamily.GenericSansSerif;
			try
			{
				family = new FontFamily(ReadingFontFamily);
			}
			catch (ArgumentException)
			{
			}
			return measuredHeight * 0.7f * family.GetEmHeight(FontStyle.Regular) / family.GetLineSpacing(FontStyle.Regular);
		}

		public static Font CreateReadingFont(float size, FontStyle style)
		{
			return new Font(ReadingFontFamily, size, style, GraphicsUnit.Pixel);
		}

		public static Font CreateReadingFont(float size)
		{
			return CreateReadingFont(size, FontStyle.Regular);
		}

		public static Font CreateReadingFont(float size, TypefaceStyle style)
		{
			return CreateReadingFont(size, ToFontStyle(style));
		}

		public static Font CreateReadingFont(SdFontSize size)
		{
			return CreateReadingFont(GetNormalFontSize(size), FontStyle.Regular);
		}

		public static Font CreateReadingFont(SdFontSize size, FontStyle style)
		{
			return CreateReadingFont(GetNormalFontSize(size), style);
		}

		public static Font CreateReadingFont(SdFontSize size, TypefaceStyle style)
		{
			return CreateReadingFont(GetNormalFontSize(size), ToFontStyle(style));
		}

		public static Font CreateReadingFont(NormalFontType size)
		{
			return CreateReadingFont((SdFontSize)size);
		}

		public static Font CreateReadingFont(NormalFontType size, TypefaceStyle style)
		{
			return CreateReadingFont((SdFontSize)size, style);
		}

		/// <summary>
		/// Font of button captions: reading text of the size and style.
		/// </summary>
		public static Font CreateButtonFont(SdFontSize size, FontStyle style)
		{
			return CreateReadingFont(size, style);
		}

		/// <summary>
		/// A font of the same family, bold and/or italic as asked and its size multiplied.
		/// </summary>
		public static Font CreateFontVariant(Font font, bool bold, bool italic, float sizeMultiplier)
		{
			FontStyle style = font.Style & ~(FontStyle.Bold | FontStyle.Italic);
			if (bold)
				style |= FontStyle.Bold;
			if (italic)
				style |= FontStyle.Italic;
			return new Font(font.FontFamily, font.Size * sizeMultiplier, style, font.Unit);
		}

		public static Font CreateFontVariant(Font font, bool bold, bool italic)
		{
			return CreateFontVariant(font, bold, italic, 1f);
		}

		public static Font CreateFontVariant(Font font, bool bold, float sizeMultiplier)
		{
			return CreateFontVariant(font, bold, false, sizeMultiplier);
		}

		public static Font CreateBoldFont(Font font)
		{
			return CreateFontVariant(font, true, (font.Style & FontStyle.Italic) != 0, 1f);
		}

		/// <summary>
		/// An Android typeface style as a GDI+ font style.
		/// </summary>
		internal static FontStyle ToFontStyle(TypefaceStyle style)
		{
			FontStyle fontStyle = FontStyle.Regular;
			if ((style & TypefaceStyle.Bold) != 0)
				fontStyle |= FontStyle.Bold;
			if ((style & TypefaceStyle.Italic) != 0)
				fontStyle |= FontStyle.Italic;
			return fontStyle;
		}
	}
}
