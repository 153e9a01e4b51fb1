// A plain stand-in for System.Device.Location (the Windows location API), which Mono's runtime does not
// have: the watcher has no location source, so its Status is Disabled and it never reports a position.
// The other types are the ones the program reads.
using System;

namespace System.Device.Location
{
	public enum GeoPositionAccuracy
	{
		High
	}

	public enum GeoPositionStatus
	{
		Disabled
	}

	public class GeoCoordinate
	{
		public double Latitude { get; }

		public double Longitude { get; }

		public double Altitude { get; }

		/// <summary>
		/// In metres per second.
		/// </summary>
		public double Speed { get; }

		/// <summary>
		/// In degrees from true north.
		/// </summary>
		public double Course { get; }

		public double HorizontalAccuracy { get; }

		public double VerticalAccuracy { get; }
	}

	public class GeoPosition<T>
	{
		public T Location { get; }

		public DateTimeOffset Timestamp { get; }
	}

	public class GeoPositionChangedEventArgs<T> : EventArgs
	{
		public GeoPosition<T> Position { get; }
	}

	public class GeoCoordinateWatcher : IDisposable
	{
		public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
		{
		}

		public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

		public GeoPositionStatus Status => GeoPositionStatus.Disabled;

		public void Start()
		{
		}

		public void Stop()
		{
		}

		public void Dispose()
		{
		}
	}
}
