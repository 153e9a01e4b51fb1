/*
 * Computes how far the bearing to the course target is from the current track and draws it as a
 * small boxed readout. A change to position, track, target or options reruns CalculateFields.
 * CalculateFields snaps the difference to a multiple of 5 and asks for a redraw only when
 * AreNumbersDifferent reports that the reading changed. DrawBackground sizes and places the box in
 * drawingBounds, and DrawForeground then draws inside it. The foreground shows a no-data flag, an
 * up arrow for zero, or a left or right arrow with the number.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;
using System.Globalization;

namespace Garvelix.PelroZo.Navigation.Instruments
{

	internal class CourseCorrectionIndicator	:	InstrumentBase
	{

        #region Fields

        private CourseGuard courseGuard;
        private NavigationData navigationData;
		private InstrumentOptions options;
        /// <summary>
        /// NaN means there is no reading; DrawForeground shows the no-data flag for it.
        /// </summary>
        private float reading = Single.NaN;

        /// <summary>
        /// Written by DrawBackground and read by DrawForeground, so the foreground relies on the
        /// background having been laid out first.
        /// </summary>
        private RectangleF drawingBounds;

        #endregion
        #region Construction

        public CourseCorrectionIndicator(CourseGuard courseGuard, NavigationData navigationData, InstrumentOptions options)
		
		{

            this.courseGuard = courseGuard;
            this.navigationData = navigationData;
			this.options = options;

            
            // Dispose passes the same arguments so it reaches the same monitors. Removing a new
            // delegate works because delegates compare equal by target and method.
            navigationData.GetPositionMonitor(0.25).ValueChanged += new EventHandler(OnDependentItemChanged);
            navigationData.GetTrackMonitor(2.0F).ValueChanged += new EventHandler(OnDependentItemChanged);
            courseGuard.TargetPositionChanged += new EventHandler(OnDependentItemChanged);
            options.OptionsChanged += new EventHandler(OnDependentItemChanged);

            CalculateFields();

        }

        public override void Dispose()
		
		{


            navigationData.GetPositionMonitor(0.25).ValueChanged -= new EventHandler(OnDependentItemChanged);
            navigationData.GetTrackMonitor(2.0F).ValueChanged -= new EventHandler(OnDependentItemChanged);
            courseGuard.TargetPositionChanged -= new EventHandler(OnDependentItemChanged);
            options.OptionsChanged -= new EventHandler(OnDependentItemChanged);

            base.Dispose();

        }

        #endregion
        #region Drawing

        protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{

            using (Font dataFont = options.CreateDataFont())
			{

				// The box fits four characters of the data font. It is centred horizontally and
				// sits on the bottom edge of bounds. Integer division is used here, so with
				// bounds.Width 101 and a text width of 41, the box starts at bounds.X + 50 - 20.
				Size actualSize = IndependentText.MeasureText(context.Graphics, "0000", dataFont, TextFormattingInformation.CentreCentreTextFormat);

				drawingBounds = new RectangleF(
					bounds.X + bounds.Width / 2 - actualSize.Width / 2,
					bounds.Bottom - actualSize.Height,
					actualSize.Width,
					actualSize.Height);

			}

			SkyDemonBrush instrumentBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(175, ColorUtility.Black));
			context.DrawRectangle(drawingBounds, instrumentBrush, null);


			SkyDemonPen magentaPen = new SkyDemonPen(SkyDemonColorTable.InstrumentMagentaLineColor);
			// Only three sides are outlined: left, top and right. The bottom edge is left open.
			context.DrawLines(magentaPen, new PointF[] {
				new PointF(drawingBounds.X, drawingBounds.Bottom),
				new PointF(drawingBounds.X, drawingBounds.Y),
				new PointF(drawingBounds.Right, drawingBounds.Y),
				new PointF(drawingBounds.Right, drawingBounds.Bottom) });
		
		}

        protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			if (Single.IsNaN(reading))
			{

				InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, Rectangle.Round(drawingBounds));
				return;

			}

            // A zero reading is drawn as an up arrow 30% as wide and 60% as tall as the box,
            // centred, with no number.
            if (reading == 0)
			{

                SizeF arrowSize = new SizeF(drawingBounds.Width * 0.3F, drawingBounds.Height * 0.6F);
				RectangleF arrowBounds = new RectangleF(
					(float) Math.Round(drawingBounds.X + drawingBounds.Width / 2F - arrowSize.Width / 2F),
					(float) Math.Round(drawingBounds.Y + drawingBounds.Height / 2F - arrowSize.Height / 2F),
					arrowSize.Width,
					arrowSize.Height);

				InstrumentDrawingUtilities.DrawUpArrow(context.Graphics, arrowBounds);
                return;

			}

			using (Font dataFont = options.CreateDataFont())
			{

                // The sign only picks the arrow direction, and the magnitude is capped at 95. For
                // example, a reading of -120 displays as 95.
                int displayValue = Math.Abs((int) Math.Round(reading));
                displayValue = Math.Min(displayValue, 95);

                string readingText = displayValue.ToString(CultureInfo.InvariantCulture);
				
				Size textSize = IndependentText.MeasureText(context.Graphics, readingText, dataFont, TextFormattingInformation.CentreCentreTextFormat);

				SizeF arrowSize = new SizeF(0F, drawingBounds.Height * 0.8F);
				arrowSize.Width = arrowSize.Height * 0.7F;

				float packSpacing = drawingBounds.Height * 0.1F;

                // The arrow, the gap and the text are centred as one group. For a box 20 high, the
                // arrow is 16 high and 11.2 wide, and the gap is 2.
                float arrowLeft = (float) Math.Round(drawingBounds.X + drawingBounds.Width / 2F - (arrowSize.Width + packSpacing + textSize.Width) / 2F);

				RectangleF arrowBounds = new RectangleF(
					arrowLeft,
					(float) Math.Round(drawingBounds.Y + drawingBounds.Height / 2F - arrowSize.Height / 2F),
					arrowSize.Width,
					arrowSize.Height);
				
				// A positive reading gives a left arrow and a negative one gives a right arrow.
				if (reading > 0)
				{
                    InstrumentDrawingUtilities.DrawLeftArrow(context.Graphics, arrowBounds);
				}
				else
				{

					InstrumentDrawingUtilities.DrawRightArrow(context.Graphics, arrowBounds);

				}


                // At the capped value of 95 only the arrow is drawn.
                if (displayValue != 95)
				{

                    float textLeft = arrowLeft + arrowSize.Width + packSpacing;

                    IndependentText.DrawText(context.Graphics, readingText, dataFont, Rectangle.Round(new RectangleF(textLeft, drawingBounds.Y, textSize.Width, drawingBounds.Height)),
						TextFormattingInformation.CentreCentreTextFormat, ColorUtility.White, ColorUtility.Black);

				}

				

			}




		}



        #endregion
        #region Event Handlers

        private void OnDependentItemChanged(object sender, EventArgs e)
		{

            CalculateFields();

        }

        private void CalculateFields()
		
		{

            float newReading = Single.NaN;

            // The target, the position and the track must all be known. Otherwise the reading
            // falls back to NaN.
            if (courseGuard.TargetPosition != EarthPosition.Unknown && navigationData.Position != EarthPosition.Unknown && !Single.IsNaN(navigationData.Track))
			{

                newReading = (float) BearingUtilities.GetDifference((float) GreatCircle.CalculateHeading(navigationData.Position, courseGuard.TargetPosition), navigationData.Track);
                // The cast truncates toward zero. So 23 becomes 20 and -23 becomes -20, and any
                // difference under 5 in size becomes 0.
                newReading = (int) (newReading / 5F) * 5;

            }

            if (AreNumbersDifferent(newReading, reading, 1.0))
			{

                reading = newReading;
                RequestRedraw();

            }

        }

        #endregion

        public override Size GetRequiredSize(Graphics graphics)
		{
			using (Font dataFont = options.CreateDataFont())
			{

				Size requiredSize = IndependentText.MeasureText(graphics, "0000", dataFont, TextFormattingInformation.CentreCentreTextFormat);


				// The width is at least the hit-test size, so the instrument stays large enough to
				// tap.
				requiredSize.Width = Math.Max(requiredSize.Width, ScaledRendering.HitTestSize);
				requiredSize.Height = Math.Max(requiredSize.Width, (int)(ScaledRendering.HitTestSize * 0.75));

				return requiredSize;

			}
		}
	}

}
