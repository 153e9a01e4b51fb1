using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a NOTAM that only refers to existing runway elements, without providing any graphical representation
	/// </summary>
	public class NotamRunwayReferenceRepresentation : NotamRepresentation
	{
		private string[] runwayIdentifiers;
		private bool resolved;

		public NotamRunwayReferenceRepresentation(Notam notam, string[] runwayIdentifiers)
			: base(notam)
		{
			// At least one designator is required. AppliesTo relies on this, because it would be
			// false for an empty list.
			if (runwayIdentifiers == null || runwayIdentifiers.Length < 1)
				throw new ArgumentException();
			this.runwayIdentifiers = runwayIdentifiers;
		}

		/// <summary>
		/// Designators are compared ordinally and ignoring case, so "09l" matches "09L".
		/// </summary>
		public bool AppliesTo(string runwayDesignator)
		{
			foreach (string ri in RunwayIdentifiers)
			{
				// Case-insensitive comparison of the designators
				if (StringComparer.OrdinalIgnoreCase.Compare(ri, runwayDesignator) == 0)
					return true;
			}
			return false;
		}

		public override string Description
		{
			get { return "Runway " + string.Join(", ", runwayIdentifiers); }
		}

		public string[] RunwayIdentifiers
		{
			get { return runwayIdentifiers; }
		}

		public bool Resolved
		{
			get { return resolved; }
			set { resolved = value; }
		}
	}
}
