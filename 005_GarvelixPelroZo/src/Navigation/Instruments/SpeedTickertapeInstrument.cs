/*
 * Draws a vertical speed tape: a shared background strip stretched to the bounds, a scale with a
 * labelled tick every ten units that moves with the speed, and a pointer box on the right showing
 * the rounded speed with a rolling last digit. Speed arrives from a navigation data monitor
 * subscribed in the constructor and released in Dispose; each change event converts it to display
 * units and requests a redraw. DrawBackground stores the bounds that ClientRectangle returns, so
 * it has to run before DrawForeground in each frame. A NaN speed shows the no-data flag instead.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Navigation.Instruments
{
  class SpeedTickertapeInstrument : InstrumentBase
  {
    /// <summary>
    /// Shared by all instances; disposed and rebuilt whenever a draw asks for a different width.
    /// </summary>
    private static Bitmap InstrumentBackgroundBitmap = null;

    private NavigationData navigationData;
    private InstrumentOptions options;

    private Rectangle controlBounds;

    public SpeedTickertapeInstrument(NavigationData navigationData, InstrumentOptions options)
    {
      this.navigationData = navigationData;
      this.options = options;

      Speed = navigationData.Speed;
      navigationData.GetSpeedMonitor(2f / 4f).ValueChanged += OnSpeedChanged;
    }

    public override void Dispose()
    {
      // Must use the same monitor argument as the constructor, or the handler stays attached.
      navigationData.GetSpeedMonitor(2f / 4f).ValueChanged -= OnSpeedChanged;
      
      base.Dispose();
    }

    private Rectangle ClientRectangle
    {
      get { return controlBounds; }
    }

    /// <summary>
    /// NaN means no speed is known; because NaN never equals itself, assigning NaN again still
    /// passes the check and requests a redraw.
    /// </summary>
    private float speed = float.NaN;

    public float Speed
    {
      get { return speed; }
      set 
      {
        if (value != speed)
        {
          speed = value;
          RequestRedraw();
        }
      }
    }

    private void OnSpeedChanged(object sender, EventArgs e)
    {
      Speed = (float)FormattingOptions.Default.ConvertSpeed(navigationData.Speed);
    }


    protected override void DrawBackground(Drawing.DrawingContext context, Rectangle bounds)
    {
      controlBounds = bounds;

      if (InstrumentBackgroundBitmap == null || InstrumentBackgroundBitmap.Width != bounds.Width)
      {
        if (InstrumentBackgroundBitmap != null)
          InstrumentBackgroundBitmap.Dispose();

        InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap(bounds.Width);
      }

      // The 5-pixel strip is stretched over the full bounds, so only its horizontal pattern
      // carries through.
      context.Graphics.DrawImage(
        InstrumentBackgroundBitmap,
        bounds,
        new Rectangle(0, 0, InstrumentBackgroundBitmap.Width, InstrumentBackgroundBitmap.Height),
        GraphicsUnit.Pixel);

      using (Pen outerBorderPen = new Pen(Color.FromArgb(75, 75, 75)))
        context.Graphics.DrawLine(outerBorderPen, bounds.X, bounds.Y, bounds.X, bounds.Bottom);

      using (Pen innerBorderPen = new Pen(Color.FromArgb(75, 75, 75)))
        context.Graphics.DrawLine(innerBorderPen, bounds.Right - 1, bounds.Y, bounds.Right - 1, bounds.Bottom);
    }

    private static Bitmap CreateInstrumentBackgroundBitmap(int width)
    {
      Bitmap bitmap = new Bitmap(width, 5);

      using (Graphics graphics = Graphics.FromImage(bitmap))
      {
        try
        {
          // Copies the image from row 9 downward into the 5-pixel strip; if the resource cannot be
          // loaded or drawn, the catch leaves a plain black strip.
          using (Bitmap backgroundImage = new Bitmap(typeof(InstrumentBase).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.instrument.bmp")))
          {
            graphics.DrawImage(
              backgroundImage,
              new Rectangle(0, 0, bitmap.Width, bitmap.Height),
              new Rectangle(0, 9, backgroundImage.Width, backgroundImage.Height),
              GraphicsUnit.Pixel);
          }
        }
        catch
        {
          graphics.Clear(Color.Black);
        }
      }

      return bitmap;
    }

    protected override void DrawForeground(Drawing.DrawingContext context, Rectangle bounds)
    {
      if (float.IsNaN(Speed))
        InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, bounds);
      else
      {
        RectangleF boundsF = bounds;

        Region oldClip = context.Graphics.Clip;
        // Limits the scale to the stored client width and the drawn bounds' height, cutting off
        // ticks and labels outside the tape.
        context.Graphics.Clip = new Region(new Rectangle(ClientRectangle.X, (int)boundsF.Y, ClientRectangle.Width, (int)boundsF.Height));
        
        
        // Gives the tape height in inches times two, so pixelsPerTenUnits comes to DotsPerInch / 2
        // for any height: at 96 dpi, ten speed units span 48 pixels.
        double height = (double)ClientRectangle.Height / (double)ScaledRendering.DotsPerInch * 2;
        
        float pixelsPerTenUnits = ClientRectangle.Height / (float)height;

        DrawScale(context.Graphics, Rectangle.Round(boundsF), pixelsPerTenUnits);
        context.Graphics.Clip = oldClip;

        // Drawn after the clip is restored, so the pointer box is not cut by the scale's clip.
        DrawSpeed(context.Graphics, Rectangle.Round(boundsF));

        string units = FormattingOptions.Default.GetSpeedUnits();

        using (Font font = FontSizing.CreateReadingFont(SdFontSize.Small, FontStyle.Regular))
        {
          // The unit label sits in the bottom-left corner, padded 4 pixels wide and 2 high beyond
          // its measured size.
          Size unitsSize = IndependentText.MeasureText(context.Graphics, units, font, TextFormattingInformation.LeftCentreTextFormat);
          unitsSize.Width += 4;
          unitsSize.Height += 2;

          Rectangle unitsBounds = new Rectangle(bounds.X, (int)boundsF.Bottom - unitsSize.Height, unitsSize.Width, unitsSize.Height);
          using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Near, true))
            IndependentText.DrawText(context.Graphics, units, font, unitsBounds, format, Color.White);
        }
      }
    }

    private void DrawSpeed(Graphics graphics, Rectangle scrollerBounds)
    {
      // The polygon below is built in multiples of this border: 3% of the width, but at least 2
      // pixels.
      float border = Math.Max(scrollerBounds.Width * 0.03f, 2);

      float fontSize;
      // Finds the size at which four digits fill 90% of the width, then recreates the font at that
      // size, so three digits fit the box with room to spare.
      using (Font font = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, scrollerBounds.Width * 0.9f, "9999"))
      {
        // No font fits the width, so the speed readout is not drawn.
        if (font == null)
          return;

        fontSize = font.Size;
      }

      // Paint the background.
      using (Font font = new Font(FontSizing.ReadingFontFamily, fontSize, FontStyle.Bold))
      {
        // Rounds half up: 123.6 gives 124 and 123.4 gives 123; the "000" format pads to three
        // digits, so 7 shows as 007.
        int speedInt = (int)Speed;
        if ((Speed % 1) >= 0.5) speedInt += 1;
        string speed = speedInt.ToString("000");

        Size textSize = IndependentText.MeasureText(graphics, speed, font, TextFormattingInformation.LeftCentreTextFormat);

        int yCenter = scrollerBounds.Y + scrollerBounds.Height / 2;
        int yStep = (int)Math.Round(textSize.Height * 1.8);
        // The box is 1.8 text heights tall. Its tip sits 3 borders in from the right edge at
        // yCenter, pointing toward the scale ticks, and its corners are cut 2 borders deep.
        PointF[] points = new PointF[]{
          new PointF(scrollerBounds.Right - 1 - border * 3, yCenter),
          new PointF(scrollerBounds.Right - 1 - border * 5, yCenter - border * 2),
          new PointF(scrollerBounds.Right - 1 - border * 5, yCenter + border * 2 - yStep / 2),

          new PointF(scrollerBounds.Right - 1 - border * 7, yCenter - yStep / 2),
          new PointF(scrollerBounds.Right - 1 - border * 5 - textSize.Width, yCenter - yStep / 2),

          new PointF(scrollerBounds.Right - 1 - border * 5 - textSize.Width - border * 2, yCenter + border * 2 - yStep / 2),

          new PointF(scrollerBounds.Right - 1 - border * 5 - textSize.Width - border * 2, yCenter + yStep / 2 - border * 2),
          new PointF(scrollerBounds.Right - 1 - border * 5 - textSize.Width, yCenter + yStep / 2),

          new PointF(scrollerBounds.Right - 1 - border * 7, yCenter + yStep / 2),
          new PointF(scrollerBounds.Right - 1 - border * 5, yCenter + yStep / 2 - border * 2),
          new PointF(scrollerBounds.Right - 1 - border * 5, yCenter + border * 2)
          
          };

        using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, Color.Black)))
          graphics.FillPolygon(brush, points);
        using (Pen pen = new Pen(Color.Orange, border))
          graphics.DrawPolygon(pen, points);

        // Paint the overlapping speed strip.

        Rectangle overlayBounds = Rectangle.Round(
          new RectangleF(
          scrollerBounds.Right - textSize.Width - border * 6,
          yCenter - yStep / 2 + border,
          textSize.Width + 7, yStep - border * 2));
        
        // Only the first two digits stay still (124 draws 12); the last digit comes from
        // DrawScrollingTens, clipped to the same box so rows outside it are hidden.
        speed = speedInt.ToString("000");
        speed = speed.Substring(0, 2);

        IndependentText.DrawText(graphics, speed, font, overlayBounds, TextFormattingInformation.LeftCentreTextFormat, Color.White);

        Region oldClip = graphics.Clip;
        graphics.Clip = new Region(overlayBounds);
        // Rows of the rolling digit are three quarters of a text height apart.
        DrawScrollingTens(graphics, overlayBounds, font, TextFormattingInformation.LeftCentreTextFormat, Color.White, textSize.Height * 0.75f);
        graphics.Clip = oldClip;
      }
    }

    private void DrawScrollingTens(Graphics graphics, Rectangle textBounds, Font font, TextFormattingInformation format, Color color, float textSize)
    {
      int baseUnits = (int)Speed;
      // Shifts right past two digits and down one row, then down by the fraction of a row, so the
      // current digit slides lower as the fraction grows.
      textBounds.Offset(IndependentText.MeasureText(graphics, "77", font, format).Width, (int)(textSize));

      textBounds.Offset(0, (int)Math.Round((Speed - baseUnits) * textSize));

      // Draws four rows upward, from one below the whole speed to two above it. With speed 123.6
      // and a 20-pixel row, digits 2, 3, 4 and 5 land at +32, +12, -8 and -28 pixels from the
      // static digits, and a value below zero leaves its row empty.
      for (int tensValue = baseUnits - 1; tensValue <= baseUnits + 2; tensValue++)
      {
        if (tensValue >= 0)
        {
          string tensDigit = (tensValue % 10).ToString("0");

          IndependentText.DrawText(graphics, tensDigit, font, textBounds, format, color);
        }
        textBounds.Offset(0, -(int)(textSize));
      }
    }

    private void DrawScale(Graphics graphics, Rectangle scrollerBounds, float pixelsPerTenUnits)
    {
      // Tick thickness, tick length and label spacing scale with the tape width, each with a pixel
      // minimum.
      float length = Math.Max(scrollerBounds.Width * 0.02f, 1);
      float border = Math.Max(scrollerBounds.Width * 0.03f, 2);
      float gap = Math.Max(scrollerBounds.Width * 0.04f, 3);

      float centerY = ClientRectangle.Y + ClientRectangle.Height / 2;
      float unitsPerPixel = 1 / (pixelsPerTenUnits / 10);

      // Covers half the height on each side of the speed: at 48 pixels per ten and a 240-pixel
      // tape around 123.6, that is 98.6 to 148.6, widened below to whole tens, 90 to 150.
      float lowest = Speed - (scrollerBounds.Height / 2) * unitsPerPixel;
      float highest = Speed + (scrollerBounds.Height / 2) * unitsPerPixel;

      float fontSize;
      // If no font fits four digits in 65% of the width, the whole scale, ticks included, is
      // skipped; otherwise the size is also capped so a label fits within the spacing between
      // ticks.
      using (Font font = IndependentText.CreateFontToFitWidth(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, scrollerBounds.Width * 0.65f, "9999"))
      {
        if (font == null)
          return;

        fontSize = font.Size;
      }

      using (Font font = IndependentText.CreateFontToFitHeight(graphics, FontSizing.ReadingFontFamily, FontStyle.Bold, pixelsPerTenUnits, "9999"))
      {
        if (font != null)
          fontSize = Math.Min(fontSize, font.Size);
      }

      int lowestTensUnits = (int)Math.Floor(lowest / 10) * 10;
      int highestTensUnits = (int)Math.Ceiling(highest / 10) * 10;

      using (Pen whitePen = new Pen(Color.White, length))
      {
        using (Pen grayPen = new Pen(Color.Gray, border))
        {
          using (Pen selectionPen = new Pen(Color.White, gap))
          {
            for (int value = lowestTensUnits; value <= highestTensUnits; value += 10)
            {
              if (value >= 0)
              {
                // Higher speeds sit above the centre: at 123.6, the 130 tick lies (123.6 - 130) /
                // 10 × 48 ≈ -30.7 pixels from centerY.
                float offset = centerY + (Speed - value) / 10 * pixelsPerTenUnits;
                // Each tick runs leftward from the right edge for two gaps; its label ends five
                // gaps from the edge, centred on the tick.
                graphics.DrawLine(whitePen, scrollerBounds.Right - 1, (int)offset, scrollerBounds.Right - 1 - gap * 2, (int)offset);

                if (value % 10 == 0)
                {
                  string strValue = value.ToString();

                  using (Font font = new Font(FontSizing.ReadingFontFamily, fontSize, FontStyle.Regular))
                  {
                    Size textSize = IndependentText.MeasureText(graphics, strValue, font, TextFormattingInformation.LeftCentreTextFormat);
                    Rectangle textBounds = Rectangle.Round(new RectangleF(scrollerBounds.Right - 1 - gap * 5 - textSize.Width, (int)offset - textSize.Height / 2, textSize.Width, textSize.Height));

                    IndependentText.DrawText(graphics, strValue, font, textBounds, TextFormattingInformation.LeftCentreTextFormat, Color.White);
                  }
                }
              }
            }
          }
        }
      }
    }
  }
}
