/*
 * Runs platform geocoder searches for a place name within a region and reports the matches through
 * ResultsArrived. Each search runs on a background thread and hands its results back through the
 * host's operation queue. The geocoder instance doubles as a search token: starting or cancelling
 * a search replaces it, and results from any older instance are dropped. Only a search that
 * returns without error raises the event, possibly with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Android.Content;
using Android.Locations;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Searches for street addresses within a region using the platform geocoder.
	/// </summary>
	internal class StreetAddressFinder
	{
		private IDataManagerHost host;
		private SphereRegion region;

		private Geocoder geocoder;


		public event EventHandler<StreetAddressResultsEventArgs> ResultsArrived;
		/// <summary>
		/// Initializes a new instance of the StreetAddressFinder class.
		/// </summary>
		/// <param name="host">The host used to marshal results back.</param>
		/// <param name="region">The region to search within.</param>
		public StreetAddressFinder(IDataManagerHost host, SphereRegion region)
		{
			this.host = host;
			this.region = region;
		}

		protected virtual void OnResultsArrived(StreetAddressResultsEventArgs e)
		{
			if (ResultsArrived != null)
			{
				ResultsArrived(this, e);
			}
		}

		public void CancelCurrentSearch()
		{
			// Clearing the field is all cancelling does; the background lookup still runs, but
			// ProcessSearchResults discards its answer.
			if (geocoder != null)
				geocoder = null;
		}

		public void StartSearch(string searchText)
		{
			CancelCurrentSearch();

			geocoder = new Geocoder(UserInterfaceHelpers.CurrentActivity);
			// The local copy identifies this search when its results come back, even after the
			// field has been replaced.
			var searchGeocoder = geocoder;

			var thread = new Thread(() =>
			{
				try
				{
					// Asks for up to 100 matches inside the region's box, given as south-west and
					// north-east corners. The east edge is LongitudeStart plus LongitudeSpan.
					var results = searchGeocoder.GetFromLocationName(searchText, 100, region.FurthestSouth, region.LongitudeStart, region.FurthestNorth, region.LongitudeStart + region.LongitudeSpan);
					host.EnqueueOperation(() => ProcessSearchResults(searchGeocoder, results));
				}
				catch (Exception)
				{
					// A failure is queued like a result with null, so it still clears the current
					// search on the host's side.
					host.EnqueueOperation(() => ProcessSearchResults(searchGeocoder, null));
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		private void ProcessSearchResults(Geocoder geocoder, IList<Android.Locations.Address> geocoderResults)
		{
			// Results from a cancelled or superseded search are ignored.
			if (geocoder != this.geocoder)
				return;

			// This one is finished. Probably no point keeping it around.
			this.geocoder = null;

			if (geocoderResults == null)
				return;

			var results = new List<StreetAddressResult>();

			foreach (var geocoderResult in geocoderResults)
			{
				// Matches without coordinates are skipped.
				if (geocoderResult.HasLongitude && geocoderResult.HasLatitude)
				{
					var partNames = new List<string>();

					if (geocoderResult.FeatureName != null && !partNames.Contains(geocoderResult.FeatureName))
						partNames.Add(geocoderResult.FeatureName);
					if (geocoderResult.Thoroughfare != null && !partNames.Contains(geocoderResult.Thoroughfare))
						partNames.Add(geocoderResult.Thoroughfare);
					if (geocoderResult.SubLocality != null && !partNames.Contains(geocoderResult.SubLocality))
						partNames.Add(geocoderResult.SubLocality);
					if (geocoderResult.Locality != null && !partNames.Contains(geocoderResult.Locality))
						partNames.Add(geocoderResult.Locality);
					if (geocoderResult.SubAdminArea != null && !partNames.Contains(geocoderResult.SubAdminArea))
						partNames.Add(geocoderResult.SubAdminArea);
					if (geocoderResult.CountryName != null && !partNames.Contains(geocoderResult.CountryName))
						partNames.Add(geocoderResult.CountryName);

					// Parts are taken in order from most to least specific, and a part equal to an
					// earlier one is skipped. They are joined with the culture's list separator
					// and a space. Example: with a comma separator, the parts "Mill Lane",
					// "Townsville" and "Townsville" give "Mill Lane, Townsville".
					string name = string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ", partNames.ToArray());
					if (geocoderResult.PostalCode != null)
						name += " (" + geocoderResult.PostalCode + ")";

					var position = new EarthPosition(geocoderResult.Longitude, geocoderResult.Latitude);

					results.Add(new StreetAddressResult(position, name));
				}
			}

			OnResultsArrived(new StreetAddressResultsEventArgs(results));
		}
	}
}
