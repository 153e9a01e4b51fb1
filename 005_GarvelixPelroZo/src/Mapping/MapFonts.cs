/*
 * Creates the fonts used to draw map labels at a display scale and hands them out by
 * SkyDemonFontStyle through GetFont or by size and weight through properties. Each size is scaled
 * but never falls below its base pixel size. The large bold font is made only on first request,
 * and Dispose releases every font that was created and empties the style lookup.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;
using Android.Graphics;
using Font = System.Drawing.Font;

namespace Garvelix.PelroZo.Mapping
{
	class MapFonts : IDisposable
	{
        /// <summary>
        /// The small bold and large bold fonts are not in the style lookup and are reachable only
        /// through their properties.
        /// </summary>
        private Font smallFont, mediumFont, mediumItalicFont, smallItalicFont, mediumBoldFont, largeFont, largeBoldFont,
            smallBoldFont;
        float scale;

        Dictionary<SkyDemonFontStyle, Font> fontStyleLookup;

        public MapFonts(float scale)
        {
            this.scale = scale;

            // At scale 1.5 the sizes are 24, 28.5 and 33; at scale 0.5 the floors give 16, 19 and
            // 22.
            float smallFontSize = Math.Max(16f * scale, 16f);
            float mediumFontSize = Math.Max(19f * scale, 19f);
            float largeFontSize = Math.Max(22f * scale, 22f);

            this.smallFont = FontSizing.CreateReadingFont(smallFontSize, TypefaceStyle.Normal);
            // Italic fonts are built from the serif family in pixel units, while the other styles
            // come from CreateReadingFont.
            this.smallItalicFont = new Font(FontSizing.SerifFontFamily, smallFontSize, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.smallBoldFont = FontSizing.CreateReadingFont(smallFontSize, TypefaceStyle.Bold);

            this.mediumFont = FontSizing.CreateReadingFont(mediumFontSize, TypefaceStyle.Normal);
            this.mediumItalicFont = new Font(FontSizing.SerifFontFamily, mediumFontSize, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.mediumBoldFont = FontSizing.CreateReadingFont(mediumFontSize, TypefaceStyle.Bold);

            this.largeFont = FontSizing.CreateReadingFont(largeFontSize, TypefaceStyle.Normal);

            // GetFont throws KeyNotFoundException for any style not added here.
            this.fontStyleLookup = new Dictionary<SkyDemonFontStyle, Font>();
            this.fontStyleLookup[SkyDemonFontStyle.Medium] = this.MediumFont;
            this.fontStyleLookup[SkyDemonFontStyle.MediumBold] = this.MediumBoldFont;
            this.fontStyleLookup[SkyDemonFontStyle.MediumItalic] = this.MediumItalicFont;
            this.fontStyleLookup[SkyDemonFontStyle.Small] = this.SmallFont;
            this.fontStyleLookup[SkyDemonFontStyle.SmallItalic] = this.SmallItalicFont;
            this.fontStyleLookup[SkyDemonFontStyle.Large] = this.LargeFont;
        }

        /// <summary>
        /// Scale 1 gives the base sizes of 16, 19 and 22.
        /// </summary>
        public MapFonts() : this (1) {}

        public Font GetFont(SkyDemonFontStyle fontStyle)
        {
            return this.fontStyleLookup[fontStyle];
        }

        public Font SmallBoldFont
        {
            get { return smallBoldFont; }
        }

        public Font LargeFont
        {
            get { return largeFont; }
        }
		
		public Font LargeBoldFont
		{
			get
			{
				// Built from LargeFont on first access, so Dispose frees it only if it was ever
				// requested.
				if (largeBoldFont == null)
					largeBoldFont = FontSizing.CreateBoldFont (LargeFont);
				return largeBoldFont;
			}
		}

		public Font SmallFont
		{
			get { return smallFont; }
		}

		public Font MediumFont
		{
			get { return mediumFont; }
		}

		public Font MediumItalicFont
		{
			get { return mediumItalicFont; }
		}

        public Font MediumBoldFont
		{
			get { return mediumBoldFont; }
		}

		public Font SmallItalicFont
		{
			get { return smallItalicFont; }
		}

        public void Dispose()
        {
            if (smallFont != null)
                smallFont.Dispose();
            if (smallItalicFont != null)
                smallItalicFont.Dispose();
            if (smallBoldFont != null)
                smallBoldFont.Dispose();
            if (mediumFont != null)
                mediumFont.Dispose();
            if (mediumItalicFont != null)
                mediumItalicFont.Dispose();
            if (mediumBoldFont != null)
                mediumBoldFont.Dispose();
            if (largeFont != null)
                largeFont.Dispose();
            if (largeBoldFont != null)
                largeBoldFont.Dispose();

            // Once the lookup is cleared, GetFont throws KeyNotFoundException for every style.
            this.fontStyleLookup.Clear();
        }
    }
}
