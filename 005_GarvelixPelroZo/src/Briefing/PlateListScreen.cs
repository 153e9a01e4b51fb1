/*
 * Lists the plates for each airfield the download manager is tracking, grouped under the
 * airfield's name, with a document-browser entry at the top. The toolbar's right button opens an
 * airfield finder, and the chosen airfield is handed to the download manager; the left button
 * opens a tools popup. Tapping a plate shows it in the plate overlay when georeferencing data
 * exists, and otherwise copies the file and opens it in an external PDF viewer. While the screen
 * is visible it listens to change events from the download manager, file manager, filter options
 * and licensing, and rebuilds the whole list on each one. OnAppearing and OnDisappeared must stay
 * paired so those handlers are removed again.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Net;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Android.App;
using Java.IO;




namespace Garvelix.PelroZo.Briefing
{
	internal class PlateListScreen : SimpleTableViewController, ISlidingViewController
	{
		private readonly ApplicationEnvironment environment;
		private readonly PlateOverlay plateOverlay;
		private readonly TableViewButton buttonFindPlates;
		private readonly TableViewButton buttonTools;
		private readonly Aviation.DataManager dataManager;
		private readonly PlateDownloadManager plateDownloadManager;
		private readonly PlateFileManager plateFileManager;

		private readonly PlateFilteringOptions options;

		private readonly ConnectivityQueue connectivityQueue;
		
		/// <summary>
		/// Built once in the constructor and exposed through ISlidingViewController.Delegate; its
		/// Color3 also colours the toolbar.
		/// </summary>
		SlidingViewDelegate slidingDelegate;

		/// <summary>
		/// Kept so the next Find Plates click can detach this finder's WaypointSelected handler
		/// before replacing it.
		/// </summary>
		WaypointFinder waypointFinder;

		private PlateBrowser plateBrowser;
		PlateToolsScreen plateMoreScreen;

		
		/// <summary>
		/// The base class handles the row first; then, only for PlateItem rows, the plate's cached
		/// file is deleted through the file manager.
		/// </summary>
		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			base.OnDeleteClicked(item);
			PlateItem plateItem = item as PlateItem;
			if (plateItem != null)
			{
				plateFileManager.DeletePlateFile(plateItem.Plate);
			}
		}

		public PlateListScreen(ApplicationEnvironment environment, PlateOverlay plateOverlay, Aviation.DataManager dataManager, PlateDownloadManager plateDownloadManager, PlateFileManager plateFileManager, PlateFilteringOptions options, ConnectivityQueue connectivityQueue)
			: base(environment.Interface)
		{
			this.environment = environment;
			this.plateOverlay = plateOverlay;
			this.dataManager=dataManager;
			this.plateDownloadManager = plateDownloadManager;
			this.plateFileManager = plateFileManager;
			this.options = options;
			this.connectivityQueue = connectivityQueue;

			this.EmptyText = LanguageStrings.NoticeNoPlates;

			this.Title = LanguageStrings.WindowPlates;

			// Title has to be assigned before this line because its current value is passed in
			// here.
			slidingDelegate = SlidingViewDelegate.CreateOrange(this.Title, null);
			ToolBar.BackgroundColor = slidingDelegate.Color3;


			buttonFindPlates = new TableViewButton(LanguageStrings.ButtonFindPlates, OnFindPlatesButtonClicked);
			this.RightButton = buttonFindPlates;			
		
			buttonTools = new TableViewButton(LanguageStrings.ButtonTools, OnMoreButtonClicked);
			this.LeftButton = buttonTools;
		}

		/// <summary>
		/// Passed to every PlateItem as its launch callback. A null plate does nothing, a georef
		/// sends the plate to the overlay, and without a georef the file goes to LaunchPdf.
		/// </summary>
		public void LaunchPlate(CachedPlateFile cachedPlate, GeoReferencingInformation georef)
		{
			if (cachedPlate == null)
				return;

			if (georef != null)
			{
				plateOverlay.ShowVectorPlateUser(cachedPlate, georef, false);
				return;
			}

			LaunchPdf(environment.Interface, cachedPlate.Filename);
		}
		/// <summary>
		/// Copies the plate to one fixed file name in the external storage root, then starts an
		/// ActionView intent with a file Uri and the PDF MIME type. If the copy fails, the
		/// exception message is shown and no intent is started.
		/// </summary>
		public static void LaunchPdf(Activity activity, string filePath)
		{
			File tempfile = new File(Android.OS.Environment.ExternalStorageDirectory.Path, "PelroZoOutput.pdf");
			
			try
			{
				// Overwrite is set so that each launch replaces the copy left by the previous one.
				System.IO.File.Copy(filePath, tempfile.AbsolutePath, true);
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}

			Android.Net.Uri path = Android.Net.Uri.FromFile(tempfile);
			Intent pdfIntent = new Intent(Intent.ActionView);
			pdfIntent.SetDataAndType(path, "application/pdf");
			try
			{
				activity.StartActivity(pdfIntent);
			}

			catch (ActivityNotFoundException)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("There is no application installed on your device that can view PDF files. Please install a PDF viewer application and try again.");
			}
				
		}

		private void OnMoreButtonClicked(object sender, EventArgs e)
		{
			// A new tools screen is built on every click and anchored to the tools button.
			plateMoreScreen = new PlateToolsScreen(environment, false);
			UserInterfaceHelpers.LaunchInPopup(plateMoreScreen, this.buttonTools, true);
		}
		private void OnFindPlatesButtonClicked(object sender, EventArgs e)
		{
			// Detaching the earlier finder means it can no longer call OnWaypointSelected after it
			// has been replaced.
			if (waypointFinder != null)
			{
				waypointFinder.WaypointSelected -= OnWaypointSelected;
			}

			waypointFinder = new WaypointFinder(dataManager, null, WaypointFinderDismissType.Modal);
			waypointFinder.AirfieldMode = true;
			waypointFinder.Title = LanguageStrings.ButtonFindPlates;

			waypointFinder.WaypointSelected += this.OnWaypointSelected;

			waypointFinder.ShowDialog();
		}
		private void OnWaypointSelected(object sender, WaypointFinderEventArgs e)
		{
			// The selected position is resolved to a nearby waypoint; only an Aerodrome is added,
			// and any other result is ignored.
			Aerodrome airfield = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(e.Position) as Aerodrome;
			if (airfield != null)
			{
				plateDownloadManager.AddEntity(airfield);
			}
		}


		/// <summary>
		/// Works in two passes. The first keeps only airfields whose FindPlates result is non-null
		/// and non-empty, then sorts them by Name. The second builds one category per kept airfield
		/// from its sorted plates that pass filtering. The browser row appears only when at least
		/// one airfield was kept.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			List<Aerodrome> realAirfields = new List<Aerodrome>();

			foreach (Aerodrome airfield in plateDownloadManager.InterestedAirfields)
			{
				AirfieldPlateResults results = plateDownloadManager.FindPlates(airfield);
				if (results != null && results.Results.Count != 0)
				{
					realAirfields.Add(airfield);
				}
			}

			realAirfields.Sort(delegate(Aerodrome s1, Aerodrome s2) { return s1.Name.CompareTo(s2.Name); });

			if (realAirfields.Count != 0)
			{
				items = new List<TableViewItem>();
				items.Add(new TableViewItem(LanguageStrings.ButtonDocumentBrowser) { Image = PelroZoGraphicResources.DocumentBrowserImage });
				// The item just added is the last one in the list, so this wires its click.
				items[items.Count - 1].Clicked += this.OnDocumentBrowserClicked;
				categories.Add(new TableViewCategory(null, items));
			}

			foreach (Aerodrome airfield in realAirfields)
			{
				AirfieldPlateResults results = plateDownloadManager.FindPlates(airfield);


				items = new List<TableViewItem>();

				string airfieldName = airfield.Name;

				// With a Name of "North Field" and an Identifier of "NF1", the header becomes
				// "North Field (NF1)"; an empty identifier leaves just the name.
				if (airfield.Identifier.Length != 0)
				{
					airfieldName += " (" + airfield.Identifier + ")";
				}

				foreach (AirfieldPlate doc in PlateDownloadManager.SortAirfieldPlates(results.Results))
				{
					// Filtering depends on both the options and the device login.
					if (this.options.DocumentPassesFiltering(doc, environment.Licensing.DeviceLogin))
					{
						items.Add(new PlateItem(this.LaunchPlate, environment, doc, PlateGeorefButtonBehaviour.ShowWhenAvailable, true));
					}
				}

				// An airfield whose plates were all filtered out gets no category, but the browser
				// row stays.
				if (items.Count != 0)
				{
					categories.Add(new TableViewCategory(airfieldName, items));
				}

			}


			return new TableViewItemSource(categories);
		}

		public void LaunchPlateBrowser()
		{
			// A new browser is created each time, and its index screen is shown modally over the
			// main screen.
			this.plateBrowser = new PlateBrowser(this.environment);
			UserInterfaceHelpers.LaunchModally(this.plateBrowser.IndexScreen, this.environment.Interface.MainScreen, true);
		}
		private void OnDocumentBrowserClicked(object sender, EventArgs e)
		{
			LaunchPlateBrowser();
		}

		SlidingViewDelegate ISlidingViewController.Delegate
		{
			get { return slidingDelegate; }
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// All five events go to OnDependentItemChanged, which rebuilds the entire list through
			// Populate.
			plateDownloadManager.PlateAvailabilityChanged +=this.OnDependentItemChanged;
			plateDownloadManager.EntitiesChanged += this.OnDependentItemChanged;
			plateFileManager.DownloadedPlatesChanged += this.OnDependentItemChanged;
			options.OptionsChanged += this.OnDependentItemChanged;
			environment.Licensing.LicensesChanged += this.OnDependentItemChanged;
		}

		public override void OnDisappeared()
		{
			// Removes exactly the handlers added in OnAppearing. Without this, each later
			// appearance would add another Populate call per event.
			plateDownloadManager.PlateAvailabilityChanged -= this.OnDependentItemChanged;
			plateDownloadManager.EntitiesChanged -= this.OnDependentItemChanged;
			plateFileManager.DownloadedPlatesChanged -= this.OnDependentItemChanged;
			options.OptionsChanged -= this.OnDependentItemChanged;
			environment.Licensing.LicensesChanged -= this.OnDependentItemChanged;
		
			base.OnDisappeared();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.Populate();
		}

	}
}
