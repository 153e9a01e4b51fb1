/*
 * Turns the platform's GPS fixes into NativeGpsPosition values and raises PositionChanged for each
 * one. Altitude is corrected through the CorrectGpsAltitude event. Missing speed or track is
 * forced valid, and below 2 knots the track is replaced by a compass heading from the rotation
 * vector sensor. OnPositionChanged turns that sensor on or off after each position. OneSecondTimer
 * must be called regularly to mark a silent receiver as stale. Close releases the sensor before
 * the location manager.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace Garvelix.PelroZo.Navigation
{
	class GpsProvider : Java.Lang.Object, ILocationListener, IGpsProviderRequiringGeoidCorrection, IGpsProvider, Android.Hardware.ISensorEventListener
	{
		private LocationManager locationManager;
		private GnssStatusCallback gnssStatusCallback;
		private NativeGpsPosition lastPosition;
		private DateTime lastPositionReceived;
		private Android.Hardware.SensorManager sensorManager;
		/// <summary>
		/// Compared with Speed after conversion to knots, so at or below 2 knots the compass
		/// supplies the track.
		/// </summary>
		private const double USECOMPASSTHRESHOLDSPEED = 2.0;	// knots
		private bool monitorHeading = false;
		private Android.Hardware.Sensor rotationVectorSensor;
		/// <summary>
		/// Holds the newest compass heading in degrees; NaN means none has been read since
		/// monitoring last changed.
		/// </summary>
		private double lastHeading = double.NaN;
		private float[] lastRotationVectorValues;

		public event EventHandler<PositionChangedEventArgs> PositionChanged;
		public event EventHandler<CorrectAltitudeEventArgs> CorrectGpsAltitude;

		public GpsProvider()
		{
			locationManager = (LocationManager)UserInterfaceHelpers.CurrentActivity.GetSystemService(Context.LocationService);
			// A minimum time of 0 and a minimum distance of 0 ask for every fix the GPS produces.
			locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0.0f, this);

			// The satellite callback exists only on Android N and later; below that it stays null
			// and GetNoLocationMessage gives no satellite line.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				gnssStatusCallback = new GnssStatusCallback(this);
				locationManager.RegisterGnssStatusCallback(gnssStatusCallback);
			}

			this.sensorManager = (Android.Hardware.SensorManager)UserInterfaceHelpers.CurrentActivity.GetSystemService(Context.SensorService);
			rotationVectorSensor = sensorManager.GetDefaultSensor(Android.Hardware.SensorType.RotationVector);
		}

		public static bool TestLocationPermission(Android.App.Activity activity, int requestCode)
		{
			if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
			{
				// This will prompt the user for the permission; the Android framework remembers their answer
				// when the program resumes or this method is called again with the same parameters.
				ActivityCompat.RequestPermissions(activity, 
					new String[] { Android.Manifest.Permission.AccessFineLocation }, requestCode);
				return false;
			}

			return true;
		}

		protected virtual void OnCorrectGpsAltitude(CorrectAltitudeEventArgs e)
		{
			if (CorrectGpsAltitude != null)
				CorrectGpsAltitude(this, e);
		}

		public NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
		{
			submessage = null;
			message = "Waiting for Location Data";
			if (gnssStatusCallback != null && gnssStatusCallback.TotalSatelliteCount != -1)
				submessage = gnssStatusCallback.FixSatelliteCount.ToString() + " out of " + gnssStatusCallback.TotalSatelliteCount.ToString() + " satellites";

			return NoLocationStatus.NoFix;
		}

		public void OneSecondTimer()
		{
			// There's no timeout on the main GPS position, so make sure data is noted as stale
			if ((DateTime.UtcNow - lastPositionReceived).TotalSeconds > 8)	// 8 seconds
				PushInvalidLocation();
		}

		private void PushInvalidLocation()
		{
			lastPosition = new NativeGpsPosition();
			OnPositionChanged(new PositionChangedEventArgs(lastPosition));
		}

		public void DispatchOtherData()
		{
		}

		private void PushAndroidLocation(Android.Locations.Location l)
		{
			if (locationManager == null)
				return;

			// Longitude and latitude are always marked valid below, so the later fallbacks for
			// speed and track come into effect whenever those are missing.
			var position = new NativeGpsPosition();
			position.DateTime = FromUnixTime(l.Time);
            position.DateTimeValid = true;
            position.Longitude = l.Longitude;
			position.LongitudeValid = true;
			position.Latitude = l.Latitude;
			position.LatitudeValid = true;
			position.AltitudeValid = l.HasAltitude;
			if (position.AltitudeValid && !double.IsNaN(position.Longitude) && !double.IsNaN(position.Latitude))
			{
				// AMSL to Ellipsoidal height correction
				var args = new CorrectAltitudeEventArgs(position.Longitude, position.Latitude, (float)l.Altitude);
				// Handlers write the corrected value back into args, and the position takes it
				// from there.
				OnCorrectGpsAltitude(args);
				position.AltitudeMetres = args.AltitudeMetres;
			}

			position.SpeedValid = l.Speed >= 0 && !Double.IsNaN(l.Speed);
			// Converts metres per second to knots; for example, 5 m/s × 1.9438444 ≈ 9.72 knots.
			position.Speed = (float)l.Speed * 1.9438444f; // Android's is meters/sec, we need knots
			// Some devices fail to report a valid speed when it is zero. We'll force it valid when there is a position.
			if (!position.SpeedValid && position.LongitudeValid && position.LatitudeValid)
			{
				position.Speed = 0;
				position.SpeedValid = true;
			}

			position.TrackValid = l.HasBearing;
			position.Track = l.Bearing;

			// Similarly to Speed, force the track valid when there is a position.
			if (!position.TrackValid && position.LongitudeValid && position.LatitudeValid)
			{
				position.Track = 0;
				position.TrackValid = true;
			}

			// At low speed the compass heading replaces even a valid GPS bearing, but only once a
			// heading has been read.
			if (ShouldUseHeadingFromCompass(position) && !double.IsNaN(lastHeading))
			{
				position.Track = (float)lastHeading;
				position.TrackValid = true;
			}

			position.HorizontalDilutionOfPrecisionValid = l.HasAccuracy;
			// Both dilution values take the same accuracy figure; for example, an accuracy of 41
			// gives 2.0.
			position.HorizontalDilutionOfPrecision = l.Accuracy / 20.5f;
			position.VerticalDilutionOfPrecisionValid = l.HasAccuracy;
			position.VerticalDilutionOfPrecision = l.Accuracy / 20.5f;

			// Stored before the Java object is disposed, so later sensor updates edit this copy
			// rather than the location.
			lastPosition = position;

            // We're done with this location, so let Java dispose of its copy
            // https://github.com/xamarin/xamarin-android/issues/125
            l.Dispose();

            OnPositionChanged(new PositionChangedEventArgs(position));
		}

		public DateTime FromUnixTime(long unixTime)
		{
			var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Location times are milliseconds after the Unix epoch, and the result is in UTC.
			return epoch.AddMilliseconds(unixTime);
		}

		public void Close()
		{
            if (sensorManager != null)
            {
                // Must come before locationManager is cleared, because the MonitorHeading setter
                // does nothing once locationManager is null and the sensor listener would stay
                // registered.
                MonitorHeading = false;
                rotationVectorSensor = null;
                sensorManager = null;
            }

            if (locationManager != null)
			{
				if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
					locationManager.UnregisterGnssStatusCallback(gnssStatusCallback);
				locationManager.RemoveUpdates(this);
				locationManager = null;
			}
        }

		protected virtual void OnPositionChanged(PositionChangedEventArgs e)
		{
			if (PositionChanged != null)
				PositionChanged(this, e);

			// Re-evaluated after every position, including those raised by the sensor. The setter
			// returns early when the value is unchanged.
			MonitorHeading = ShouldUseHeadingFromCompass(e.Position);
		}

		public void OnLocationChanged(Android.Locations.Location location)
		{
			lastPositionReceived = DateTime.UtcNow;
			PushAndroidLocation(location);
		}

		public void OnProviderDisabled(string provider)
		{
			PushInvalidLocation();
		}

		public void OnProviderEnabled(string provider)
		{
		}

		public void OnStatusChanged(string provider, Availability status, Bundle extras)
		{

		}

		#region Heading processing
		private static bool ShouldUseHeadingFromCompass(NativeGpsPosition position)
		{
			// Use compass when below threshold speed
			if (position.Speed <= USECOMPASSTHRESHOLDSPEED)
				return true;

			// Otherwise use GPS
			return false;
		}

		public void OnAccuracyChanged(Android.Hardware.Sensor sensor, [GeneratedEnum] Android.Hardware.SensorStatus accuracy)
		{
		}

		public void OnSensorChanged(Android.Hardware.SensorEvent e)
		{
			if (e.Sensor == rotationVectorSensor)
			{
				// The array is reused while the sensor keeps reporting the same number of values.
				if (this.lastRotationVectorValues == null || lastRotationVectorValues.Length != e.Values.Count)
					lastRotationVectorValues = new float[e.Values.Count];
				e.Values.CopyTo(lastRotationVectorValues, 0);
			}

			if (lastRotationVectorValues == null)
				return;

			var rotationMatrix = new float[9];
			Android.Hardware.SensorManager.GetRotationMatrixFromVector(rotationMatrix, lastRotationVectorValues);

			Android.Hardware.Axis newX, newY;
			// The axes are remapped to match the screen rotation, so the heading follows the way
			// the display faces rather than the raw device axes.
			switch (UserInterfaceHelpers.CurrentActivity.WindowManager.DefaultDisplay.Rotation)
			{
				case Android.Views.SurfaceOrientation.Rotation90: newX = Android.Hardware.Axis.Z; newY = Android.Hardware.Axis.MinusX; break;
				case Android.Views.SurfaceOrientation.Rotation180: newX = Android.Hardware.Axis.MinusX; newY = Android.Hardware.Axis.MinusZ; break;
				case Android.Views.SurfaceOrientation.Rotation270: newX = Android.Hardware.Axis.MinusZ; newY = Android.Hardware.Axis.X; break;
				default: newX = Android.Hardware.Axis.X; newY = Android.Hardware.Axis.Z; break;
			}

			var adjustedRotationMatrix = new float[9];
			Android.Hardware.SensorManager.RemapCoordinateSystem(rotationMatrix, newX, newY, adjustedRotationMatrix);

			var orientation = new float[3];
			Android.Hardware.SensorManager.GetOrientation(adjustedRotationMatrix, orientation);
			// Azimuth in radians becomes degrees; for example, 1.5708 becomes about 90.
			var heading = orientation[0] * (float)(180 / System.Math.PI);
			lastHeading = heading;

			// Updates are pushed only when the heading differs from the current track by at least
			// 1 degree. Example: with a track of 90, 90.6 is ignored and 91.2 raises
			// PositionChanged.
			if (lastPosition.TrackValid && System.Math.Abs(lastHeading - lastPosition.Track) >= 1.0f)	// 1 degree threshold
			{
				lastPosition.Track = (float)lastHeading;
				OnPositionChanged(new PositionChangedEventArgs(lastPosition));
			}
		}

		private bool MonitorHeading
		{
			get { return monitorHeading; }
			set
			{
				// Sanity check this!
				if (locationManager == null)
					return;

				if (value == monitorHeading)
					return;

				monitorHeading = value;
				// The heading is cleared on every change so that a value from an earlier
				// monitoring period is never used.
				lastHeading = double.NaN;
				if (monitorHeading)
					this.sensorManager.RegisterListener(this, rotationVectorSensor, Android.Hardware.SensorDelay.Ui);
				else
					this.sensorManager.UnregisterListener(this, rotationVectorSensor);
			}
		}
		#endregion
	}
}
