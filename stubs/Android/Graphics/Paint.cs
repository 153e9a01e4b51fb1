// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Paint, how a shape or text
// is drawn; Canvas turns it into System.Drawing pens, brushes and fonts.
using System;

namespace Android.Graphics
{
	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		FilterBitmap = 2,
	}

	public class Paint : Java.Lang.Object
	{
		public enum Style
		{
			Fill = 0,
			Stroke = 1,
			FillAndStroke = 2,
		}

		public enum Align
		{
			Left = 0,
			Center = 1,
			Right = 2,
		}

		Style style = Style.Fill;

		public Paint()
		{
			Color = Color.Black;
			TextSize = 12;
		}

		public Paint(PaintFlags flags) : this()
		{
			Flags = flags;
		}

		public PaintFlags Flags { get; set; }
		public Color Color { get; set; }
		public float StrokeWidth { get; set; }
		public float TextSize { get; set; }
		public Typeface Typeface { get; private set; }
		public Align TextAlign { get; set; }
		public Shader Shader { get; private set; }

		public bool AntiAlias
		{
			get { return (Flags & PaintFlags.AntiAlias) != 0; }
			set { Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
		}

		public bool FilterBitmap
		{
			get { return (Flags & PaintFlags.FilterBitmap) != 0; }
			set { Flags = value ? Flags | PaintFlags.FilterBitmap : Flags & ~PaintFlags.FilterBitmap; }
		}

		internal float ShadowRadius { get; private set; }
		internal float ShadowDx { get; private set; }
		internal float ShadowDy { get; private set; }
		internal Color ShadowColor { get; private set; }

		public Style GetStyle()
		{
			return style;
		}

		public void SetStyle(Style style)
		{
			this.style = style;
		}

		public Typeface SetTypeface(Typeface typeface)
		{
			Typeface = typeface;
			return typeface;
		}

		public Shader SetShader(Shader shader)
		{
			Shader = shader;
			return shader;
		}

		public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor)
		{
			ShadowRadius = radius;
			ShadowDx = dx;
			ShadowDy = dy;
			ShadowColor = shadowColor;
		}

		public void ClearShadowLayer()
		{
			ShadowRadius = 0;
		}

		public float MeasureText(string text)
		{
			using (System.Drawing.Font font = CreateFont())
				return Canvas.MeasureString(text, font);
		}

		internal System.Drawing.Font CreateFont()
		{
			Typeface typeface = Typeface ?? Typeface.Default;
			float size = TextSize > 0 ? TextSize : 1;
			System.Drawing.FontStyle fontStyle = typeface.DrawingStyle;
			if (!typeface.Family.IsStyleAvailable(fontStyle))
				fontStyle = System.Drawing.FontStyle.Regular;
			return new System.Drawing.Font(typeface.Family, size, fontStyle, System.Drawing.GraphicsUnit.Pixel);
		}

		internal System.Drawing.Brush CreateBrush()
		{
			if (Shader != null)
			{
				System.Drawing.Brush brush = Shader.CreateBrush();
				if (brush != null)
					return brush;
			}
			return new System.Drawing.SolidBrush(Color.ToDrawing());
		}

		/// <summary>
		/// The one-unit hairline is scaled by the canvas transform here, so a PDF page scaled by
		/// three draws it three pixels wide, where Android keeps a hairline one device pixel wide
		/// whatever the matrix.
		/// </summary>
		internal System.Drawing.Pen CreatePen()
		{
			// A stroke width of 0 is a hairline, one pixel wide.
			var pen = new System.Drawing.Pen(Color.ToDrawing(), StrokeWidth <= 0 ? 1f : StrokeWidth);
			if (Shader != null)
			{
				System.Drawing.Brush brush = Shader.CreateBrush();
				if (brush != null)
					pen.Brush = brush;
			}
			return pen;
		}
	}
}
