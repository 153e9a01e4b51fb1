using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Line style for the drawing layer: colour, thickness in pixels, dash pattern, end and join
	/// shape, and an optional outline colour drawn as a wider line beneath the line itself.
	/// </summary>
	internal class PelroZoPen
	{
		public PelroZoPen(Color color) : this(color, 1f)
		{
		}

		public PelroZoPen(Color color, float thickness)
		{
			Color = color;
			Thickness = thickness;
			RoundJoins = true;
			OutlineColor = Color.Empty;
		}

		public PelroZoPen(Color color, PelroZoDashStyle dashStyle) : this(color, 1f)
		{
			DashStyle = dashStyle;
		}

		public PelroZoPen(Color color, float thickness, PelroZoDashStyle dashStyle) : this(color, thickness)
		{
			DashStyle = dashStyle;
		}

		public PelroZoPen(Color color, float thickness, Color outlineColor) : this(color, thickness)
		{
			OutlineColor = outlineColor;
		}

		public Color Color { get; set; }

		/// <summary>
		/// Width of the line in pixels.
		/// </summary>
		public float Thickness { get; set; }

		public PelroZoDashStyle DashStyle { get; set; }

		/// <summary>
		/// How far into its dash pattern the line starts, in multiples of the thickness.
		/// </summary>
		public float DashOffset { get; set; }

		/// <summary>
		/// Colour of a border drawn either side of the line; Color.Empty (the default) or a fully
		/// transparent colour draws none.
		/// </summary>
		public Color OutlineColor { get; set; }

		public bool RoundEnds { get; set; }

		public bool RoundJoins { get; set; }

		/// <summary>
		/// Width of the outline on each side of the line: a quarter of the thickness, at least one
		/// pixel.
		/// </summary>
		internal float OutlineWidth
		{
			get { return System.Math.Max(Thickness * 0.25f, 1f); }
		}

		internal bool HasOutline
		{
			get { return !OutlineColor.IsEmpty && OutlineColor.A != 0; }
		}

		/// <summary>
		/// Dash and gap lengths in multiples of the pen thickness, as GDI+ measures them; null for
		/// a solid line.
		/// </summary>
		internal float[] GetDashPattern()
		{
			switch (DashStyle)
			{
				case PelroZoDashStyle.Dash:
					return new float[] { 3, 1 };
				case PelroZoDashStyle.Dot:
					return new float[] { 1, 1 };
				case PelroZoDashStyle.DashDot:
					return new float[] { 3, 1, 1, 1 };
				case PelroZoDashStyle.CloseDots:
					return new float[] { 1, 0.5f };
				case PelroZoDashStyle.Dots:
					return new float[] { 1, 2 };
				case PelroZoDashStyle.DotSpace:
					return new float[] { 1, 3 };
				case PelroZoDashStyle.DashSpace:
					return new float[] { 3, 3 };
				case PelroZoDashStyle.Dash3_3:
					return new float[] { 3, 3 };
				case PelroZoDashStyle.Dash82:
					return new float[] { 8, 2 };
				case PelroZoDashStyle.Dash12_10:
					return new float[] { 12, 10 };
				default:
					return null;
			}
		}

		/// <summary>
		/// Scales the alpha of the line and of its outline by the factor.
		/// </summary>
		public void MultiplyOpacity(float opacity)
		{
			Color = ColorUtility.FromArgb((int)(Color.A * opacity), Color);
			if (!OutlineColor.IsEmpty)
				OutlineColor = ColorUtility.FromArgb((int)(OutlineColor.A * opacity), OutlineColor);
		}

		/// <summary>
		/// Builds the GDI+ pen for this style; the caller disposes it.
		/// </summary>
		public Pen CreateSdp()
		{
			return CreateSdp(Color, Thickness);
		}

		internal Pen CreateSdp(Color color, float thickness)
		{
			Pen pen = new Pen(color, thickness);
			float[] pattern = GetDashPattern();
			if (pattern != null)
			{
				pen.DashPattern = pattern;
				pen.DashOffset = DashOffset;
			}
			if (RoundEnds)
			{
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;
				pen.DashCap = DashCap.Round;
			}
			pen.LineJoin = RoundJoins ? LineJoin.Round : LineJoin.Miter;
			return pen;
		}

		/// <summary>
		/// Sets an Android paint to stroke with this pen's colour and thickness.
		/// </summary>
		public void ConfigurePaint(Android.Graphics.Paint paint)
		{
			paint.SetShader(null);
			paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
			paint.Color = Color.ToAndroidColor();
			paint.StrokeWidth = Thickness;
		}
	}
}
