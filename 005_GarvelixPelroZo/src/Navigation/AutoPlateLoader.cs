using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Navigation
{
	#region AutoPlateLoader class

	/// <summary>
	/// Automatically shows georeferenced airfield plates on the map when the aircraft
	/// is within their coverage.
	/// </summary>
	internal class AutoPlateLoader
	{
		#region Private fields

		private PlanningServices planningServices;
		private NavigationData navigationData;
		private PlateDownloadManager plateDownloadManager;
		private PlateFilteringOptions filteringOptions;
		private NavigationOptions options;

		private PlateOverlay plateOverlay;
		private PlateFileManager plateFileManager;

		#endregion

		#region Constructors
		public AutoPlateLoader(PlanningServices planningServices, NavigationData navigationData, PlateDownloadManager plateDownloadManager, PlateFilteringOptions filteringOptions, NavigationOptions options)
		{
			// Save parameters
			this.planningServices = planningServices;
			this.navigationData = navigationData;
			this.plateDownloadManager = plateDownloadManager;
			this.filteringOptions = filteringOptions;
			this.options = options;
		}

		#endregion

		#region Public methods

		public void Initialize(PlateOverlay plateOverlay, PlateFileManager plateFileManager)
		{
			this.plateOverlay = plateOverlay;
			this.plateFileManager = plateFileManager;

			// Subscribe to events later on.
			this.planningServices.InterestedAirfieldsChanged += OnAvailabilityDependentItemChanged;
			this.navigationData.GetPositionMonitor(0.5).ValueChanged += OnDisplayDependentItemChanged;
			this.navigationData.GetSpeedMonitor(5).ValueChanged += OnSpeedChanged;
			this.plateDownloadManager.PlateAvailabilityChanged += OnAvailabilityDependentItemChanged;
			this.plateFileManager.DownloadedPlatesChanged += OnAvailabilityDependentItemChanged;
			this.options.OptionsChanged += OnAvailabilityDependentItemChanged;
			
			// For now, calculate this stuff straight away.
			this.atFlyingSpeed = !float.IsNaN(navigationData.Speed) && navigationData.Speed >= 30;
			this.candidatePlates = new List<AirfieldVectorPlate>();
			FindCandidatePlates();
		}

		#endregion

		#region Public properties

		private static Guid pooleysGuid = new Guid("{ca1b5554-2173-4bf3-8e33-efc7c48dd694}");

		private bool atFlyingSpeed;

		private bool AtFlyingSpeed
		{
			get { return this.atFlyingSpeed; }
			set
			{
				if (value != this.atFlyingSpeed)
				{
					this.atFlyingSpeed = value;
					FindCandidatePlates();
				}
			}
		}
		#endregion

		#region Event handling

		private void OnSpeedChanged(object sender, EventArgs e)
		{
			AtFlyingSpeed = !float.IsNaN(navigationData.Speed) && navigationData.Speed >= 30;
		}

		private void OnAvailabilityDependentItemChanged(object sender, EventArgs e)
		{
			FindCandidatePlates();
		}

		private List<AirfieldVectorPlate> candidatePlates;

		private void FindCandidatePlates()
		{
			// We work out the set of available plates that we could show automatically.
			candidatePlates.Clear();

			if (options.AutoShowGeorefPlates)
			{
				// For each of the interested airfields,
				foreach (Aerodrome airfield in planningServices.GetInterestedAirfields(false))
				{
					// Get a list of airfield vector plates to evaluate.
					List<AirfieldVectorPlate> potentialPlates = GetAvailableSuitableGeoreferencedPlatesForAirfield(airfield);

					// Eliminate potential duplicates.
					TrimPotentialPlates(potentialPlates);

					// Add the surviving plates to our candidate list.
					foreach (AirfieldVectorPlate potentialPlate in potentialPlates)
						candidatePlates.Add(potentialPlate);
				}
			}

			// Sort the candidate plates by size, smallest first.
			candidatePlates.Sort((AirfieldVectorPlate s1, AirfieldVectorPlate s2) => { return s1.AreaCoveredInMiles.CompareTo(s2.AreaCoveredInMiles); });

			FindDisplayedPlate();
		}

		private void TrimPotentialPlates(List<AirfieldVectorPlate> plates)
		{
			AirfieldDocumentType[] typesToTrim = new AirfieldDocumentType[] {AirfieldDocumentType.AreaChart};

			foreach (AirfieldDocumentType type in typesToTrim)
			{
				// Count how many plates are of this type.
				int count = 0;

				for (int i = 0; i < plates.Count; ++i)
					if (GetPageType(plates[i].Plate, plates[i].Georef) == type)
						++count;

				// If there is more than one, remove them all.
				if (count > 1)
				{
					for (int i = plates.Count - 1; i >= 0; --i)
					{
						if (GetPageType(plates[i].Plate, plates[i].Georef) == type)
							plates.RemoveAt(i);
					}
				}
			}
		}
		
		private List<AirfieldVectorPlate> GetAvailableSuitableGeoreferencedPlatesForAirfield(Aerodrome airfield)
		{
			List<AirfieldVectorPlate> result = new List<AirfieldVectorPlate>();

			AirfieldPlateResults plates = plateDownloadManager.FindPlates(airfield);

			if (plates != null)
			{
				// Evaluate each plate for its suitability.
				foreach (AirfieldPlate plate in plates.Results)
				{
					// If this plate is available
					CachedPlateFile cachedPlate;
					// A default cache status means the plate is not held locally, and it is
					// skipped.
					if (plateFileManager.GetPlateCacheStatus(plate, out cachedPlate) != default(PlateCacheStatus)
						&& cachedPlate.HasGeoReferencedPages)
					{
						// Is this plate valid for the Route?
						foreach (GeoReferencingInformation georef in cachedPlate.GeoReferencedPages)
						{
							if (IsPlateAcceptableForRoute(airfield, plate, georef))
							{
								// If it is, add it.
								result.Add(new AirfieldVectorPlate(airfield, plate, cachedPlate, georef));
							}
						}
					}
				}
			}

			return result;
		}

		private AirfieldDocumentType GetPageType(AirfieldPlate plate, GeoReferencingInformation georef)
		{
			// Some products store several pages under one document type. The page index decides
			// the effective type, so page 0 and later pages are filtered differently.
			if (plate.Icao != null && plate.Icao.Identifier.StartsWith("LF")
				&& plate.Type == AirfieldDocumentType.AreaChart)
			{
				return (georef.PageIndex != 0) ? AirfieldDocumentType.VisualApproachChart : AirfieldDocumentType.AreaChart;
			}

			if (plate.ProductCode == pooleysGuid && plate.Type == AirfieldDocumentType.VisualApproachChart)
			{
				return (georef.PageIndex != 0) ? AirfieldDocumentType.AreaChart : AirfieldDocumentType.VisualApproachChart;
			}

			return plate.Type;
		}

		bool IsPlateAcceptableForRoute(Aerodrome airfield, AirfieldPlate plate, GeoReferencingInformation georef)
		{
			// Make sure it's valid on the device.
			if (!filteringOptions.DocumentPassesFiltering(plate, plateDownloadManager.Connectivity.Licensing.DeviceLogin))
				return false;

			switch (GetPageType(plate, georef))
			{
				case AirfieldDocumentType.AlternativeLayout:
				case AirfieldDocumentType.VisualApproachChart:
					// Show aerodrome diagrams only below flying speed, and only
					// where the airfield has no mapped taxiways.
					return !airfield.HasMappedGroundFeatures()
						&& !AtFlyingSpeed;

				case AirfieldDocumentType.AreaChart:
					// Show area charts always, unless the airfield has mapped taxiways
					// in which case it's OK to be at flying speed.
					return !airfield.HasMappedGroundFeatures()
						|| AtFlyingSpeed;

				case AirfieldDocumentType.LevelsChart:
				case AirfieldDocumentType.MinimumSafeAltitude:
				case AirfieldDocumentType.MinimumSectorAltitude:
				case AirfieldDocumentType.Warning:
					// No circling levels chart, nor MSA chart
					return false;

				case AirfieldDocumentType.SidChart:
					// No standard departure routes
					return false;

				default:
					return false;
			}
		}
		private void OnDisplayDependentItemChanged(object sender, EventArgs e)
		{
			FindDisplayedPlate();
		}

		private AirfieldVectorPlate chosenPlate;

		private void FindDisplayedPlate()
		{
			// Ignore if the aircraft is nowhere or at no speed at all
			if (navigationData.Position == EarthPosition.Unknown
				|| float.IsNaN(navigationData.Speed))
			{
				ChosenPlate = null;
				return;
			}

			// First, pass over the plates for which the aircraft is (within)
			foreach (AirfieldVectorPlate candidate in candidatePlates)
			{
				// Is the aircraft within the outline of the PDF page?
				if (candidate.ClippingRegion.Contains(navigationData.Position)
					// *and* within the actual outline of the PDF page? -- the PDF is sometimes a doughnut
					&& GeometryUtilities.PointInPolygon(candidate.OutlinePolygon, navigationData.Position))
				{
					ChosenPlate = candidate;
					return;
				}
			}

			// Second, pass over the plates for which the aircraft is within the expanded region
			foreach (AirfieldVectorPlate candidate in candidatePlates)
			{
				if (candidate.ExpandedClippingRegion.Contains(navigationData.Position)
					&& GeometryUtilities.PointInPolygon(candidate.ExpandedOutlinePolygon, navigationData.Position))
				{
					ChosenPlate = candidate;
					return;
				}
			}

			// No luck
			ChosenPlate = null;
		}

		private AirfieldVectorPlate ChosenPlate
		{
			get { return this.chosenPlate; }
			set
			{
				if (value != this.chosenPlate)
				{
					this.chosenPlate = value;

					if (chosenPlate != null)
					{
						// Never show a plate over the top of anything that was manually selected.
						if (plateOverlay.Georef == null || !plateOverlay.ShowingManually)
						{
							plateOverlay.ShowVectorPlateBackground
								(chosenPlate.CachedPlate, chosenPlate.Georef, chosenPlate.Plate.Type == AirfieldDocumentType.LevelsChart);
						}
					}
					else
					{
						// But do always remove an automatically shown plate
						if (!plateOverlay.ShowingManually)
							plateOverlay.HideGeoref();
					}
				}
			}
		}

		#endregion
	}
	#endregion
}
