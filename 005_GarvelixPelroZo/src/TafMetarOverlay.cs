/*
 * Draws a VFR-conditions bubble next to each aerodrome in view that has a cached METAR or TAF, and
 * records each bubble's rectangle so HitTest can return the weather objects under a tap. Redraws
 * are requested on option, aerodrome, time and cache changes, and by a five-minute timer. Changes
 * from the option, aerodrome, time and timer sources are ignored while the time service is
 * animating. Draw picks a TAF or METAR per aerodrome, fades METARs by age and skips them once they
 * pass the stop age. DrawConditions sizes and positions the bubble by map scale and by
 * neighbouring overlays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;

using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo
{
    internal class TafMetarOverlay : MapOverlay
    {
        AerodromeManager aerodromeManager;
        TafMetarContainer tafMetarContainer;
        WeatherTimeService timeService;
        WeatherWarningOptions warningOptions;
        RouteInteractionOverlay routeInteractionOverlay;
        AirfieldFeedbackOverlay airfieldFeedbackOverlay;

        /// <summary>
        /// Holds the bubble corners of the last Draw paired with their Metar or Taf. The list is
        /// cleared at the start of every Draw, so HitTest reflects only the most recent render.
        /// </summary>
        List<KeyValuePair<PointF[], object>> artefacts;
        private IndependentTimer refreshTimer;

        /// <summary>
        /// METARs up to this age in hours keep full opacity, ages between this value and the stop
        /// value fade, and anything older is not drawn.
        /// </summary>
        float METARFADESTARTHOURS = 1.5f;
        float METARFADESTOPHOURS = 4f;

        public TafMetarOverlay(AerodromeManager aerodromeManager, TafMetarContainer tafMetarContainer, WeatherTimeService timeService, WeatherWarningOptions warningOptions, RouteInteractionOverlay routeInteractionOverlay)
        {
            this.aerodromeManager = aerodromeManager;
            this.tafMetarContainer = tafMetarContainer;
            this.timeService = timeService;
            this.warningOptions = warningOptions;
            this.routeInteractionOverlay = routeInteractionOverlay;
            this.Layer = MapLayer.TafMetar;
            this.Visibility = MapOverlayVisibility.VisibleWhenNoTouch;

            artefacts = new List<KeyValuePair<PointF[], object>>();

            warningOptions.OptionsChanged += OnDependentItemChanged;
            aerodromeManager.EntitiesChanged += OnDependentItemChanged;
            tafMetarContainer.MetarCacheChanged += OnMetarCacheChanged;
            tafMetarContainer.TafCacheChanged += OnTafCacheChanged;
            timeService.TimeUpdated += OnDependentItemChanged;

            // The periodic tick lets age-based fading and TAF expiry advance on screen even when
            // no other event arrives.
            refreshTimer = new IndependentTimer(TimeSpan.FromMinutes(5d));
            refreshTimer.Tick += OnDependentItemChanged;
            refreshTimer.Start();
        }

        /// <summary>
        /// Every subscription made in the constructor is undone here, and the timer is disposed, so
        /// the overlay stops receiving events from the longer-lived services.
        /// </summary>
        public override void Dispose()
        {
            warningOptions.OptionsChanged -= OnDependentItemChanged;
            aerodromeManager.EntitiesChanged -= OnDependentItemChanged;
            tafMetarContainer.MetarCacheChanged -= OnMetarCacheChanged;
            tafMetarContainer.TafCacheChanged -= OnTafCacheChanged;
            timeService.TimeUpdated -= OnDependentItemChanged;
            refreshTimer.Dispose();

            base.Dispose();
        }

        protected override internal void NotifyMapRenderResultArrived(MapRenderResult result)
        {
            // Render-ahead jobs do not trigger a redraw; only results for the visible render do.
            if (!result.Job.IsRenderAhead)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the Feedback overlay use for determining metadata and highlights.
        /// </summary>
        public AirfieldFeedbackOverlay AirfieldFeedbackOverlay
        {
            get { return airfieldFeedbackOverlay; }
            set
            {
                airfieldFeedbackOverlay = value;
                Invalidate();
            }
        }

        #region Event Handlers

        /// <summary>
        /// Cache changes are handled separately and redraw even during animation. These other
        /// sources are ignored while animating, and Draw shows nothing in that state anyway.
        /// </summary>
        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            if (!timeService.IsAnimating)
            {
                Invalidate();
            }
        }

        private void OnTafCacheChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void OnMetarCacheChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        #endregion

        #region Optimisation

        /// <summary>
        /// The METAR pass does not check for duplicates, but the TAF pass skips any aerodrome
        /// already in the list, which is a linear search per TAF.
        /// </summary>
        private IEnumerable<Aerodrome> GetAirfieldsWithMetarsOrTafsInView(PortableProjection projection)
        {
            List<Aerodrome> airfieldsWithMetarsOrTafs = new List<Aerodrome>(30);

            foreach (Metar cachedMetar in tafMetarContainer.AllCachedMetars)
            {
                IcaoEntity entity = cachedMetar.Entity;

                // A report filed under LEVS is placed on the aerodrome found for LECU. The same
                // substitution is repeated in the TAF pass.
                if (entity.Identifier == "LEVS")
                    entity = IcaoEntity.GetIcaoEntity("LECU");

                Aerodrome myaerodrome = aerodromeManager.FindByIcao(entity);

                if (myaerodrome != null)
                {
                    if (projection.ClippingRegion.Contains(myaerodrome.Position))
                    {
                        airfieldsWithMetarsOrTafs.Add(myaerodrome);
                    }
                }
            }

            foreach (Taf cachedTaf in tafMetarContainer.AllCachedTafs)
            {
                IcaoEntity entity = cachedTaf.Entity;

                if (entity.Identifier == "LEVS")
                    entity = IcaoEntity.GetIcaoEntity("LECU");

                Aerodrome myaerodrome = aerodromeManager.FindByIcao(entity);

                if (myaerodrome != null)
                {
                    if (projection.ClippingRegion.Contains(myaerodrome.Position) && !(airfieldsWithMetarsOrTafs.Contains(myaerodrome)))
                    {
                        airfieldsWithMetarsOrTafs.Add(myaerodrome);
                    }
                }
            }

            return airfieldsWithMetarsOrTafs;
        }

        #endregion

        protected override internal void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            artefacts.Clear();

            // Nothing is drawn below a scale of 250000, when the option is off, or during time
            // animation. The artefacts list has already been cleared, so hit tests then return
            // nothing.
            if (e.Projection.Scale < 250000
                || !warningOptions.ShowTafMetar
                || timeService.IsAnimating)

                return;

            OverlayRenderSession session = e.State as OverlayRenderSession;

            foreach (Aerodrome airfield in GetAirfieldsWithMetarsOrTafsInView(e.Projection))
            {
                // The render session can suppress drawing at the positions of other items. A
                // suppressed aerodrome gets no bubble and no hit area.
                if (session != null && session.ShouldSuppressDrawingAtPosition(airfield.Position))
                    continue;

                Metar metar = tafMetarContainer.GetCachedMetar(airfield.IcaoEntity);
                Taf taf = tafMetarContainer.GetCachedTaf(airfield.IcaoEntity);

                // A true result leads to the TAF branch and a false one to the METAR branch. If
                // the chosen report is null, bounds stays empty and nothing is recorded.
                bool useMetar = WeatherTimeService.DetermineMetarOrTaf(timeService.EffectiveInspectionTime, metar, taf);
                RectangleF bounds = RectangleF.Empty;

                if (useMetar == true && taf != null)
                {
                    // TAF visibility is judged against the current UTC clock, not the inspection
                    // time. Once the current time passes ToDate the bubble is not drawn at all.
                    int alpha = DateTime.UtcNow > taf.ToDate ? 0 : 255;

                    if (alpha != 0)
                    {
                        VfrConditionsType conditionsType = WeatherWarningOptions.GetVfrConditionsWithUnknown(taf, timeService.EffectiveInspectionTime, warningOptions);
                        bounds = DrawConditions(context, e.Projection, airfield, conditionsType, alpha, false);
                    }
                }
                else if (useMetar == false && metar != null)
                {
                    int alpha = 255;

                    TimeSpan age = timeService.EffectiveInspectionTime - metar.Observed;
                    if (age.TotalHours > METARFADESTARTHOURS)
                    {
                        // Too old to display
                        if (age.TotalHours > METARFADESTOPHOURS)
                            continue;

                        // Alpha drops from 255 to about 180 as soon as fading starts, then falls
                        // linearly to 50 at the stop age. For example, an age of 2.75 h gives fade
                        // 0.5 and alpha 180 - 65 = 115.
                        float fade = ((float)age.TotalHours - METARFADESTARTHOURS) / (METARFADESTOPHOURS - METARFADESTARTHOURS);
                        alpha = 180 - (int)(130 * fade);
                    }

                    VfrConditionsType conditionsType = WeatherWarningOptions.GetVfrConditionsWithUnknown(metar, warningOptions);
                    bounds = DrawConditions(context, e.Projection, airfield, conditionsType, alpha, false);
                }

                // When both reports exist, both are registered for the same rectangle, so one tap
                // returns the METAR and the TAF.
                if (!bounds.IsEmpty)
                {
                    if (metar != null)
                    {
                        artefacts.Add(new KeyValuePair<PointF[], object>(new PointF[] { bounds.Location,
                                        new PointF(bounds.Right, bounds.Y),
                                        new PointF(bounds.Right, bounds.Bottom),
                                        new PointF(bounds.X, bounds.Bottom)},
                                     metar));
                    }

                    if (taf != null)
                    {
                        artefacts.Add(new KeyValuePair<PointF[], object>(new PointF[] { bounds.Location,
                                        new PointF(bounds.Right, bounds.Y),
                                        new PointF(bounds.Right, bounds.Bottom),
                                        new PointF(bounds.X, bounds.Bottom)},
                                     taf));
                    }
                }
            }
        }

        /// <summary>
        /// Every recorded rectangle that contains the point contributes its object, so overlapping
        /// bubbles yield several results.
        /// </summary>
        public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
        {
            List<object> results = new List<object>();
            foreach (KeyValuePair<PointF[], object> pair in artefacts)
            {
                if (PolygonUtilities.PointInPolygon(pair.Key, point))
                {
                    results.Add(pair.Value);
                }
            }
            return results;
        }

        /// <summary>
        /// Draws a bubble showing the VFR conditions.
        /// </summary>
        /// <param name="graphics">DrawingContext.</param>
        /// <param name="projection">PortableProjection.</param>
        /// <param name="airfield">The airfield.</param>
        /// <param name="conditions">The VFR conditions.</param>
        /// <param name="opacity">The opacity of the bubble.</param>
        /// <param name="showWarning">True if warning triangle should be shown on top of VFR condition bubble.</param>
        private RectangleF DrawConditions(DrawingContext graphics, PortableProjection projection, Aerodrome airfield, VfrConditionsType conditions, int opacity, bool showWarning)
        {
            // Above a scale of 10,000,000 no bubble is drawn, and the empty rectangle makes Draw
            // record no hit area.
            if (projection.Scale > 10000000)
            {
                return RectangleF.Empty;
            }

            int maxdiam;
            int mindiam;

            if (ScaledRendering.IsPhone)
            {
                maxdiam = (int)ScaledRendering.MM(5);
                mindiam = (int)ScaledRendering.MM(3);
            }
            else
            {
                maxdiam = (int)ScaledRendering.MM(6);
                mindiam = (int)ScaledRendering.MM(3);
            }

            // The diameter shrinks linearly from maxdiam at scale 500,000 to mindiam at 5,000,000,
            // with the factor clamped to 0..1. For example, scale 2,750,000 gives 0.5, halfway
            // between the two sizes.
            float scaleFactor = ((float)projection.Scale - 500000f) / 4500000f;
            scaleFactor = Math.Min(Math.Max(scaleFactor, 0f), 1f);
            int diam = (int)(maxdiam + (mindiam - maxdiam) * scaleFactor);

            bool largetext = false;
            // Past 5,000,000 the interpolated size is replaced by a fixed 2 mm and the large-text
            // style is requested.
            if (projection.Scale > 5000000)
            {
                largetext = true;
                diam = (int)ScaledRendering.MM(2);
            }

            PointF point = Point.Empty;
            // When the feedback overlay shows a bubble for this aerodrome, the conditions bubble
            // is moved right by one diameter and placed 0.3 diameters below that bubble.
            if (airfieldFeedbackOverlay != null)
            {
                Rectangle airfieldBubble = airfieldFeedbackOverlay.GetBubbleBoundsForAirfield(airfield);
                if (!airfieldBubble.IsEmpty)
                {
                    point = projection.WorldToLocalPlatform(airfield.Position);
                    point.X += diam;
                    point.Y = airfieldBubble.Bottom + diam * 0.3f;
                }
            }

            // Point.Empty marks that no feedback placement was made. The fallback is the aerodrome
            // position, raised by one diameter when the primary map has rendered this aerodrome.
            if (point.IsEmpty)
            {
                point = projection.WorldToLocalPlatform(airfield.Position);
                if (Map.PrimaryMap != null && Map.PrimaryMap.FindEntityRenderResult(airfield) != null)
                {
                    point.Y -= diam;
                }
            }

            RectangleF area = new RectangleF(point.X - diam / 2, point.Y - diam / 2, diam, diam);
            if (routeInteractionOverlay != null)
            {
                // If we've collided with the speech bubble, move upwards.
                if (routeInteractionOverlay.SpeechBubbleBounds.IntersectsWith(area))
                {
                    // The bubble keeps its X position and is lifted so its bottom edge meets the
                    // top of the speech bubble.
                    area.Y = routeInteractionOverlay.SpeechBubbleBounds.Y - area.Height;
                }
            }

            WeatherDrawing.DrawVfrConditions(
                graphics,
                conditions,
                area,
                opacity,
                largetext);

            if (showWarning)
            {
                RectangleF warningArea = area;
                // The warning image is 70% of the bubble size and shifted up and left by 30% of
                // it, so it overlaps the bubble's top-left corner.
                warningArea.Offset(-area.Width * 0.3f, -area.Height * 0.3f);
                warningArea.Width *= 0.7f;
                warningArea.Height *= 0.7f;
                graphics.DrawImage(PelroZoGraphicResources.WarningImage, warningArea);
            }

            return area;
        }

    }
}
