/*
 * Tracks, for each airspace, which NOTAMs and AUP changes currently alter it. Resolvers report
 * each alteration through the Notify methods, which create the airspace's record on demand.
 * FindAlterations hands out sorted or unsorted copies of a record's lists, and its second overload
 * cuts them down to a date window. Every access to records happens while sync is held.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	public class AirspaceAlterationsManager
	{
		Dictionary<AirspaceEntity, AirspaceAlterationsRecord> records;
		object sync = new object();

		public AirspaceAlterationsManager()
		{
			records = new Dictionary<AirspaceEntity, AirspaceAlterationsRecord>();
		}

		public void Clear()
		{
			lock (sync)
			{
				records.Clear();
			}
		}

		public void NotifyAupChangeResolved(AirspaceEntity airspace, AupAirspaceChange change)
		{
			lock (sync)
			{
				AirspaceAlterationsRecord record = GetRecordForAirspace(airspace, true);
				record.EnsureHasAupChange(change);
			}
		}

		public void NotifyAupChangeRemoved(AirspaceEntity airspace, AupAirspaceChange change)
		{
			lock (sync)
			{
				AirspaceAlterationsRecord record = GetRecordForAirspace(airspace, false);
				if (record != null)
					record.RemoveAupChange(change);
			}
		}

		public void NotifyNotamAlterationResolved(AirspaceEntity airspace, Notam notam)
		{
			lock (sync)
			{
				AirspaceAlterationsRecord record = GetRecordForAirspace(airspace, true);
				record.EnsureHasNotam(notam);
			}
		}

		public void NotifyNotamAlterationRemoved(AirspaceEntity airspace, Notam notam)
		{
			lock (sync)
			{
				// Passing true here means that removing a NOTAM from an airspace with no record
				// leaves an empty record behind. After that, FindAlterations returns empty lists
				// for that airspace instead of null.
				AirspaceAlterationsRecord record = GetRecordForAirspace(airspace, true);
				record.RemoveNotam(notam);
			}
		}

		/// <summary>
		/// Callers must already hold sync. With createIfNecessary false, a missing airspace gives
		/// null; with true, an empty record is stored and returned.
		/// </summary>
		private AirspaceAlterationsRecord GetRecordForAirspace(AirspaceEntity airspace, bool createIfNecessary)
		{
			AirspaceAlterationsRecord result;
			if (!records.TryGetValue(airspace, out result))
			{
				if (!createIfNecessary)
					return null;

				result = new AirspaceAlterationsRecord();
				records[airspace] = result;
			}
			return result;
		}

		public AirspaceAlterations FindAlterations(AirspaceEntity airspace, bool sort)
		{
			lock (sync)
			{
				AirspaceAlterationsRecord record = GetRecordForAirspace(airspace, false);
				if (record != null)
				{
					// The copies are taken under the lock so that callers can sort and filter them
					// without touching the record.
					List<Notam> notams = new List<Notam>(record.notams);
					if (sort)
						notams.Sort(delegate(Notam s1, Notam s2) { return s1.EffectiveDate.CompareTo(s2.EffectiveDate); });

					List<AupAirspaceChange> aupChanges = new List<AupAirspaceChange>(record.aupChanges);
					if (sort)
						aupChanges.Sort(delegate(AupAirspaceChange s1, AupAirspaceChange s2) { return s1.Start.CompareTo(s2.Start); });

					return new AirspaceAlterations(notams, aupChanges);
				}
			}
			return null;
		}

		/// <summary>
		/// As FindAlterations, keeping only the alterations in effect at some time between the
		/// options' MinDate and MaxDate.
		/// </summary>
		public AirspaceAlterations FindAlterations(AirspaceEntity airspace, bool sort, NotamMappingOptions options)
		{
			AirspaceAlterations alterations = FindAlterations(airspace, sort);
			if (alterations == null)
				return null;

			SimpleDateTimePeriod period = new SimpleDateTimePeriod(options.MinDate, options.MaxDate);
			alterations.Notams.RemoveAll(notam => !notam.EffectiveDatesIntersectWith(period));
			// Changes are treated as half-open intervals. With a window of 10:00 to 12:00, a
			// change running 12:00 to 13:00 is dropped, while one running 11:00 to 12:30 is kept.
			alterations.AupChanges.RemoveAll(change => change.Start >= period.Finish || change.Finish <= period.Start);
			return alterations;
		}
	}
}
