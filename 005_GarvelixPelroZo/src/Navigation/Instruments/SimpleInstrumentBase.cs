/*
 * Base for instruments that show a heading line above a single reading, with an optional units
 * label beside it. Subclasses set HeadingText, ReadingText and UnitsText, and each setter requests
 * a redraw only when the value actually changes. GetRequiredSize sizes the instrument from sample
 * strings given to the constructor, so the layout does not change width as the reading changes.
 * DrawForeground lays out the heading and then the reading inside the same padded area, and calls
 * DrawHeading and DrawReading, which subclasses can override.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
  abstract class SimpleInstrumentBase : InstrumentBase
  {
    private string headingText = String.Empty;
    private string readingText = String.Empty;
    private string unitsText = String.Empty;
    /// <summary>
    /// These two sample strings are only used for measuring in GetRequiredSize and are never drawn.
    /// </summary>
    private string maximumHeadingText;
    private string maximumValueText;
    private InstrumentOptions drawingOptions;

    protected SimpleInstrumentBase(InstrumentOptions drawingOptions, string maximumHeadingText, string maximumValueText)
    {
      this.drawingOptions = drawingOptions;
      this.maximumHeadingText = maximumHeadingText;
      this.maximumValueText = maximumValueText;
    }

    /// <summary>
    /// The width is the largest of the current heading, the sample heading and the sample value.
    /// The height is the current heading's height plus the sample value's height. For example,
    /// widths of 40, 50 and 60 with a left/right padding of 4 give 60 + 2 + 8 = 70.
    /// </summary>
    public override Size GetRequiredSize(Graphics graphics)
    {
      Size measured = new Size(0, 0);

      using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, true))
      {
        using (Font headingFont = drawingOptions.CreateHeadingFont())
        {
          Size size = IndependentText.MeasureText(graphics, HeadingText, headingFont, format);
          measured.Width = Math.Max(measured.Width, size.Width);
          measured.Width = Math.Max(measured.Width, IndependentText.MeasureText(graphics, maximumHeadingText, headingFont, format).Width);
          measured.Height += size.Height;
        }

        using (Font dataFont = drawingOptions.CreateDataFont())
        {
          Size valueSize = IndependentText.MeasureText(graphics, maximumValueText, dataFont, format);
          measured.Width = Math.Max(measured.Width, valueSize.Width);
          measured.Height += valueSize.Height;
        }
      }

      // The extra 2 pixels on each axis match the one-pixel inset applied by Inflate(-1, -1) in
      // DrawForeground.
      measured.Width += 2 + drawingOptions.LeftRightPadding * 2;
      measured.Height += 2 + drawingOptions.TopBottomPadding * 2;
      return measured;
    }

    protected override void DrawForeground(DrawingContext context, Rectangle bounds)
    {
      // These insets mirror the border and padding that GetRequiredSize added, so the content fits
      // the measured size.
      bounds.Inflate(-1, -1);
      bounds.Inflate(-drawingOptions.LeftRightPadding, -drawingOptions.TopBottomPadding);

      using (Font headingFont = drawingOptions.CreateHeadingFont())
      {
        using (Font dataFont = drawingOptions.CreateDataFont())
        {
          int y = bounds.Top;
          Size headingSize = IndependentText.MeasureText(context.Graphics, HeadingText, headingFont);
          DrawHeading(context, headingFont, new Rectangle(bounds.X, y, bounds.Width, headingSize.Height));
          y += headingSize.Height;

          // With no reading, the no-data flag fills the whole area below the heading, and the
          // units are skipped.
          if (ReadingText.Length == 0)
          {
            RectangleF dataBounds = new Rectangle(bounds.X, y, bounds.Width, bounds.Bottom - y);
            InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, dataBounds);
            return;
          }

          // When there are units, the reading is drawn at its measured width and centred, which
          // leaves free space on its right for the units label.
          if (UnitsText.Length > 0)
          {
            Size readingTextSize = context.MeasureText(ReadingText, dataFont);
            Rectangle readingBounds = new Rectangle(bounds.X + bounds.Width / 2 - readingTextSize.Width / 2,
              y, readingTextSize.Width, bounds.Bottom - y);
            DrawReading(context, dataFont, readingBounds);

            // The units font is sized to fit a height of 2 mm.
            using (Font unitsFont = IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, ScaledRendering.MM(2), "AaBbCc"))
            {
              Size unitsSize = context.MeasureText(UnitsText, unitsFont);
              // The label is rotated by 270 degrees, so its text height becomes its horizontal
              // extent. It is drawn only if the gap to the right of the reading is at least that
              // wide, centred half a text height in from the right edge and in semi-transparent
              // white.
              if (bounds.Right - readingBounds.Right >= unitsSize.Height)
              {
                PointF point = new PointF(bounds.Right - unitsSize.Height / 2,
                  readingBounds.Y + readingBounds.Height / 2);

                IndependentText.DrawRotatedLabel(context, headingFont, UnitsText, point,
                  270, TextVAlign.Middle, ColorUtility.FromArgb(100, ColorUtility.White));
              }
            }
          }
          else
            DrawReading(context, dataFont, new Rectangle(bounds.X, y, bounds.Width, bounds.Bottom - y));
        }
      }
    }

    /// <summary>
    /// By default the heading is centred in yellow; WindInstrument overrides this to draw arrows
    /// instead.
    /// </summary>
    protected virtual void DrawHeading(DrawingContext context, Font headingFont, Rectangle bounds)
    {
      IndependentText.DrawText(context.Graphics, HeadingText, headingFont, bounds,
        TextHAlign.Center, TextVAlign.Middle, Color.Yellow);
    }

    /// <summary>
    /// By default the reading is centred in white, filling the area the caller passes in.
    /// </summary>
    protected virtual void DrawReading(DrawingContext context, Font dataFont, Rectangle bounds)
    {
      IndependentText.DrawText(context.Graphics, ReadingText, dataFont, bounds,
        TextHAlign.Center, TextVAlign.Middle, Color.White);
    }

    public string HeadingText
    {
      get
      {
        return headingText;
      }

      set
      {
        // Comparing before assigning keeps repeated identical updates from causing repaints.
        if (value != headingText)
        {
          headingText = value;
          RequestRedraw();
        }
      }
    }

    public string ReadingText
    {
      get
      {
        return readingText;
      }

      set
      {
        if (value != readingText)
        {
          readingText = value;
          RequestRedraw();
        }
      }
    }

    public string UnitsText
    {
      get
      {
        return unitsText;
      }

      set
      {
        if (value != unitsText)
        {
          unitsText = value;
          RequestRedraw();
        }
      }
    }
  }
}
