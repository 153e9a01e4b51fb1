/*
 * Keeps a formatted altitude reading current. The constructor subscribes to the altitude, position
 * and vertical accuracy monitors and to formatting option changes. Every such change, and every
 * switch of display mode, reruns CalculateFields, which sets the heading, units and reading text.
 * In height-above-ground mode, the terrain elevation at the present position is subtracted.
 * DrawReading only paints the stored text, and it picks the colour from the fix's vertical
 * accuracy at draw time.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// Shows GPS altitude, or height above the terrain below, in the user's vertical units; a tap
	/// switches between them. The reading is coloured by the vertical accuracy of the fix.
	/// </summary>
	internal class AltitudeInstrument : SimpleInstrumentBase
	{
		private const string AltitudeText = "ALT";
		private const string HeightText = "AGL";

		private NavigationData navigationData;
		private GpsServices gpsServices;
		private TerrainElevationProvider terrainElevation;
		private AltitudeInstrumentDisplayMode displayMode;

		public AltitudeInstrument(NavigationData navigationData, GpsServices gpsServices, TerrainElevationProvider terrainElevation, InstrumentOptions options)
			: base(options, AltitudeText, "99999")
		{
			this.navigationData = navigationData;
			this.gpsServices = gpsServices;
			this.terrainElevation = terrainElevation;

			// Position is watched as well, because the terrain under the aircraft, and so the
			// height above ground, changes with it.
			navigationData.GetAltitudeMonitor(1F).ValueChanged += OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.1).ValueChanged += OnDependentItemChanged;
			navigationData.GetVerticalAccuracyMonitor(10F).ValueChanged += OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;

			CalculateFields();
		}

		public override void Dispose()
		{
			// The arguments match the constructor's, so the handlers come off the same monitors
			// they were added to.
			navigationData.GetAltitudeMonitor(1F).ValueChanged -= OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.1).ValueChanged -= OnDependentItemChanged;
			navigationData.GetVerticalAccuracyMonitor(10F).ValueChanged -= OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;

			base.Dispose();
		}

		public AltitudeInstrumentDisplayMode DisplayMode
		{
			get { return displayMode; }
			set
			{
				// Recalculation happens only on a real change; a tap always produces one, because
				// NotifyClick toggles the mode.
				if (value != displayMode)
				{
					displayMode = value;
					CalculateFields();
				}
			}
		}

		/// <summary>
		/// Green up to 100 ft of vertical uncertainty, yellow up to 300 ft, red beyond or unknown.
		/// </summary>
		public static Color GetVerticalAccuracyColor(float verticalAccuracyFeet)
		{
			// At the boundaries, exactly 100 ft is green and exactly 300 ft is yellow; anything
			// above 300 ft, or NaN, is red.
			if (float.IsNaN(verticalAccuracyFeet) || verticalAccuracyFeet > 300)
				return Color.Red;
			if (verticalAccuracyFeet > 100)
				return Color.Yellow;
			return Color.LimeGreen;
		}

		protected internal override void NotifyClick(Point point)
		{
			DisplayMode = DisplayMode == AltitudeInstrumentDisplayMode.Altitude ? AltitudeInstrumentDisplayMode.HeightAboveGround : AltitudeInstrumentDisplayMode.Altitude;
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			CalculateFields();
		}

		private void CalculateFields()
		{
			HeadingText = displayMode == AltitudeInstrumentDisplayMode.Altitude ? AltitudeText : HeightText;
			UnitsText = FormattingOptions.Default.GetVerticalDistanceUnits();

			// NaN means no altitude yet (or no terrain below for the height), so the reading
			// stays blank.
			float feet = navigationData.Altitude;
			if (displayMode == AltitudeInstrumentDisplayMode.HeightAboveGround && !float.IsNaN(feet))
			{
				// An invalid position gives NaN terrain, which blanks the reading in this mode
				// even when the altitude is known. For example, 2500 ft with terrain at 400 ft
				// gives 2100 ft above ground.
				float terrain = EarthPosition.IsValid(navigationData.Position) ? terrainElevation.GetPreciseElevationFeet(navigationData.Position) : float.NaN;
				feet = float.IsNaN(terrain) ? float.NaN : feet - terrain;
			}

			if (float.IsNaN(feet))
			{
				ReadingText = String.Empty;
				return;
			}

			// The feet value is converted to the user's vertical units and rounded to a whole
			// number, so 2100.4 ft shows as 2100 when the units are feet.
			ReadingText = FormattingOptions.Default.ConvertVerticalDistance(feet).ToString("f0");
			RequestRedraw();
		}

		protected override void DrawReading(DrawingContext context, Font dataFont, Rectangle bounds)
		{
			// The colour comes from the vertical accuracy read at draw time, not from
			// CalculateFields.
			IndependentText.DrawText(context.Graphics, ReadingText, dataFont, bounds,
				TextHAlign.Center, TextVAlign.Middle, GetVerticalAccuracyColor(navigationData.VerticalAccuracyFeet));
		}
	}
}
