namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	///  Encapsulates the mapping options contained by the base title layer
	/// </summary>
	/// <remarks>
	/// These options are not included in the track since they are determined by the relevance of the various
	/// map objects to either VFR or IFR operations. At present no persistence of options is provided for either.
	/// This options object inherits most of its operation from <see cref="Garvelix.Aviation.Managers.BufferedOptions"/>,
	/// so must be disposed of appropriately to prevent memory leakage.
	/// </remarks>
	public class VfrMappingOptions : MappingOptionsBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VfrMappingOptions"/> class
		/// </summary>
		public VfrMappingOptions()
		{
		}

		internal override bool ShouldCullAirwaySection(Aviation.AirwaySection section)
		{
			// HMR sections are always hidden in the VFR options.
			if (section.Type == Aviation.AirwayType.HeliRoute)
			{
				return true;
			}
			return base.ShouldCullAirwaySection(section);
		}

		internal override bool ShouldCullAirspace(Aviation.AirspaceEntity airspace, AirspaceTerrainElevationCache atec)
		{
			// Top-level airspace hides
			if (airspace.Type == Aviation.AirspaceType.Matz && !ShowMatz)
			{
				return true;
			}
			// Sporting areas that involve winch launching or parachute drop zones stay visible
			// even when ShowSporting is off.
			if (airspace.Type == Aviation.AirspaceType.Sporting && !ShowSporting)
			{
				if (!airspace.IsWinchLaunching() && !airspace.IsParachuteDropzone())
				{
					return true;
				}
			}
			if ((airspace.Type == Aviation.AirspaceType.ControlZone || airspace.Type == Aviation.AirspaceType.TerminalControlArea))
			{
				// The ShowClassE switch only hides class E control zones and terminal control
				// areas.
				if (airspace.Classification == Aviation.AirspaceClassification.E && !ShowClassE)
				{
					return true;
				}
			}
			return base.ShouldCullAirspace(airspace, atec);
		}

		/// <summary>
		/// Gets / sets whether class E airspace definitions are shown
		/// </summary>
		public bool ShowClassE
		{
			get { return showClassE; }
			set
			{
				if (value != showClassE)
				{
					showClassE = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether sporting activity airspaces / stuff is shown
		/// </summary>
		public bool ShowSporting
		{
			get { return showSporting; }
			set
			{
				if (value != showSporting)
				{
					showSporting = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether the MATZ controlled airspace is shown
		/// </summary>
		public bool ShowMatz {
			get { return showMatz; }
			set { 
				if (value != showMatz) {
					showMatz = value;
					NotifyPropertyChanged();
				}
			}
		}

		private bool showMatz = true;
		private bool showSporting = true;
		private bool showClassE = true;
	}
}
