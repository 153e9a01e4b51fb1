using System;
using System.Collections.Generic;

using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>Coordinates AUP entries.</summary>
	public class AupManager
	{
		/// <summary>Reference to the parent airspace data manager.</summary>
		private AirspaceManager airspaceManager;

		/// <summary>Reference to the parent airspace alterations manager.</summary>
		private AirspaceAlterationsManager airspaceAlterationsManager;

		/// <summary>The current consolidated AUP.</summary>
		private ConsolidatedAup currentAup = null;

		/// <summary>The valid time of <see cref="currentAup"/>.</summary>
		private DateTime validTime = DateTime.MinValue;

		public AupManager(AirspaceManager airspaceManager, AirspaceAlterationsManager airspaceAlterationsManager)
		{
			this.airspaceManager = airspaceManager;
			this.airspaceAlterationsManager = airspaceAlterationsManager;
		}

		/// <summary>The current consolidated AUP.</summary>
		public ConsolidatedAup CurrentAup
		{
			get{return currentAup;}
		}

		/// <summary>The valid time of <see cref="currentAup"/>.</summary>
		public DateTime ValidTime
		{
			get{return validTime;}
		}

		/// <summary>Update the details of the valid time, but leave the consolidated aup entries intact. Used when the data download operation determines that the airspace data has not changed.</summary>
		public void UpdateCurrentValidity(DateTime newValidTime)
		{
			validTime = newValidTime;
		}

		/// <summary>Update the consolidated AUP details and attempt any necessary airspace resolution.</summary>
		public void UpdateCurrentData(ConsolidatedAup serializedAup, DateTime serializedValid)
		{
			if(currentAup != null)
			{
				// Previous resolutions are withdrawn before the AUP is replaced, so the
				// alterations manager keeps no stale changes.
				foreach(var change in currentAup.Changes)
				{
					if(change.ResolvedAirspace != null)
						airspaceAlterationsManager.NotifyAupChangeRemoved(change.ResolvedAirspace, change);
				}
			}

			currentAup = serializedAup;
			validTime = serializedValid;
			AttemptAirspaceResolution();
		}

		/// <summary>Attempt to resolve airspace names to given AirspaceEntity objects.</summary>
		private void AttemptAirspaceResolution()
		{
			if(currentAup != null)
			{
				foreach(var change in currentAup.Changes)
				{
					var airspaces = new List<AirspaceEntity>(airspaceManager.FindAirspacesByIdentifier(change.AirspaceIdentifier));
					// An ambiguous or unknown identifier leaves the change unresolved rather than
					// guessing.
					var selected = airspaces.Count == 1 ? airspaces[0] : null; //bear in mind that airspaceManager will never download airspace data in the data structure, so this only occurs if the airspace manager already has the data

					//airspaces listed here to have a different Active subtype to ByAup are ineligible
					if(selected != null)
					{
						if(selected.Active != AirspaceActive.ByAup)
							selected = null;
					}

					// Notifications are sent only when the resolution changes, so the removal is
					// always reported before the new resolution.
					if(selected != change.ResolvedAirspace)
					{
						if(change.ResolvedAirspace != null)
							airspaceAlterationsManager.NotifyAupChangeRemoved(change.ResolvedAirspace, change);

						change.ResolvedAirspace = selected;

						if(change.ResolvedAirspace != null)
							airspaceAlterationsManager.NotifyAupChangeResolved(change.ResolvedAirspace, change);
					}
				}
			}
		}

		/// <summary>Used if the calling code knows new airspace data may have arrived, so this AUP can run a new check for airspace resolution.</summary>
		public void NotifyAirspaceChanged()
		{
			if(currentAup != null)
			{
				foreach(var change in currentAup.Changes)
				{
					if(change.ResolvedAirspace != null)
						airspaceAlterationsManager.NotifyAupChangeRemoved(change.ResolvedAirspace, change);
					change.ResolvedAirspace = null;
				}
			}

			AttemptAirspaceResolution();
		}
	}
}
