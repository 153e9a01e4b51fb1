/*
 * Draws wind symbols at grid points whose spacing grows with the map scale, using the atmospheric
 * model's wind at the time service's effective time and the current inspection level. Forecast,
 * inspection, time and option changes only invalidate the overlay, so all data is read again in
 * Draw. A forecast data update, or a draw at least ten minutes after the previous one, starts a
 * 1.75 second point animation: a 10 ms timer keeps invalidating while each barb slides into its
 * grid position after its own random delay. Each drawn barb is kept in artefacts for HitTest, and
 * Dispose removes the handlers the constructor adds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Draws wind conditions on the world map, or wherever specifically asked.
    /// </summary>
    internal class WindOverlay : MapOverlay
    {
        /// <summary>
        /// Supplies wind values and inspection level, and its TimeService gives the time to draw
        /// and whether a time animation is running.
        /// </summary>
        private AtmosphericModelManager atmosphericModel;
        private WeatherWarningOptions options;
        /// <summary>
        /// Screen point and matching item for each barb drawn in the last frame, so HitTest can
        /// match clicks without sampling the model again; it is emptied whenever Draw runs.
        /// </summary>
        private List<KeyValuePair<PointF, WindDrawnItem>> artefacts;
        /// <summary>
        /// UTC time of the last Draw that passed the scale and visibility checks; it stays
        /// DateTime.MinValue until then, so the very first draw starts no animation.
        /// </summary>
        private DateTime lastDrawTime;
        /// <summary>
        /// None, or Point while the barb animation runs; TriggerPointAnimation refuses to start a
        /// second one until StopAnimating resets this to None.
        /// </summary>
        private WindAnimationType animation;

        /// <summary>
        /// Creates a new WindOverlay.
        /// </summary>
        public WindOverlay(AtmosphericModelManager atmosphericModel, WeatherWarningOptions options)
        {
            this.atmosphericModel = atmosphericModel;
            this.options = options;

            // Each of these handlers leads to Invalidate, so every change is picked up on the next
            // Draw.
            atmosphericModel.ForecastDataChanged += new EventHandler<ForecastDataEventArgs>(OnForecastDataChanged);
            atmosphericModel.InspectionDetailsChanged += new EventHandler(OnDependentItemChanged);
            atmosphericModel.TimeService.TimeUpdated += new EventHandler(OnTimeUpdated);
            options.OptionsChanged += new EventHandler(OnDependentItemChanged);

            // Filled in by DrawWind and emptied at the start of each Draw.
            artefacts = new List<KeyValuePair<PointF, WindDrawnItem>>();

            // Draw wind below METAR stations
            Layer = 15;
        }

        /// <summary>
        /// Only a DataUpdate starts the barb animation; every reason still causes a redraw.
        /// </summary>
        private void OnForecastDataChanged(object sender, ForecastDataEventArgs e)
        {
            if (e.Reason == ForecastDataChangedReason.DataUpdate)
            {
                TriggerPointAnimation();
            }
            OnDependentItemChanged(sender, e);
        }

        /// <summary>
        /// Instructs the overlay to draw an animation based on the current map position,
        /// where the barbs move against the background.
        /// </summary>
        public void TriggerPointAnimation()
        {
            // Without a map there is no projection to size the grid, and a running animation is
            // left to finish rather than restarted.
            if (Map == null || animation != WindAnimationType.None)
                return;

            if (animatingBarbs == null)
                animatingBarbs = new List<WindAnimationBarb>();

            // Random delays of 0 to 749 ms stop all barbs from moving in step.
            Random rng = new Random();
            // The largest start offset is the longer side of the client area, so barbs can begin
            // about a screen-span away from their point.
            float maxPixels = Math.Max(Map.EffectiveProjection.ClientBounds.Width,
                Map.EffectiveProjection.ClientBounds.Height);

            // Uses the same grid as DrawWind, so each barb ends where the still frame will draw
            // it.
            int blobDiameter = CalculateWindBlobDiameter(Map.EffectiveProjection);
            bool above300 = false, below300 = false;
            foreach (EarthPosition latLon in GetPositionsBasedOnWindBlobDiameter(blobDiameter))
            {
                bool estimated;
                Velocity wind = atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, latLon,
                    atmosphericModel.InspectionLevel, /*altitudeCorrection*/ true, out estimated);

                if (wind != Velocity.Invalid)
                {
                    // Only winds of speed 5 or more get a moving barb; calmer points are left out
                    // of the animation.
                    if (wind.Speed >= 5)
                    {
                        below300 = true;

                        float maxPixelsThis = maxPixels;
                        WindAnimationBarb barb = new WindAnimationBarb()
                        {
                            Origin = latLon,
                            DelayTime = rng.Next(750),
                            WindValue = wind,
                            MaximumOffsetPixels = (int)maxPixelsThis,
                            AnimatingOut = false
                        };
                        animatingBarbs.Add(barb);
                    }
                }
            }

            // The animation starts only if at least one barb qualified; otherwise nothing changes.
            if (above300 | below300)
            {
                animation = WindAnimationType.Point;
                // Environment.TickCount is in milliseconds, and both the frame position and the
                // end test are measured from this value.
                animationStartTime = Environment.TickCount;
                animationDuration = 1750;

                // The timer is created once and reused; StopAnimating only stops it.
                if (animationTimer == null)
                {
                    animationTimer = new IndependentTimer(TimeSpan.FromMilliseconds(10));
                    animationTimer.Tick += new EventHandler(OnAnimationTimerTick);
                }
                animationTimer.Start();

                Invalidate();
            }
        }

        /// <summary>
        /// Each tick redraws a frame; once 1750 ms have passed the animation is ended, and the last
        /// Invalidate then draws the still barbs.
        /// </summary>
        private void OnAnimationTimerTick(object sender, EventArgs e)
        {
            if (Environment.TickCount - animationStartTime >= animationDuration)
            {
                StopAnimating();
            }
            Invalidate();
        }

        /// <summary>
        /// Per-barb animation state: the grid position, the wind to draw, the start offset in
        /// pixels and the delay in milliseconds before it moves.
        /// </summary>
        struct WindAnimationBarb
        {
            public EarthPosition Origin;
            public Velocity WindValue;
            public int MaximumOffsetPixels;
            public int DelayTime;
            public bool AnimatingOut;
        }
        /// <summary>
        /// Created on the first TriggerPointAnimation and cleared by StopAnimating.
        /// </summary>
        List<WindAnimationBarb> animatingBarbs;
        private int animationStartTime;
        private int animationDuration;
        private IndependentTimer animationTimer;

        private void DrawPointAnimationFrame(DrawingContext context, PortableProjection projection)
        {
            int animationTime = Environment.TickCount - animationStartTime;
            int diameter = CalculateWindBlobDiameter(projection);

            foreach (WindAnimationBarb barb in animatingBarbs)
            {
                WindAnimationBarb fixedBarb = barb;
                PointF point = projection.WorldToLocalPlatform(fixedBarb.Origin);

                // Progress runs from the barb's delay to the common end time, clamped to 0..1; for
                // example, with delay 250 at 1000 ms, (1000 − 250) / (1750 − 250) = 0.5.
                float fraction = (float)(animationTime - fixedBarb.DelayTime) /
                    (animationDuration - fixedBarb.DelayTime);
                fraction = Math.Min(Math.Max(fraction, 0f), 1f);
                if (fixedBarb.AnimatingOut)
                {
                    fraction = 1 - (float)Math.Cos(fraction * Math.PI / 2);
                }
                else
                {
                    // When not AnimatingOut the offset factor is 1 − sin(f·π/2): it falls from 1
                    // to 0 and slows near the end, so at f = 0.5 the barb sits about 29% of its
                    // maximum offset away.
                    fraction = 1 - (float)Math.Sin(fraction * Math.PI / 2);
                }

                // The barb is placed along the wind direction corrected for map rotation, at the
                // eased distance from its grid point; adding 180 degrees reverses the side when
                // AnimatingOut.
                PointF circlePoint = PolygonUtilities.GetCirclePoint(point, fixedBarb.MaximumOffsetPixels * fraction,
                    fixedBarb.WindValue.Direction - projection.Rotation + (fixedBarb.AnimatingOut ? 180 : 0));

                // The symbol's direction is also corrected for map rotation, so it stays true to
                // north on a rotated map.
                Velocity adjusted = new Velocity(
                    fixedBarb.WindValue.Direction - projection.Rotation, fixedBarb.WindValue.Speed);

                Color innerColor;
                Color outerColor = WeatherDrawing.GetWindColor(fixedBarb.WindValue, out innerColor);

                WeatherDrawing.DrawWind(context, circlePoint, diameter / 2,
                    adjusted, outerColor, innerColor);
            }
        }

        /// <summary>
        /// Stops any animations going on.
        /// </summary>
        protected internal override void OnRemovedFromMap()
        {
            // Stops the timer so it no longer invalidates an overlay that is off the map.
            StopAnimating();
            base.OnRemovedFromMap();
        }

        private void OnTimeUpdated(object sender, EventArgs e)
        {
            OnDependentItemChanged(sender, e);
        }

        private void StopAnimating()
        {
            if (animation == WindAnimationType.Point)
            {
                // Barbs and timer are released, and Invalidate redraws the ordinary still barbs.
                animation = WindAnimationType.None;
                animatingBarbs.Clear();
                animationTimer.Stop();
                Invalidate();
            }
        }

        /// <summary>
        /// Releases any resources.
        /// </summary>
        public override void Dispose()
        {
            // Creating new delegates here works because delegates of the same target and method
            // are equal, so these remove the handlers added in the constructor.
            atmosphericModel.ForecastDataChanged -= new EventHandler<ForecastDataEventArgs>(OnForecastDataChanged);
            atmosphericModel.InspectionDetailsChanged -= new EventHandler(OnDependentItemChanged);
            atmosphericModel.TimeService.TimeUpdated -= new EventHandler(OnTimeUpdated);
            options.OptionsChanged -= new EventHandler(OnDependentItemChanged);

            base.Dispose();
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Overrides MapOverlay.Draw(OverlayRenderEventArgs, DrawingContext, FontCache, bool).
        /// </summary>
        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            // Above scale 3e6 nothing is drawn and no artefacts remain.
            if (e.Projection.Scale > 3e6)
            {
                // Leaves nothing for HitTest to find when the map is zoomed out this far.
                artefacts.Clear();
                return;
            }

            artefacts.Clear();
            // While the time service animates, no barbs are drawn and artefacts stay empty;
            // HitTest then samples the model directly.
            if (!options.ShowWind || atmosphericModel.TimeService.IsAnimating)
                return;

            // Check if we should restart barb animation
            if (lastDrawTime != DateTime.MinValue &&
                DateTime.UtcNow >= lastDrawTime.AddMinutes(10))
            {
                TriggerPointAnimation();
            }
            lastDrawTime = DateTime.UtcNow;

            // During the point animation only the moving barbs are drawn, and no artefacts are
            // recorded.
            if (animation == WindAnimationType.Point)
            {
                DrawPointAnimationFrame(context, e.Projection);
                return;
            }

            DrawWind(e, context, e.Projection, atmosphericModel.InspectionLevel);
        }

        /// <summary>
        /// Barb size in pixels goes from MM(15) at scale 500,000 or less to MM(8) at 5,000,000 or
        /// more (MM(12) to MM(5) on a phone). For example, scale 2,750,000 gives portion 0.5, so
        /// the size is halfway between the two.
        /// </summary>
        private int CalculateWindBlobDiameter(PortableProjection projection)
        {
            int minimum, maximum;

            if (ScaledRendering.IsPhone)
            {
                minimum = (int)ScaledRendering.MM(12);
                maximum = (int)ScaledRendering.MM(5);
            }
            else
            {
                minimum = (int)ScaledRendering.MM(15);
                maximum = (int)ScaledRendering.MM(8);
            }

            float portion = ((float)projection.Scale - 500000) / 4500000;
            portion = Math.Min(Math.Max(portion, 0), 1);
            return (int)(minimum + (maximum - minimum) * portion);
        }

        private void DrawWind(OverlayRenderEventArgs e, DrawingContext context,
            PortableProjection projection, VerticalPosition level)
        {
            // A render session, when present, can hide barbs at chosen positions; such points are
            // neither drawn nor recorded.
            OverlayRenderSession session = e.State as OverlayRenderSession;

            int windBlobDiameter = CalculateWindBlobDiameter(projection);

            foreach (EarthPosition latLon in GetPositionsBasedOnWindBlobDiameter(windBlobDiameter))
            {
                if (session != null && session.ShouldSuppressDrawingAtPosition(latLon))
                {
                    continue;
                }

                bool estimated;
                Velocity wind = atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, latLon,
                    level,
                    /*altitudeCorrection*/ true, out estimated);

                if (wind != Velocity.Invalid)
                {
                    // Direction is turned by the projection's rotation so the symbol points
                    // correctly on a rotated map; colours come from the unadjusted wind.
                    Velocity adjusted = new Velocity(
                        wind.Direction - projection.Rotation, wind.Speed);

                    PointF point = projection.WorldToLocalPlatform(latLon);

                    Color innerColor;
                    Color outerColor = WeatherDrawing.GetWindColor(wind, out innerColor);

                    WeatherDrawing.DrawWind(context, point, windBlobDiameter / 2, adjusted,
                        outerColor, innerColor);
                    // Records the exact time and level drawn, so the hit item matches what is on
                    // screen.
                    artefacts.Add(new KeyValuePair<PointF, WindDrawnItem>(point,
                        new WindDrawnItem(atmosphericModel.TimeService.EffectiveInspectionTime, level, latLon, wind)));
                }
            }
        }

        /// <summary>
        /// Retrieves weather depicted by this overlay at the specified position,
        /// if applicable.
        /// </summary>
        public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
        {
            List<object> items = new List<object>();

            // No artefacts exist during a time animation, so the model is sampled at the clicked
            // point instead.
            if (atmosphericModel.TimeService.IsAnimating)
            {
                EarthPosition latLon = Map.Projection.LocalToWorldPlatform(point);
                bool estimated;
                Velocity wind = atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, latLon,
                    atmosphericModel.InspectionLevel, /*altitudeCorrection*/ true, out estimated);
                if (wind != Velocity.Invalid)
                {
                    items.Add(new WindDrawnItem(atmosphericModel.TimeService.EffectiveInspectionTime,
                        atmosphericModel.InspectionLevel, latLon, wind));
                }
            }
            else
            {
                int blobDiameter = CalculateWindBlobDiameter(Map.EffectiveProjection);

                foreach (KeyValuePair<PointF, WindDrawnItem> artefact in artefacts)
                {
                    // The hit box is the barb's size centred on its point, made larger by
                    // EnsureHitTestSize where it is too small.
                    RectangleF currentRectangle = ScaledRendering.EnsureHitTestSize(
                        new RectangleF(
                        artefact.Key.X - blobDiameter / 2, artefact.Key.Y - blobDiameter / 2,
                        blobDiameter, blobDiameter));
                    if (currentRectangle.Contains(point))
                    {
                        items.Add(artefact.Value);
                    }
                }
            }

            return items;
        }

        private IEnumerable<EarthPosition> GetPositionsBasedOnWindBlobDiameter(int windBlobDiameter)
        {
            // Grid points are at least five barb diameters apart in pixels.
            return GetPositions(windBlobDiameter * 5);
        }

        private IEnumerable<EarthPosition> GetPositions(int spacing)
        {
            SphereRegion region = Map.Projection.ClippingRegion;
            EarthPosition centre = Map.Projection.CentrePoint;
            double lonSpacing = 0.25;
            // Doubles the longitude step from 0.25 degrees until one step at the map centre covers
            // the pixel spacing; steps can be 0.25, 0.5, 1, 2 or 4, and if 4 is still too short,
            // no points are returned at all.
            while (CalculatePixelDistance(centre.LongitudeInDegrees, centre.LatitudeInDegrees,
                centre.LongitudeInDegrees + lonSpacing, centre.LatitudeInDegrees) < spacing)
            {
                lonSpacing *= 2;
                if (lonSpacing >= 5)
                {
                    yield break;
                }
            }
            double latSpacing = 0.25;
            // Latitude gets its own step in the same way, as a degree of latitude and a degree of
            // longitude need not cover the same number of pixels.
            while (CalculatePixelDistance(centre.LongitudeInDegrees, centre.LatitudeInDegrees,
                centre.LongitudeInDegrees, centre.LatitudeInDegrees + latSpacing) < spacing)
            {
                latSpacing *= 2;
                if (latSpacing >= 5)
                {
                    yield break;
                }
            }
            // First grid line at or east of the region start, with the grid anchored at −180; for
            // example, start −3.3 with step 1 gives ceil(176.7) − 180 = −3. If that lies past the
            // region's east edge, there is nothing to draw.
            double lon1 = Math.Ceiling((region.LongitudeStart + 180) / lonSpacing) * lonSpacing - 180;
            if (lon1 > region.LongitudeStart + region.LongitudeSpan)
            {
                yield break;
            }
            // Last grid line at or before the east edge, never before lon1.
            double lon2 = Math.Floor((region.LongitudeStart + region.LongitudeSpan + 180) / lonSpacing) * lonSpacing - 180;
            lon2 = Math.Max(lon2, lon1);
            // The same snapping for latitude, with the grid anchored at −90.
            double lat1 = Math.Ceiling((region.FurthestSouth + 90) / latSpacing) * latSpacing - 90;
            if (lat1 > region.FurthestNorth)
            {
                yield break;
            }
            double lat2 = Math.Floor((region.FurthestNorth + 90) / latSpacing) * latSpacing - 90;
            lat2 = Math.Max(lat2, lat1);

            double lonStart = lon1;
            // Provide 0.5 instead of 1 when appropriate
            if (lonSpacing == 1 && Math.Abs(lonStart - (int)lonStart) > 0.1 &&
                lon2 - lonStart >= 1)
            {
                lonStart += 0.5;
            }
            double latStart = lat1;
            if (latSpacing == 1 && Math.Abs(latStart - (int)latStart) > 0.1 &&
                lat2 - latStart >= 1)
            {
                latStart += 0.5;
            }

            for (double lon = lonStart; lon <= lon2; lon += lonSpacing)
            {
                // Longitudes past 180 are wrapped into range, so a region crossing the
                // antimeridian still yields valid positions.
                double fixedLon = BearingUtilities.Normalize180(lon);
                for (double lat = latStart; lat <= lat2; lat += latSpacing)
                {
                    yield return new EarthPosition(fixedLon, lat);
                }
            }
        }

        /// <summary>
        /// Pixel distance between two positions on the map's projection, used to size the grid
        /// steps.
        /// </summary>
        private float CalculatePixelDistance(double lon1, double lat1, double lon2, double lat2)
        {
            return PolygonUtilities.CalculateDistance(
                Map.Projection.WorldToLocalPlatform(new EarthPosition(lon1, lat1)),
                Map.Projection.WorldToLocalPlatform(new EarthPosition(lon2, lat2)));
        }
    }
}
