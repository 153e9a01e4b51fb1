/*
 * Map overlay that turns warning-service events into sounds and alerts, and highlights the current
 * warning on the map. The constructor subscribes to the service's events and to mapping option
 * changes. Airspace enter and exit handlers build one Alert that lists the affected airspaces and
 * queue it with the service. Warning changes play a sound chosen by warning type. Draw outlines
 * the current airspace or obstruction warning when the map is zoomed in far enough. The enter,
 * exit, warning-change and option-change handlers call Invalidate so the overlay is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    class WarningsOverlay : MapOverlay
    {
        WarningService warningService;
        MappingOptions mappingOptions;

        public WarningsOverlay(WarningService warningService, MappingOptions mappingOptions)
		{
            this.warningService = warningService;
            this.mappingOptions = mappingOptions;

            warningService.WarningChanged += OnWarningChanged;

            warningService.AirspaceEntered += OnAirspaceEntered;
            warningService.AirspaceExited += OnAirspaceExited;
            warningService.AlertActivated += OnAlertActivated;

            mappingOptions.OptionsChanged += (sender, e) => Invalidate();

            Layer = 36;
            Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
		}

        private void OnAlertActivated(object sender, AlertEventArgs e)
        {
            // The sound comes from the service's CurrentAlert rather than from e, and the null
            // check leaves it silent when there is no current alert.
            if (warningService.CurrentAlert != null)
                SoundService.PlaySound(warningService.CurrentAlert.Sound);
        }

        private void OnAirspaceExited(object sender, AirspaceEventArgs e)
        {
            // Danger is set if any exited airspace is a danger area, including ones the filter
            // below leaves out of the alert.
            bool danger = false;
            foreach (AirspaceEntity airspace in e.Airspace)
            {
                if (WarningService.IsDangerAirspace(airspace))
                    danger = true;
            }
            
            List<AirspaceEntity> regularAirpsace = new List<AirspaceEntity>();
            List<AirspaceEntity> radioNetworkAirspace = new List<AirspaceEntity>();
            // NetworkRadio6500 entries are skipped and NetworkRadioSixHundred entries are kept
            // apart from the regular list, so neither appears in the exit alert.
            foreach (AirspaceEntity airspace in e.Airspace)
            {
                if (airspace.Type != AirspaceType.NetworkRadio6500)
                {
                    if (airspace.Type == AirspaceType.NetworkRadioSixHundred)
                        radioNetworkAirspace.Add(airspace);
                    else
                        regularAirpsace.Add(airspace);
                }
            }

            // If only radio-network airspaces were exited, no alert is added, but the overlay is
            // still invalidated.
            if (regularAirpsace.Count != 0)
            {
                // Exits sound milder than entries: the danger-area exit sound or Information rather
                // than the urgent or non-urgent alarm.
                var sound = danger ? SkyDemonSound.ExitAirspaceDanger : SkyDemonSound.Information;
                string message = "Exited Airspace";
                string description = string.Empty;
                // Single-line descriptions are joined with ", ", e.g. two airspaces X and Y give
                // "X, Y".
                for (int i = 0; i < regularAirpsace.Count; ++i)
                {
                    if (i > 0)
                    {
                        description += ", ";
                    }
                    description += regularAirpsace[i].ToString(EntityInformationFormattingType.SingleLine);
                }
                warningService.AddAlert(new Alert(message, description, sound));
            }
            
            Invalidate();
        }
        private void OnAirspaceEntered(object sender, AirspaceEventArgs e)
        {
            bool danger = false;
            foreach (AirspaceEntity airspace in e.Airspace)
            {
                if (WarningService.IsDangerAirspace(airspace))
                    danger = true;
            }
            
            List<AirspaceEntity> regularAirspace = new List<AirspaceEntity>();
            foreach (AirspaceEntity airspace in e.Airspace)
            {
                // Unlike the exit handler, only NetworkRadioSixHundred is left out here, so
                // NetworkRadio6500 airspaces do appear in entry alerts.
                if (airspace.Type != AirspaceType.NetworkRadioSixHundred)
                    regularAirspace.Add(airspace);
            }

            if (regularAirspace.Count != 0)
            {
                var sound = danger ? SkyDemonSound.AlarmUrgent : SkyDemonSound.AlarmNonUrgent;
                string message = "Entered Airspace";
                string description = string.Empty;
                for (int i = 0; i < regularAirspace.Count; ++i)
                {
                    if (i > 0)
                    {
                        description += ", ";
                    }
                    description += regularAirspace[i].ToString(EntityInformationFormattingType.SingleLine);
                }
                // Only entry alerts set Flash; exit alerts are added without it.
                warningService.AddAlert(new Alert(message, description, sound) { Flash = true});
            }

            Invalidate();
        }

        void OnWarningChanged(object sender, EventArgs e)
        {
            // The repaint picks up the new current warning, and the sound is chosen from the same
            // Warning value; a null warning matches no type test and plays nothing.
            Invalidate();
            PlaySound(warningService.Warning);
        }

        void PlaySound(object warning)
        {
            // Obstruction, terrain and traffic warnings are urgent, off-course is non-urgent and
            // timers only informational; any other type plays no sound.
            if (warning is ObstructionWarning || warning is TerrainWarning || warning is TrafficWarning)
                SoundService.PlaySound(SkyDemonSound.AlarmUrgent);
            else if (warning is OffCourseWarning)
                SoundService.PlaySound(SkyDemonSound.AlarmNonUrgent);
            else if (warning is TimerWarning)
                SoundService.PlaySound(SkyDemonSound.Information);
            else if (warning is AirspaceWarning)
            {
                // Airspace warnings follow the same danger test as the alerts: urgent for danger
                // areas, non-urgent otherwise.
                if (WarningService.IsDangerAirspace(((AirspaceWarning)warning).PassedAirspace.Airspace))
                    SoundService.PlaySound(SkyDemonSound.AlarmUrgent);
                else
                    SoundService.PlaySound(SkyDemonSound.AlarmNonUrgent);
            }
        }

        protected internal override void Draw(Garvelix.PelroZo.Drawing.DrawingContext context, Mapping.MercatorProjection projection, bool printing)
        {
            // Nothing is drawn when Scale is above 1,000,000, e.g. at 2,000,000 neither highlight
            // appears.
            if (projection.Scale <= 1000000)
            {
                // Airspace highlights are left out when Ifr is set, but obstruction highlights are
                // still drawn.
                if (!warningService.Ifr)
                    DrawAirspaceWarnings(context, projection);
                DrawObstructionWarnings(context, projection);
            }
        }

        private void DrawObstructionWarnings(Garvelix.PelroZo.Drawing.DrawingContext context, Mapping.MercatorProjection projection)
        {
            ObstructionWarning obstructionWarning = warningService.Warning as ObstructionWarning;
            // The ring is drawn only if the obstruction was rendered on the primary map, found by
            // matching its render result's Entity with ==.
            if(obstructionWarning != null && Map.PrimaryMap != null)
            {
                Obstruction obstruction = (Obstruction)(object)obstructionWarning.PassedEntity.Entity;
                EntityRenderResult renderResult = Map.PrimaryMap.EntityRenderResults.Find(r => r.Entity == obstruction);
                if(renderResult != null)
                {
                    RectangleF bounds = renderResult.HitTestBounds;
                    float thickness = ScaledRendering.MM(1.5f);
                    // Inflate grows each side by twice the pen thickness, so a box 10 wide becomes
                    // 10 + 4×thickness, keeping the ring clear of the symbol.
                    bounds.Inflate(thickness * 2, thickness * 2);
                    SkyDemonPen pen = new SkyDemonPen(ColorUtility.Red, thickness, ColorUtility.White);
                    context.DrawEllipse(bounds, null, pen);
                }
            }
        }

        private void DrawAirspaceWarnings(Garvelix.PelroZo.Drawing.DrawingContext context, Mapping.MercatorProjection projection)
        {
            AirspaceWarning airspaceWarning = warningService.Warning as AirspaceWarning;
            if (airspaceWarning != null)
            {
                SkyDemonWarningColors warningColors = AirspaceWarning.GetWarningColorFromAirspace(airspaceWarning.PassedAirspace.Airspace);
                // The chart's own outline pen supplies only the thickness and dash style; if it is
                // null, nothing is drawn for this airspace.
                SkyDemonPen pen = ChartRenderer.Current.CreateAirspaceOutlinePen(airspaceWarning.PassedAirspace.Airspace, projection.EighthMile, AirspaceRenderFlags.None);
                if (pen != null)
                {
                    // The halo is drawn first and is 2 units wider than the outline drawn over it,
                    // leaving a 1-unit border on each side; e.g. pen thickness 3 gives a halo of 8
                    // and an outline of 6.
                    SkyDemonPen haloPen = new SkyDemonPen(warningColors.Text, pen.Thickness * 2 + 2);
                    MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, airspaceWarning.PassedAirspace.Airspace.Geometry, null, haloPen);

                    SkyDemonPen outlinePen = new SkyDemonPen(warningColors.Background1, pen.Thickness * 2);
                    outlinePen.DashStyle = pen.DashStyle;
                    MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, airspaceWarning.PassedAirspace.Airspace.Geometry, null, outlinePen);
                }
            }
        }
    }
}
