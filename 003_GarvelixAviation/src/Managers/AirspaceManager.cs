/*
 * Indexes airspaces loaded by the base entity manager in two ways: flight information regions by
 * ICAO code, and all named airspaces by identifier, ignoring case. The add and remove hooks call
 * the base first and then update both dictionaries under sync, which the lookups also take.
 * Separate helpers find the FIR that contains a point, parse radio contact strings into station
 * lookups, and let airspaces fill in their radio services from aerodrome data.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	public class AirspaceManager : EntityManager<AirspaceEntity>
	{
		/// <summary>
		/// Holds only FIR airspaces whose identifier passes IcaoEntity.IsValidIdentifier. A later
		/// FIR with the same code replaces the earlier one.
		/// </summary>
		Dictionary<IcaoEntity, AirspaceEntity> flightInformationRegions;
		/// <summary>
		/// Each value is either a single AirspaceEntity or, once a second airspace shares the
		/// identifier, a List&lt;AirspaceEntity&gt;.
		/// </summary>
		Dictionary<string, object> airspacesByIdentifier;

		public AirspaceManager(MapDataManager entityLoader)
			: base(entityLoader)
		{
			flightInformationRegions = new Dictionary<IcaoEntity, AirspaceEntity>();
			airspacesByIdentifier = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
		}

		public IcaoEntity GetFirFromPoint(EarthPosition position)
		{
			// Scans every airspace in turn, and the first FIR whose geometry contains the point
			// wins. FIR geometry is cast to MultiplePointsGeometry, so any other geometry type
			// throws InvalidCastException.
			foreach (AirspaceEntity airspace in this)
			{
				if (airspace.Type == AirspaceType.Fir && IcaoEntity.IsValidIdentifier(airspace.Identifier)
					&& ((MultiplePointsGeometry)airspace.Geometry).ContainsPosition(position))
					return IcaoEntity.GetIcaoEntity(airspace.Identifier);
			}
			return null;
		}

		public void PopulateRadioServices(AerodromeManager airfieldManager)
		{
			// One list is handed to every PopulateRadioService call, so whatever one airspace adds
			// to it is seen by the next.
			List<RadioStation> lookups = new List<RadioStation>();
			foreach (AirspaceEntity airspace in this)
			{
				if (!airspace.HasRadioStations && airspace.RadioContact.Length > 0)
				{
					airspace.PopulateRadioService(airfieldManager, lookups);
				}
			}
		}

		/// <summary>
		/// Accepts two forms. A bare code of four uppercase letters, such as "ABCD", gives
		/// identifier ABCD and no designation. A code followed by a space and more text gives the
		/// next word as the designation, so "ABCD TWR 118.5" gives ABCD and "TWR". Only the second
		/// form checks IsValidIdentifier.
		/// </summary>
		public static bool IsRadioStationLookup(
			string radioInfo,
			out IcaoEntity identifier,
			out string serviceDesignation)
		{
			if (radioInfo.Length == 4
				&& char.IsUpper(radioInfo, 0)
				&& char.IsUpper(radioInfo, 1)
				&& char.IsUpper(radioInfo, 2)
				&& char.IsUpper(radioInfo, 3))
			{
				identifier = IcaoEntity.GetIcaoEntity(radioInfo);
				serviceDesignation = null;
				return true;
			}
			else if (radioInfo.Length >= 6
				&& radioInfo[4] == ' '
				&& IcaoEntity.IsValidIdentifier(radioInfo.Substring(0, 4))
				&& char.IsUpper(radioInfo, 0)
				&& char.IsUpper(radioInfo, 1)
				&& char.IsUpper(radioInfo, 2)
				&& char.IsUpper(radioInfo, 3))
			{
				identifier = IcaoEntity.GetIcaoEntity(radioInfo.Substring(0, 4));
				serviceDesignation = radioInfo.Substring(5);
				if (serviceDesignation.IndexOf(' ') != -1)
					serviceDesignation = serviceDesignation.Substring(0, serviceDesignation.IndexOf(' '));
				return true;
			}
			else
			{
				identifier = null;
				serviceDesignation = null;
				return false;
			}
		}

		public IEnumerable<AirspaceEntity> FindAirspacesByIdentifier(string identifier)
		{
			// The lock is taken on the first MoveNext and held until enumeration ends or the
			// enumerator is disposed, so callers should finish or dispose the loop promptly.
			lock (sync)
			{
				object result;
				if (!airspacesByIdentifier.TryGetValue(identifier, out result))
					yield break;

				List<AirspaceEntity> airspaces = result as List<AirspaceEntity>;
				if (airspaces != null)
				{
					foreach (AirspaceEntity airspace in airspaces)
						yield return airspace;
				}
				else
					yield return (AirspaceEntity)result;
			}
		}

		object sync = new object();
		protected override void EntitiesAdded(IReadOnlyList<AirspaceEntity> entities)
		{
			base.EntitiesAdded(entities);
			lock (sync)
			{
				foreach (AirspaceEntity airspace in entities)
				{
					if (airspace.Type == AirspaceType.Fir
						&& IcaoEntity.IsValidIdentifier(airspace.Identifier))
						flightInformationRegions[IcaoEntity.GetIcaoEntity(airspace.Identifier)] = airspace;

					if (airspace.Identifier.Length > 0)
						AddAirspaceByIdentifier(airspace);
				}
			}
		}

		/// <summary>
		/// The caller holds sync. The first airspace is stored directly, the second under the same
		/// identifier turns the entry into a list of both, and later ones are appended to that
		/// list.
		/// </summary>
		private void AddAirspaceByIdentifier(AirspaceEntity airspace)
		{
			object existing;
			if (!airspacesByIdentifier.TryGetValue(airspace.Identifier, out existing))
			{
				airspacesByIdentifier[airspace.Identifier] = airspace;
			}
			else
			{
				List<AirspaceEntity> airspaces = existing as List<AirspaceEntity>;
				if (airspaces == null)
				{
					airspaces = new List<AirspaceEntity>();
					airspaces.Add((AirspaceEntity)existing);
					airspacesByIdentifier[airspace.Identifier] = airspaces;
				}
				airspaces.Add(airspace);
			}
		}

		protected override void EntitiesRemoved(IReadOnlyList<AirspaceEntity> entities)
		{
			base.EntitiesRemoved(entities);
			lock (sync)
			{
				foreach (AirspaceEntity airspace in entities)
				{
					if (airspace.Type == AirspaceType.Fir
						&& IcaoEntity.IsValidIdentifier(airspace.Identifier))
					{
						IcaoEntity identifier = IcaoEntity.GetIcaoEntity(airspace.Identifier);
						if (flightInformationRegions.ContainsKey(identifier))
							flightInformationRegions.Remove(identifier);
					}

					if (airspace.Identifier.Length > 0)
						RemoveAirspaceByIdentifier(airspace);
				}
			}
		}

		/// <summary>
		/// A single entry is removed by identifier alone. A list loses just this instance, and an
		/// emptied list stays under its key and yields nothing.
		/// </summary>
		private void RemoveAirspaceByIdentifier(AirspaceEntity airspace)
		{
			object existing;
			if (!airspacesByIdentifier.TryGetValue(airspace.Identifier, out existing))
				return;

			if (existing is AirspaceEntity)
				airspacesByIdentifier.Remove(airspace.Identifier);
			else
			{
				List<AirspaceEntity> airspaces = (List<AirspaceEntity>)existing;
				int index = airspaces.IndexOf(airspace);
				if (index != -1)
					airspaces.RemoveAt(index);
			}
		}

		public string GetFirName(IcaoEntity identifier)
		{
			AirspaceEntity fir = GetFlightInformationRegion(identifier);
			// Falls back to the bare code when no FIR with that code is registered.
			return fir != null ? ((Entity)fir).Name : identifier.Identifier;
		}

		/// <summary>
		/// This reads flightInformationRegions under sync, like the writers.
		/// </summary>
		public AirspaceEntity GetFlightInformationRegion(IcaoEntity identifier)
		{
			AirspaceEntity result;
			lock (sync)
			{
				if (flightInformationRegions.TryGetValue(identifier, out result))
					return result;
			}
			return null;
		}
	}
}
