using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{

	/// <summary>
	/// Represents the available display states of the <see cref="IndefiniteProgressControl"/> class.
	/// </summary>
	internal enum ProgressControlState
	{
		/// <summary>
		/// The sandclock is animating indefinitely.
		/// </summary>
		AnimatingLogo,
		/// <summary>
		/// The sandclock is drawn statically.
		/// </summary>
		StaticLogo,
		/// <summary>
		/// A tick mark is shown indicating that whatever process is going on is complete.
		/// </summary>
		Success,
		/// <summary>
		/// An X mark is shown indicating that whatever process is going on has failed.
		/// </summary>
		Error
	}

	/// <summary>
	/// This class provides an animating indefinite progress control.
	/// </summary>
	internal class IndefiniteProgressControl : Control
	{
		/// <summary>
		/// These images are loaded once per process and shared by every instance, so they are not
		/// disposed with a control.
		/// </summary>
		private static Image startImage = new Bitmap(typeof(IndefiniteProgressControl).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.startbutton.png"));
		private static Image tickImage = Image.FromStream(typeof(IndefiniteProgressControl).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.tick.png"));
		public static Image crossImage = Image.FromStream(typeof(IndefiniteProgressControl).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.cross.png"));
		private ProgressControlState state;
		private Timer animationTimer;
		private int degrees;

		public IndefiniteProgressControl()
		{
			// Double buffering keeps the fifty redraws a second from flickering.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.animationTimer = new Timer();
			// The logo turns 10 degrees every 20 ms, so a full turn takes 36 ticks, about 0.72 s,
			// when the ticks arrive on time.
			this.animationTimer.Interval = 20;
			this.animationTimer.Tick += OnAnimationTimerTick;
			this.animationTimer.Enabled = (this.state == ProgressControlState.AnimatingLogo);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.animationTimer.Dispose();
			base.Dispose(disposing);
		}

		private void OnAnimationTimerTick(object sender, EventArgs e)
		{
			this.degrees += 10;
			// 360 wraps back to 0, which keeps the angle between 0 and 350.
			if (this.degrees % 360 == 0)
				this.degrees = 0;
			this.Invalidate();
		}

		/// <summary>
		/// Gets or sets the current displayed state of the control.
		/// </summary>
		public ProgressControlState State
		{
			get { return this.state; }
			set
			{
				if (value != this.state)
				{
					this.state = value;
					// The timer runs only in AnimatingLogo; every other state is drawn once and
					// stays still.
					this.animationTimer.Enabled = (this.state == ProgressControlState.AnimatingLogo);
					this.Invalidate();
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.State == ProgressControlState.AnimatingLogo)
			{
				//translate the origin to the center of the image
				//rotate by the current angle
				//translate the center back
				e.Graphics.TranslateTransform(this.ClientRectangle.Width / 2, this.ClientRectangle.Height / 2);
				e.Graphics.RotateTransform(this.degrees);
				e.Graphics.TranslateTransform(-this.ClientRectangle.Width / 2, -this.ClientRectangle.Height / 2);
			}
			e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
			Image bitmap;
			switch(this.State)
			{
				case ProgressControlState.Error:
					bitmap = crossImage;
					break;
				case ProgressControlState.Success:
					bitmap = tickImage;
					break;
				case ProgressControlState.StaticLogo:
				case ProgressControlState.AnimatingLogo:
					bitmap = startImage;
					break;
				default:
					// A value outside the enum throws while painting.
					throw new NotSupportedException();
			}
			// The image is inset by 1 pixel on each side, so a 48 × 48 control draws it into 46 ×
			// 46 at (1, 1).
			e.Graphics.DrawImage(bitmap, new Rectangle(1, 1, this.ClientRectangle.Width - 2, this.ClientRectangle.Height - 2));
		}
	}
}
