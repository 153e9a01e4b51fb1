/*
 * Builds the route menu for the planning screen as a grouped table of items, each wired to a
 * handler that acts on the shared environment or on the planning screen. PopulateCore picks which
 * items appear from the current state: whether the selected journey has legs, whether a local
 * flight centre is known, whether the GPS device is open, how many journeys the trip holds,
 * whether undo is possible, and the Android API level. Most handlers dismiss popovers first, then
 * call document management or the trip, or push or launch another screen. Opening and saving go
 * through hybrid file screens, which call back into OpenFile and SaveFile to pass the chosen path
 * to document management.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using SkyDemonGraphicResources = Garvelix.PelroZo.PelroZoGraphicResources;

namespace Garvelix.PelroZo.Planning
{
	class RouteMenu : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		private PlanningScreen mainScreen;

		/// <summary>
		/// Static, so the edit screen created by ShowEditRoute is shared across all instances of
		/// this menu rather than held per instance.
		/// </summary>
		private static NewRouteAToBScreen newRouteScreen;

		public RouteMenu(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			this.environment = environment;
			this.mainScreen = mainScreen;
			this.Title = LanguageStrings.HeadingRoute;
		}

		/// <summary>
		/// Adds categories in a fixed order: create, route, share, files, and optionally undo. The
		/// first, third and fourth groups are always added. The third can be empty, for example
		/// below API level 19 with a journey that has no legs.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			List<TableViewItem> items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.ButtonStartAgain) { Image = SkyDemonGraphicResources.NewImage });
			// Each handler is attached to items[items.Count - 1], the item just added, so every
			// Add must come before its Clicked subscription.
			items[items.Count - 1].Clicked += (sender, e) => this.ClearAll();

			items.Add(new TableViewItem(LanguageStrings.ButtonCreateRoute) { Image = SkyDemonGraphicResources.CreateImage });
			items[items.Count - 1].Clicked += (sender, e) => this.ShowNewRoute();

			// The leg count is checked first, so with && the exporter is only asked about journeys
			// that have at least one leg.
			if (this.environment.Trip.SelectedJourney.Legs.Count != 0 && FlightPlanExporter.CanRouteBeEditedViaTokens(this.environment.Trip.SelectedJourney, this.environment.DataManager))
			{
				items.Add(new TableViewItem(LanguageStrings.ButtonEditRoute) { Image = SkyDemonGraphicResources.EditDocumentImage });
				items[items.Count - 1].Clicked += (sender, e) => this.ShowEditRoute();
			}

			categories.Add(new TableViewCategory(null, items));

			// The group appears when there are legs or a known local flight centre. Example: with
			// no legs but a known centre, it holds only Flight details, plus Trip overview when
			// the trip has more than one journey and GPS is closed.
			if (this.environment.Trip.SelectedJourney.Legs.Count != 0 || this.environment.PlanningServices.LocalFlightCentre != EarthPosition.Unknown)
			{
				items = new List<TableViewItem>();

				if (this.environment.Trip.SelectedJourney.Legs.Count != 0)
				{
					items.Add(new TableViewItem(LanguageStrings.ButtonReverse) { Image = SkyDemonGraphicResources.ReverseImage });
					items[items.Count - 1].Clicked += (sender, e) => this.Reverse();
				}

				items.Add(new TableViewItem(LanguageStrings.WindowFlightDetails) { Accessory = TableCellAccessory.RightArrow, Image = SkyDemonGraphicResources.FlightDetailsImage });
				items[items.Count - 1].Clicked += this.OnFlightDetailsClicked;

				// Trip overview needs more than one journey and is hidden while the GPS device is
				// open.
				if (this.environment.Trip.Journeys.Count > 1 && !this.environment.InFlightServices.GpsServices.IsDeviceOpen)
				{
					items.Add(new TableViewItem(LanguageStrings.WindowTripOverview) { Image = null });
					items[items.Count - 1].Clicked += this.OnTripOverviewClicked;
				}

				categories.Add(new TableViewCategory(null, items));
			}

			items = new List<TableViewItem>();

			// The briefing pack item needs API level 19 or higher and is also hidden while the GPS
			// device is open.
			if ((int) Android.OS.Build.VERSION.SdkInt >= 19)
			{
				if (!this.environment.InFlightServices.GpsServices.IsDeviceOpen)
				{
					items.Add(new TableViewItem(LanguageStrings.ButtonCreateBriefingPack) { Image = SkyDemonGraphicResources.BriefingPackImage, Accessory = TableCellAccessory.RightArrow });
					items[items.Count - 1].Clicked += (sender, e) => this.CreateBriefingPack();
				}
			}

			if (this.environment.Trip.SelectedJourney.Legs.Count != 0)
			{
				items.Add(new TableViewItem(LanguageStrings.ButtonShare) { Image = SkyDemonGraphicResources.SendRouteByEmailImage });
				items[items.Count - 1].Clicked += (sender, e) => this.SendRouteByEmail();

				// Offered only when the package named here is installed. Its label is a fixed
				// literal, not a language string.
				if (AirfieldScreen.IsPackageInstalled("com.digcy.pilot", this.Context.PackageManager))
				{
					items.Add(new TableViewItem("Send to Garmin Pilot") { Image = SkyDemonGraphicResources.SendRouteByEmailImage });
					items[items.Count - 1].Clicked += (sender, e) => this.SendRouteToGarminPilot();
				}

				items.Add(new TableViewItem(LanguageStrings.ButtonFileFlightplan) { Image = SkyDemonGraphicResources.FlightplanImage });
				items[items.Count - 1].Clicked += this.OnFileFlightplanClicked;
			}

			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.ButtonOpen) { Image = SkyDemonGraphicResources.OpenImage, Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += (sender, e) => this.ShowOpenRoute();

			if (this.environment.Trip.SelectedJourney.Legs.Count != 0)
			{
				// Plain Save appears only when document management can save without further input.
				// Save As is offered whenever the journey has legs.
				if (this.environment.DocumentManagement.CanSaveWithoutParameters())
				{
					items.Add(new TableViewItem(LanguageStrings.ButtonSave) { Image = SkyDemonGraphicResources.SaveImage });
					items[items.Count - 1].Clicked += (sender, e) => this.Save();
				}

				items.Add(new TableViewItem(SettingsScreen.TrimColon(LanguageStrings.MenuSaveAsEllipsis)) { Image = SkyDemonGraphicResources.SaveAsImage, Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += (sender, e) => this.SaveAs();
			}

			categories.Add(new TableViewCategory(null, items));

			// The undo group exists only while the GPS device is open and the undo manager has
			// something to undo.
			if (this.environment.InFlightServices.GpsServices.IsDeviceOpen && this.environment.UndoManager.CanUndo())
			{
				items = new List<TableViewItem>();

				items.Add(new TableViewItem(LanguageStrings.ButtonUndo));
				items[items.Count - 1].Clicked += (sender, e) => this.Undo();

				categories.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// Builds a URL from the selected journey and records feature use. Opening the URL hands
		/// the route to the installed app.
		/// </summary>
		private void SendRouteToGarminPilot()
		{
			var url = GarminPilot.GetGarminPilotUrl(this.environment.Trip.SelectedJourney, this.environment.DataManager);
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.SentRouteToGarminPilot);
			UserInterfaceServices.Instance.OpenUrl(url);			
		}

		private void Undo()
		{
			UserInterfaceHelpers.DismissPopovers();
			this.environment.UndoManager.Undo();
		}

		private void OnFileFlightplanClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			this.mainScreen.LaunchFileFlightplan();
		}

		private void OnTripOverviewClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			UserInterfaceHelpers.PushOnStack(new TripOverviewScreen(this.environment));
		}

		/// <summary>
		/// Unlike the neighbouring handlers, this pushes the flight details screen without
		/// dismissing popovers first.
		/// </summary>
		private void OnFlightDetailsClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.PushOnStack(new FlightConfigScreen(this.environment, this.mainScreen));
		}

		/// <summary>
		/// Returns true when the journey has legs. With no legs, it returns true only if allowLocal
		/// is set and a local flight centre is known. Example: no legs, allowLocal true, centre
		/// Unknown gives a warning and false.
		/// </summary>
		private bool EnsureRoute(bool allowLocal)
		{
			if (this.environment.Trip.SelectedJourney.Legs.Count == 0)
			{
				if (!allowLocal || this.environment.PlanningServices.LocalFlightCentre == EarthPosition.Unknown)
				{
					UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeRouteNeeded);
					return false;
				}
			}

			return true;
		}

		private void CreateBriefingPack()
		{
			// If there's no route and we don't have a local flight centre we just earn a warning.
			if (!this.EnsureRoute(true))
			{
				return;
			}

			// Reached either with a route or with no legs but a known local flight centre.
			UserInterfaceHelpers.PushOnStack(new BriefingPackScreen(this.environment));
		}

		private void SendRouteByEmail()
		{
			UserInterfaceHelpers.DismissPopovers();

			// If the storage permission test fails, the share is abandoned without building the
			// intent.
			if (!StorageServices.TestExternalStoragePermission(this.environment.Interface))
			{
				return;
			}

			// ActionSendMultiple is used because several files are attached through one
			// ExtraStream list.
			var intent = new Intent(Intent.ActionSendMultiple);
			intent.SetType("application/skydemonflightplan");
			intent.PutExtra(Intent.ExtraSubject, this.environment.Trip.SelectedJourney.ToString(this.environment.DataManager.WaypointManager));
			intent.PutExtra(Intent.ExtraText, string.Format(LanguageStrings.HelpSendRouteByEmail, ApplicationEnvironment.ProductName));

			List<IParcelable> attachments = new List<IParcelable>();

			// Each EmailUtilities call appends its attachments to the same list, so the final list
			// holds every format in the order called.
			EmailUtilities.AttachNativeRouteToEmail(this.environment, attachments);

			// Also send GPX.
			EmailUtilities.AttachGpxRouteToEmail(this.environment, attachments);

			// and KML.
			EmailUtilities.AttachKmlRouteToEmail(this.environment, attachments);

			// and FPL.
			EmailUtilities.AttachFplRouteToEmail(this.environment, attachments);

			// and GFP.
			EmailUtilities.AttachGfpRouteToEmail(this.environment, attachments);

			// PLOGs.
			EmailUtilities.AttachHtmlPlogToEmail(this.environment, attachments);
			EmailUtilities.AttachCsvPlogToEmail(this.environment, attachments);

			// Briefing items.
			EmailUtilities.AttachBriefingsToEmail(this.environment, attachments);

			// The list is put on the intent only after all helpers have added to it.
			intent.PutParcelableArrayListExtra(Intent.ExtraStream, attachments);

			// The chooser lets the user pick the app that receives the route and attachments.
			this.environment.Interface.StartActivity(Intent.CreateChooser(intent, LanguageStrings.ButtonSendByEmail));
		}

		/// <summary>
		/// Resets the document, records the feature use, then closes the flight log on the planning
		/// screen.
		/// </summary>
		private void ClearAll()
		{
			UserInterfaceHelpers.DismissPopovers();
			this.environment.DocumentManagement.StartAgain();
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.StartAgain);
			this.mainScreen.CloseFlightLog();
		}

		private void Reverse()
		{
			UserInterfaceHelpers.DismissPopovers();
			this.environment.Trip.Reverse();
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ReversedRoute);
			// Clearing the filename unties the reversed route from the file it was loaded from.
			this.environment.DocumentManagement.ClearFilename();
		}

		private void Save()
		{
			UserInterfaceHelpers.DismissPopovers();

			// Save without asking for a name, if we have one.
			this.environment.DocumentManagement.SaveAsShell(this.environment.DocumentManagement.Filename);
		}

		/// <summary>
		/// Offers the two route formats, starts with the default filename, and enables the cloud
		/// option from the AutoSaveToCloud setting. The chosen name is passed back through
		/// SaveFile.
		/// </summary>
		private void SaveAs()
		{
			var formats = new string[]
			{
				".flightplan",
				".gpx"
			};

			var cloudConnected = this.environment.Options.PlanningOptions.AutoSaveToCloud;

			UserInterfaceHelpers.PushOnStack(
				new HybridSaveScreen(
					this.environment.ConnectivityQueue,
					StorageServices.Instance.RoutesPath,
					this.environment.DocumentManagement.GetDefaultFilenameForSaving(),
					SkyDemonGraphicResources.FlightPlanFileImage,
					formats,
					this.SaveFile,
					cloudConnected));
		}

		private bool SaveFile(string filename)
		{
			this.environment.DocumentManagement.SaveAsShell(filename);
			// Returns true unconditionally once SaveAsShell returns.
			return true;
		}

		/// <summary>
		/// The dialog uses the last sorting preference. Populate runs right after ShowDialog
		/// returns and rebuilds the items from the state at that moment.
		/// </summary>
		private void ShowOpenRoute()
		{
			var formats = new string[]
			{
				".flightplan",
				".gpx"
			};

			(
				new HybridOpenScreen(
					this.environment.InternetConnectivity,
					StorageServices.Instance.RoutesPath,
					SkyDemonGraphicResources.FlightPlanFileImage,
					formats,
					this.OpenFile)
				{
					SortByLastModified = this.environment.Options.LastDisplayOptions.PreferLastModifiedSorting
				}).ShowDialog();
			this.Populate();
		}

		private void OpenFile(object sender, Stream stream, string filename)
		{
			// The sender is assumed to be the HybridOpenScreen that raised the callback; its sort
			// choice is stored below.
			HybridOpenScreen dest = (HybridOpenScreen) sender;

			if (!Path.IsPathRooted(filename))
			{
				// Relative names are resolved against DocumentsPath, not RoutesPath. Example:
				// "a.gpx" becomes DocumentsPath combined with "a.gpx".
				filename = Path.Combine(StorageServices.Instance.DocumentsPath, filename);
			}

			this.environment.DocumentManagement.OpenRoute(filename, stream);
			// Persists the sort order the user last chose, which the next ShowOpenRoute reads
			// back.
			this.environment.Options.LastDisplayOptions.PreferLastModifiedSorting = dest.SortByLastModified;
		}

		/// <summary>
		/// Requires at least one leg, since it reads the last leg's finish. The menu offers this
		/// item only when legs exist.
		/// </summary>
		private void ShowEditRoute()
		{
			UserInterfaceHelpers.DismissPopovers();

			Journey currentJourney = this.environment.Trip.SelectedJourney;
			// Each end is matched to the nearest waypoint of the same type within 0.1 of the
			// stored position.
			Waypoint takeoff = this.environment.DataManager.WaypointManager.FindNearest(currentJourney.Start.Position, 0.1, currentJourney.Start.WaypointType);
			Waypoint finish = this.environment.DataManager.WaypointManager.FindNearest(currentJourney.FinishPosition, 0.1, currentJourney.Legs[currentJourney.Legs.Count - 1].Finish.WaypointType);

			if (takeoff == null || finish == null)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("Your takeoff and landing waypoints could not be found.");
				return;
			}

			// With no alternate, EarthPosition.Unknown is passed in its place.
			EarthPosition alternate = currentJourney.Alternate != null ? currentJourney.Alternate.Finish.Position : EarthPosition.Unknown;
			string routing = FlightPlanExporter.GetRouting(currentJourney, this.environment.DataManager, false, false);

			// Launches the route screen in edit mode, filled with the existing takeoff, finish,
			// alternate, aircraft and exported routing.
			newRouteScreen = new NewRouteAToBScreen(this.environment, takeoff, finish, alternate, this.environment.Trip.Aircraft, routing, true);
			UserInterfaceHelpers.LaunchModally(newRouteScreen, this.mainScreen, true);
		}

		private void ShowNewRoute()
		{
			UserInterfaceHelpers.DismissPopovers();
			// Starting a new route goes through the planning screen's CreateRoute feature rather
			// than opening a screen from here.
			this.mainScreen.LaunchFeature(MajorFeature.CreateRoute, null);
		}
	}
}
