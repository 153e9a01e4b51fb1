/*
 * Turns a predicted entry into an airspace into a warning that can be spoken, shown as a notice,
 * and drawn on the map and the virtual radar. The constructor and Update store the passed
 * airspace, its penetration data, the distance ahead, and the entry point's position, angle and
 * altitude. Every output is derived from these fields when it is asked for. Speech and notice text
 * test the same three cases in the same order: airspace above the current altitude, airspace below
 * it, or otherwise the distance ahead. Colour comes from the airspace type through
 * GetWarningColorFromAirspace, which the notice and both drawings share.
 */
using System;
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Presents a distant airspace warning.
	/// </summary>
	class AirspaceWarning : FlyingWarning
	{
		#region Member variables

		/// <summary>
		/// The airspace the route passes through; its type, geometry, NOTAM and radio data drive
		/// every text, colour and outline below.
		/// </summary>
		private PassedGeometryEntity<AirspaceEntity> passedAirspace;
        /// <summary>
        /// Lower and upper altitude at the entry point and the distance at which it is entered;
        /// used for the above/below tests and for the virtual radar position.
        /// </summary>
        private PassedEntityPenetration penetration;
        private double distanceAhead;
        private double penetrationAngle;
        /// <summary>
        /// Map position where the arrow tip is drawn in DrawOnMap.
        /// </summary>
        private EarthPosition penetrationPosition;
        /// <summary>
        /// Altitude used as the vertical coordinate of the arrow on the virtual radar.
        /// </summary>
        private float penetrationAltitude;
        private NavigationData navigationData;

		#endregion

		#region Constructors
        
        /// <summary>
        /// Stores every argument as given with no checks. Update later replaces all of these except
        /// navigationData.
        /// </summary>
        public AirspaceWarning(PassedGeometryEntity<AirspaceEntity> passedAirspace, PassedEntityPenetration penetration, double distanceAhead, EarthPosition penetrationPosition, double penetrationAngle, float penetrationAltitude, NavigationData navigationData)
		{
			this.passedAirspace = passedAirspace;
            this.penetration = penetration;
            this.distanceAhead = distanceAhead;
            this.penetrationPosition = penetrationPosition;
            this.penetrationAngle = penetrationAngle;
            this.penetrationAltitude = penetrationAltitude;
            this.navigationData = navigationData;
		}

		#endregion

		#region Attributes

		public EarthPosition PenetrationPosition
		{
			get
			{
				return this.penetrationPosition;
			}
		}

		public double PenetrationAngle
		{
			get
			{
				return penetrationAngle;
			}
		}

        public float PenetrationAltitude
        {
            get
            {
                return penetrationAltitude;
            }
        }


        public PassedGeometryEntity<AirspaceEntity> PassedAirspace
        {
            get
            {
                return this.passedAirspace;
            }
        }

        public PassedEntityPenetration Penetration
        {
            get
            {
                return this.penetration;
            }
        }

        public double Distance
        {
            get
            {
                return this.distanceAhead;
            }
        }
		#endregion

		#region Methods

		#region FlyingWarning overrides

		public override SpeechItem ProduceSound(NavigationData navigationData)
		{
            string speech;

            // Picks the spoken name of the airspace from its type. Types not listed, and hazardous
            // airspace with no subtype, fall back to the word "Airspace".
            switch (passedAirspace.Airspace.Type)
            {
                case AirspaceType.ProhibitedArea:
                    speech = "Prohibited Area";
                    break;
                case AirspaceType.RestrictedArea:
                    speech = "Restricted Area";
                    break;
                case AirspaceType.DangerArea:
                    speech = "Danger Area";
                    break;
                case AirspaceType.Class:
                case AirspaceType.Controller:
                    speech = "Controlled Airspace";
                    break;
                case AirspaceType.Matz:
                case AirspaceType.Radar:
                    speech = "Aerodrome Traffic Zone";
                    break;
                case AirspaceType.Notam:
                    speech = "Noe-tam";
                    // The NOTAM default text is kept when the airspace is not a
                    // NotamDefaultAirspace or has no NOTAM. Otherwise the first NOTAM code refines
                    // it: exactly "RT" is tested before the more general leading 'R', so "RT"
                    // gives the temporary restricted wording.
                    NotamDefaultAirspace notamAirpsace = passedAirspace.Airspace as NotamDefaultAirspace;
                    Notam notam = notamAirpsace?.Notam;
                    if (notam != null)
                    {
                        if (notam.Code1 == "RT")
                        {
                            speech = "Temporary Restricted Area";
                        }
                        else if (notam.Code1[0] == 'R')
                        {
                            speech = "Airspace Restriction";
                        }
                        else if (notam.Code1[0] == 'W')
                        {
                            speech = "Navigation Warning";
                        }
                    }
                    break;
                case AirspaceType.Hazardous:
                    // Parachute dropzones are checked first; other hazardous airspace speaks its
                    // own subtype text when it has one.
                    if (passedAirspace.Airspace.IsParachuteDropzone())
                    {
                        speech = "Parachute Dropzone";
                    }
                    else
                    {
                        if (passedAirspace.Airspace.SubType.Length > 0)
                        {
                            speech = passedAirspace.Airspace.SubType;
                        }
                        else
                        {
                            speech = "Airspace";
                        }
                    }
                    break;
                default:
                    speech = "Airspace";
                    break;
            }
            // A NaN altitude means the altitude is unknown, so both vertical cases are skipped and
            // the distance ahead is spoken. Example: lower penetration altitude 3000 and current
            // altitude 2500 gives a relative level of +500. Upper altitude 2000 at current
            // altitude 2500 gives -500. An altitude inside the band speaks the distance.
            if (!float.IsNaN(navigationData.Altitude) && Penetration.PenetrationPointLowerAltitude > navigationData.Altitude)
            {
                speech += " " + SpeechFormatter.Current.FormatRelativeLevel((((float)Penetration.PenetrationPointLowerAltitude) - navigationData.Altitude));
            }
            else if (!float.IsNaN(navigationData.Altitude) && Penetration.PenetrationPointUpperAltitude < navigationData.Altitude)
            {
                speech += " " + SpeechFormatter.Current.FormatRelativeLevel((((float)Penetration.PenetrationPointUpperAltitude) - navigationData.Altitude));
            }
            else
            {
                speech += " " + SpeechFormatter.Current.FormatAheadDistance(Distance, 0.5);
            }

            SkyDemonSound sound;
            // Airspace that WarningService counts as danger airspace gets the urgent alarm; all
            // other airspace gets the non-urgent one. Speech priority is Normal either way.
            if (WarningService.IsDangerAirspace(this.PassedAirspace.Airspace))
            {
                sound = SkyDemonSound.AlarmUrgent;
            }
            else
            {
                sound = SkyDemonSound.AlarmNonUrgent;
            }
            return new SpeechItem(sound, speech, SpeechPriority.Normal);		
		}

        public override void GetPresentationParameters(NavigationData navigationData,
			out SkyDemonWarningColors colors, out string headerText, 
            out string detailText, out bool allowDismiss, out bool allowMoreInformation)
        {
            // The header uses the airspace display name; the format string chosen below places it
            // with the vertical level or the distance.
            string airspaceText = GetAirspaceWarningText(PassedAirspace.Airspace);
            if (!float.IsNaN(navigationData.Altitude) && Penetration.PenetrationPointLowerAltitude > navigationData.Altitude)
            {
                string verticalString;
                // When the airspace floor is a single flight level with no maximum, it is shown in
                // its own plain form. Otherwise the penetration lower altitude is formatted as a
                // vertical distance.
                if (passedAirspace.Airspace.VerticalGeometry.BottomMax == VerticalPosition.Invalid && passedAirspace.Airspace.VerticalGeometry.Bottom.Type == VerticalPositionType.FlightLevel)
                {
                    verticalString = passedAirspace.Airspace.VerticalGeometry.Bottom.ToPlainString();
                }
                else
                {
                    verticalString = FormattingOptions.Default.FormatVerticalDistance(Penetration.PenetrationPointLowerAltitude);
                }
                headerText = string.Format(LanguageStrings.NoticeAirspaceAbove, airspaceText, verticalString);
            }
            else if (!float.IsNaN(navigationData.Altitude) && Penetration.PenetrationPointUpperAltitude < navigationData.Altitude)
            {
                headerText = string.Format(LanguageStrings.NoticeAirspaceBelow, airspaceText, FormattingOptions.Default.FormatVerticalDistance(Penetration.PenetrationPointUpperAltitude));
            }
            else
            {
                headerText = string.Format(LanguageStrings.NoticeAirspaceInDistance, airspaceText, FormattingOptions.Default.FormatDistance(Distance));
            }
            // An empty detail string, such as a NOTAM airspace with no NOTAM, is turned into null
            // so the caller receives no detail text.
            detailText = GetAirspaceDetailText(PassedAirspace.Airspace);
            if (detailText.Length == 0)
            {
                detailText = null;
            }
            colors = GetWarningColorFromAirspace(PassedAirspace.Airspace);

            allowMoreInformation = true;
			allowDismiss = true;
        }

        public override void DrawOnMap(DrawingContext context, PortableProjection projection, FontCache mapFonts, bool printing)
		{
            // Nothing is drawn at scales above 1,000,000, including the arrow.
            if (projection.Scale > 1000000)
            {
                return;
            }

            SkyDemonWarningColors warningColors = GetWarningColorFromAirspace(PassedAirspace.Airspace);
            // The outline pen comes from the chart renderer for this airspace. If it is null, no
            // outline is drawn but the entry arrow below still is.
            SkyDemonPen borderPen = ChartRenderer.Current.CreateAirspaceOutlinePen(PassedAirspace.Airspace, projection, AirspaceRenderFlags.None);

            if (borderPen != null)
            {
                // A close-dotted outline is switched to a dash at 0.5 mm. This changes the pen
                // object returned by the renderer, and the new thickness also sets the width of
                // both passes below.
                if (borderPen.DashStyle == SkyDemonDashStyle.CloseDots)
                {
                    borderPen.DashStyle = SkyDemonDashStyle.Dash;
                    borderPen.Thickness = ScaledRendering.MM(0.5f);
                }

                // Two passes: first a wider solid line in the text colour, then the main line in
                // the background colour with the border's dash style. This leaves a 1-unit
                // text-colour edge on each side. Example: border thickness 3 gives an 8-wide
                // outline pass and a 6-wide main pass.
                SkyDemonPen warningOutlinePen = new SkyDemonPen(warningColors.Text, borderPen.Thickness * 2 +2);
                MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, PassedAirspace.Airspace.Geometry, null, warningOutlinePen);
                
                SkyDemonPen warningMainPen = new SkyDemonPen(warningColors.Background1, borderPen.Thickness * 2) { DashStyle = borderPen.DashStyle };
                MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, PassedAirspace.Airspace.Geometry, null, warningMainPen);
            }

			PointF arrowLocation = projection.WorldToLocalPlatform(PenetrationPosition);
			// Rotates the penetration angle into screen terms and offsets it by 125 degrees.
			// Example: angle 90 with map rotation 0 gives -35, and the arrow start is taken at
			// -215 from the tip.
			float arrowAngle = (float)(PenetrationAngle - projection.Rotation - 125);

            // Arrow size scales with the physical screen. Example: a 3-inch minimum size at 160
            // dots per inch gives 80 pixels, which makes head sizes of 12, 16 and 24 and a border
            // width of max(2.4, 2) = 2.4.
            float arrowLength = ScaledRendering.MinimumScreenSizeInches * ScaledRendering.DotsPerInch / 6f;
			PointF arrowBegin = PolygonUtilities.GetCirclePoint(arrowLocation, arrowLength, arrowAngle  - 180);
            SkyDemonPen borderPen2 = new SkyDemonPen(warningColors.Text, Math.Max(arrowLength * 0.03f, 2)) { RoundJoins = false };
			context.DrawArrow(new SkyDemonSolidBrush(warningColors.Background1), arrowBegin, arrowLocation, arrowLength * 0.15f, arrowLength * 0.2f, arrowLength * 0.3f, borderPen2);
        }

        public override void DrawOnVirtualRadar(DrawingContext context, VirtualRadarBase virtualRadar)
        {
            SkyDemonWarningColors warningColors = GetWarningColorFromAirspace(PassedAirspace.Airspace);

            // Places the arrow at the distance where the airspace is entered and at the stored
            // penetration altitude, in virtual radar pixels.
            PointF location = virtualRadar.WorldToLocalCore(Penetration.EnteredDistance, PenetrationAltitude);

            float bearing;
            // The arrow direction depends on which half of the radar the point falls in: at or
            // past the vertical midpoint it uses bearing 240, otherwise 300. The tip is then taken
            // at bearing minus 180, which is 60 or 120.
            if (location.Y >= virtualRadar.VerticalPixels / 2)
            {
                bearing = 180 + 60;
            }
            else
            {
                bearing = 180 + 120;
            }

            // The arrow length equals the full vertical size of the radar view, and the head and
            // border sizes are fractions of it.
            float pixels = virtualRadar.VerticalPixels;
            PointF tipLocation = PolygonUtilities.GetCirclePoint(location, pixels, bearing - 180);
            SkyDemonPen borderPen = new SkyDemonPen(warningColors.Text, Math.Max(pixels * 0.03f, 2)) { RoundJoins = false };
            context.DrawArrow(new SkyDemonSolidBrush(warningColors.Background1), tipLocation, location, pixels * 0.15f, pixels * 0.2f, pixels * 0.3f, borderPen);
        }

        #endregion

        /// <summary>
        /// Builds the second notice line. NOTAM airspace reports timing only. Other airspace
        /// reports, in this order of preference: radio details, a free-text radio contact, or the
        /// vertical limits.
        /// </summary>
        private static string GetAirspaceDetailText(AirspaceEntity airspace)
        {
            if (airspace.Type == AirspaceType.Notam)
            {
                NotamDefaultAirspace notamAirpsace = airspace as NotamDefaultAirspace;
                Notam notam = notamAirpsace?.Notam;
                // A NOTAM whose effective date has passed reports an active or finished state.
                // Otherwise the else branch reports when it starts, or gives no detail when the
                // NOTAM is null.
                if (notam != null && notam.EffectiveDate < DateTime.UtcNow)
                {
                    // An expired NOTAM is reported as finished before any end date is checked. An
                    // end date of DateTime.MaxValue means it has no end.
                    if (notam.HasExpired)
                    {
                        return "Finished";
                    }
                    else
                    {
                        if (notam.UntilDate == DateTime.MaxValue)
                        {
                            return "Active Now; Permanent";
                        }
                        else
                        {
                            string toReturn = "Active Now";
                            // A non-empty ItemD replaces "Now" in the active text, and the finish
                            // part is then appended to it.
                            if (notam.ItemD != null && notam.ItemD.Length > 0)
                            {
                                toReturn = "Active " + notam.ItemD;
                            }
                            TimeSpan span = notam.UntilDate - DateTime.UtcNow;
                            // An estimated end is shown as a date and time with an EST suffix.
                            // Otherwise an end one day or more away shows only the date, and a
                            // nearer end shows the time left. Example: an end 5 hours away gives
                            // "Finishes in" plus the 5-hour span.
                            if (notam.UntilEstimated)
                            {
                                toReturn += "; Finishes " + Aviation.FormattingOptions.Default.FormatDateTime(notam.UntilDate, false) + " (EST)";
                            }
                            else if (span.TotalDays >= 1)
                            {
                                toReturn += "; Finishes " + Aviation.FormattingOptions.Default.FormatDate(notam.UntilDate, false);
                            }
                            else
                            {
                                toReturn += "; Finishes in " + Aviation.FormattingOptions.Default.FormatTimeSpan(span);
                            }
                            return toReturn;
                        }
                    }
                }
                else
                {
                    if (notam == null)
                    {
                        return string.Empty;
                    }
                    // A NOTAM not yet in effect reports its start: one day or more away gives a
                    // fixed phrase, and a nearer start gives the time span.
                    TimeSpan span = notam.EffectiveDate - DateTime.UtcNow;
                    if (span.TotalDays >= 1)
                    {
                        return "Starts in More Than One Day";
                    }
                    else
                    {
                        return "Starts in " + Aviation.FormattingOptions.Default.FormatTimeSpan(span);
                    }
                }
            }
            else if (airspace.RadioStations.Length == 1)
            {
                string germanSquawkCode;
                RadioService germanListenStation;
                // With exactly one radio station, a listening-squawk airspace is described by its
                // code and monitor frequency. Otherwise the station callsign and frequency are
                // shown, in a shorter comma form on phones.
                if (airspace.IsGermanListeningSquawk(out germanSquawkCode, out germanListenStation))
                {
                    return string.Format(LanguageStrings.NoticeSquawkXMonitorY, germanSquawkCode, RadioService.FormatFrequency(germanListenStation.FrequencyMhz, false));
                }
                else if (ScaledRendering.IsPhone)
                {
                    return airspace.RadioStations[0].Callsign + ", " + RadioService.FormatFrequency(airspace.RadioStations[0].FrequencyMhz, false);
                }
                else
                {
                    return string.Format(LanguageStrings.NoticeCallXOnY, airspace.RadioStations[0].Callsign, RadioService.FormatFrequency(airspace.RadioStations[0].FrequencyMhz, false));
                }
            }
            else if (airspace.RadioStations.Length > 1)
            {
                return airspace.GetFriendlyRadio();
            }
            else if (airspace.RadioContact.Length > 0)
            {
                return airspace.RadioContact;
            }
            else
            {
                return AirspaceEntity.FormatFriendlyVerticalGeometry(airspace.VerticalGeometry, false, false);
            }
        }
        /// <summary>
        /// Used by the notice and by both drawings. Prohibited, restricted and danger areas are
        /// red. Class and controller airspace is red only for classification A and yellow
        /// otherwise. NOTAMs are yellow, and all remaining types, including hazardous, MATZ and
        /// radar, are blue.
        /// </summary>
        public static SkyDemonWarningColors GetWarningColorFromAirspace(AirspaceEntity airspace)
        {
            switch (airspace.Type)
            {
                case AirspaceType.ProhibitedArea:
                case AirspaceType.RestrictedArea:
                case AirspaceType.DangerArea:
                    return SkyDemonColorTable.RedPlanningWarningColors;
                case AirspaceType.Hazardous:
                case AirspaceType.Matz:
                case AirspaceType.Radar:
                    return SkyDemonColorTable.BluePlanningWarningColors;
                case AirspaceType.Class:
                case AirspaceType.Controller:
                    if (airspace.Classification == AirspaceClassification.A)
                    {
                        return SkyDemonColorTable.RedPlanningWarningColors;
                    }
                    else
                    {
                        return SkyDemonColorTable.YellowPlanningWarningColors;
                    }
                case AirspaceType.Notam:
                    return SkyDemonColorTable.YellowPlanningWarningColors;
                default:
                    return SkyDemonColorTable.BluePlanningWarningColors;
            }
        }

        /// <summary>
        /// Returns the airspace display name for every type.
        /// </summary>
        private static string GetAirspaceWarningText(AirspaceEntity airspace)
        {
            switch (airspace.Type)
            {
                case AirspaceType.ProhibitedArea:
                case AirspaceType.RestrictedArea:
                case AirspaceType.DangerArea:
                    return airspace.GetNameForDisplay();
                default:
                    return airspace.GetNameForDisplay();
            }
        }

        /// <summary>
        /// Replaces the stored airspace and penetration state, then raises WarningUpdated so
        /// listeners can redraw. The stored navigationData is left as it was, and
        /// vitualRadarDistance is not stored.
        /// </summary>
        internal void Update(PassedGeometryEntity<AirspaceEntity> passedAirspace, PassedEntityPenetration penetration, double distanceAhead, EarthPosition penetrationPosition, double penetrationAngle, float penetrationAltitude, float vitualRadarDistance)
        {
            this.passedAirspace = passedAirspace;
            this.penetration = penetration;
            this.distanceAhead = distanceAhead;
            this.penetrationPosition = penetrationPosition;
            this.penetrationAngle = penetrationAngle;
            this.penetrationAltitude = penetrationAltitude;
            OnWarningUpdated(EventArgs.Empty);
        }
        #endregion
	}
}
