/*
 * Draws a rounded pill that shows the selected journey's total distance on the left and its total
 * time on the right, split by a circle with a small arrow, and raises Touched when tapped while
 * shown. The constructor subscribes to changes in trip selection, local flight and formatting
 * options. The SelectedJourney setter moves a subscription to the weight, balance and fuel results
 * of whichever journey is selected. Each of these events leads to OnDependentItemChanged, which
 * recomputes the texts, the warning colours and the visibility, then asks for a redraw and a new
 * layout. Measure and Draw both give the two text halves the wider of their widths, so the circle
 * sits in the middle of the pill.
 */
using System;
using System.Drawing;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.Mapping;

using Font = System.Drawing.Font;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Provides an indicator of statistics about the currently selected route 
	/// </summary>
	class RouteStatisticsView : BasicView
	{
        /// <summary>
        /// Starts false, matching the zero Alpha set in the constructor, so the first time
        /// IsVisible becomes true the fade-in runs.
        /// </summary>
        bool isVisible;
        bool showingWarning;
		Color foreColor;
        Color fillColor;
        Color borderColor;
		/// <summary>
		/// Border pen thickness: 0.2 mm converted to pixels once, when the view is created, and
		/// truncated to an int. It is used as the pen width and also pads the measured size.
		/// </summary>
		int borderSize = (int)ScaledRendering.MM(0.2f);
		/// <summary>
		/// Circle diameter in pixels: 6 mm on screens whose smaller side is at least 3 inches, 5 mm
		/// otherwise. It is worked out again on every use.
		/// </summary>
		int CircleSize { get { return (int)ScaledRendering.MM(FullDisplay ? 6 : 5); } }

		/// <summary>
		/// Fires when the user taps the item
		/// </summary>
		public event EventHandler Touched;

		/// <summary>
		/// Set by Draw and read by CircleBounds, so it only holds a real position after the first
		/// draw.
		/// </summary>
		PointF circleOrigin;

		string leftText = string.Empty;
        string rightText = string.Empty;
        Journey selectedJourney;
        PlanningServices planningServices;

        /// <summary>
        /// Initialises a new instance of the <see cref="RouteStatisticsView" /> class.
        /// </summary>
        /// <param name="planningServices">The data for which to show information.</param>
		public RouteStatisticsView(PlanningServices planningServices)
		{
            this.planningServices = planningServices;
            SetBackgroundColor(ColorUtility.Transparent);
            SetNormalColours();

            // Fully transparent until IsVisible first becomes true; the texts also stay empty
            // until one of the subscribed events fires, since the constructor does not compute
            // them itself.
            Alpha = 0f;

            // Hooks the current journey's results before listening for later selection changes, so
            // no change is missed in between.
            SelectedJourney = planningServices.Trip.SelectedJourney;
            planningServices.Trip.SelectedJourneyChanged += OnSelectedJourneyChanged;

            planningServices.LocalFlightChanged += OnDependentItemChanged;
            FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;
		}

        /// <summary>
        /// Assigning the same journey again does nothing. Otherwise the handler is removed from the
        /// old journey's results before it is added to the new one, so at most one journey's
        /// results drive updates, and a null journey leaves none subscribed.
        /// </summary>
        Journey SelectedJourney
        {
            get { return this.selectedJourney; }
            set
            {
                // Release the connection with the previous selected journey if any.
                if (value != this.selectedJourney)
                {
                    if (this.selectedJourney != null)
                    {
                        this.selectedJourney.WeightBalanceFuel.ResultsChanged -= OnDependentItemChanged;
                    }

                    this.selectedJourney = value;

                    // Hook up to the connection with the new journey.
                    if (this.selectedJourney != null)
                    {
                        this.selectedJourney.WeightBalanceFuel.ResultsChanged += OnDependentItemChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the subscription first, so the recompute that follows reads the newly selected
        /// journey.
        /// </summary>
        void OnSelectedJourneyChanged(object sender, EventArgs e)
        {
            SelectedJourney = planningServices.Trip.SelectedJourney;
            this.OnDependentItemChanged(sender, e);
        }


        #region Colours

        /// <summary>
        /// Each colour setter redraws only when its value changes, so switching between colour sets
        /// can request up to three invalidations.
        /// </summary>
        void SetNormalColours()
        {
            ForeColor = ColorUtility.Black;
            FillColor = ColorUtility.White;
            BorderColor = ColorUtility.Black;
        }

        void SetWarningColours()
        {
            ForeColor = SkyDemonColorTable.RedWarningColors.Text;
            FillColor = SkyDemonColorTable.RedWarningColors.Background;
            BorderColor = SkyDemonColorTable.RedWarningColors.Border;
        }

        /// <summary>
        /// Used for both labels and for the arrow fill.
        /// </summary>
        Color ForeColor
        {
            get { return foreColor; }
            set
            {
                if (value != this.foreColor)
                {
                    this.foreColor = value;
                    Invalidate();
                }
            }
        }


        Color BorderColor
        {
            get { return borderColor; }
            set
            {
                if (value != borderColor)
                {
                    borderColor = value;
                    Invalidate();
                }
            }
        }


        Color FillColor
        {
            get
            {
                return this.fillColor;
            }
            set
            {
                if (value != this.fillColor)
                {
                    this.fillColor = value;
                    Invalidate();
                }
            }
        }

        #endregion


		protected virtual void OnTouched(EventArgs e)
		{
			if (Touched != null)
				Touched(this, e);
		}


		/// <summary>
		/// Taps are ignored while IsVisible is false, so a faded-out view never raises Touched.
		/// </summary>
		protected override void OnTap(PointF point)
		{
            if (IsVisible)
			    OnTouched(EventArgs.Empty);
		}


		Font CreateFont()
		{
			if (FullDisplay)
				return FontSizing.CreateReadingFont(SdFontSize.Large);
			else
				return FontSizing.CreateReadingFont(SdFontSize.Medium);
		}


		/// <summary>
		/// Static because it depends only on the screen size; it chooses both the larger font and
		/// the larger circle.
		/// </summary>
		static bool FullDisplay
		{
			get { return ScaledRendering.MinimumScreenSizeInches >= 3f; }
		}


        /// <summary>
        /// Warns when a takeoff time has been set (anything other than DateTime.MinValue) and is
        /// already earlier than the current UTC time. Otherwise it warns when the aircraft-warnings
        /// writer appends any text to the builder; only the builder's length is checked, not the
        /// two out flags.
        /// </summary>
        bool ShouldWarningBeShown()
        {
            if (planningServices.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue && planningServices.Trip.SelectedJourney.TakeoffTime < DateTime.UtcNow)
                return true;

            System.Text.StringBuilder errors = new System.Text.StringBuilder();

            bool limitationsBreached, warningsIssued;
            FlightDetailsHtmlOutput.AddAircraftWarnings(
                errors,
                planningServices.Trip.SelectedJourney,
                out limitationsBreached,
                out warningsIssued);

            return errors.Length > 0;
        }
        
        /// <summary>
        /// Responds to routes and other dependent items about which information is displayed being changed.
        /// </summary>
		void OnDependentItemChanged(object sender, EventArgs e)
		{
            // The colours are updated first; the ShowingWarning setter swaps colour sets only when
            // the flag actually changes.
            ShowingWarning = ShouldWarningBeShown();

            // Three cases. A route with positive distance shows distance and time. With no route,
            // a local flight with a known centre shows only its radius, on the right side.
            // Otherwise the view fades out. For example, no route and a centre with radius 10 give
            // an empty left text and the formatted 10 on the right.
            if (planningServices.Trip.SelectedJourney.TotalDistance > 0d)
            {
                // Populate normally.

                leftText = FormattingOptions.Default.FormatDistance(planningServices.Trip.SelectedJourney.TotalDistance, true);

                // A positive distance with zero total time is labelled "Not Flyable" instead of a
                // formatted zero duration.
                string rightTextTemp = planningServices.Trip.SelectedJourney.TotalTime == TimeSpan.Zero ? "Not Flyable" : FormattingOptions.Default.FormatTimeSpan(planningServices.Trip.SelectedJourney.TotalTime);
                
                rightText = rightTextTemp;

				IsVisible = true;
			}
            else if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
            {
                // Local flight is being planned.

                leftText = string.Empty;
                rightText = FormattingOptions.Default.FormatDistance(planningServices.LocalFlightRadius);

                IsVisible = true;
            }
            else
            {
                IsVisible = false;
            }

			// The text widths change with the content, so a redraw and a new measurement are both
			// requested.
			Invalidate();
			RequestLayout();
		}


        bool ShowingWarning
        {
            get
            {
                return this.showingWarning;
            }
            set
            {
                if (value != this.showingWarning)
                {
                    this.showingWarning = value;


                    if (ShowingWarning)
                    {
                        SetWarningColours();
                    }
                    else
                    {
                        SetNormalColours();
                    }
                }
            }
        }


        /// <summary>
        /// Fades between opacity 0 and 1 over 250 ms, and FillAfter keeps the end state. Visibility
        /// is set to Visible when showing; hiding is done by the animation alone.
        /// </summary>
        bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                if (value != this.isVisible)
                {
                    this.isVisible = value;

                    if (value)
                    {
                        Visibility = Android.Views.ViewStates.Visible;
                    }

                    // The new value is already stored at this point, so IsVisible reads the target
                    // state: showing animates 0 to 1 and hiding animates 1 to 0.
                    var animation = new AlphaAnimation(IsVisible ? 0 : 1, IsVisible ? 1 : 0);
                    
                    animation.Duration = 250l;
                    animation.FillAfter = true;
                                        
                    StartAnimation(animation);

                    // Alpha is raised to 1 after the animation starts, so from then on the
                    // animation, not Alpha, decides what is seen.
                    Alpha = 1f;
                }
            }
        }


		/// <summary>
		/// A square of side CircleSize centred on circleOrigin. The halving is integer division, so
		/// a 31-pixel circle gives an offset of 15.
		/// </summary>
		public RectangleF CircleBounds
		{
			get { return new RectangleF(this.circleOrigin.X - CircleSize / 2, this.circleOrigin.Y - CircleSize / 2, CircleSize, CircleSize); }
		}

		protected override void Draw(DrawingContext context)
		{
			var bounds = this.Bounds;

			using (var font = CreateFont())
			{
				var leftTextSize = context.MeasureText(leftText, font);
				var rightTextSize = context.MeasureText(rightText, font);
				// Both halves get the wider width; for example, widths 40 and 60 both become 60.
				// This places the circle in the horizontal middle of the pill, which spans left
				// text, circle, right text and two paddings, at the height of the text.
				leftTextSize.Width = Math.Max(leftTextSize.Width, rightTextSize.Width);
				rightTextSize.Width = Math.Max(leftTextSize.Width, rightTextSize.Width);
				var textHeight = Math.Max(leftTextSize.Height, rightTextSize.Height);

				// Circle centre: past the border, the padding and the left text plus half the
				// circle horizontally, and at the vertical middle of the bounds.
				this.circleOrigin = new PointF(bounds.X + this.borderSize + UIElementSize.StandardPadding + leftTextSize.Width + this.CircleSize / 2,
				                              bounds.Y + bounds.Height / 2);

				// Rounded rectangle
				using (var path = DrawingExtensions.CreateRoundedRectangle(new RectangleF(this.circleOrigin.X - this.CircleSize/2 - leftTextSize.Width - UIElementSize.StandardPadding, 
				                                                                   bounds.Y + bounds.Height / 2 - textHeight / 2, leftTextSize.Width + this.CircleSize + rightTextSize.Width + UIElementSize.StandardPadding * 2, textHeight), UIElementSize.StandardPadding))
				{
					var fillBrush = new SkyDemonSolidBrush(FillColor);
					var borderPen = new SkyDemonPen(BorderColor, this.borderSize);

					context.DrawPath(path, fillBrush, borderPen);

					// The circle is inset by half the pen thickness so that its stroke stays
					// within CircleSize.
					context.DrawEllipse(new RectangleF(circleOrigin.X + borderPen.Thickness / 2 - CircleSize / 2, 
					                                   circleOrigin.Y + borderPen.Thickness / 2 - CircleSize / 2, this.CircleSize - borderPen.Thickness, this.CircleSize - borderPen.Thickness),
					                    fillBrush, borderPen);

					// A fill-only band, as tall as the pill's interior and slightly wider than the
					// circle, paints over the circle's outline inside the pill. Only the circle's
					// arcs above and below the pill stay outlined.
					context.DrawRectangle(new RectangleF(circleOrigin.X - CircleSize / 2 - this.borderSize / 2, circleOrigin.Y + borderPen.Thickness / 2 - textHeight / 2, 
					                                     CircleSize + this.borderSize, textHeight - borderPen.Thickness), fillBrush);
				}

				// Labels
				var leftTextBounds = new Rectangle((int)(circleOrigin.X - CircleSize / 2 - leftTextSize.Width), (int)(circleOrigin.Y - leftTextSize.Height / 2), leftTextSize.Width, leftTextSize.Height);
				// Each label is centred in a box of the shared width beside the circle, left or
				// right.
				context.DrawText(leftText, font, leftTextBounds, TextHAlign.Center, TextVAlign.Middle, false, ForeColor, ColorUtility.Transparent);

				var rightTextBounds = new Rectangle((int)(circleOrigin.X + CircleSize / 2), (int)(circleOrigin.Y - rightTextSize.Height / 2), rightTextSize.Width, rightTextSize.Height);
				context.DrawText(rightText, font, rightTextBounds, TextHAlign.Center, TextVAlign.Middle, false, ForeColor, ColorUtility.Transparent);

                // Arrow
                var arrowCentre = PolygonUtilities.GetCirclePoint(circleOrigin, bounds.Height * 0.05f, 0);
                // The arrow's centre is offset from the circle centre by 5% of the view height at
                // angle 0. Its three corners lie 15% of the circle size from that centre, at 270,
                // 90 and 180.
                float arrowDist = CircleSize * 0.15f;
                context.DrawPolygon(new PointF[] {
                    PolygonUtilities.GetCirclePoint(arrowCentre, arrowDist, 270),
                    PolygonUtilities.GetCirclePoint(arrowCentre, arrowDist, 90),
                    PolygonUtilities.GetCirclePoint(arrowCentre, arrowDist, 180)
                }, new SkyDemonSolidBrush(ForeColor));
           }
        }


		/// <summary>
		/// Width is both equalised text widths plus two paddings, two borders and the circle.
		/// Example with texts 40 and 60 wide, padding 8, border 1 and circle 30: 60+60+16+2+30 =
		/// 168.
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			using (var font = CreateFont())
			{
				var leftTextSize = IndependentText.MeasureText(this.leftText, font);
				var rightTextSize = IndependentText.MeasureText(this.rightText, font);
				leftTextSize.Width = Math.Max(leftTextSize.Width, rightTextSize.Width);
				rightTextSize.Width = Math.Max(leftTextSize.Width, rightTextSize.Width);
				
				var width = leftTextSize.Width + rightTextSize.Width + UIElementSize.StandardPadding * 2 + this.borderSize * 2;
				// The fixed sample string keeps the height the same whatever the texts are,
				// including when they are empty; the height is then raised to at least the circle
				// size and the border is added.
				var height = IndependentText.MeasureText("AaBbCc", font).Height;
                
                var totalWidth = width + CircleSize;

                height = Math.Max(height, CircleSize);
                height += this.borderSize;

				return new Size(totalWidth, height);
			}
		}
	}
}
