// Part of the stand-in for the Google Play services Maps binding (Android.Gms.Maps). This host has no
// Google Play services: a MapView is an empty view whose map never becomes ready, so GetMapAsync
// never calls back and Map stays null, as on a device where the map can't be loaded.
using Android.Content;
using Android.OS;

namespace Android.Gms.Maps
{
	public class MapView : Android.Views.ViewGroup
	{
		public MapView(Context context, GoogleMapOptions options) : base(context)
		{
		}

		/// <summary>Always null: the map never becomes ready.</summary>
		public GoogleMap Map
		{
			get { return null; }
		}

		public void GetMapAsync(IOnMapReadyCallback callback)
		{
		}

		public void OnCreate(Bundle savedInstanceState)
		{
		}

		public void OnResume()
		{
		}

		public void OnPause()
		{
		}

		public void OnDestroy()
		{
		}

		public void OnSaveInstanceState(Bundle outState)
		{
		}

		public void OnLowMemory()
		{
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
		}
	}

	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public sealed class GoogleMapOptions : Java.Lang.Object
	{
		public GoogleMapOptions InvokeMapType(int mapType)
		{
			return this;
		}

		public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled)
		{
			return this;
		}

		public GoogleMapOptions InvokeCompassEnabled(bool enabled)
		{
			return this;
		}
	}
}
