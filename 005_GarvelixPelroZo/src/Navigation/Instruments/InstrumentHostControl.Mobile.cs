using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// A view that shows one instrument, redraws when the instrument asks and passes taps on to
	/// it; the Android form of the desktop Primitives.InstrumentHostControl. Subclasses may swap
	/// the instrument, and the host disposes the instrument it holds with itself.
	/// </summary>
	internal class InstrumentHostControl : BasicView
	{
		private InstrumentBase instrument;

		public InstrumentHostControl(InstrumentBase instrument)
		{
			Instrument = instrument;
		}

		protected InstrumentHostControl()
		{
		}

		public InstrumentBase Instrument
		{
			get
			{
				return this.instrument;
			}
			protected set
			{
				if (value == this.instrument)
					return;
				if (this.instrument != null)
					this.instrument.RedrawRequested -= this.OnRedrawRequested;
				this.instrument = value;
				if (this.instrument != null)
					this.instrument.RedrawRequested += this.OnRedrawRequested;
				RequestLayout();
				Invalidate();
			}
		}

		/// <summary>
		/// Set while the host is being moved or scaled by a gesture.
		/// </summary>
		public bool IsAnimating { get; protected set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.instrument != null)
			{
				this.instrument.RedrawRequested -= this.OnRedrawRequested;
				this.instrument.Dispose();
			}

			base.Dispose(disposing);
		}

		private void OnRedrawRequested(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// The instruments draw with GDI+ (context.Graphics), so over a canvas the instrument draws
		/// on a bitmap of the view's size that is then put on the canvas.
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			base.Draw(context);
			if (this.instrument == null || Width <= 0 || Height <= 0)
				return;
			context.DrawWithGraphics(Bounds.Size, instrumentContext => this.instrument.Draw(instrumentContext, Bounds));
		}

		/// <summary>
		/// A tap goes to the instrument as a click at the point, rounded to whole pixels; hosts
		/// that handle taps themselves override it.
		/// </summary>
		protected override void OnTap(PointF point)
		{
			if (this.instrument != null)
				this.instrument.NotifyClick(Point.Round(point));
		}

		/// <summary>
		/// The size the instrument needs, measured with the context's Graphics, or with the text
		/// measuring Graphics when the context only measures.
		/// </summary>
		public virtual Size GetRequiredSize(Size availableSize, DrawingContext context)
		{
			if (this.instrument == null)
				return Size.Empty;
			if (context.Graphics != null)
				return this.instrument.GetRequiredSize(context.Graphics);

			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics graphics = Graphics.FromImage(bitmap))
				return this.instrument.GetRequiredSize(graphics);
		}

		public override SizeF Measure(float availableWidth, float availableHeight)
		{
			using (DrawingContext context = new DrawingContext((Android.Graphics.Canvas)null))
				return GetRequiredSize(new Size((int)availableWidth, (int)availableHeight), context);
		}
	}
}
