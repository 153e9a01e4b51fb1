using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Fill of one colour.
	/// </summary>
	class SkyDemonSolidBrush : SkyDemonBrush, System.IDisposable
	{
		public SkyDemonSolidBrush(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }

		public override void MultiplyOpacity(float opacity)
		{
			Color = ColorUtility.FromArgb((int)(Color.A * opacity), Color);
		}

		public override Brush CreateSdb()
		{
			return new SolidBrush(Color);
		}

		/// <summary>
		/// The brush holds no resources; it is disposable so it can stand in a using statement.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Sets an Android paint to fill with this colour.
		/// </summary>
		public void ConfigurePaint(Android.Graphics.Paint paint)
		{
			paint.SetShader(null);
			paint.SetStyle(Android.Graphics.Paint.Style.Fill);
			paint.Color = Color.ToAndroidColor();
		}
	}
}
