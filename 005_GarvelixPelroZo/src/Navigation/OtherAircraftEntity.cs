/*
 * Pairs a picked OtherAircraft with the earth position handed to the SpotEntity base; its display
 * name joins the aircraft label, a space and the last sighting's display identifier.
 */
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Represents another aircraft picked on the map.
	/// </summary>
	internal class OtherAircraftEntity : SpotEntity
	{

		private OtherAircraft aircraft;

		public OtherAircraftEntity(OtherAircraft aircraft, EarthPosition highlightPosition) : base (highlightPosition)
		{

			this.aircraft = aircraft;

		}

		public OtherAircraft Aircraft
		{
			get{ return this.aircraft; }
		}

		public override string GetNameForDisplay()
		{
		
			return Properties.LanguageStrings.LabelAircraft + " " + this.aircraft.LastSighting.DisplayIdentifier;
		
		}




	}
}
