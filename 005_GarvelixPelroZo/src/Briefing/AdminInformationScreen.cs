/*
 * Web view screen that shows the admin information page for one aerodrome. It stores the
 * environment and aerodrome it is given and rebuilds the HTML every time the screen appears. It
 * does not react to web view commands.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Briefing
{
    internal class AdminInformationScreen : UI.SimpleWebViewController
    {
        public AdminInformationScreen(
            ApplicationEnvironment environment,
            Aerodrome airfield)
        {
            this.environment = environment;
            this.airfield = airfield;

            Title = LanguageStrings.WindowAdminInformation;
        }

        public override void OnAppearing()
        {
            // Because the page is regenerated on every appearance, sun times and live fuel prices
            // are recomputed. Scroll position is neither saved nor restored.
            RefreshBrowser(false, false);
        }

        public override void OnDisappeared()
        {
        }

        protected override void OnWebViewCommand(string command, string parameters, PointF point)
        {

        }

        private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
        {
            var html = AdminInformationHtmlOutput.GenerateAdminInformation(
                environment,
                airfield);

            // Wraps the generated parts into a full HTML document, which is then loaded into the
            // web view.
            var document = HtmlOutput.CreateHtmlDocument(
                html,
                false,
                false);

            LoadHtmlString(document, shouldSaveScrollPosition, shouldRestoreScrollPosition);
        }

        private ApplicationEnvironment environment;
        private Garvelix.Aviation.Aerodrome airfield;

    }
}
