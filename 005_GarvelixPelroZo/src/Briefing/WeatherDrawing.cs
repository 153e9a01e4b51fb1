/*
 * Draws weather symbols for briefing and map display: cloud pictures, round VFR-condition badges
 * with a letter, and wind barbs coloured by speed. The static constructor sets the three public
 * condition colours and decodes every cloud image once from embedded resources. Condition badges
 * are instead rendered lazily into 48-pixel bitmaps and cached in static fields when first
 * requested. DrawVfrConditions either scales the cached badge onto the target or, with solidFill,
 * draws a plain ellipse in the matching colour. Wind drawing rounds speed down to a multiple of
 * five, clamps the shaft width against the radius, and builds every barb and pennant into one path
 * drawn with a single pen.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
  static class WeatherDrawing
  {
    static Image cloudStratus1Image;
    static Image cloudStratus2Image;
    static Image cloudStratus3Image;
    static Image cloudBroken1Image;
    static Image cloudBroken2Image;
    static Image cloudBroken3Image;
    static Image cloudCumulus1Image;
    static Image cloudCumulus2Image;
    static Image cloudCumulus3Image;
    /// <summary>
    /// Cached condition badges, null until GetConditionsImage first asks for that condition;
    /// GetOrCreateConditionsImage fills them through a ref parameter.
    /// </summary>
    static Bitmap weatherGoodImage;
    static Bitmap weatherMarginalImage;
    static Bitmap weatherBadImage;
    static Image cloudFew1Image;
    static Image cloudFew2Image;
    static Image cloudFew3Image;
    static Image cloudCumuloNimbusImage;
    static Image cloudToweringCumulousImage;
    /// <summary>
    /// Fill colours for the solid condition ellipse in DrawVfrConditions, set once in the static
    /// constructor.
    /// </summary>
    public static System.Drawing.Color GoodWeatherColor;
    public static System.Drawing.Color MarginalWeatherColor;
    public static System.Drawing.Color BadWeatherColor;

    /// <summary>
    /// Runs once, before the first use of any member; an exception while loading any image comes
    /// out of the type initializer, so it appears on that first use rather than at draw time.
    /// </summary>
    static WeatherDrawing()
    {
      GoodWeatherColor = ColorUtility.FromArgb(145, 204, 27);
      MarginalWeatherColor = ColorUtility.FromArgb(242, 209, 0);
      BadWeatherColor = ColorUtility.FromArgb(223, 0, 35);

      cloudStratus1Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.stratus1.png"));
      cloudStratus2Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.stratus2.png"));
      cloudStratus3Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.stratus3.png"));
      cloudBroken1Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.broken1.png"));
      cloudBroken2Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.broken2.png"));
      cloudBroken3Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.broken3.png"));
      cloudCumulus1Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.cumulus1.png"));
      cloudCumulus2Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.cumulus2.png"));
      cloudCumulus3Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.cumulus3.png"));

      cloudFew1Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.few1.png"));
      cloudFew2Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.few2.png"));
      cloudFew3Image = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.few3.png"));

      cloudCumuloNimbusImage = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.cloudcb.png"));
      cloudToweringCumulousImage = Image.FromStream(typeof(WeatherDrawing).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.Weather.cloudtcu.png"));
    }

    /// <summary>
    /// Stretches the picture for the given cloud type to fill bounds; a type with no case here
    /// draws nothing.
    /// </summary>
    public static void DrawCloud(DrawingContext context, Rectangle bounds, CloudImageType type)
    {
      switch (type)
      {
        case CloudImageType.CumuloNimbus:
          context.DrawImage(cloudCumuloNimbusImage, bounds);
          break;

        case CloudImageType.ToweringCumulous:
          context.DrawImage(cloudToweringCumulousImage, bounds);
          break;

        case CloudImageType.Stratus1:
          context.DrawImage(cloudStratus1Image, bounds);
          break;

        case CloudImageType.Stratus2:
          context.DrawImage(cloudStratus2Image, bounds);
          break;

        case CloudImageType.Stratus3:
          context.DrawImage(cloudStratus3Image, bounds);
          break;

        case CloudImageType.Broken1:
          context.DrawImage(cloudBroken1Image, bounds);
          break;

        case CloudImageType.Broken2:
          context.DrawImage(cloudBroken2Image, bounds);
          break;

        case CloudImageType.Broken3:
          context.DrawImage(cloudBroken3Image, bounds);
          break;

        case CloudImageType.Cumulus1:
          context.DrawImage(cloudCumulus1Image, bounds);
          break;

        case CloudImageType.Cumulus2:
          context.DrawImage(cloudCumulus2Image, bounds);
          break;

        case CloudImageType.Cumulus3:
          context.DrawImage(cloudCumulus3Image, bounds);
          break;

        case CloudImageType.Few1:
          context.DrawImage(cloudFew1Image, bounds);
          break;

        case CloudImageType.Few2:
          context.DrawImage(cloudFew2Image, bounds);
          break;

        case CloudImageType.Few3:
          context.DrawImage(cloudFew3Image, bounds);
          break;
      }
    }

    /// <summary>
    /// Returns the cached badge for a known condition, creating it on the first call. Unknown
    /// yields null, which DrawVfrConditions treats as nothing to draw, and any other value throws
    /// NotSupportedException.
    /// </summary>
    public static Bitmap GetConditionsImage(VfrConditionsType conditions)
    {
      switch (conditions)
      {
        case VfrConditionsType.Good:
          return GetOrCreateConditionsImage(conditions, ref weatherGoodImage);

        case VfrConditionsType.Marginal:
          return GetOrCreateConditionsImage(conditions, ref weatherMarginalImage);

        case VfrConditionsType.Bad:
          return GetOrCreateConditionsImage(conditions, ref weatherBadImage);

        case VfrConditionsType.Unknown:
          return null;

        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Returns the bitmap already held in the caller's field, or renders a new 48 by 48 one through
    /// the drawer and stores it back via ref, so later calls reuse it.
    /// </summary>
    static Bitmap GetOrCreateConditionsImage(VfrConditionsType conditions, ref Bitmap image)
    {
      const int imageSize = 48;
      DrawPreviewDelegate drawer = delegate(DrawingContext context, Rectangle bounds)
      {
        // Shrinks the drawing area before the badge is painted. Given a 48 by 48 rectangle, the
        // width loses (int)2.4 = 2 to become 46. The height then loses (int)(46 × 0.05) = 2, taken
        // from the already reduced width. Inflate(-1, -1) then moves the origin to (1, 1) and
        // leaves 44 by 44.
        bounds.Width -= (int)(bounds.Width * 0.05);
        bounds.Height -= (int)(bounds.Width * 0.05);
        bounds.Inflate(-1, -1);
        // Full opacity here, because DrawVfrConditions applies its own opacity when it draws the
        // cached bitmap.
        DrawVfrConditionsImage(context, bounds, conditions, 255);
      };

      return image =
        image != null
        ? image
        : ExampleMapImages.CreateExampleImage(imageSize, imageSize, drawer);
    }

    /// <summary>
    /// Paints a condition badge: a diagonal two-colour gradient inside the ellipse, a ring in the
    /// condition's dark colour, and, when large enough, one white letter. Unknown draws nothing and
    /// unlisted values throw.
    /// </summary>
    static void DrawVfrConditionsImage(DrawingContext context, RectangleF bounds, VfrConditionsType conditions, int opacity)
    {
      Color c1, c2, text;
      Color whiteText = Color.White;
      string textString;
      switch (conditions)
      {
        case VfrConditionsType.Good:
          // Opacity applies only to the gradient colours; the ring colour and the letter are drawn
          // without it.
          c1 = Color.FromArgb(opacity, 185, 219, 6);
          c2 = Color.FromArgb(opacity, 96, 170, 46);
          text = ColorUtility.FromArgb(29, 69, 28);
          textString = "V";
          break;

        case VfrConditionsType.Marginal:
          c1 = Color.FromArgb(opacity, 248, 231, 84);
          c2 = Color.FromArgb(opacity, 243, 197, 0);
          text = ColorUtility.FromArgb(222, 125, 24);
          textString = "M";
          break;

        case VfrConditionsType.Bad:
          c1 = Color.FromArgb(opacity, 234, 98, 95);
          c2 = Color.FromArgb(opacity, 205, 2, 38);
          text = ColorUtility.FromArgb(99, 13, 21);
          textString = "I";
          break;

        case VfrConditionsType.Unknown:
          return;

        default:
          throw new NotSupportedException();
      }

      // The gradient runs from the top-left corner to the bottom-right one, so c1, the lighter
      // colour in each case, sits at the upper left.
      DrawGradientInEllipse(context, bounds, new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom), c1, c2);
      // The ring width is 5% of the badge width, e.g. 2.2 units on a 44-wide badge.
      context.DrawEllipse(bounds, null, new SkyDemonPen(text, bounds.Width * 0.05f));

      // Below 2 mm at the current scale, only the fill and ring are drawn.
      if (bounds.Width >= ScaledRendering.MM(2.0f))
      {
        // Shrinks the text box from its top-left corner to 90% of the height and 95% of the width;
        // the letter is then centred in that smaller box.
        bounds.Height *= 0.9f;
        bounds.Width *= 0.95f;
        using (IndependentText.ForceGdiPlus())
        {
          const float textOutlineWidth = 1.0f;
          // The font is sized so the letter fits the floored box height; a null result leaves the
          // letter out.
          using (Font maxFont = IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, (float)Math.Floor(bounds.Height), textString))
          {
            if (maxFont != null)
            {
              using (Font font = FontSizing.CreateFontVariant(maxFont, true, false, textOutlineWidth))
              {
                // White letter with a black outline at alpha 60, drawn in the smallest integer
                // rectangle covering the shrunk bounds.
                IndependentText.DrawOutlinedText(context, textString, font, Rectangle.Ceiling(bounds), TextHAlign.Center, TextVAlign.Middle, false, whiteText, Color.FromArgb(60, 0, 0, 0));
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Fills the ellipse path with a linear gradient between the two points, so the gradient shows
    /// only inside the ellipse. The context state is saved before and restored after.
    /// </summary>
    static void DrawGradientInEllipse(DrawingContext context, RectangleF ellipse, PointF point1, PointF point2, Color color1, Color color2)
    {
      context.Save();
      using (GraphicsPath path = new GraphicsPath())
      {
        path.AddEllipse(ellipse);
        try
        {
          // Any exception from creating the brush or filling is swallowed, which leaves the
          // ellipse unfilled, and Restore still runs.
          using (LinearGradientBrush brush = new LinearGradientBrush(point1, point2, color1, color2))
            context.Graphics.FillPath(brush, path);
        }
        catch { }
      }
      context.Restore();
    }

    /// <summary>
    /// Draws the condition symbol into bounds. By default it uses the cached badge bitmap; with
    /// solidFill it draws a flat ellipse in the condition colour with a dark border. Unknown draws
    /// nothing.
    /// </summary>
    public static void DrawVfrConditions(DrawingContext context, VfrConditionsType conditions, RectangleF bounds, int opacity, bool solidFill)
    {
      // Called before the switch, so the badge bitmap is built and cached even when solidFill
      // means it is never drawn. For Unknown it returns null, and the switch then returns.
      Image image = GetConditionsImage(conditions);
      Color fillColor;
      Color borderColor;
      switch (conditions)
      {
        case VfrConditionsType.Good:
          fillColor = GoodWeatherColor;
          borderColor = ColorUtility.FromArgb(29, 69, 28);
          break;

        case VfrConditionsType.Marginal:
          fillColor = MarginalWeatherColor;
          borderColor = ColorUtility.FromArgb(222, 125, 24);
          break;

        case VfrConditionsType.Bad:
          fillColor = BadWeatherColor;
          borderColor = ColorUtility.FromArgb(99, 13, 21);
          break;

        case VfrConditionsType.Unknown:
          return;

        default:
          throw new NotSupportedException();
      }

      if (image != null && !solidFill)
      {
        // A canvas (the map on Android) has no interpolation mode and draws the image as it is.
        var g = context.Graphics;
        // Keeps the current mode so it can be restored after the draw; with no Graphics there is
        // nothing to change.
        InterpolationMode original = g != null ? g.InterpolationMode : InterpolationMode.Default;
        // Switches to bicubic only when scaling down, e.g. a 20-unit target for the 48-pixel
        // bitmap; equal or larger targets keep the existing mode.
        if (g != null && bounds.Width < image.Width)
        {
          g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        }
        context.DrawImage(image, bounds, opacity);
        if (g != null)
          g.InterpolationMode = original;
      }

      if (solidFill)
      {
        // Opacity is folded into both colours here, because the ellipse call takes no separate
        // opacity.
        fillColor = ColorUtility.FromArgb(opacity, fillColor);
        borderColor = ColorUtility.FromArgb(opacity, borderColor);
        context.DrawEllipse(bounds, new SkyDemonSolidBrush(fillColor), new SkyDemonPen(borderColor));
      }
    }

    #region Drawing of winds

    /// <summary>
    /// Maps each listed colour code to a fixed display colour; any other code throws
    /// NotSupportedException.
    /// </summary>
    public static Color GetMilitaryColor(MilitaryColorCode colorCode)
    {
      switch (colorCode)
      {
        case MilitaryColorCode.Blue:
          return ColorUtility.FromArgb(0, 200, 255);

        case MilitaryColorCode.White:
          return ColorUtility.White;

        case MilitaryColorCode.Green:
          return ColorUtility.FromArgb(13, 255, 0);

        case MilitaryColorCode.Yellow:
          return ColorUtility.FromArgb(255, 255, 0);

        case MilitaryColorCode.Amber:
          return ColorUtility.FromArgb(255, 165, 0);

        case MilitaryColorCode.Red:
          return ColorUtility.FromArgb(255, 0, 0);

        case MilitaryColorCode.Black:
          return ColorUtility.Black;

        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Returns the point at the given radius along a bearing in degrees, with 0 straight up and
    /// angles turning clockwise on a y-down surface. For example, centre (10, 10) with radius 5
    /// gives (15, 10) at radial 90 and (10, 15) at radial 180.
    /// </summary>
    public static PointF GetCirclePoint(PointF centrePoint, double radius, double radial)
    {
      radial = radial * (Math.PI / 180);
      double y = centrePoint.Y - Math.Cos(radial) * radius;
      return new PointF((float)(centrePoint.X + Math.Sin(radial) * radius), (float)y);
    }

    /// <summary>
    /// Bands the rounded speed: below 20 is light blue, below 35 green and below 50 yellow, all
    /// with a black outline; 50 and above stays yellow but gets a red outline. Math.Round rounds
    /// halves to even, so 19.5 becomes 20 and falls in the green band.
    /// </summary>
    public static Color GetWindColor(Velocity wind, out Color outlineColor)
    {
      int speed = (int)Math.Round(wind.Speed);
      outlineColor = ColorUtility.Black;
      if (speed < 20)
        return ColorUtility.FromArgb(100, 240, 255);
      if (speed < 35)
        return ColorUtility.FromArgb(75, 255, 75);
      if (speed < 50)
        return ColorUtility.Yellow;
      outlineColor = ColorUtility.Red;
      return ColorUtility.Yellow;
    }

    /// <summary>
    /// The shaft colour of a wind barb, as GetWindColor(Velocity, out Color) gives it.
    /// </summary>
    public static Color GetWindColor(Velocity wind)
    {
      return GetWindColor(wind, out _);
    }

    /// <summary>
    /// Takes the speed-based colours from GetWindColor and uses the current screen DPI.
    /// </summary>
    public static void DrawWind(DrawingContext graphics, PointF centre, int radius, Velocity wind)
    {
      Color border;
      Color shaft = GetWindColor(wind, out border);
      DrawWind(graphics, centre, radius, wind, shaft, border);
    }

    public static void DrawWind(DrawingContext graphics, PointF centre, int radius, Velocity wind, Color shaftColor, Color outlineColor)
    {
      DrawWind(graphics, centre, radius, wind, shaftColor, outlineColor, ScaledRendering.DotsPerInch);
    }

    /// <summary>
    /// Fits a barb into a rectangle. The radius is 43% of the width, e.g. 43 for a width of 100.
    /// The centre then moves 14% of that radius, about 6, along the bearing Direction + 210 before
    /// drawing.
    /// </summary>
    public static void DrawWindInRectangle(DrawingContext context, RectangleF bounds, Velocity wind, Color shaftColor, Color outlineColor, int dpi)
    {
      int radius = (int)(bounds.Width * 0.43f);
      PointF centre = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
      centre = PolygonUtilities.GetCirclePoint(centre, radius * 0.14, wind.Direction + 210);
      DrawWind(context, centre, radius, wind, shaftColor, outlineColor, dpi);
    }

    /// <summary>
    /// Draws a shaft across the full diameter along the wind bearing. Feathers are added from the
    /// Direction end back towards the centre: 50-unit pennants first, then 10-unit full barbs, then
    /// a 5-unit half barb.
    /// </summary>
    public static void DrawWind(DrawingContext context, PointF centre, int radius, Velocity wind, Color shaftColor, Color outlineColor, int dpi)
    {
      // The shaft is 0.6 mm at this DPI, capped at 30% of the radius and kept at 5% or more; e.g.
      // radius 10 bounds it between 0.5 and 3 units.
      float shaftWidth = Math.Max(Math.Min(ScaledRendering.MMPrecise(0.6f, dpi), radius * 0.3f), radius * 0.05f);
      // Rounds to whole units, then truncates to a multiple of five. For example, 67.4 becomes 67
      // and then 65, while 4.4 becomes 0 and draws the calm symbol.
      int speed = (int)Math.Round(wind.Speed) / 5 * 5;
      if (speed < 5)
      {
        // The calm symbol uses a thinner 0.4 mm line, still no less than 5% of the radius.
        shaftWidth = Math.Max(ScaledRendering.MMPrecise(0.4f, dpi), radius * 0.05f);
      }
      float blobSize = radius * 0.6f;
      float spaceSize = radius * 0.3f;
      SkyDemonPen pen = new SkyDemonPen(shaftColor, shaftWidth);
      pen.RoundEnds = true;
      pen.OutlineColor = outlineColor;
      if (speed < 5)
      {
        // Calm is drawn as two circles of diameter 0.3 and 0.6 times the radius around the centre,
        // and the method returns without a shaft.
        context.DrawEllipse(new RectangleF(centre.X - radius * 0.15f, centre.Y - radius * 0.15f, radius * 0.3f, radius * 0.3f), null, pen);
        context.DrawEllipse(new RectangleF(centre.X - radius * 0.3f, centre.Y - radius * 0.3f, radius * 0.6f, radius * 0.6f), null, pen);
        return;
      }

      // Every part of the barb goes into one path from the context, so a single DrawPath with the
      // outlined pen renders it all.
      GraphicsPath path = context.GetSharedPath();
      // ball marks where the next feather attaches; it starts at the shaft end on the Direction
      // bearing and steps back towards Direction + 180 after each feather.
      PointF ball = GetCirclePoint(centre, radius, wind.Direction);
      path.AddLineSegment(GetCirclePoint(centre, radius, wind.Direction + 180), ball);
      while (speed >= 5)
      {
        // Takes the largest unit first, so 65 is spent as 50, 10 and 5, which leaves 0 and ends
        // the loop.
        int value = speed >= 50 ? 50 : (speed >= 10 ? 10 : 5);
        if (value == 50)
        {
          // The pennant is a closed triangle from ball to a point 1.3 spaces back along the shaft,
          // with its tip 0.65 spaces back and one blob length out at Direction + 90. The next
          // feather starts 2.05 spaces further back.
          PointF p1 = GetCirclePoint(ball, spaceSize * 1.3f, wind.Direction + 180);
          PointF p2 = GetCirclePoint(ball, spaceSize * 0.65f, wind.Direction + 180);
          p2 = GetCirclePoint(p2, blobSize, wind.Direction + 90);

          PointF[] points = new PointF[] { p1, ball, p2, p1 };
          path.AddPolygon(points);

          ball = GetCirclePoint(ball, spaceSize * 2.05f, wind.Direction + 180);
        }
        else
        {
          // Full barbs are blobSize long and half barbs half that, angled at Direction + 80; each
          // is followed by one space along the shaft.
          PointF end = GetCirclePoint(ball, value == 10 ? blobSize : blobSize / 2, wind.Direction + 80);
          path.AddLineSegment(ball, end);
          ball = GetCirclePoint(ball, spaceSize, wind.Direction + 180);
        }

        speed -= value;
      }

      context.DrawPath(path, null, pen);
    }
    #endregion
  }
}
