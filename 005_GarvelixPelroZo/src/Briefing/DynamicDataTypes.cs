/*
 * Timing data attached to dynamically downloaded airspace. A base class holds an effective start
 * and end time and formats them as a readable range. A plate subclass adds an integer id and a TFR
 * subclass adds a NOTAM id. DynamicDataAirspace wraps an airspace entity with one of these objects
 * so that displays can reach it through Data.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	class TfrDynamicData : DynamicDataBase
	{
		public TfrDynamicData(string notamId, DateTime effectiveStartDate, DateTime effectiveEndDate)
		: base(effectiveStartDate, effectiveEndDate)
		{
			NotamId = notamId;
		}

		public string NotamId { get; private set; }
	}

	class PlateDynamicData : DynamicDataBase
	{
		public PlateDynamicData(int plateId, DateTime effectiveStartDate, DateTime effectiveEndDate)
		: base(effectiveStartDate, effectiveEndDate)
		{
			PlateId = plateId;
		}

		public int PlateId { get; private set; }
	}

	/// <summary>
	/// Immutable once built; both subclasses only add a read-only id.
	/// </summary>
	abstract class DynamicDataBase
	{
		private DateTime effectiveStartDate;
		private DateTime effectiveEndDate;

		public DynamicDataBase(DateTime effectiveStartDate, DateTime effectiveEndDate)
		{
			this.effectiveStartDate = effectiveStartDate;
			this.effectiveEndDate = effectiveEndDate;
		}

		public DateTime EffectiveStartDate => effectiveStartDate;
		public DateTime EffectiveEndDate => effectiveEndDate;

		public string GetFriendlyEffective()
		{
			return GetFriendlyEffective(" ");
		}

		public string GetFriendlyEffective(string delimiter)
		{
			string startString = FormattingOptions.Default.FormatDateTime(EffectiveStartDate);
			string endString;

			if (EffectiveEndDate == DateTime.MaxValue)
			{
				// DateTime.MaxValue marks an open-ended period.
				endString = "Permanent";
			}
			else if (EffectiveEndDate.Date == EffectiveStartDate.Date)
			{
				// On the same calendar day, the start date and time are followed only by the end
				// time.
				endString = FormattingOptions.Default.FormatTime(EffectiveEndDate);
			}
			else if (EffectiveEndDate.Date == EffectiveEndDate)
			{
				// Past midnight end times are specified as 0000 on the day after the end day.
				// So in the display we go back a minute to show 2359.
				endString = FormattingOptions.Default.FormatDateTime(EffectiveEndDate.AddMinutes(-1));
			}
			else
			{
				// Otherwise both ends show full date and time.
				endString = FormattingOptions.Default.FormatDateTime(EffectiveEndDate);
			}

			return startString + " - " + endString;
		}
	}

	class DynamicDataAirspace : AirspaceEntity
	{
		/// <summary>
		/// DynamicDataPackage sets this from the parsed PhoneContact field and passes an empty
		/// phone contact to the base.
		/// </summary>
		private DynamicDataBase data;

		public DynamicDataAirspace(DynamicDataBase data, AirspaceType type, AirspaceClassification classification, AirspaceActive active, AirspaceApplicability applicability, string name, string identifier, string subtype, string radioContact, string phoneContact, string notes, AreaGeometry geometry, VerticalGeometry verticalGeometry)
		: base(type, classification, active, applicability, name, identifier, subtype, radioContact, phoneContact, notes, geometry, verticalGeometry)
		{
			this.data = data;
		}

		public DynamicDataBase Data => data;
	}
}
