/*
 * Shows the first-run setup panel: a heading, help text and a green continue button, with the
 * hosted setup table placed between the help text and the button. Draw lays these out from the top
 * and bottom of the padded bounds and stores where the button went. CalculateHostedViewBounds
 * repeats the same top and bottom deductions so the table fits in the gap. A tap inside the stored
 * button area copies the table's choices into the application options, clears the first-time flag
 * and raises Done.
 */
using System;
using System.Drawing;

using Android.Views;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Setup
{
	internal class FirstTimeSetupView : SetupView
	{
		private ApplicationEnvironment environment;
		public FirstTimeSetupScreen hostedScreen;
		private Rectangle continueBounds;

		public event EventHandler Done;

		public FirstTimeSetupView(ApplicationEnvironment environment) : base()
		{
			this.environment = environment;

			this.hostedScreen = new FirstTimeSetupScreen(environment);
		}

		/// <summary>
		/// Appearing is signalled before the screen is added and appeared after, so the screen's
		/// hooks run around its attachment.
		/// </summary>
		protected internal override void OnShown()
		{
			this.hostedScreen.OnAppearing();
			this.AddView(hostedScreen);
			this.hostedScreen.OnAppeared();
		}

		/// <summary>
		/// Helicopter drives three options: private heliports on the VFR map and helicopter routes
		/// on both maps.
		/// </summary>
		private void CommitOptions()
		{
			Options options = this.environment.Options;

			options.VfrMappingOptions.ShowPrivateHeliports = this.hostedScreen.Helicopter;
			options.PlanningOptions.Ifr = this.hostedScreen.Instrument;

			options.VfrMappingOptions.ShowHelicopterRoutes = this.hostedScreen.Helicopter;
			options.IfrMappingOptions.ShowHelicopterRoutes = this.hostedScreen.Helicopter;

			// Planning features are hidden from 1000 ft above the chosen altitude, so 5000 becomes
			// 6000.
			options.VfrMappingOptions.HidePlanningFeaturesAbove = this.hostedScreen.HighestAltitude + 1000;

			// A single switch sets both road selection (Controlled or None) and railway display.
			options.VfrMappingOptions.RoadSelection = this.hostedScreen.ShowRoadsRailways ? RoadSelection.Controlled : RoadSelection.None;
			options.VfrMappingOptions.ShowRailways = this.hostedScreen.ShowRoadsRailways;

			options.AircraftDisplayOptions.MapFollowMode = this.hostedScreen.MapFollowMode;

			// Clearing FirstTime before raising Done records that setup has been completed.
			options.LastDisplayOptions.FirstTime = false;

			this.OnDone(EventArgs.Empty);
		}

		protected virtual void OnDone(EventArgs e)
		{
			if (this.Done != null)
				this.Done(this, e);
		}

		/// <summary>
		/// Space is used in order: padding, heading, button at the bottom, then help text under the
		/// heading; the table drawn by the hosted screen fills what is left.
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			Rectangle bounds = this.Bounds;

			// We just need padding top and bottom since left and right will be
			// padded in any case since this view is hosting a table view.
			//
			bounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			using (Font headingFont = this.CreateHeadingFont())
			using (Font fittedHeadingFont = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, bounds.Width, LanguageStrings.HeadingFirstTimeSetup))
			{
				// Uses whichever font is smaller, so a heading too wide for the bounds is shrunk
				// to fit and a short heading keeps the standard size.
				Font textFont = (fittedHeadingFont.Size < headingFont.Size) ? fittedHeadingFont : headingFont;

				// Measure the size of the text we need.
				//
				Size textSize = context.MeasureText(LanguageStrings.HeadingFirstTimeSetup, textFont);

				// Determine the drawing boounds for the heading text.
				//
				Rectangle textBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, textSize.Height);

				// Draw it.
				//
				context.DrawText(LanguageStrings.HeadingFirstTimeSetup, textFont, textBounds, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.FromArgb(192, 0, 0, 0), ColorUtility.Transparent);

				bounds.Y += textSize.Height + UIElementSize.StandardPadding * 2;
				bounds.Height -= textSize.Height + UIElementSize.StandardPadding * 2;
			}

			// Draw the continue button.
			//
			int width = bounds.Width;
			// The button spans the full padded width at the bottom; its rectangle is stored for
			// OnTap.
			this.continueBounds = new Rectangle(bounds.Right - width, bounds.Bottom - ButtonHeight, width, ButtonHeight);
			this.DrawButton(context, this.continueBounds, ColorUtility.FromArgb(57, 153, 38), null, LanguageStrings.ButtonContinue);

			// Modify the remaining space.
			//
			bounds.Height -= ButtonHeight + UIElementSize.StandardPadding;

			// Draw the help text.
			//
			using (Font helpFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				Size helpSize = context.MeasureText(LanguageStrings.HelpFirstTimeSetup, helpFont, new Size(bounds.Width, int.MaxValue));

				context.DrawText(LanguageStrings.HelpFirstTimeSetup, helpFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, helpSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.FromArgb(180, 0, 0, 0), ColorUtility.Transparent);
				bounds.Y += helpSize.Height + UIElementSize.StandardPadding;
				bounds.Height -= helpSize.Height + UIElementSize.StandardPadding;
			}
		}

		/// <summary>
		/// Removes heading height plus double padding from the top, button height plus padding from
		/// the bottom, and help text height plus padding from the top, leaving the rectangle for
		/// the table. The heading is measured with a fixed sample string at the standard heading
		/// font.
		/// </summary>
		private Rectangle CalculateHostedViewBounds(Rectangle bounds)
		{
			// We just need padding top and bottom since left and right will be
			// padded in any case since this view is hosting a table view.
			//
			bounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			using (Font headingFont = this.CreateHeadingFont())
			{
				// Measure the size of the text we need.
				//
				Size textSize = IndependentText.MeasureText("AaBbCc", headingFont, new SizeF(Single.MaxValue, Single.MaxValue));

				bounds.Y += textSize.Height + UIElementSize.StandardPadding * 2;
				bounds.Height -= textSize.Height + UIElementSize.StandardPadding * 2;
			}

			bounds.Height -= SetupView.ButtonHeight + UIElementSize.StandardPadding;

			using (Font helpFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				Size helpSize = IndependentText.MeasureText(LanguageStrings.HelpFirstTimeSetup, helpFont, new SizeF(bounds.Width, Single.MaxValue));
				bounds.Y += helpSize.Height + UIElementSize.StandardPadding;
				bounds.Height -= helpSize.Height + UIElementSize.StandardPadding;
			}

			return bounds;
		}

		/// <summary>
		/// Only the hosted table is placed here; the heading, help text and button are drawn rather
		/// than laid out.
		/// </summary>
		protected override void PerformLayout(Rectangle bounds)
		{
			bounds = this.CalculateHostedViewBounds(bounds);
			this.hostedScreen.Layout(bounds);
		}

		/// <summary>
		/// continueBounds is set in Draw, so before the first draw it is an empty rectangle and no
		/// tap reaches CommitOptions.
		/// </summary>
		protected override void OnTap(PointF point)
		{
			if (this.continueBounds.Contains(Point.Round(point)))
			{
				CommitOptions();
			}
		}

		/// <summary>
		/// Caps the panel at 80 mm by 120 mm; children are measured against the table area worked
		/// out for that size, as an upper limit.
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			int width = (int)Math.Min((float)availableWidth, ScaledRendering.MM(80));
			int height = (int)Math.Min((float)availableHeight, ScaledRendering.MM(120));

			var hostedBounds = CalculateHostedViewBounds(new Rectangle(0, 0, width, height));

			for (int i = 0; i < this.ChildCount; i++)
			{
				var child = this.GetChildAt(i);
				this.MeasureChild(child, MeasureSpec.MakeMeasureSpec(hostedBounds.Width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(hostedBounds.Height, MeasureSpecMode.AtMost));
			}

			return new SizeF(width, height);
		}
	}
}
