/*
 * Shows one planning warning as a full-width strip: a four-stop vertical gradient, a bottom border
 * line and the warning text wrapped on the left. When the warning has an action, an icon button on
 * the right forwards clicks to the warning's OnClick. OnMeasure and Draw reserve the same
 * right-hand column for the button, so the measured height fits the text as drawn. The button is
 * created once in the constructor, and its presence and icon follow the warning's ActionType.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo
{
	class PlanningWarningView : ViewGroup
	{
		PlanningWarning planningWarning;

		/// <summary>
		/// These fonts are shared by every instance; Font picks one by the warning's SmallText
		/// flag.
		/// </summary>
		static Font mediumFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium);
		static Font smallFont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small);

		static int buttonSize = (int)ScaledRendering.MM(8);
		static int edgePadding = UIElementSize.StandardPadding * 2;

		ImageView findButton;

		public PlanningWarningView(Context context, PlanningWarning planningWarning) : base(context)
		{
			this.planningWarning = planningWarning;
			// A ViewGroup skips its own drawing by default; this lets Draw below run.
			this.SetWillNotDraw(false);
			this.SetLayerType(LayerType.Software, null);
            if (ShouldDrawButton)
            {
                findButton = new ImageView(context);
                if (planningWarning.ActionType == WarningActionType.CloserLook)
                {
                    findButton.SetImageResource(Resource.Drawable.zoom);
                }
                else if (planningWarning.ActionType == WarningActionType.Fix)
                {
                    findButton.SetImageResource(Resource.Drawable.fix);
                }
                findButton.Click += OnActionButtonClick;
                this.AddView(findButton);
            }
		}

		Font Font
		{
			get
			{
				if (planningWarning.SmallText)
					return smallFont;
				else
					return mediumFont;
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Rectangle bounds = new Rectangle(0, 0, r - l, b - t);

			if (findButton != null)
				findButton.Layout(new Rectangle(bounds.Right - edgePadding - buttonSize, bounds.Y + bounds.Height / 2 - buttonSize / 2, buttonSize, buttonSize));
		}

		bool ShouldDrawButton
		{
			get { return planningWarning.ActionType != WarningActionType.None; }
		}

		void OnActionButtonClick(object sender, EventArgs e)
		{
			planningWarning.OnClick(e);
		}
        
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int parentWidth = View.MeasureSpec.GetSize(widthMeasureSpec);
			// The measured width is the size from the parent's width spec.
			int parentHeight = parentWidth;

			// Both side paddings come off the text width, and with a button so does the button
			// plus one more padding, matching the bounds used in Draw.
			int textMaxWidth = parentWidth - edgePadding * 2;
			if (ShouldDrawButton)
				textMaxWidth -= buttonSize + edgePadding;

			var textSize = IndependentText.MeasureText(planningWarning.Text, Font, new SizeF(textMaxWidth, Single.MaxValue));

			int heightNeeded;
			// With a button, the height fits the taller of text and button plus padding above and
			// below; without one, 2 mm is added to the text height.
			if (ShouldDrawButton)
				heightNeeded = Math.Max(textSize.Height, buttonSize) + edgePadding * 2;
			else
				heightNeeded = textSize.Height + (int)ScaledRendering.MM(2) + edgePadding * 2;
			
			this.SetMeasuredDimension(parentHeight, heightNeeded);
		}
        
		public override void Draw(global::Android.Graphics.Canvas canvas)
		{
			using (DrawingContext context = new DrawingContext(canvas))
			{
				SkyDemonWarningColors colors = (SkyDemonWarningColors)planningWarning.Colors;
				Rectangle bounds = new Rectangle(0, 0, Width, Height);
				// Stops at 0.5 twice give a hard change between the two halves of the gradient.
				context.DrawVerticalGradient(bounds, new Color[] { colors.Background1, colors.Background2, colors.Background3, colors.Background4 }, new float[] { 0.0f, 0.5f, 0.5f, 1.0f });
				PelroZoPen borderPen = new PelroZoPen(colors.Border, 1f);
				// The half-unit offset puts the line on the last row of pixels.
				context.DrawLine(borderPen, new PointF(bounds.X, bounds.Bottom - 0.5f), new PointF(bounds.Right, bounds.Bottom - 0.5f));

				bounds.Inflate(-edgePadding, -edgePadding);
				if (ShouldDrawButton)
					bounds.Width -= (buttonSize + edgePadding);

				IndependentText.DrawText(context, planningWarning.Text, Font, bounds, TextHAlign.Left, TextVAlign.Middle, true, colors.Text, colors.TextShadow);
			}

			// This is called after painting, so the child button is drawn over the background.
			base.Draw(canvas);
		}
	}
}
