namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A label on the route in the vertical profile, such as TOC or TOD, at a distance along the
	/// route in nautical miles and an altitude in feet.
	/// </summary>
	internal class VRRouteLabel
	{
		public double Distance { get; set; }

		public float Altitude { get; set; }

		public string Text { get; set; }
	}
}
