using System.Drawing;

namespace Garvelix.PelroZo.Drawing {
	/// <summary>
	/// A class which describes the fill and border colours for a particular display type
	/// </summary>
	public class AircraftDisplayColours {
        /// <summary>
        /// The options' colour index is a position in this array, so new schemes go on the end;
        /// reordering changes which scheme a stored index selects.
        /// </summary>
        public static AircraftDisplayColours[] OtherAircraftColours = new AircraftDisplayColours[]{
            new AircraftDisplayColours(Color.White, Color.Black),
            new AircraftDisplayColours(Color.Black, Color.Yellow),
        };
        /// <summary>
        /// No null or range checks: any two colours are accepted as given.
        /// </summary>
        public AircraftDisplayColours(Color fillColor, Color borderColor)
		{
			this.FillColor = fillColor;
			this.BorderColor = borderColor;
		}

		//-------------------------------------------------------------------------

		public Color BorderColor
		{
			get;set;
		}

		//-------------------------------------------------------------------------

		public Color FillColor
		{
			get;set;
		}
	}
}
