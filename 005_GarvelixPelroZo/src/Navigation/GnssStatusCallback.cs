/*
 * Counts the satellites reported in each GNSS status update, and how many of them are used in the
 * fix, for the owning provider to show while waiting; both counts stay −1 until the first update.
 */
using Android.Locations;

namespace Garvelix.PelroZo.Navigation
{
	class GnssStatusCallback : Android.Locations.GnssStatus.Callback
	{
		public int TotalSatelliteCount { get; private set; } = -1;
		public int FixSatelliteCount { get; private set; } = -1;

		GpsProvider provider;

		public GnssStatusCallback(GpsProvider provider)
		{
			this.provider = provider;
		}

		public override void OnSatelliteStatusChanged(GnssStatus status)
		{
			base.OnSatelliteStatusChanged(status);

			TotalSatelliteCount = status.SatelliteCount;
			FixSatelliteCount = 0;

			for (int i = 0; i < status.SatelliteCount; i++)
				if (status.UsedInFix(i))
					FixSatelliteCount++;
		}
	}
}
