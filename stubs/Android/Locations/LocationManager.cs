// Part of the stand-in for the Android platform (Mono.Android): the location service. This host has no
// GPS or network location, so no fix is ever known or reported and no satellite status arrives.
namespace Android.Locations
{
	public sealed class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";

		internal LocationManager()
		{
		}

		/// <summary>Always null: no provider has ever had a fix.</summary>
		public Location GetLastKnownLocation(string provider)
		{
			return null;
		}

		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
		}

		public void RemoveUpdates(ILocationListener listener)
		{
		}

		public bool RegisterGnssStatusCallback(GnssStatus.Callback callback)
		{
			return false;
		}

		public void UnregisterGnssStatusCallback(GnssStatus.Callback callback)
		{
		}
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);

		void OnProviderDisabled(string provider);

		void OnProviderEnabled(string provider);

		void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
	}

	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2
	}

	/// <summary>A position fix; none is ever made by the stand-in.</summary>
	public sealed class Location : Java.Lang.Object
	{
		Location()
		{
		}

		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public bool HasAltitude { get; private set; }
		public double Altitude { get; private set; }
		public bool HasBearing { get; private set; }
		public float Bearing { get; private set; }
		public bool HasAccuracy { get; private set; }
		public float Accuracy { get; private set; }
		public float Speed { get; private set; }
		public long Time { get; private set; }
	}

	public sealed class GnssStatus : Java.Lang.Object
	{
		GnssStatus()
		{
		}

		public int SatelliteCount { get; private set; }

		public bool UsedInFix(int satelliteIndex)
		{
			return false;
		}

		public abstract class Callback : Java.Lang.Object
		{
			public virtual void OnSatelliteStatusChanged(GnssStatus status)
			{
			}
		}
	}
}
