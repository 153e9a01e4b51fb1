/*
 * Submits a GAR for the journey and shows the page the server returns. When the view appears, it
 * builds a job from the data manager, journey, options and takeoff time, and runs it over the
 * given connectivity. An exception or an error header ends the view with that message. Otherwise
 * the response body is used as the address to open in a full-size WebView2, and navigating to a
 * close.aspx page cancels that navigation and closes the view with Cancel.
 */
using System;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.PelroZo.UI;
using ProgressViewController = Garvelix.PelroZo.UI.Primitives.ProgressViewController;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace Garvelix.PelroZo.Planning {
	class GarWindow : ProgressViewController {
		readonly DataManager dataManager;
		readonly Journey journey;
		readonly InternetConnectivity connectivity;
		readonly Options options;
		readonly DateTime takeoffTime;

		WebView2 webView;

		public GarWindow (DataManager dataManager, Journey journey, InternetConnectivity connectivity, Options options, DateTime takeoffTime) {
			this.dataManager = dataManager;
			this.journey = journey;
			this.connectivity = connectivity;
			this.options = options;
			this.takeoffTime = takeoffTime;

			this.Title = "Submit GAR";
			this.Width = 800;
			this.Height = 600;
		}

		public async override void OnAppearing () {
			base.OnAppearing ();

			this.Status = "Preparing GAR...";

			var gar = Gar.CreateGarJob (this.dataManager, this.journey, this.options, this.takeoffTime);

			// Fire off the job.
			ServerQueryFinishedEventArgs result;
			try {
				result = await gar.ExecuteAsync (this.connectivity, true);
			}
			catch (Exception ex) {
				ShowFinishedWithError (ex.Message);
				return;
			}

			// The server can report a failure through this header even when the request itself
			// completes, and its text is shown to the user.
			if (result.Headers ["X-PelroZo-Error"] != null) {
				ShowFinishedWithError (result.Headers ["X-PelroZo-Error"]);
				return;
			}

			ShowFinishedWithSuccess("");

			// The UTF-8 body is passed to new Uri, so it has to be an absolute address.
			string responseText = System.Text.Encoding.UTF8.GetString (result.DownloadedBytes);

			webView = new WebView2 {
				Dock = DockStyle.Fill,
			};

			// Attached before Source is set, so every navigation, including the first, passes
			// through the close check.
			webView.NavigationStarting += OnNavigationStarting;

			this.Controls.Add (webView);
			webView.BringToFront ();


			// CoreWebView2 is null until this completes, so the settings and Source can only be
			// set afterwards.
			await webView.EnsureCoreWebView2Async (Program.WebView2Environment);	// Init the WebView

			webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
			webView.CoreWebView2.Settings.IsStatusBarEnabled = false;

			webView.Source = new Uri (responseText);


		}
		void OnNavigationStarting (object sender, CoreWebView2NavigationStartingEventArgs e) {
			// Matches close.aspx anywhere in the address, ignoring case.
			if (e.Uri.IndexOf ("close.aspx", StringComparison.InvariantCultureIgnoreCase) != -1) {
				e.Cancel = true;
				this.DialogResult = DialogResult.Cancel;
			}
		}
	}
}
