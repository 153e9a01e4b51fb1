/*
 * Bundles the planning services, plog generation options and column options given to the
 * constructor into one object. Its three properties have private setters, so callers can read them
 * but the values stay as they were constructed.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;

using GarvelixEntity = Garvelix.Mapping.Entity;

namespace Garvelix.PelroZo.Briefing
{
	internal class PilotLogFrequencyParameters
	{
		#region ================= CONSTRUCTORS ====================================


		public PilotLogFrequencyParameters(Planning.PlanningServices planningServices, PlogGenerationOptions options, PlogColumnOptions columns)
		{
			this.PlanningServices = planningServices;
			this.Options = options;
			this.Columns = columns;
		}


		#endregion


		#region ================= PROPERTIES ======================================


		public Planning.PlanningServices PlanningServices
		{
			get;
			private set;
		}
		public PlogGenerationOptions Options
		{
			get;
			private set;
		}


		public PlogColumnOptions Columns
		{
			get;
			private set;
		}


		#endregion
	}
}
