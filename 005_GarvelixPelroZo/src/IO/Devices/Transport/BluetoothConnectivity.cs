/*
 * Checks whether the app holds the Bluetooth permissions it needs for finding and connecting to
 * devices, and requests them if not. It uses the scan and connect pair on Android 12 (API 31) and
 * later and the single admin permission on older versions. The result is true only when everything
 * is already granted. Otherwise a request is started and false is returned, so the caller must
 * wait for the activity's permission result with the given requestCode and then try again.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;

using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android;

using Garvelix.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
	static class BluetoothConnectivity
	{
		public static bool TestBluetoothPermission(Activity activity, int requestCode)
		{
			if((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
				return TestBluetoothPermissionAndroidS(activity, requestCode);
			else
				return TestBluetoothPermissionAndroidOld(activity, requestCode);
		}

		private static bool TestBluetoothPermissionAndroidS(Activity activity, int requestCode)
		{
			if(ContextCompat.CheckSelfPermission(activity, Manifest.Permission.BluetoothScan) == (int)Permission.Granted
			&& ContextCompat.CheckSelfPermission(activity, Manifest.Permission.BluetoothConnect) == (int)Permission.Granted)
				return true;

			// When the system suggests a rationale, the explanation is shown first and the request
			// is made only from the message's callback.
			if(ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.BluetoothScan)
			|| ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.BluetoothConnect))
			{
				const string message = "SkyDemon needs to be given access to Bluetooth before it can find and connect to devices.";
				
				UserInterfaceServices.Instance.ShowMessage(message, () =>
				{
					ActivityCompat.RequestPermissions(activity, new string[] { Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothConnect }, requestCode);
				});
			}
			else
			{
				ActivityCompat.RequestPermissions(activity, new String[] { Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothConnect }, requestCode);
			}
			
			// False means a request may now be pending, not that permission was refused.
			return false;
		}

		private static bool TestBluetoothPermissionAndroidOld(Activity activity, int requestCode)
		{
			if(ContextCompat.CheckSelfPermission(activity, Manifest.Permission.BluetoothAdmin) == (int)Permission.Granted)
				return true;

			#pragma warning disable 612
			if(ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.BluetoothAdmin))
			{
				const string message = "SkyDemon needs to be given access to Bluetooth before it can find and connect to devices.";
				
				UserInterfaceServices.Instance.ShowMessage(message, () =>
				{
					ActivityCompat.RequestPermissions(activity, new string[] { Manifest.Permission.BluetoothAdmin }, requestCode);
				});
			}
			else
			{
				ActivityCompat.RequestPermissions(activity, new String[] { Manifest.Permission.BluetoothAdmin }, requestCode);
			}
			#pragma warning restore 612
			
			return false;
		}
	}
}
