using System;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Used to match declarations of special runway use.
	/// </summary>
	/// <remarks>
	/// Examples:
	/// <list type="bullet">
	/// <listheader>Runway Notam Text</listheader>
	/// <item>RWY 02/20 CLSD 837 to 1207</item>
	/// <item>RUNWAY XX/YY NOTAM AFTER TAKEOFF. N</item>
	/// <item>WIP RWY 09/27 CLSD AND U/S DUE TO P835 UNTIL FURTHER NOTICE.</item>
	/// <item>RUNWAYS 04R/22L AND 09/27 CLOSED</item>
	/// <item>RWY 16 AVBL 1300-1955</item>
	/// <item>HOT BRIEF RWY09/27A&amp;B DECREASED TO 91M X 14M</item>
	/// <item>HOT BRIEF RWY04L/22R AND RWY09R/27L USABLE</item>
	/// <item>HOT BRIEF RWY06L 24R USABLE</item>
	/// </list>
	/// </remarks>
	public class NotamRunwayReferenceRepresentation : NotamRepresentation
	{
		public string[] RunwayIdentifiers
		{
			get { return runwayIdentifiers; }
		}

		/// <summary>
		/// At least one identifier is required, so Description and AppliesTo never see an empty
		/// list.
		/// </summary>
		public NotamRunwayReferenceRepresentation(Notam notam, string[] runwayIdentifiers)
			: base(notam)
		{
			if (runwayIdentifiers == null || runwayIdentifiers.Length < 1)
				throw new ArgumentException();

			this.runwayIdentifiers = runwayIdentifiers;
		}

		public bool AppliesTo(string runwayDesignator)
		{
			foreach (string d in RunwayIdentifiers)
			{
				// The compare is exact and ignores case, so "09" matches "09" but does not match
				// "09/27" or "9".
				if (StringComparer.OrdinalIgnoreCase.Compare(d, runwayDesignator) == 0)
					return true;
			}

			return false;
		}

		public override string Description
		{
			get { return "Runway " + string.Join(", ", runwayIdentifiers); }
		}

		private string[] runwayIdentifiers;

		/// <summary>
		/// This is set by outside code and is kept apart from the resolution flag of the
		/// airspace-reference classes.
		/// </summary>
		public bool Resolved
		{
			get { return resolved; }
			set { resolved = value; }
		}
		private bool resolved;

	}
}
