/*
 * Shows the help menu: a header bubble describing the device login, then rows for the user guide,
 * video tutorials, version history and the about screen. Each row handler first dismisses
 * popovers. The user guide is a PDF kept in the documents folder. A cached copy is opened when
 * offline or when it was written within the last month; otherwise it is downloaded again through a
 * dialog and opened on success. Videos open in a web view pushed onto the main screen's parent
 * navigation controller, and version history opens WhatsNewScreen modally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Path = System.IO.Path;

namespace Garvelix.PelroZo.UI
{
	internal class HelpScreen : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		private PlanningScreen mainScreen;

		public HelpScreen(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			this.environment = environment;
			this.mainScreen = mainScreen;
			Title = LanguageStrings.ButtonHelp;
			HeaderView = new InfoBubbleView(PlanningShellFunctions.GetLoginDescription(environment.Licensing.DeviceLogin), Width);
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new();
			List<TableViewItem> items = new();
			items.Add(new TableViewItem(LanguageStrings.ButtonUserGuide) { Image = PelroZoGraphicResources.DocumentBrowserImage });
			items[items.Count - 1].Clicked += (sender, e) => { OnUserGuideClicked(); };
			items.Add(new TableViewItem(LanguageStrings.ButtonVideoTutorials));
			items[items.Count - 1].Clicked += OnVideoTutorialsClicked;
			categories.Add(new(null, items));

			items = new();
			items.Add(new TableViewItem(LanguageStrings.ButtonVersionHistory));
			items[items.Count - 1].Clicked += OnVersionHistoryClicked;
			items.Add(new TableViewItem(LanguageStrings.ButtonAboutPelroZo));
			items[items.Count - 1].Clicked += (sender, e) => { ShowAbout(); };
			categories.Add(new(null, items));

			return new(categories);
		}

		void OnVideoTutorialsClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			string url = "https://www.flight-planner.example/help/videos?embedded=true";
			SimpleWebViewController c = new("Video Tutorials", url);
			((NavigationController)mainScreen.Parent).Push(c);
		}

		private void OnVersionHistoryClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			DisplayViewGroup whatsNewScreen = CreateWhatsNewScreen();
			UserInterfaceHelpers.LaunchModally(whatsNewScreen, mainScreen, true);
		}

		public static DisplayViewGroup CreateWhatsNewScreen()
		{
			return new WhatsNewScreen();
		}

		private void ShowAbout()
		{
			UserInterfaceHelpers.DismissPopovers();
			PlanningShellFunctions.ShowAboutScreen(environment, environment.Licensing.DeviceLogin);
		}

		// Takes a full filename
		private void ShowPdf(string pdfPath)
		{
			Garvelix.PelroZo.Briefing.PlateWebViewController.LaunchPdf(pdfPath);
		}

		private void OnUserGuideClicked()
		{
			UserInterfaceHelpers.DismissPopovers();
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedUserGuide);
			if (FileSystem.FileExists(UserGuidePath)) {
				// With a cached copy and no connection, the copy is shown whatever its age, since
				// a newer one cannot be fetched.
				if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable) {
					ShowPdf(UserGuidePath);
					return;
				}

				var v = File.GetLastWriteTimeUtc(UserGuidePath);
				// A copy written 10 days ago is shown. One written 40 days ago falls through to a
				// new download when online.
				if (v > DateTime.UtcNow.AddMonths(-1)) {
					ShowPdf(UserGuidePath);
					return;
				}
			}
			if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable) {
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			ExtraFileDownloader downloader = new("https://www.flight-planner.example/help/manual.pdf", UserGuidePath);
			downloader.Success += OnUserGuideDownloaderSuccess;
			downloader.ShowDialog();
		}

		/// <summary>
		/// The handler unsubscribes first, then closes the download dialog and opens the file at
		/// UserGuidePath.
		/// </summary>
		private void OnUserGuideDownloaderSuccess(object sender, EventArgs e)
		{
			((ExtraFileDownloader)sender).Success -= OnUserGuideDownloaderSuccess;
			UserInterfaceHelpers.CloseModal();
			ShowPdf(UserGuidePath);
		}

		private static string UserGuidePath {
			get {
				// The file name is fixed under the documents path. The cache check, the downloader
				// target and ShowPdf all use this path, so they refer to the same file.
				return Path.Combine(StorageServices.Instance.DocumentsPath, "User Guide.pdf");
			}
		}
	}
}
