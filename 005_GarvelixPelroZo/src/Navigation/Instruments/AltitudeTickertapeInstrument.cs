/*
 * Draws a vertical altitude tape with several layers: a stretched background strip, a scale of
 * 100-foot marks labelled every 200 feet that slides with the current altitude, a
 * vertical-accuracy bar at the left edge, an orange-outlined readout box whose last two digits
 * scroll in 20-foot steps, and the vertical units label at the bottom right. Altitude and accuracy
 * changes from the navigation data request a redraw, and drawing reads both values again.
 * DrawBackground stores the bounds that ClientRectangle returns, so DrawForeground's clip and
 * scale centre depend on DrawBackground having run first.
 */
using System;
using Garvelix.Aviation;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal class AltitudeTickertapeInstrument : InstrumentBase
	{
        /// <summary>
        /// Shared by every instance and rebuilt in DrawBackground whenever the drawn width differs
        /// from the cached width; its height is fixed at 5 pixels and is stretched over the bounds.
        /// </summary>
        private static Bitmap InstrumentBackgroundBitmap;

		private NavigationData navigationData;
		private InstrumentOptions options;

		/// <summary>
		/// Set by each DrawBackground call and read through ClientRectangle; it is an empty
		/// rectangle until the first background draw.
		/// </summary>
		private Rectangle controlBounds;

		/// <summary>
		/// NaN means no altitude is known; DrawForeground then shows the no-data flag instead of
		/// the tape.
		/// </summary>
		private float altitude = float.NaN;

		public AltitudeTickertapeInstrument(NavigationData navigationData, InstrumentOptions options)
		{
			this.navigationData = navigationData;
			this.options = options;

			// Set through the property, which requests a redraw; the comparison with the initial
			// NaN is always unequal.
			Altitude = this.navigationData.Altitude;

			// Dispose removes these handlers from monitors fetched with the same arguments, so the
			// two sets of calls must stay in step.
			this.navigationData.GetAltitudeMonitor(1f).ValueChanged += new EventHandler(OnAltitudeChanged);
			this.navigationData.GetVerticalAccuracyMonitor(5f).ValueChanged += new EventHandler(OnVerticalAccuracyChanged);
		}

        public override void Dispose()
        {
            this.navigationData.GetAltitudeMonitor(1f).ValueChanged -= new EventHandler(OnAltitudeChanged);
            this.navigationData.GetVerticalAccuracyMonitor(5f).ValueChanged -= new EventHandler(OnVerticalAccuracyChanged);
            base.Dispose();
        }
		/// <summary>
		/// The accuracy value is read from the navigation data at draw time, so only a redraw is
		/// needed here.
		/// </summary>
		private void OnVerticalAccuracyChanged(object sender, EventArgs e)
		{
			RequestRedraw();
		}

		private void OnAltitudeChanged(object sender, EventArgs e)
		{
			Altitude = this.navigationData.Altitude;
		}

		protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{
			// Remembered for ClientRectangle, which DrawForeground and DrawScale use for the clip
			// width and the scale's centre line.
			this.controlBounds = bounds;

            // The old bitmap is disposed before it is replaced; only the width is compared because
            // the height never changes.
            if (InstrumentBackgroundBitmap == null || InstrumentBackgroundBitmap.Width != bounds.Width)
            {
                if (InstrumentBackgroundBitmap != null)
                    InstrumentBackgroundBitmap.Dispose();
                InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap(bounds.Width);
            }
            context.Graphics.DrawImage(InstrumentBackgroundBitmap, bounds, new Rectangle(0, 0, InstrumentBackgroundBitmap.Width, InstrumentBackgroundBitmap.Height), GraphicsUnit.Pixel);

			// One-pixel grey lines on the left and right edges; Right - 1 keeps the right line
			// inside the bounds.
			using (Pen borderPen = new Pen(Color.FromArgb(75, 75, 75), 1f))
				context.Graphics.DrawLine(borderPen, bounds.X, bounds.Y, bounds.X, bounds.Bottom);
			using (Pen borderPen = new Pen(Color.FromArgb(75, 75, 75), 1f))
				context.Graphics.DrawLine(borderPen, bounds.Right - 1, bounds.Y, bounds.Right - 1, bounds.Bottom);
		}

        private static Bitmap CreateInstrumentBackgroundBitmap(int width)
        {
            // The embedded image is drawn scaled into the strip, with the source starting 9 rows
            // down; if the resource cannot be loaded or drawn, the strip is cleared to black
            // instead.
            Bitmap bitmap = new Bitmap(width, 5);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                try
                {
                    using (Bitmap imageBitmap = new Bitmap(typeof(InstrumentBase).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.instrument.bmp")))
                        g.DrawImage(imageBitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), new Rectangle(0, 9, imageBitmap.Width, imageBitmap.Height), GraphicsUnit.Pixel);
                }
                catch
                {
                    g.Clear(Color.Black);
                }
            }
            return bitmap;
        }

		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			if (float.IsNaN(this.Altitude))
			{
				InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, (RectangleF)bounds);
				return;
			}

            RectangleF tickertapBounds = (RectangleF)bounds;

            Region oldClip = context.Graphics.Clip;
            // The clip spans the control's full width but only the tape's vertical extent, so
            // scale ticks and the accuracy bar are cut off above and below the tape.
            context.Graphics.Clip = new Region(new Rectangle(this.ClientRectangle.X, (int)tickertapBounds.Y, this.ClientRectangle.Width, (int)tickertapBounds.Height));

            // The height cancels out, so pixelsPer100Ft equals DotsPerInch / 4, which is 100 feet
            // per quarter inch; at 160 dpi a 400-pixel control gives inchesHigh 10 and 40 pixels
            // per 100 feet.
            double inchesHigh = ((double)ClientRectangle.Height / (double)ScaledRendering.DotsPerInch) * 4;
            float pixelsPer100Ft = ClientRectangle.Height / (float)inchesHigh;

			DrawScale(context.Graphics, Rectangle.Round(tickertapBounds), pixelsPer100Ft);

			DrawAccuracy(context.Graphics, Rectangle.Round(tickertapBounds), pixelsPer100Ft);

            // The clip is restored before the readout box and units label, so those are drawn on
            // top of the scale and are not limited by the tape clip.
            context.Graphics.Clip = oldClip;

            DrawAltitude(context.Graphics, Rectangle.Round(tickertapBounds));

            string verticalUnitsText = FormattingOptions.Default.GetVerticalDistanceUnits();
            using (System.Drawing.Font verticalUnitsFont = FontSizing.CreateReadingFont(SdFontSize.Small, FontStyle.Regular))
            {
                System.Drawing.Size verticalUnitsSize = IndependentText.MeasureText(context.Graphics, verticalUnitsText, verticalUnitsFont, TextFormattingInformation.LeftCentreTextFormat);
                // The label gets 4 pixels of padding in width and 2 in height, then sits in the
                // tape's bottom-right corner.
                verticalUnitsSize.Width += 4;
                verticalUnitsSize.Height += 2;
                Rectangle verticalUnitsRectangle = new Rectangle((int)tickertapBounds.Right - verticalUnitsSize.Width, (int)tickertapBounds.Bottom - verticalUnitsSize.Height, verticalUnitsSize.Width, verticalUnitsSize.Height);
                using (TextFormattingInformation verticalUnitsTextFormat = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Near, true))
                    IndependentText.DrawText(context.Graphics, verticalUnitsText, verticalUnitsFont, verticalUnitsRectangle, verticalUnitsTextFormat, System.Drawing.Color.White);
            }
		}

        private void DrawAccuracy(Graphics graphics, Rectangle bounds, float pixelsPerHundredFeet)
        {
            if (float.IsNaN(this.navigationData.VerticalAccuracyFeet))
                return;

            // Bar thickness is 1% of the width, never less than 2 pixels.
            float visualWidth = Math.Max(bounds.Width * 0.01f, 2f);

            // The length covers the whole accuracy range centred on the middle line; at 40 pixels
            // per 100 feet, 50 feet of accuracy gives 20 pixels, from 10 above to 10 below centre.
            float verticalAccuracyLength = pixelsPerHundredFeet * this.navigationData.VerticalAccuracyFeet / 100.0f;

            PointF startPoint = new PointF(bounds.X + visualWidth / 2.0f,
                bounds.Y + bounds.Height / 2 - verticalAccuracyLength / 2.0f);
            PointF endPoint = new PointF(bounds.X + visualWidth / 2.0f,
                bounds.Y + bounds.Height / 2 + verticalAccuracyLength / 2.0f);

            using (Pen p = new Pen(AltitudeInstrument.GetVerticalAccuracyColor(this.navigationData.VerticalAccuracyFeet), visualWidth))
            {
                graphics.DrawLine(p, startPoint, endPoint);
                // End serifs are added only when the bar is longer than three thicknesses; with a
                // 2-pixel bar it must exceed 6 pixels.
                if ((endPoint.Y - startPoint.Y) > (visualWidth * 3.0f))
                {
                    graphics.DrawLine(p, startPoint.X, startPoint.Y, startPoint.X + visualWidth * 2.0f, startPoint.Y);
                    graphics.DrawLine(p, endPoint.X, endPoint.Y, endPoint.X + visualWidth * 2.0f, endPoint.Y);
                }
            }
        }

		private void DrawAltitude(Graphics graphics, Rectangle scrollerBounds)
		{
			// Stroke width and unit of the box geometry: 3% of the width, at least 2 pixels.
			float visualWidth = Math.Max(scrollerBounds.Width * 0.03f, 2f);

            float fontSize;
            // The font size is fitted to 90% of the width using five sample digits at 10000 feet
            // and above and four below that.
            using (System.Drawing.Font font = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, scrollerBounds.Width * 0.9f, (this.Altitude >= 10000) ? "99999" : "9999"))
            {
                // No font fits the width, so the altitude readout is not drawn.
                if (font == null)
                    return;
                fontSize = font.Size;
            }

            using (System.Drawing.Font boxFont = new Font(FontSizing.ReadingFontFamily, fontSize, FontStyle.Bold))
            using (System.Drawing.Font hundredFont = new Font(FontSizing.ReadingFontFamily, fontSize * 0.8f, FontStyle.Bold))
            {
                // The hundreds digit rolls over early once the tens reach 90; at 1295 feet, 295
                // becomes 305 and the box shows 3.
                int hundreds = ((int)Altitude) % 1000;
                if (((int)Altitude) % 100 >= 90)
                    hundreds = (hundreds + 10) % 1000;

                string hundredsString = hundreds.ToString("000");
                Size hundredsSize = IndependentText.MeasureText(graphics, hundredsString, hundredFont, TextFormattingInformation.LeftCentreTextFormat);

                int thousands = ((int)Altitude) / 1000;
                // At 2995 feet, hundreds become 005 and thousands go from 2 to 3, so the box reads
                // 3, 0 before the tens reach 00.
                if ((((int)Altitude) % 100 >= 90) && (((int)Altitude) % 1000 >= 900))
                    thousands += 1;

                string thousandsString = thousands.ToString("0");
                Size thousandsSize = IndependentText.MeasureText(graphics, thousandsString, boxFont, TextFormattingInformation.LeftCentreTextFormat);

                int middle = scrollerBounds.Y + scrollerBounds.Height / 2;
                // Box height is 1.8 times the hundreds text height, leaving room for the scrolling
                // tens above and below the centre row.
                int boxHeight = (int)Math.Round(hundredsSize.Height * 1.8);

                PointF[] points = new PointF[11] {
                    /* . */ new PointF(scrollerBounds.X + visualWidth * 3, middle),
                    /* A */ new PointF(scrollerBounds.X + visualWidth * 5, middle - visualWidth * 2),
                    /* B */ new PointF(scrollerBounds.X + visualWidth * 5, middle + visualWidth * 2 - boxHeight / 2),
                    /* C */ new PointF(scrollerBounds.X + visualWidth * 7, middle - boxHeight / 2),
                    /* D */ new PointF(scrollerBounds.X + visualWidth * 5 + thousandsSize.Width + hundredsSize.Width, middle - boxHeight / 2),
                    /* E */ new PointF(scrollerBounds.X + visualWidth * 5 + thousandsSize.Width + hundredsSize.Width + visualWidth * 2, middle + visualWidth * 2 - boxHeight / 2),
                    /* F */ new PointF(scrollerBounds.X + visualWidth * 5 + thousandsSize.Width + hundredsSize.Width + visualWidth * 2, middle + boxHeight / 2 - visualWidth * 2),
                    /* G */ new PointF(scrollerBounds.X + visualWidth * 5 + thousandsSize.Width + hundredsSize.Width, middle + boxHeight / 2),
                    /* H */ new PointF(scrollerBounds.X + visualWidth * 7, middle + boxHeight / 2),
                    /* I */ new PointF(scrollerBounds.X + visualWidth * 5, middle + boxHeight / 2 - visualWidth * 2),
                    /* J */ new PointF(scrollerBounds.X + visualWidth * 5, middle + visualWidth * 2)
                };

                using (SolidBrush b = new SolidBrush(Color.Black))
                    graphics.FillPolygon(b, points);
                using (Pen p = new Pen(Color.Orange, visualWidth))
                    graphics.DrawPolygon(p, points);

                // The text area is inset half a stroke from the box's left side and one stroke
                // from its top and bottom.
                Rectangle thousandsRect = Rectangle.Round(new RectangleF(scrollerBounds.X + visualWidth * 5.5f, middle - boxHeight / 2 + visualWidth, thousandsSize.Width + hundredsSize.Width + visualWidth, boxHeight - visualWidth * 2));
                IndependentText.DrawText(graphics, thousandsString, boxFont, thousandsRect, TextFormattingInformation.LeftCentreTextFormat, Color.White);
                // Moves the area past the thousands digits plus one pixel so the hundreds digit
                // follows directly.
                thousandsRect.X += thousandsSize.Width + 1;
                thousandsRect.Width -= (thousandsSize.Width + 1);
                IndependentText.DrawText(graphics, hundredsString.Substring(0, 1), hundredFont, thousandsRect, TextFormattingInformation.LeftCentreTextFormat, Color.White);

                Region oldClip = graphics.Clip;
                // Clips to the area right of the thousands, so scrolling tens are cut off at the
                // box edges.
                graphics.Clip = new Region(thousandsRect);
                DrawScrollingTens(graphics, thousandsRect, hundredFont, TextFormattingInformation.LeftCentreTextFormat, Color.White, hundredsSize.Height * 0.75f);
                graphics.Clip = oldClip;
            }
		}

        private void DrawScrollingTens(Graphics graphics, Rectangle textBounds, Font font, TextFormattingInformation format, Color color, float textSize)
        {
            // Integer division truncates to a 20-foot step; at 1234.6 feet, Round gives 1235, and
            // 1235 / 20 * 20 gives 1220.
            int roundedAlt = ((int)Math.Round(Altitude) / 20) * 20;
            // Moves right by one digit width to place the tens after the hundreds digit, and down
            // one row so the loop's first label sits below centre.
            textBounds.Offset(IndependentText.MeasureText(graphics, "7", font, format).Width, (int)textSize);
            // The fraction between steps shifts the column down; at 1234.6 feet the offset is
            // (14.6 / 20) times textSize, about 0.73 rows.
            textBounds.Offset(0, (int)Math.Round(((Altitude - roundedAlt) / 20.0) * textSize));
            // Draws four labels from 20 below to 40 above roundedAlt, each one row higher; for
            // 1220 these are 00, 20, 40 and 60.
            for (int tenner = roundedAlt - 20; tenner <= roundedAlt + 40; tenner += 20)
            {
                // Labels for negative altitudes are left blank.
                if (tenner >= 0)
                {
                    string ten = (tenner % 100).ToString("00");
                    IndependentText.DrawText(graphics, ten, font, textBounds, format, color);
                }
                textBounds.Offset(0, -(int)textSize);
            }
        }

		private void DrawScale(Graphics graphics, Rectangle scrollerBounds, float pixelsPerHundredFeet)
		{
			// The centre comes from the stored ClientRectangle, not from scrollerBounds.
			int centreY = ClientRectangle.Y + ClientRectangle.Height / 2;

			float visualWidth = Math.Max(scrollerBounds.Width * 0.02f, 1f);
			float hundredsWidth = Math.Max(scrollerBounds.Width * 0.03f, 2f);
			float thousandsWidth = Math.Max(scrollerBounds.Width * 0.04f, 3f);

			// At 40 pixels per 100 feet this is 2.5 feet per pixel, so a 400-pixel tape shows 500
			// feet above and below the current altitude.
			float feetPerPixel = 1.0f / (pixelsPerHundredFeet / (float)100);
			float lowestVisible = Altitude - (scrollerBounds.Height / 2) * feetPerPixel;
			float highestVisible = Altitude + (scrollerBounds.Height / 2) * feetPerPixel;

            float fontSize;
            // If no font fits 65% of the width, no scale is drawn at all; otherwise the size is
            // later capped so four digits fit the 200-foot label spacing.
            using (System.Drawing.Font font = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, System.Drawing.FontStyle.Bold, scrollerBounds.Width * 0.65f, "9999"))
            {
                if (font == null)
                    return;
                fontSize = font.Size;
            }

            using (System.Drawing.Font font = IndependentText.CreateFontToFitHeight(graphics, FontSizing.ReadingFontFamily, System.Drawing.FontStyle.Bold, pixelsPerHundredFeet * 2, "9999"))
            {
                if (font != null)
                    fontSize = Math.Min(fontSize, font.Size);
            }

            // Floor and ceiling widen the range to whole hundreds, so marks partly visible at
            // either edge are still drawn.
            int lowestHundred = (int)Math.Floor((float)lowestVisible / 100) * 100;
			int highestHundred = (int)Math.Ceiling((float)highestVisible / 100) * 100;

			using (Pen pThousands = new Pen(Color.White, visualWidth))
			using (Pen pHundreds = new Pen(Color.Gray, hundredsWidth))
			using (Pen pCurrent = new Pen(Color.Yellow, thousandsWidth))
			{
				for (int hundred = lowestHundred; hundred <= highestHundred; hundred += 100)
				{
					if (hundred < 0)
						continue;

					// Higher altitudes get smaller y values and sit above the centre; at 1250 feet
					// and 40 pixels per 100 feet, the 1300 mark is 20 pixels above centre.
					float pixelsFromCentre = centreY + ((Altitude - hundred) / (float)100) * pixelsPerHundredFeet;

					// Whole thousands get a thicker yellow mark of 4 thousandsWidth in length, and
					// other hundreds get a thinner white mark half as long.
					if (hundred % 1000 == 0)
						graphics.DrawLine(pCurrent, scrollerBounds.X, (int)pixelsFromCentre, scrollerBounds.X + thousandsWidth * 4, (int)pixelsFromCentre);
					else
						graphics.DrawLine(pThousands, scrollerBounds.X, (int)pixelsFromCentre, scrollerBounds.X + thousandsWidth * 2, (int)pixelsFromCentre);

					// Only every 200 feet is labelled: the thousands digit is followed by three
					// hundreds digits, so 1400 shows as 1 and 400, and 2000 shows 2 and 000 in
					// yellow.
					if ((hundred % 200) == 0)
					{
						string text = (hundred / 1000).ToString("0");
						Rectangle thousandsRect;
						using (System.Drawing.Font thousandFont = new Font(FontSizing.ReadingFontFamily, fontSize, System.Drawing.FontStyle.Regular))
						{
							Size textSize = IndependentText.MeasureText(graphics, text, thousandFont, TextFormattingInformation.LeftCentreTextFormat);
							thousandsRect = Rectangle.Round(new RectangleF(scrollerBounds.X + thousandsWidth * 5, (int)pixelsFromCentre - textSize.Height / 2, scrollerBounds.Width - thousandsWidth * 5, textSize.Height));
							IndependentText.DrawText(graphics, text, thousandFont, thousandsRect, TextFormattingInformation.LeftCentreTextFormat, hundred % 1000 == 0 ? Color.Yellow : Color.White);
							thousandsRect.X += textSize.Width;
							thousandsRect.Width -= textSize.Width;
						}

						text = (hundred % 1000).ToString("000");
						using (System.Drawing.Font hundredFont = new Font(FontSizing.ReadingFontFamily, fontSize, System.Drawing.FontStyle.Regular))
						{
							IndependentText.DrawText(graphics, text, hundredFont, thousandsRect, TextFormattingInformation.LeftCentreTextFormat, hundred % 1000 == 0 ? Color.Yellow : Color.White);
						}
					}
				}
			}
		}

		private Rectangle ClientRectangle
		{
			get { return controlBounds; }
		}

        /// <summary>
        /// A redraw is requested only when the value changes, but because NaN never equals itself,
        /// every NaN assignment requests one.
        /// </summary>
        public float Altitude
        {
            get { return altitude; }
            set
            {
                if (value != altitude)
                {
                    altitude = value;
                    RequestRedraw();
                }
            }
        }
	}
}
