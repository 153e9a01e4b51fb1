// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Typeface, a font family and
// style, handed on to a System.Drawing font family.
namespace Android.Graphics
{
	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		static readonly Typeface defaultTypeface = new Typeface(System.Drawing.FontFamily.GenericSansSerif, TypefaceStyle.Normal);

		Typeface(System.Drawing.FontFamily family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public static Typeface Default { get { return defaultTypeface; } }

		public TypefaceStyle Style { get; private set; }

		internal System.Drawing.FontFamily Family { get; private set; }

		public static Typeface Create(Typeface family, TypefaceStyle style)
		{
			return new Typeface((family ?? defaultTypeface).Family, style);
		}

		public static Typeface Create(string familyName, TypefaceStyle style)
		{
			System.Drawing.FontFamily family;
			switch (familyName)
			{
				case null:
				case "sans-serif":
					family = System.Drawing.FontFamily.GenericSansSerif;
					break;
				case "serif":
					family = System.Drawing.FontFamily.GenericSerif;
					break;
				case "monospace":
					family = System.Drawing.FontFamily.GenericMonospace;
					break;
				// Unlike Android, which knows only its own font families, any installed font of
				// this name is used here; a name that isn't installed falls back to sans-serif.
				default:
					try
					{
						family = new System.Drawing.FontFamily(familyName);
					}
					catch (System.ArgumentException)
					{
						family = System.Drawing.FontFamily.GenericSansSerif;
					}
					break;
			}
			return new Typeface(family, style);
		}

		internal System.Drawing.FontStyle DrawingStyle
		{
			get
			{
				var style = System.Drawing.FontStyle.Regular;
				if ((Style & TypefaceStyle.Bold) != 0)
					style |= System.Drawing.FontStyle.Bold;
				if ((Style & TypefaceStyle.Italic) != 0)
					style |= System.Drawing.FontStyle.Italic;
				return style;
			}
		}
	}
}
