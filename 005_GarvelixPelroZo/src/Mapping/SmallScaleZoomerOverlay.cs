/*
 * A map overlay that, while the map's scale calls for coloured countries and no weather composite,
 * rainfall or time animation is active, draws a translucent hint strip along the bottom of the map
 * and turns a plain tap into an animated zoom to the tapped point. Visibility is recomputed
 * whenever the weather options, the weather time or the projection scale change. A change of
 * visibility invalidates the overlay so Draw runs again, and tap handling reads the same Showing
 * flag, so the hint and the tap-to-zoom behaviour switch on and off together.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System;
    using System.Drawing;

    using Garvelix.Mapping;

    using Garvelix.PelroZo.Briefing;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Planning;
    using Garvelix.PelroZo.Properties;

    using Keys = System.Windows.Forms.Keys;
    using Control = System.Windows.Forms.Control;

    internal class SmallScaleZoomerOverlay : MapOverlay
    {
        private WeatherTimeService timeService;
        private PlanningOptions planningOptions;
        private WeatherWarningOptions weatherOptions;

        /// <summary>
        /// Reset to empty on every Draw and set only when the hint is actually drawn.
        /// </summary>
        private Rectangle labelBounds;

        public SmallScaleZoomerOverlay(WeatherTimeService timeService, PlanningOptions planningOptions, WeatherWarningOptions weatherOptions)
        {
            this.timeService = timeService;
            this.planningOptions = planningOptions;
            this.weatherOptions = weatherOptions;

            // These sources exist from construction; the projection's ScaleChanged is only
            // subscribed in OnAddedToMap, once a Map is available.
            weatherOptions.OptionsChanged += new EventHandler(OnDependentItemChanged);
            timeService.TimeUpdated += new EventHandler(OnDependentItemChanged);

            Layer = 100;
        }

        protected internal override void OnAddedToMap()
        {
            base.OnAddedToMap();
            Map.Projection.ScaleChanged += OnDependentItemChanged;
            // Evaluated immediately so the overlay starts in the right state without waiting for
            // the first change event.
            EvaluateShowing();
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            EvaluateShowing();
        }

        void EvaluateShowing()
        {
            // The null check matters because option and time events can fire before the overlay is
            // added to a map.
            Showing =  (Map != null) &&
                        TerrainColouring.ShouldDisplayColouredCountries(Map.Projection.Scale) &&
                        (weatherOptions.CompositeType == CompositeWeatherType.None) &&
                        !weatherOptions.ShowRainfall &&
                        !timeService.IsAnimating;
        }

        bool showing;
        bool Showing
        {
            get
            {
                return showing;
            }
            set
            {
                // Invalidating only on a real change avoids a redraw on every time update that
                // leaves visibility unchanged.
                if (value != showing)
                {
                    showing = value;
                    Invalidate();
                }
            }
        }

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            labelBounds = Rectangle.Empty;

            if (Showing)
            {
                DrawHintToZoomIn(e, context, mapFonts);
            }
        }

        private void DrawHintToZoomIn(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts)
        {
            RectangleF clientBounds = e.Projection.GetClientBoundsInPlatformCoordinates();

            // Below 80 mm of client width the hint is skipped entirely and labelBounds stays
            // empty.
            if (clientBounds.Width < ScaledRendering.MM(80))
            {
                return;
            }

            string message = LanguageStrings.HelpClickToZoom;
            labelBounds = DrawLabelCore(context, message, mapFonts.SmallFont, clientBounds);
        }

        Rectangle DrawLabelCore(DrawingContext context, string text, Font font, RectangleF clientBounds)
        {
            // Width is capped at the client width and height is unbounded, so long text wraps
            // instead of overflowing.
            Size size = context.MeasureText(text, font, new Size((int)clientBounds.Width, int.MaxValue));
            // Padding goes on both sides, then the result is clamped to the client width; e.g. 200
            // px of text with padding 4 gives 208, centred at X + width/2 − 104.
            size.Width = Math.Min(size.Width + UIElementSize.StandardPadding * 2, (int)clientBounds.Width);
            size.Height += UIElementSize.StandardPadding;
            Rectangle bounds = new RectangleF(clientBounds.X + clientBounds.Width / 2 - size.Width / 2, clientBounds.Bottom - size.Height, size.Width, size.Height).Round();
            context.DrawRectangle(bounds, new PelroZoSolidBrush(ColorUtility.FromArgb(96, 0, 0, 0)), null);
            IndependentText.DrawOutlinedText(context, text, font, bounds, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.White, ColorUtility.Black);
            return bounds;
        }

        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            // Any gesture with Ctrl or Shift held is declined, leaving modified taps to other
            // handlers.
            bool ctrlPressed = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            bool shiftPressed = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
            if (ctrlPressed || shiftPressed)
            {
                return false;
            }

            // Plain taps are claimed only while the hint is showing; otherwise the base class
            // decides.
            if (Showing && type == MapGestureType.Tap)
            {
                return true;
            }
            return base.WouldLikeGesture(type, location, data);
        }

        public override void TouchTap(PointF point)
        {
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ZoomedInFromAfar);

            EarthPosition earthPosition = Map.Projection.LocalToWorldPlatform(point);

            // A clone is changed so the live projection stays untouched until AnimateTo moves the
            // map to the new centre and preferred scale.
            MercatorProjection projection = Map.Projection.Clone();
            projection.CentrePoint = earthPosition;
            projection.Scale = planningOptions.PreferredMapScale;

            Map.AnimateTo(projection, 1000 /* ms */);
        }
    }
}
