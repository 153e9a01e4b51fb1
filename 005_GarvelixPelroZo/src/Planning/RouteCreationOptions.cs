/*
 * Holds the last-used route creation choices (a departure position, whether the flight lands away,
 * and a local flight radius) as plain read-write properties, so they persist between uses of the
 * same instance.
 */
namespace Garvelix.PelroZo.Planning
{
	using Garvelix.Mapping;

	////
	//// Summary: Helper object to store route creation options across invocations
	////
	public class RouteCreationOptions
	{
		/// <summary>
		/// Defaults apply until a caller stores a value: no known departure position, land-away
		/// selected, and a local radius of 25.
		/// </summary>
		private EarthPosition lastFromPosition = EarthPosition.Unknown;
		private bool lastLandAway = true;
		private double lastLocalFlightRadius = 25;

		public RouteCreationOptions()
		{
		}

        public EarthPosition LastFromPosition
        {
            get { return this.lastFromPosition; }
            set { this.lastFromPosition = value; }
        }

        public bool LastLandAway
		{
			get { return this.lastLandAway; }
			set { this.lastLandAway = value; }
		}

        public double LastLocalFlightRadius
        {
            get { return this.lastLocalFlightRadius; }
            set { this.lastLocalFlightRadius = value; }
        }
    }
}
