// Part of the stand-in for the Google Play services Maps binding (Android.Gms.Maps.Model): positions,
// bounds, camera positions and the marker and line options the app builds. The values hold what they
// are given; the markers and lines themselves are never made (there is no map).
using System;
using System.Collections.Generic;

namespace Android.Gms.Maps.Model
{
	public sealed class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude)
		{
			// Stored as given; Google's LatLng clamps latitude to -90..90 and wraps longitude into
			// the range from -180 up to 180.
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
	}

	public sealed class LatLngBounds : Java.Lang.Object
	{
		LatLngBounds(LatLng southwest, LatLng northeast)
		{
			Southwest = southwest;
			Northeast = northeast;
		}

		public LatLng Southwest { get; private set; }
		public LatLng Northeast { get; private set; }

		public sealed class Builder : Java.Lang.Object
		{
			readonly List<LatLng> points = new List<LatLng>();

			public Builder Include(LatLng point)
			{
				points.Add(point);
				return this;
			}

			/// <summary>The bounds of the included points; Build throws when none was included.</summary>
			public LatLngBounds Build()
			{
				if (points.Count == 0)
					throw new InvalidOperationException("no included points");
				double south = double.MaxValue, north = double.MinValue, west = double.MaxValue, east = double.MinValue;
				foreach (LatLng p in points)
				{
					south = Math.Min(south, p.Latitude);
					north = Math.Max(north, p.Latitude);
					// Takes the plain minimum and maximum longitude, so points on either side of
					// the 180th meridian span most of the globe; Google's builder picks the
					// narrower span.
					west = Math.Min(west, p.Longitude);
					east = Math.Max(east, p.Longitude);
				}
				return new LatLngBounds(new LatLng(south, west), new LatLng(north, east));
			}
		}
	}

	public sealed class VisibleRegion : Java.Lang.Object
	{
		VisibleRegion()
		{
		}

		public LatLngBounds LatLngBounds { get; private set; }
	}

	public sealed class CameraPosition : Java.Lang.Object
	{
		CameraPosition(LatLng target, float zoom, float tilt, float bearing)
		{
			Target = target;
			Zoom = zoom;
			Tilt = tilt;
			Bearing = bearing;
		}

		public LatLng Target { get; private set; }
		public float Zoom { get; private set; }
		public float Tilt { get; private set; }
		public float Bearing { get; private set; }

		public sealed class Builder : Java.Lang.Object
		{
			LatLng target;
			float zoom, tilt, bearing;

			public Builder Target(LatLng location)
			{
				target = location;
				return this;
			}

			public Builder Zoom(float zoom)
			{
				this.zoom = zoom;
				return this;
			}

			public Builder Tilt(float tilt)
			{
				this.tilt = tilt;
				return this;
			}

			public Builder Bearing(float bearing)
			{
				this.bearing = bearing;
				return this;
			}

			public CameraPosition Build()
			{
				return new CameraPosition(target, zoom, tilt, bearing);
			}
		}
	}

	public sealed class Marker : Java.Lang.Object
	{
		Marker()
		{
		}

		public LatLng Position { get; set; }
		public string Title { get; set; }
		public string Snippet { get; set; }

		public void Remove()
		{
		}
	}

	public sealed class MarkerOptions : Java.Lang.Object
	{
		public MarkerOptions SetPosition(LatLng position)
		{
			// Keeps nothing: each MarkerOptions setter returns the object unchanged, while
			// Google's MarkerOptions stores the value.
			return this;
		}

		public MarkerOptions SetTitle(string title)
		{
			return this;
		}

		public MarkerOptions SetSnippet(string snippet)
		{
			return this;
		}

		public MarkerOptions SetIcon(BitmapDescriptor icon)
		{
			return this;
		}

		public MarkerOptions Draggable(bool draggable)
		{
			return this;
		}
	}

	public sealed class Polyline : Java.Lang.Object
	{
		Polyline()
		{
		}

		public void Remove()
		{
		}
	}

	public sealed class PolylineOptions : Java.Lang.Object
	{
		public PolylineOptions Add(params LatLng[] points)
		{
			return this;
		}

		public PolylineOptions InvokeWidth(float width)
		{
			return this;
		}

		public PolylineOptions InvokeColor(int color)
		{
			return this;
		}
	}

	public sealed class BitmapDescriptor : Java.Lang.Object
	{
		internal BitmapDescriptor()
		{
		}
	}

	public static class BitmapDescriptorFactory
	{
		public static BitmapDescriptor DefaultMarker(float hue)
		{
			return new BitmapDescriptor();
		}
	}
}
