using Android.Content;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The framework responsible for browsing airfield plates
	/// </summary>
	internal class PlateBrowser
	{
		ApplicationEnvironment environment;
		PlateIndexScreen indexScreen;

		public PlateBrowser(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		/// <summary>
		/// The browser's first screen, from which the pilot browses plates; created on first use.
		/// </summary>
		public PlateIndexScreen IndexScreen
		{
			get
			{
				if (indexScreen == null)
				{
					indexScreen = new PlateIndexScreen(environment, this);
				}
				return indexScreen;
			}
		}

		internal void LaunchPlate(View controller, View launchView, AirfieldPlate[] allDocuments, AirfieldPlate plate)
		{
			// allDocuments and the view arguments are unused; only the chosen plate's file is
			// opened.
			AirfieldScreen.LaunchPdf(this.environment.Interface, this.environment.PlateFileManager.GetPlateFile(plate));
		}

		internal void LaunchFile(View controller, View launchView, string[] allFiles, string file)
		{
			AirfieldScreen.LaunchPdf(this.environment.Interface, file);
		}
	}
}
