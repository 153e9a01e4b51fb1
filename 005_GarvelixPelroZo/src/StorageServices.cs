using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Where the program keeps its files: folders under the app's files folder (the Personal
    /// folder, which Android gives each app), each made the first time it is asked for.
    /// Initialize must run before Instance is read.
    /// </summary>
    internal class StorageServices
    {
        private const string WriteExternalStoragePermission = "android.permission.WRITE_EXTERNAL_STORAGE";

        private static StorageServices instance;

        private string root;
        private string uniqueDeviceIdentifier;

        private StorageServices(string root)
        {
            this.root = root;
        }

        public static StorageServices Instance
        {
            get { return instance; }
        }

        public static void Initialize(Context context)
        {
            instance = new StorageServices(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            // The app's assets (Assets beside it, as in its package) are put in PackagedResources once.
            string assets = Path.Combine(Path.GetDirectoryName(typeof(StorageServices).Assembly.Location), "Assets");
            foreach (string file in Directory.Exists(assets) ? Directory.GetFiles(assets) : new string[0])
            {
                string target = Path.Combine(instance.PackagedResourcesPath, Path.GetFileName(file));
                if (!File.Exists(target))
                    File.Copy(file, target);
            }
        }

        /// <summary>
        /// True when files may be written where other apps can read them (as sharing by e-mail
        /// needs). Otherwise asks the user for the permission and returns false, so the caller
        /// stops and the user tries again once it is granted.
        /// </summary>
        public static bool TestExternalStoragePermission(Activity activity)
        {
            if (ContextCompat.CheckSelfPermission(activity, WriteExternalStoragePermission) == Permission.Granted)
            {
                return true;
            }
            ActivityCompat.RequestPermissions(activity, new string[] { WriteExternalStoragePermission }, 0);
            return false;
        }

        private string GetFolder(string name)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public string SettingsPath => GetFolder("Settings");

        public string ChartsPath => GetFolder("Charts");

        public string LogsPath => GetFolder("Logs");

        public string WaypointsPath => GetFolder("Waypoints");

        public string DocumentsPath => GetFolder("Documents");

        public string RoutesPath => GetFolder("Routes");

        public string AircraftPath => GetFolder("Aircraft");

        public string CachePath => GetFolder("Cache");

        public string PlatesCachePath => GetFolder(Path.Combine("Cache", "Plates"));

        public string PackagedResourcesPath => GetFolder("PackagedResources");

        public string CustomDataPath => GetFolder("CustomData");

        public string AutoSaveFile => Path.Combine(SettingsPath, "autosave.flightplan");

        /// <summary>
        /// The file that PelroZoLicensing.PLANFILENAME names.
        /// </summary>
        public string LicenseFile => Path.Combine(SettingsPath, "license.skdl");

        /// <summary>
        /// Made once for this installation and kept in the settings folder, so the server sees the
        /// same device at every login.
        /// </summary>
        public string UniqueDeviceIdentifier
        {
            get
            {
                if (uniqueDeviceIdentifier == null)
                {
                    string file = Path.Combine(SettingsPath, "device.id");
                    if (File.Exists(file))
                    {
                        uniqueDeviceIdentifier = File.ReadAllText(file).Trim();
                    }
                    if (string.IsNullOrEmpty(uniqueDeviceIdentifier))
                    {
                        uniqueDeviceIdentifier = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, uniqueDeviceIdentifier);
                    }
                }
                return uniqueDeviceIdentifier;
            }
        }

        public string DeviceType => "Android";
    }
}
