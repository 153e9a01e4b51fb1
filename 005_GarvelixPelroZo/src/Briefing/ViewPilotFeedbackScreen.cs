using System.Globalization;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;

#if __IOS__
#endif

#if __ANDROID__
using Android.Widget;
using System.Drawing;
using Android.Graphics;
using AColor = Android.Graphics.Color;
#endif
namespace Garvelix.PelroZo.Briefing
{
    internal class ViewPilotFeedbackScreen : ServerPageBrowser
    {
        ApplicationEnvironment environment;
        Aerodrome airfield;
        NavigationController nav;

        public ViewPilotFeedbackScreen(ApplicationEnvironment environment, Aerodrome airfield)
                : base(environment, false, string.Empty)
        {
            this.environment = environment;
            this.airfield = airfield;

            var url = InternetConnectivity.GetUrlForApi(
                            "AirfieldFeedbackUI/" +
                            EarthPosition.ConvertToLong(airfield.Position).ToString(CultureInfo.InvariantCulture) +
                            "?lvt=" + ((int)FormattingOptions.Default.LiquidVolumeType).ToString(CultureInfo.InvariantCulture));
            this.Url = url;
        }

        private void PushScreen(View screen)
        {
            NavigationController navigationController = (NavigationController)this.Parent;

            if (navigationController == null)
            {
                navigationController = nav;
            }
            else
            {
                nav = navigationController;
            }

            navigationController.Push(screen);
        }

        private void PopScreen()
        {
            NavigationController navigationController = (NavigationController)this.Parent;

            if (navigationController == null)
            {
                navigationController = nav;
            }
            else
            {
                nav = navigationController;
            }

            navigationController.Pop();
        }
    }
}
