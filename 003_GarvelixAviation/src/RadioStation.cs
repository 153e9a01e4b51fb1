namespace Garvelix.Aviation
{
	public class RadioStation : RadioService
	{
		public RadioStation(string designation, string callsign, decimal frequency, double radius, string qualifier)
			: base(designation, callsign, frequency)
		{
			Radius = radius;
			Qualifier = qualifier;
		}

		/// <summary>The restricted range of this station in kilometres, 0 if unknown.</summary>
		public double Radius { get; private set; }

		/// <summary>An additional value defining the station's purpose.</summary>
		public string Qualifier { get; private set; }

		public override string ToFriendlyString()
		{
			string retVal = base.ToFriendlyString();
			// Qualifier must not be null here; an empty one adds no suffix.
			if (Qualifier.Length > 0)
				retVal += " (" + Qualifier + ")";
			return retVal;
		}
	}
}
