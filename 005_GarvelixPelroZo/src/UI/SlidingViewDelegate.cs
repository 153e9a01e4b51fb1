using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>A data provider for a SlidingView that associates the view with a particular color scheme and can provide
	/// content for the view to display vary dependent on available space.</summary>
	internal class SlidingViewDelegate
	{
		/// <summary>
		/// The constructor is private so instances come only from the Create* factories, which set
		/// every colour and both texts together.
		/// </summary>
		private SlidingViewDelegate()
		{
		}

		private string longText;
		/// <summary>The text to display on the SlidingView in the "long" (5 param) state.</summary>
		public string LongText
		{
			get { return this.longText; }
			// LongText is the only member that can change after creation; ShortText and all
			// colours stay as the factory set them.
			set { this.longText = value; }
		}

		private string shortText;
		/// <summary>The text to display on the SlidingView in the "short" (3 param) state.</summary>
		public string ShortText
		{
			get { return this.shortText; }
		}

		private Color color1;
		/// <summary>The first color in the SlidingView gradient.</summary>
		public Color Color1
		{
			get { return this.color1; }
		}

		private Color color2;
		/// <summary>The second color in the SlidingView gradient, above <see cref="Color3"/>.</summary>
		public Color Color2
		{
			get { return this.color2; }
		}

		private Color color3;
		/// <summary>The third color in the SlidingView gradient, below <see cref="Color2"/>.</summary>
		public Color Color3
		{
			get { return this.color3; }
		}

		private Color color4;
		/// <summary>The fourth and final color in the SlidingView gradient.</summary>
		public Color Color4
		{
			get { return this.color4; }
		}

		private Color outlineColor;
		/// <summary>The color of the outline on the SlidingView.</summary>
		public Color OutlineColor
		{
			get { return this.outlineColor; }
		}

		private Color highlightColor;
		/// <summary>The color of the highlight on the SlidingView.</summary>
		public Color HighlightColor
		{
			get { return this.highlightColor; }
		}

		private Color textColor;
		/// <summary>The color of the text on the SlidingView.</summary>
		public Color TextColor
		{
			get { return this.textColor; }
		}

		private Color textShadowColor;
		/// <summary>The color of the text shadow when the SlidingView is actually sliding.</summary>
		public Color TextShadowColor
		{
			get { return this.textShadowColor; }
		}

		/// <summary>Notifies the sliding view delegate when the sliding view is interacted with.</summary>
		public void NotifyActivity()
		{
			// Handlers run synchronously on the caller's thread and finish before NotifyActivity
			// returns.
			OnActivity(EventArgs.Empty);
		}

		/// <summary>Raises the <see cref="Activity"/> event.</summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnActivity(EventArgs e)
		{
			// Activity is null when nothing has subscribed, so raising it then does nothing.
			if (this.Activity != null)
				this.Activity(this, e);
		}

		/// <summary>Raised when the sliding view is interacted with.</summary>
		public event EventHandler Activity;

		/// <summary>Object factory to create a fully-configured grayscale sliding view delegate.</summary>
		/// <param name="longText">Main text for the sliding view.</param>
		/// <param name="shortText">"Short" text for the sliding view, shorter than this may strips out of the three-
		/// parameter version.</param>
		/// <returns>A new <see cref="SlidingViewDelegate"/>.</returns>
		public static SlidingViewDelegate CreateGray(string longText, string shortText)
		{
			// Every factory uses white text with a black shadow. Schemes differ only in the
			// gradient, outline and highlight colours.
			return new SlidingViewDelegate()
			{
				color1 = Color.FromArgb(150, 150, 150),
				color2 = Color.FromArgb(95, 95, 95),
				color3 = Color.FromArgb(66, 66, 66),
				color4 = Color.FromArgb(95, 95, 95),
				outlineColor = Color.FromArgb(50, 50, 50),
				highlightColor = Color.FromArgb(187, 187, 187),
				textColor = ColorUtility.White,
				textShadowColor = ColorUtility.Black,
				longText = longText,
				shortText = shortText
			};
		}

		/// <summary>Object factory to create a fully-configured red sliding view delegate.</summary>
		/// <param name="longText">Main text for the sliding view.</param>
		/// <param name="shortText">"Short" text for the sliding view, shorter than this may strips out of the three-
		/// parameter version.</param>
		/// <returns>A new <see cref="SlidingViewDelegate"/>.</returns>
		public static SlidingViewDelegate CreateRed(string longText, string shortText)
		{
			// In this scheme the gradient darkens from Color1 (235, 21, 28) down to Color4 (144,
			// 3, 7). The outline is darker still and the highlight is brighter than Color1.
			return new SlidingViewDelegate()
			{
				color1 = Color.FromArgb(235, 21, 28),
				color2 = Color.FromArgb(204, 13, 20),
				color3 = Color.FromArgb(196, 7, 15),
				color4 = Color.FromArgb(144, 3, 7),
				outlineColor = Color.FromArgb(117, 4, 9),
				highlightColor = Color.FromArgb(255, 54, 58),
				textColor = ColorUtility.White,
				textShadowColor = ColorUtility.Black,
				longText = longText,
				shortText = shortText
			};
		}

		/// <summary>Object factory to create a fully-configured green sliding view delegate.</summary>
		/// <param name="longText">Main text for the sliding view.</param>
		/// <param name="shortText">"Short" text for the sliding view, shorter than this may strips out of the three-
		/// parameter version.</param>
		/// <returns>A new <see cref="SlidingViewDelegate"/>.</returns>
		public static SlidingViewDelegate CreateGreen(string longText, string shortText)
		{
			return new SlidingViewDelegate()
			{
				color1 = Color.FromArgb(153, 227, 43),
				color2 = Color.FromArgb(83, 149, 19),
				color3 = Color.FromArgb(71, 135, 16),
				color4 = Color.FromArgb(43, 90, 20),
				outlineColor = Color.FromArgb(38, 86, 29),
				highlightColor = Color.FromArgb(211, 252, 98),
				textColor = ColorUtility.White,
				textShadowColor = ColorUtility.Black,
				longText = longText,
				shortText = shortText
			};
		}

		/// <summary>Object factory to create a fully-configured blue sliding view delegate.</summary>
		/// <param name="longText">Main text for the sliding view.</param>
		/// <param name="shortText">"Short" text for the sliding view, shorter than this may strips out of the three-
		/// parameter version.</param>
		/// <returns>A new <see cref="SlidingViewDelegate"/>.</returns>
		public static SlidingViewDelegate CreateBlue(string longText, string shortText)
		{
			return new SlidingViewDelegate()
			{
				color1 = Color.FromArgb(98, 155, 248),
				color2 = Color.FromArgb(33, 88, 169),
				color3 = Color.FromArgb(24, 75, 149),
				color4 = Color.FromArgb(14, 55, 108),
				outlineColor = Color.FromArgb(28, 78, 143),
				highlightColor = Color.FromArgb(159, 200, 252),
				textColor = ColorUtility.White,
				textShadowColor = ColorUtility.Black,
				longText = longText,
				shortText = shortText
			};
		}

		/// <summary>Object factory to create a fully-configured purple sliding view delegate.</summary>
		/// <param name="longText">Main text for the sliding view.</param>
		/// <param name="shortText">"Short" text for the sliding view, shorter than this may strips out of the three-
		/// parameter version.</param>
		/// <returns>A new <see cref="SlidingViewDelegate"/>.</returns>
		public static SlidingViewDelegate CreatePurple(string longText, string shortText)
		{
			return new SlidingViewDelegate()
			{
				color1 = Color.FromArgb(201, 79, 174),
				color2 = Color.FromArgb(122, 28, 110),
				color3 = Color.FromArgb(112, 20, 101),
				color4 = Color.FromArgb(80, 0, 76),
				outlineColor = Color.FromArgb(79, 0, 74),
				highlightColor = Color.FromArgb(232, 134, 185),
				textColor = ColorUtility.White,
				textShadowColor = ColorUtility.Black,
				longText = longText,
				shortText = shortText
			};
		}

		/// <summary>Object factory to create a fully-configured orange sliding view delegate.</summary>
		/// <param name="longText">Main text for the sliding view.</param>
		/// <param name="shortText">"Short" text for the sliding view, shorter than this may strips out of the three-
		/// parameter version.</param>
		/// <returns>A new <see cref="SlidingViewDelegate"/>.</returns>
		public static SlidingViewDelegate CreateOrange(string longText, string shortText)
		{
			return new SlidingViewDelegate()
			{
				color1 = Color.FromArgb(248, 162, 16),
				color2 = Color.FromArgb(232, 119, 8),
				color3 = Color.FromArgb(219, 106, 7),
				color4 = Color.FromArgb(162, 59, 5),
				outlineColor = Color.FromArgb(142, 46, 4),
				highlightColor = Color.FromArgb(253, 233, 123),
				textColor = ColorUtility.White,
				textShadowColor = ColorUtility.Black,
				longText = longText,
				shortText = shortText
			};
		}

		/// <summary>Object factory to create a fully-configured white sliding view delegate.</summary>
		/// <param name="longText">Main text for the sliding view.</param>
		/// <param name="shortText">"Short" text for the sliding view, shorter than this may strips out of the three-
		/// parameter version.</param>
		/// <returns>A new <see cref="SlidingViewDelegate"/>.</returns>
		public static SlidingViewDelegate CreateWhite(string longText, string shortText)
		{
			// Unlike the other factories, this one builds its colours through
			// ColorUtility.FromArgb. The text is still white, drawn over a light gradient.
			return new SlidingViewDelegate()
			{
				color1 = ColorUtility.FromArgb(229, 225, 219),
				color2 = ColorUtility.FromArgb(199, 194, 180),
				color3 = ColorUtility.FromArgb(189, 185, 171),
				color4 = ColorUtility.FromArgb(154, 150, 137),
				outlineColor = ColorUtility.FromArgb(168, 163, 156),
				highlightColor = ColorUtility.FromArgb(249, 250, 243),
				textColor = ColorUtility.White,
				textShadowColor = ColorUtility.Black,
				longText = longText,
				shortText = shortText
			};
		}

		/// <summary>Utility method to return a recommended slider shape thumb width.</summary>
		/// <returns>An appropriate value, applicable to the current platform.</returns>
		public static int GetThumbWidth()
		{
			// Takes the smaller of the hit-test size and 10 mm. For example, a 80 px hit-test size
			// against 63 px for 10 mm gives 63.
			return Math.Min(ScaledRendering.HitTestSize, (int)ScaledRendering.MM(10f));
		}
	}
}
