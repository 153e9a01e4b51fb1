/*
 * Shows the version history page in a web view screen, titled with the product name and version.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.UI
{
	internal class WhatsNewScreen : SimpleWebViewController
	{
		public WhatsNewScreen() : base(ApplicationEnvironment.ProductName + " version " + ApplicationEnvironment.ProductVersion, PlanningShellFunctions.GetVersionHistoryUrl())
		{
		}
	}
}
