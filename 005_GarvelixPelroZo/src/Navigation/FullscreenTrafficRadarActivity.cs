/*
 * Hosts a full-screen traffic radar view without a title bar. The static environment must be
 * assigned before the activity is created, because OnCreate hands it to the radar view.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Declaring screen size and orientation changes keeps Android from recreating the activity
    /// when the device rotates.
    /// </summary>
    [Activity(Label = "Traffic Radar", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    class FullscreenTrafficRadarActivity : Activity
    {
		public FullscreenTrafficRadarActivity()
		{ }

        static public ApplicationEnvironment environment;

        FullscreenTrafficRadar t;

        protected override void OnResume()
        {
            base.OnResume();
            UserInterfaceHelpers.Initialize(this);
        }

		protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);

            t = new FullscreenTrafficRadar(environment);
            SetContentView(t);
        }
    }
}
