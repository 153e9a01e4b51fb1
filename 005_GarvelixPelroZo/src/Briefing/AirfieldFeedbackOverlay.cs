/*
 * Draws rating and landing-fee speech bubbles above airfields on the map, but only while the
 * overlay is enabled and the map scale is in a fixed band. It keeps the rectangle of each bubble
 * so that hit tests, bubble lookups and taps resolve to an airfield. When a highlighter is
 * attached, Draw collects the aerodromes in the clipping region and looks up their live data once.
 * It passes both arrays to the highlighter, which then filters and draws each bubble. Without a
 * highlighter, Draw walks the live data sorted by popularity and rating, applies the food, customs
 * and disabled-access requirements, and draws its own bubble. Event subscriptions made in
 * OnAddedToMap are removed in OnRemovedFromMap.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldFeedbackOverlay : MapOverlay
	{
		/// <summary>
		/// Occurs when something changes that implies highlighting has changed, e.g. an airfield is
		/// now feedback-enabled, or because a different <see cref="Highlighter"/> was applied.
		/// </summary>
		public event EventHandler HighlightingChanged;

		private Trip trip;
		private AirfieldLiveDataManager liveDataManager;
		private DataManager dataManager;
		private IFeatureLauncher featureLauncher;
		
		private MappingOptions mappingOptions;
		private bool enabled;
		private bool requireFood;
		private bool requireDisabled;
		private bool requireCustoms;

		private AirfieldHighlighter highlighter;

		/// <summary>
		/// Bubble rectangles paired with their airfields, in the order they were drawn in the last
		/// Draw call. The list is cleared at the start of every Draw, so it only ever describes the
		/// latest frame.
		/// </summary>
		private List<KeyValuePair<Rectangle, Aerodrome>> hitTestData;

		public AirfieldFeedbackOverlay(Trip trip, AirfieldLiveDataManager liveDataManager, DataManager dataManager, IFeatureLauncher featureLauncher, MappingOptions mappingOptions)
		{
			this.trip = trip;
			this.liveDataManager = liveDataManager;
			this.dataManager = dataManager;
			this.featureLauncher = featureLauncher;
			this.mappingOptions = mappingOptions;
			this.Layer = 26;
			this.Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
			this.hitTestData = new List<KeyValuePair<Rectangle, Aerodrome>>();
		}

		protected internal override void OnAddedToMap()
		{
			base.OnAddedToMap();
			// All four sources share one handler, which redraws only while the overlay is enabled.
			this.trip.AircraftChanged += this.OnDependentItemChanged;
			this.liveDataManager.DataChanged += this.OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged += this.OnDependentItemChanged;
			this.mappingOptions.OptionsChanged += this.OnDependentItemChanged;
		}

		protected internal override void OnRemovedFromMap()
		{
			base.OnRemovedFromMap();
			this.trip.AircraftChanged -= this.OnDependentItemChanged;
			this.liveDataManager.DataChanged -= this.OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged -= this.OnDependentItemChanged;
			this.mappingOptions.OptionsChanged -= this.OnDependentItemChanged;
		}

		protected virtual void OnHighlightingChanged(EventArgs e)
		{
			if (HighlightingChanged != null) HighlightingChanged(this, e);
		}

		public AirfieldHighlighter Highlighter
		{
			get { return highlighter; }
			set
			{
				if (value != highlighter)
				{
					// The old highlighter is detached before the new one is stored, so it can no
					// longer trigger redraws of this overlay.
					if (highlighter != null) highlighter.Changed -= OnHighlighterChanged;
					highlighter = value;
					if (highlighter != null) highlighter.Changed += OnHighlighterChanged;
					Invalidate();
					// Only Highlighter and Enabled raise HighlightingChanged; the three Require
					// setters only invalidate.
					OnHighlightingChanged(EventArgs.Empty);
				}
			}
		}

		private void OnHighlighterChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (value != enabled)
				{
					enabled = value;
					Invalidate();
					OnHighlightingChanged(EventArgs.Empty);
				}
			}
		}

		public bool RequireFood
		{
			get { return requireFood; }
			set
			{
				if (value != requireFood)
				{
					requireFood = value;
					Invalidate();
				}
			}
		}

		public bool RequireDisabled
		{
			get { return requireDisabled; }
			set
			{
				if (value != requireDisabled)
				{
					requireDisabled = value;
					Invalidate();
				}
			}
		}

		public bool RequireCustoms
		{
			get { return requireCustoms; }
			set
			{
				if (value != requireCustoms)
				{
					requireCustoms = value;
					Invalidate();
				}
			}
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			// While disabled, Draw returns before drawing anything, so a redraw would show nothing
			// new.
			if (Enabled) Invalidate();
		}

		/// <summary>
		/// Returns every airfield whose bubble contains the rounded point, in draw order, so
		/// overlapping bubbles yield several results; the result is empty if nothing was drawn.
		/// </summary>
		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			List<object> results = new List<object>();
			foreach (var pair in this.hitTestData)
				if (pair.Key.Contains(Point.Round(point)))
					results.Add(pair.Value);
			return results;
		}

		/// <summary>
		/// Returns the first rectangle recorded for the airfield in the last Draw, or
		/// Rectangle.Empty if the airfield was not drawn, for example when the overlay is disabled
		/// or the scale is outside the band.
		/// </summary>
		public Rectangle GetBubbleBoundsForAirfield(Aerodrome airfield)
		{
			foreach (var pair in this.hitTestData)
			{
				if (pair.Value == airfield) return pair.Key;
			}
			return Rectangle.Empty;
		}

		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			// Cleared before the early returns, so taps never hit bubbles from an earlier frame
			// that are no longer drawn.
			this.hitTestData.Clear();

			// Bubbles are drawn only for scales from 50000 to 2000000 inclusive.
			if (e.Projection.Scale > 2000000 || e.Projection.Scale < 50000) return;
			if (!Enabled) return;
			
			// Up to scale 500000 the font scale stays 1.0, and above that it falls linearly; for
			// example, scale 1250000 gives 1 - (750000 / 1500000) * 0.66 = 0.67. At exactly
			// 2000000 the first branch sets 0.66.
			float fontVariantScale = 1.0f;
			if (e.Projection.Scale >= 2000000) fontVariantScale = 0.66f;
			else if (e.Projection.Scale > 500000)
			{
				fontVariantScale = (float)(e.Projection.Scale - 500000) / 1500000.0f;
				fontVariantScale *= 0.66f;
				fontVariantScale = 1.0f - fontVariantScale;
			}

			using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
			using (Font f = FontSizing.CreateFontVariant(font, false, false, fontVariantScale))
			{
				if (Highlighter != null)
				{
					//
					// This is a faster version of the loop that uses the Highlighter.
					// We take a quick copy of all the relevant data now, so that the
					// main loop does not do database lookups.
					//
					Aerodrome[] airfields = new List<Aerodrome>(AirfieldsShowingOnMap(e.Projection)).ToArray();
					// Parallel to airfields: index i of both arrays refers to the same airfield,
					// so the loop below needs no further lookups.
					AirfieldLiveData[] liveDatas = new AirfieldLiveData[airfields.Length];
					for (int i = 0; i < airfields.Length; i++)
						liveDatas[i] = this.liveDataManager.FindLiveData(airfields[i].Position);

					// The highlighter sees the full set before any per-airfield call, so it can
					// prepare values that depend on all the airfields together.
					Highlighter.BeforeRenderPass(airfields, liveDatas);
					for (int i = 0; i < airfields.Length; i++)
					{
						Aerodrome airfield = airfields[i];
						AirfieldLiveData liveData = liveDatas[i];

						// A null result means the airfield is skipped; any other object is passed
						// unchanged to DrawSpeechBubble as its data argument.
						object data = Highlighter.AirfieldPassesFilter(airfield, liveData);
						if (data == null) continue;

						PointF point = e.Projection.WorldToLocalPlatform(airfield.Position);
						float size = AirfieldSymbolRendering.GetAirfieldSizePixels(airfield, e.Projection.Scale);
						// Moves the anchor up by half the symbol size, so the bubble's tail points
						// at the top of the airfield symbol rather than its centre.
						point.Y -= size / 2;
						Rectangle hitTestRect = Highlighter.DrawSpeechBubble(context, point, f, liveData, fontVariantScale, data);
						// Empty rectangles are not recorded on this path.
						if (!hitTestRect.IsEmpty)
							this.hitTestData.Add(new KeyValuePair<Rectangle, Aerodrome>(hitTestRect, airfield));
					}
				}
				else
				{
					//
					// This is the base version, which does a lookup for each airfield in the
					// area. This allows the 'RequireDisabled' etc checks to work.
					//
					List<AirfieldLiveData> liveData = SortAirfieldLiveData(this.liveDataManager.Data, e.Projection.ClippingRegion);
					// Smaller font, at 0.8 of the bubble font, used for the raters text.
					using (Font smallFont = FontSizing.CreateFontVariant(f, false, false, 0.8f))
					{
		
						foreach (AirfieldLiveData p in liveData)
						{
							if (!e.Projection.ClippingRegion.Contains(p.AirfieldPosition)) continue;
							// Live data whose aerodrome cannot be resolved is skipped.
							Aerodrome airfield = p.GetAerodrome(dataManager.WaypointManager.AerodromeManager);
							if (airfield == null) continue;
							if (mappingOptions.ShouldCullPositionedEntity(airfield)) continue;
							// Each active requirement needs its flag set in p.Flags, and every
							// active requirement must hold; for example, with RequireFood and
							// RequireCustoms both on, an airfield with only FoodPresence is
							// skipped.
							if (RequireFood && ((p.Flags & AirfieldLiveDataFlags.FoodPresence) != AirfieldLiveDataFlags.FoodPresence)) continue;
							if (RequireCustoms && ((p.Flags & AirfieldLiveDataFlags.CustomsImmigration) != AirfieldLiveDataFlags.CustomsImmigration)) continue;
							if (RequireDisabled && ((p.Flags & AirfieldLiveDataFlags.DisabledAccess) != AirfieldLiveDataFlags.DisabledAccess)) continue;
							PointF point = e.Projection.WorldToLocalPlatform(airfield.Position);
							float size = AirfieldSymbolRendering.GetAirfieldSizePixels(airfield, e.Projection.Scale);
							point.Y -= size / 2;
							Rectangle hitTestRect = DrawSpeechBubble(context, point, p, f, smallFont, this.trip.Aircraft, fontVariantScale);
							// Here the rectangle is recorded even when DrawSpeechBubble returns
							// Rectangle.Empty; such an entry contains no point, so it never
							// matches a tap.
							this.hitTestData.Add(new KeyValuePair<Rectangle, Aerodrome>(hitTestRect, airfield));
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps only the entries inside the region, then sorts them with AirfieldLiveDataSorter.
		/// </summary>
		private List<AirfieldLiveData> SortAirfieldLiveData(IEnumerable<AirfieldLiveData> data, SphereRegion region)
		{
			List<AirfieldLiveData> result = new List<AirfieldLiveData>();
			foreach (AirfieldLiveData datum in data)
			{
				if (!region.Contains(datum.AirfieldPosition)) continue;
				result.Add(datum);
			}
			result.Sort(AirfieldLiveDataSorter);
			return result;
		}

		/// <summary>
		/// Sorts by descending popularity value, treating 0 as 999, then by ascending rating. For
		/// popularities 1, 5 and 0, the order is 0, 5, 1, so popularity 1 is drawn last and sits on
		/// top. Among equal popularity, the higher rating comes later.
		/// </summary>
		private int AirfieldLiveDataSorter(AirfieldLiveData x, AirfieldLiveData y)
		{
			int xs = x.Popularity == 0 ? 999 : x.Popularity;
			int ys = y.Popularity == 0 ? 999 : y.Popularity;
			int result = ys.CompareTo(xs);
			if (result != 0) return result;
			result = x.Rating.CompareTo(y.Rating);
			if (result != 0) return result;
			return 0;
		}

		/// <summary>
		/// Lazily yields each aerodrome whose position lies in the clipping region; Draw copies the
		/// sequence into an array so that it is enumerated only once.
		/// </summary>
		private IEnumerable<Aerodrome> AirfieldsShowingOnMap(PortableProjection projection)
		{
			foreach (Aerodrome candidate in this.dataManager.WaypointManager.AerodromeManager)
			{
				if (!projection.ClippingRegion.Contains(candidate.Position)) continue;
				yield return candidate;
			}
		}

		/// <summary>
		/// If either fee bound is non-zero, both bounds are formatted as whole units. The result is
		/// "low-high" when the rounded bounds differ, and otherwise one value; for example, 20 and
		/// 20.3 give a single "20". When both bounds are zero, a formatted zero is returned only if
		/// HasLandingFees is false. Otherwise the result is null, and null means the bubble shows
		/// no fee line.
		/// </summary>
		public static string GetLandingFee(AirfieldLiveData p)
		{
			string s = null;
			if (p.LandingFeeLowerValue != 0 || p.LandingFeeUpperValue != 0)
			{
				string format = CurrencyInformation.GetCurrency(p.Currency).FormatString;
				if (Math.Round(p.LandingFeeLowerValue) != Math.Round(p.LandingFeeUpperValue))
				{
					s = FormatCurrency(format, p.LandingFeeLowerValue);
					s += "-";
					s += FormatCurrency(format, p.LandingFeeUpperValue);
				}
				else s = FormatCurrency(format, p.LandingFeeLowerValue);
			}
			else
			{
				if (!p.HasLandingFees) s = FormatCurrency(CurrencyInformation.GetCurrency(p.Currency).FormatString, 0);
			}
			return s;
		}

		/// <summary>
		/// Measures the rating row and the fee/food row, sizes a bubble around them, and centres
		/// the bubble above the point. It draws the bubble, an optional special-procedure band, the
		/// content and an optional popularity rosette. It returns the full outer bubble bounds for
		/// hit testing, or Rectangle.Empty when there is nothing to show.
		/// </summary>
		public static Rectangle DrawSpeechBubble(DrawingContext context, PointF point, AirfieldLiveData p, Font font, Font smallFont, Aircraft aircraft, float scale)
		{
			int starSize = (int)ScaledRendering.MM(3f * scale * (ScaledRendering.IsPhone ? 0.8f : 1.0f));
			int symbolSize = (int)ScaledRendering.MM(3.6f * scale * (ScaledRendering.IsPhone ? 0.8f : 1.0f));
			int pad = (int)(UIElementSize.StandardPadding * scale);
			int controlPad = (int)(UIElementSize.StandardPadding * scale);

			// Two derived ratings: for Rating 86, roundedRating is round(8.6) = 9 half-stars for
			// DrawStars, and actualRating is round(43) / 10 = 4.3, shown as the text "4.3".
			int roundedRating = (int)Math.Round(p.Rating / 10.0f);
			double actualRating = Math.Round(p.Rating / 2.0f) / 10.0;
			String ratingText = actualRating.ToString("f1");
			string raters = p.RatingCount >= 50 ? "50+" : "(" + p.RatingCount.ToString() + ")";
			raters = string.Empty;
			string landingFees = AirfieldFeedbackOverlay.GetLandingFee(p);
			List<AirfieldLiveDataFlags> restaurants = new List<AirfieldLiveDataFlags>();
			if ((p.Flags & AirfieldLiveDataFlags.FoodPresence) == AirfieldLiveDataFlags.FoodPresence) restaurants.Add(AirfieldLiveDataFlags.FoodPresence);
			bool showAA = false;

			Size actualRatingSize = Size.Empty, textSize = Size.Empty, ratingTextSize = Size.Empty;

			if (actualRating > 0)
			{
				if (showAA)
				{
					actualRatingSize = context.MeasureText(raters, smallFont);
					actualRatingSize.Height = Math.Max(actualRatingSize.Height, starSize);
					actualRatingSize.Width += pad / 2 + starSize * 5;
				}
				else
				{
					ratingTextSize = context.MeasureText(ratingText, font);
					actualRatingSize = ratingTextSize;
					// On this path the star size is replaced by 75% of the rating text height, so
					// the single star matches the text instead of the millimetre size set above.
					starSize = (int)(actualRatingSize.Height * 0.75f);
					actualRatingSize.Width += pad / 2 + starSize;
					actualRatingSize.Width += pad / 2 + context.MeasureText(raters, smallFont).Width;
				}
			}

			if (landingFees != null)
			{
				textSize = context.MeasureText(landingFees, font);
			}
			if (restaurants.Count != 0)
			{
				// The food symbol shares the fee row, separated by pad only when a fee text is
				// present; the row is at least one symbol tall.
				textSize.Width += (landingFees != null ? pad : 0) + symbolSize * restaurants.Count;
				textSize.Height = Math.Max(textSize.Height, symbolSize);
			}

			Size innerSize = new Size(Math.Max(actualRatingSize.Width, textSize.Width), actualRatingSize.Height + textSize.Height);
			// Without a rating, a fee or food, both rows have zero height and nothing is drawn.
			if (innerSize.Height == 0)
			{
				return Rectangle.Empty;
			}

			// Pad is added between the rows only when both rows exist; a special procedure adds
			// room for the coloured band at the top.
			if (actualRatingSize.Height != 0 && textSize.Height != 0)
				innerSize.Height += pad;
			if ((p.Flags & AirfieldLiveDataFlags.SpecialProcedure) == AirfieldLiveDataFlags.SpecialProcedure)
				innerSize.Height += controlPad;

			Size size2 = new Size(innerSize.Width + pad * 2, innerSize.Height + pad * 2);
			Color backgroundTop = PelroZoColorTable.NotamItemEBackgroundColor1;
			Color backgroundBottom = PelroZoColorTable.NotamItemEBackgroundColor2;
			Color border = ColorUtility.Black;
			float penSize = ScaledRendering.ThinPenSize;

			// The bubble is centred horizontally on the point, and its bottom edge sits 3 mm above
			// the point to leave room for the tail.
			Rectangle bounds = new Rectangle((int)point.X - size2.Width / 2, (int)point.Y - size2.Height - (int)ScaledRendering.MM(3f), size2.Width, size2.Height);

			SpeechBubbles.DrawSpeechBubble(context, bounds, point, pad, backgroundTop, backgroundBottom, border, penSize);

			// Captured before the band and padding shrink bounds, so the hit area covers the whole
			// bubble.
			Rectangle hitTestRect = bounds;

			if ((p.Flags & AirfieldLiveDataFlags.SpecialProcedure) == AirfieldLiveDataFlags.SpecialProcedure)
			{
				// The band spans the top of the bubble, inset by the pen width, with only its top
				// corners rounded to follow the bubble outline.
				using (var path = ((RectangleF)new Rectangle(bounds.X + (int)penSize, bounds.Y + (int)penSize, bounds.Width - (int)(penSize * 2), controlPad)).CreateRoundedRectangle(pad - penSize, pad - penSize, 0, 0))
				{
					context.DrawPath(path, new PelroZoSolidBrush(WeatherDrawing.GoodWeatherColor), new PelroZoPen(WeatherDrawing.GoodWeatherColor, penSize));
				}
				// The content area starts below the band.
				bounds.Y += controlPad;
				bounds.Height -= controlPad;
			}

			bounds.Inflate(-pad, -pad);
			int currentTop = bounds.Y;
			if (actualRating > 0)
			{
				// The rating row is centred horizontally in the content area.
				Rectangle ratingRect = new Rectangle(bounds.X + bounds.Width / 2 - actualRatingSize.Width / 2, bounds.Y, actualRatingSize.Width, actualRatingSize.Height);
				if (showAA)
				{
					AirfieldFeedbackOverlay.DrawStars(context, new Rectangle(ratingRect.X, ratingRect.Y, starSize * 5, ratingRect.Height), starSize, roundedRating);
					ratingRect.X += starSize * 5 + pad / 2;
					context.DrawText(raters, smallFont, ratingRect, TextHAlign.Left, TextVAlign.Middle, false, Color.Gray);
				}
				else
				{
					context.DrawText(ratingText, font, ratingRect, TextHAlign.Left, TextVAlign.Middle, false, Color.Black);
					ratingRect.X += ratingTextSize.Width + pad / 2;
					// Star fill thresholds: 4.0 and above is filled, above 2.5 and below 4 is half
					// filled, and 2.5 or less is empty; for example, 4.3 gives filled, 3.0 half
					// and 2.5 empty.
					StarFill starFill = StarFill.Filled;
					if (actualRating < 4)
						starFill = StarFill.HalfFilled;
					if (actualRating <= 2.5)
						starFill = StarFill.Empty;
					AirfieldFeedbackOverlay.DrawStar(context, new Rectangle(ratingRect.X, ratingRect.Y + ratingRect.Height / 2 - starSize / 2, starSize, starSize), starFill);
					ratingRect.X += starSize + pad / 2;
					context.DrawText(raters, smallFont, ratingRect, TextHAlign.Left, TextVAlign.Middle, false, Color.Gray);
				}
				currentTop += actualRatingSize.Height + pad;
			}
			if (landingFees != null)
			{
				// The fee text is left-aligned when the food symbol shares its row, and centred
				// otherwise.
				context.DrawText(landingFees, font, new Rectangle(bounds.X, currentTop, bounds.Width, textSize.Height), (restaurants.Count != 0) ? TextHAlign.Left : TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Transparent);
			}

			// With a fee, the symbol sits at the right edge. Without one, the symbols are centred;
			// for example, X 100, width 40, symbol 12 and one symbol give 100 + 20 - 6 = 114.
			int right = landingFees != null ? bounds.Right - symbolSize : bounds.X + bounds.Width / 2 - symbolSize * restaurants.Count / 2;
			if (restaurants.Count != 0)
			{
				context.DrawImage(PelroZoGraphicResources.KnifeForkImage, new Rectangle(right, currentTop + textSize.Height / 2 - symbolSize / 2, symbolSize, symbolSize));
				right -= symbolSize;
			}

			// The rosette is centred on the bubble's top-right corner and drawn after the bubble,
			// so it overlaps it. It is 1.4 text lines across, reduced by 20% for two-digit values.
			if (p.Popularity != 0)
			{
				Size testSize = context.MeasureText("AaBbCc", font);
				float size = testSize.Height * 1.4f;
				if (p.Popularity >= 10) size *= 0.8f;
				PointF origin = new PointF(hitTestRect.Right, hitTestRect.Y);
				AirfieldFeedbackOverlay.DrawRosette(context, origin, size, p.Popularity, scale);
			}

			return hitTestRect;
		}

		/// <summary>
		/// Draws two ribbon tails from the centre first, so the frilly disc covers their inner
		/// ends. The popularity number is drawn on top, but only when scale is at least 0.8. Values
		/// below 10 use the font variant; the others use the fitted font directly.
		/// </summary>
		public static void DrawRosette(DrawingContext context, PointF origin, float size, int popularity, float scale)
		{
			DrawRosetteTail(context, origin, PolygonUtilities.GetCirclePoint(origin, size * 0.9f, 165));
			DrawRosetteTail(context, origin, PolygonUtilities.GetCirclePoint(origin, size * 0.9f, 195));

			Color rosetteColor = Color.FromArgb(246, 220, 48);
			Color rosetteBorder = Color.FromArgb(170, 118, 4);
			Color textColor = Color.Black;

			// r is the text layout square of side size centred on the origin; the outline itself
			// uses size / 2 as its radius.
			RectangleF r = new RectangleF(origin.X - size / 2, origin.Y - size / 2, size, size);
			float penSize = Math.Max(size * 0.06f, (float)ScaledRendering.ThinPenSize);
			DrawFrillyOutline(context, origin, size / 2, new PelroZoSolidBrush(rosetteColor), new PelroZoPen(rosetteBorder, penSize));
			if (scale >= 0.8)
			{
				string text = popularity.ToString();
				using (Font sizedFont = IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, size * 0.7f, text))
				using (Font notQuiteUnderlinedFont = FontSizing.CreateFontVariant(sizedFont, true, false, 1.2f))
				{
					Font actualFont = popularity < 10 ? notQuiteUnderlinedFont : sizedFont;
					context.DrawText(text, actualFont, Rectangle.Round(r), TextHAlign.Center, TextVAlign.Middle, false, textColor);
				}
			}
		}

		/// <summary>
		/// Uses 20 points, 18 degrees apart, alternating between the full radius and 0.8 of it,
		/// which forms a 10-lobed scalloped disc.
		/// </summary>
		private static void DrawFrillyOutline(DrawingContext context, PointF origin, float radius, PelroZoSolidBrush brush, PelroZoPen pen)
		{
			PointF[] points = new PointF[20];
			for (int i = 0; i < points.Length; i++)
			{
				float per = (float)i / (float)points.Length;
				float r = i % 2 == 0 ? radius : radius * 0.8f;
				points[i] = PolygonUtilities.GetCirclePoint(origin, r, 360 * per);
			}
			context.DrawPolygon(points, brush, pen);
		}

		/// <summary>
		/// Builds a ribbon from p1 to p2 that is 30% as wide as it is long. The two far corners are
		/// pushed 0.4 ribbon-widths past p2, while the middle point stays at p2, which cuts a V
		/// notch into the end.
		/// </summary>
		private static void DrawRosetteTail(DrawingContext context, PointF p1, PointF p2)
		{
			float bearing = PolygonUtilities.GetAngleBetween(p1, p2);
			float ribbonWidth = PolygonUtilities.CalculateDistance(p1, p2) * 0.3f;

			PointF[] points = new PointF[5];
			points[0] = PolygonUtilities.GetCirclePoint(p1, ribbonWidth / 2, bearing - 90);
			points[1] = PolygonUtilities.GetCirclePoint(p2, ribbonWidth / 2, bearing - 90);
			points[2] = p2;
			points[3] = PolygonUtilities.GetCirclePoint(p2, ribbonWidth / 2, bearing + 90);
			points[4] = PolygonUtilities.GetCirclePoint(p1, ribbonWidth / 2, bearing + 90);

			points[1] = PolygonUtilities.GetCirclePoint(points[1], ribbonWidth * 0.4f, bearing);
			points[3] = PolygonUtilities.GetCirclePoint(points[3], ribbonWidth * 0.4f, bearing);

			Color red = Color.FromArgb(247, 74, 2);
			Color darkRed = Color.FromArgb(129, 42, 0);
			context.DrawPolygon(points, new PelroZoSolidBrush(red), new PelroZoPen(darkRed, ribbonWidth * 0.1f));
		}

		/// <summary>
		/// Swaps the two-decimal numeric specifier for zero decimals, so a format such as "{0:n2}"
		/// becomes "{0:n0}" and 12.75 shows as 13; formats without "n2" are used unchanged.
		/// </summary>
		private static string FormatCurrency(string currencyFormatString, decimal value)
		{
			currencyFormatString = currencyFormatString.Replace("n2", "n0");
			return String.Format(currencyFormatString, value);
		}

		/// <summary>
		/// Draws five stars centred in the rectangle, with roundedRating counted in half-stars out
		/// of 10. For example, 7 fills stars 1 to 3 (7 &gt;= 2, 4, 6), half-fills star 4 (7 == 2*4
		/// - 1) and leaves star 5 empty.
		/// </summary>
		public static void DrawStars(DrawingContext context, Rectangle rectangle, int starSize, int roundedRating)
		{
			int starsWidth = starSize * 5;
			int left = rectangle.X + rectangle.Width / 2 - starsWidth / 2;
			int top = rectangle.Y + rectangle.Height / 2 - starSize / 2;
			for (int i = 1; i <= 5; i++)
			{
				int x = left + (i - 1) * starSize;
				StarFill fill = StarFill.Empty;
				if (roundedRating >= i * 2) fill = StarFill.Filled;
				else if (roundedRating == i * 2 - 1) fill = StarFill.HalfFilled;
				DrawStar(context, new Rectangle(x, top, starSize, starSize), fill);
			}
		}

		/// <summary>
		/// An empty or half star first gets a translucent dark body with a black outline. A half
		/// star then clips to the left half and draws the yellow star over it. Save and Restore
		/// bracket that clip so it does not affect later drawing.
		/// </summary>
		public static void DrawStar(DrawingContext context, Rectangle rectangle, StarFill fill)
		{
			PointF[] starPolygon = CreateStarPolygon(new PointF(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2), rectangle.Width / 2);
			float penSize = Math.Max(rectangle.Width * 0.07f, 1);
			if (fill == StarFill.Empty || fill == StarFill.HalfFilled)
				context.DrawPolygon(starPolygon, new PelroZoSolidBrush(ColorUtility.FromArgb(96, 0, 0, 0)), new PelroZoPen(ColorUtility.Black, penSize));
			if (fill == StarFill.HalfFilled)
			{
				context.Save();
				context.ClipToRect(new Rectangle(rectangle.X, rectangle.Y, (int)((float)rectangle.Width * 0.5f), rectangle.Height));
			}
			if (fill == StarFill.Filled || fill == StarFill.HalfFilled)
				context.DrawPolygon(starPolygon, new PelroZoSolidBrush(ColorUtility.Yellow), new PelroZoPen(ColorUtility.FromArgb(64, 64, 64), penSize));
			if (fill == StarFill.HalfFilled)
			{
				context.Restore();
			}
		}

		/// <summary>
		/// Builds 10 vertices alternating between outer tips and inner notches, at uneven angles.
		/// The radius is divided first because the largest factor is 1.22, so the farthest tips
		/// land exactly on the requested radius; for example, 12.2 becomes 10, and the tips reach
		/// 12.2.
		/// </summary>
		private static PointF[] CreateStarPolygon(PointF middle, float radius)
		{
			radius /= 1.22f;

			float rotation = 0;
			PointF[] starPolygon = new PointF[] {
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 1.0), (float)(rotation + 0.0)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 0.44), (float)(rotation + 45.0)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 1.06), (float)(rotation + 79.5)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 0.6), (float)(rotation + 120.7)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 1.22), (float)(rotation + 148.6)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 0.67), (float)(rotation + 180.0)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 1.22), (float)(rotation + -148.6)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 0.6), (float)(rotation + -120.7)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 1.06), (float)(rotation + -79.5)),
				PolygonUtilities.GetCirclePoint(middle, (float)(radius * 0.44), (float)(rotation + -45.0))
			};

			return starPolygon;
		}

		/// <summary>
		/// A tap on a bubble opens the airfield page for that airfield; a tap anywhere else while
		/// enabled turns the overlay off.
		/// </summary>
		public override void TouchTap(PointF point)
		{
			Aerodrome entry = GetEntryFromPoint(point);
			if (entry != null)
			{
				this.featureLauncher.LaunchFeature(MajorFeature.ShowAirfieldPage, entry);
			}
			else
			{
				this.Enabled = false;
			}
		}

		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			// Claims every tap while enabled, so TouchTap also receives taps that miss every
			// bubble.
			if (type == MapGestureType.Tap && Enabled)
				return true;
			return base.WouldLikeGesture(type, location, data);
		}

		/// <summary>
		/// Scans backwards so the bubble drawn last, which is the one on top, wins when bubbles
		/// overlap.
		/// </summary>
		private Aerodrome GetEntryFromPoint(PointF location)
		{
			for (int i = this.hitTestData.Count - 1; i >= 0; i--)
			{
				KeyValuePair<Rectangle, Aerodrome> pair = this.hitTestData[i];
				if (pair.Key.Contains(Point.Round(location)))
					return pair.Value;
			}
			return null;
		}

		/// <summary>
		/// With a highlighter attached, every map render result that is not a render-ahead job
		/// causes a redraw of the overlay.
		/// </summary>
		protected internal override void NotifyMapRenderResultArrived(MapRenderResult result)
		{
			if (Highlighter != null && !result.Job.IsRenderAhead)
			{
				Invalidate();
			}
		}

		public enum StarFill
		{
			Empty,
			HalfFilled,
			Filled
		}
	}

}
