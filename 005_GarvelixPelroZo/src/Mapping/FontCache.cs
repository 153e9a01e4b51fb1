/*
 * Hands out fonts for map rendering, each sized as a multiple of one base size, and creates each
 * size only once, keeping it in a dictionary for reuse. Bold or italic requests build a fresh
 * variant from the cached regular font on every call. Each variant is recorded so that Dispose
 * releases it along with the cached fonts.
 */
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	// Used to store fonts during map rendering
	internal class FontCache : System.IDisposable
	{
		private float baseSize;
		private Dictionary<float, Font> fonts;

		// Get a set of extra fonts that need to be disposed too
		private List<Font> extraFonts;

		public FontCache( float baseSize )
		{
			this.baseSize = baseSize;
			fonts = new Dictionary<float, Font>();
			extraFonts = new List<Font>();
		}

		public static float DefaultFontSize => 10.5f;

		public Font SmallFont => GetOrCreateFont( 0.85f, false, false );

		public Font MediumFont => GetOrCreateFont( 1f, false, false );

		public Font LargeFont => GetOrCreateFont( 1.1f, false, false );

		public Font GetOrCreateFont( float sizeMultiplier, bool bold, bool italic )
		{
			// The key is the computed size, so base 10 with SmallFont's 0.85 gives 8.5. Different
			// multipliers that yield the same float share one font.
			var fontSize = baseSize * sizeMultiplier;
			if (!fonts.TryGetValue( fontSize, out var font ))
			{
				font = FontSizing.CreateReadingFont( fontSize );
				fonts[ fontSize ] = font;
			}

			if (bold | italic)
			{
				var alternate = FontSizing.CreateFontVariant( font, bold, italic, 1f );
				extraFonts.Add( alternate );
				return alternate;
			}
			else
				return font;
		}

		public void Dispose()
		{
			foreach (var font in fonts.Values)
				font.Dispose();
			fonts.Clear();

			foreach (var font in extraFonts)
				font.Dispose();
			// Both collections are cleared, so a second Dispose call releases nothing twice.
			extraFonts.Clear();
		}
	}
}
