// Part of the stand-in for the Google Play services Maps binding (Android.Gms.Maps): the map and its
// camera. No GoogleMap is ever made (MapView's map never becomes ready), so these members only let
// the app compile; they show, move and report nothing.
using System;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
	public sealed class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;
		public const int MapTypeSatellite = 2;
		public const int MapTypeTerrain = 3;
		public const int MapTypeHybrid = 4;

		GoogleMap()
		{
		}

		public int MapType { get; set; }
		public bool MyLocationEnabled { get; set; }
		public CameraPosition CameraPosition { get; private set; }
		public Projection Projection { get; private set; }
		public UiSettings UiSettings { get; private set; }

		public event EventHandler<CameraChangeEventArgs> CameraChange;
		public event EventHandler CameraIdle;
		public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
		public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
		public event EventHandler<MarkerDragStartEventArgs> MarkerDragStart;
		public event EventHandler<MarkerDragEndEventArgs> MarkerDragEnd;

		/// <summary>
		/// Gives null in this stub, where the Maps library returns the new Marker; AddPolyline
		/// likewise gives null instead of a Polyline.
		/// </summary>
		public Marker AddMarker(MarkerOptions options)
		{
			return null;
		}

		public Polyline AddPolyline(PolylineOptions options)
		{
			return null;
		}

		public void AnimateCamera(CameraUpdate update)
		{
		}

		public void MoveCamera(CameraUpdate update)
		{
		}

		public void SetOnMapLongClickListener(IOnMapLongClickListener listener)
		{
		}

		public interface IOnMapLongClickListener
		{
			void OnMapLongClick(LatLng point);
		}

		public class CameraChangeEventArgs : EventArgs
		{
		}

		public class CameraMoveStartedEventArgs : EventArgs
		{
		}

		public class InfoWindowClickEventArgs : EventArgs
		{
			public Marker Marker { get; private set; }
		}

		public class MarkerDragStartEventArgs : EventArgs
		{
			public Marker Marker { get; private set; }
		}

		public class MarkerDragEndEventArgs : EventArgs
		{
			public Marker Marker { get; private set; }
		}
	}

	public sealed class UiSettings : Java.Lang.Object
	{
		UiSettings()
		{
		}

		public bool MyLocationButtonEnabled { get; set; }
	}

	public sealed class Projection : Java.Lang.Object
	{
		Projection()
		{
		}

		public VisibleRegion VisibleRegion { get; private set; }

		/// <summary>
		/// Both conversions give null in this stub, unlike the Maps library, which returns the
		/// converted LatLng or screen point.
		/// </summary>
		public LatLng FromScreenLocation(Android.Graphics.Point point)
		{
			return null;
		}

		public Android.Graphics.Point ToScreenLocation(LatLng location)
		{
			return null;
		}
	}

	/// <summary>A camera move the app asks of a map; there is no map to move.</summary>
	public sealed class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate()
		{
		}
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
		{
			return new CameraUpdate();
		}

		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
		{
			return new CameraUpdate();
		}

		public static CameraUpdate ZoomIn()
		{
			return new CameraUpdate();
		}

		public static CameraUpdate ZoomOut()
		{
			return new CameraUpdate();
		}
	}
}
