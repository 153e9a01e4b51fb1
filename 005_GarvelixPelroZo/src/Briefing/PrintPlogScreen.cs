/*
 * Print screen for the PLOG: it supplies the document and file name that the PrintItemScreen base
 * asks for.
 */
using Android.OS;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Handles printing of the current PLOG via options.
	/// </summary>
	class PrintPlogScreen : PrintItemScreen
	{
		ApplicationEnvironment environment;
		public PrintPlogScreen(ApplicationEnvironment environment)
			: base(environment)
		{
			this.environment = environment;
			this.Title = "Print PLOG";
		}

		protected override PelroZoPrintDocument CreateDocument(ApplicationEnvironment environment)
		{
			// Each document creation is recorded as a use of the printed pilot log feature.
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PrintedPilotLog);

			PelroZoPrintDocument document = new PlogPrinter(environment.PlanningServices, environment.Options.PlogGenerationOptions, environment.Licensing.DeviceLogin, environment.Options.BriefingPackOptions);
			// With TwoPerPage set, the single PLOG document is wrapped in a MultiPrintDocument.
			if (environment.Options.BriefingPackOptions.TwoPerPage)
			{
				document = new MultiPrintDocument(new[] { document }, true);
			}
			return document;
		}

		protected override string GetFilename()
		{
			// e.g. a default name of "Trip" gives "PLOG Trip.pdf".
			return "PLOG " + environment.DocumentManagement.GetDefaultFilenameForSaving() + ".pdf";
		}
	}
}
