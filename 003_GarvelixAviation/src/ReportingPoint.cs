/*
 * Base for reporting points. It fixes the friendly type to "Reporting Point", and GetSingleLetter
 * returns a one-character identifier, else a one-character name, else null.
 */
namespace Garvelix.Aviation
{
	public abstract class ReportingPoint : WaypointWithIdentifier
	{
		public const int VRPLABELSCALETHRESHOLD = 750000;
		protected ReportingPoint(string name, string identifier, Garvelix.Mapping.EarthPosition position)
			: base(name, identifier, position)
		{
		}
		public override string FriendlyType
		{
			get { return "Reporting Point"; }
		}

		public string GetSingleLetter()
		{
			if (Identifier != null && Identifier.Length == 1)
				return Identifier;

			if (Name != null && Name.Length == 1)
				return Name;

			return null;
		}
	}
}
