// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Color, a 32-bit ARGB colour.
namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public Color(int r, int g, int b, int a)
		{
			argb = ((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
		}

		public byte A { get { return (byte)(argb >> 24); } }
		public byte R { get { return (byte)(argb >> 16); } }
		public byte G { get { return (byte)(argb >> 8); } }
		public byte B { get { return (byte)argb; } }

		public static Color Black { get { return new Color(unchecked((int)0xFF000000)); } }
		public static Color White { get { return new Color(unchecked((int)0xFFFFFFFF)); } }
		public static Color Gray { get { return new Color(unchecked((int)0xFF808080)); } }
		public static Color Transparent { get { return new Color(0); } }

		public static Color Argb(int alpha, int red, int green, int blue)
		{
			return new Color(red, green, blue, alpha);
		}

		public int ToArgb()
		{
			return argb;
		}

		public static bool operator ==(Color a, Color b)
		{
			return a.argb == b.argb;
		}

		public static bool operator !=(Color a, Color b)
		{
			return a.argb != b.argb;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && ((Color)obj).argb == argb;
		}

		public override int GetHashCode()
		{
			return argb;
		}

		internal System.Drawing.Color ToDrawing()
		{
			return System.Drawing.Color.FromArgb(argb);
		}

		public override string ToString()
		{
			return "Color [A=" + A + ", R=" + R + ", G=" + G + ", B=" + B + "]";
		}
	}
}
