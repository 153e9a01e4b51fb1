// Part of the stand-in for the Android platform (Mono.Android): the geocoder. This host has no
// geocoding service: IsPresent is false and a search finds no address.
using System.Collections.Generic;

namespace Android.Locations
{
	public sealed class Geocoder : Java.Lang.Object
	{
		public Geocoder(Android.Content.Context context)
		{
		}

		public static bool IsPresent
		{
			get { return false; }
		}

		public IList<Address> GetFromLocationName(string locationName, int maxResults, double lowerLeftLatitude, double lowerLeftLongitude, double upperRightLatitude, double upperRightLongitude)
		{
			return new List<Address>();
		}
	}

	public sealed class Address : Java.Lang.Object
	{
		Address()
		{
		}

		public string FeatureName { get; private set; }
		public string Thoroughfare { get; private set; }
		public string SubLocality { get; private set; }
		public string Locality { get; private set; }
		public string SubAdminArea { get; private set; }
		public string CountryName { get; private set; }
		public string PostalCode { get; private set; }
		public bool HasLatitude { get; private set; }
		public bool HasLongitude { get; private set; }
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
	}
}
