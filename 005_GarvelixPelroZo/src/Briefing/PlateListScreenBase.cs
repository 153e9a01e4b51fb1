/*
 * Lists plates and files in a table with a search box as the header. The refresh events are
 * subscribed in OnAppearing and unsubscribed in OnDisappeared, and each of them rebuilds the table
 * through Populate. Subclasses store the full plate and file arrays with SetDocumentList and
 * SetFileList. LaunchPlate and LaunchFile hand those arrays to the parent browser along with the
 * chosen item. The search helpers decide which rows match the trimmed search text. While a bulk
 * download runs, refreshes from downloaded-plate changes are held back until the download screen
 * disappears.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Color = Android.Graphics.Color;
using Point = Android.Graphics.Point;

namespace Garvelix.PelroZo.Briefing
{
	internal abstract class PlateListScreenBase : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		private PlateBrowser parent;
		EditText searchBar;
		/// <summary>
		/// The whole plate set passed to the parent on launch, not only the chosen plate; it stays
		/// null until SetDocumentList is called.
		/// </summary>
		AirfieldPlate[] allDocuments;
		string[] allFiles;

		/// <summary>
		/// While true, DownloadedPlatesChanged events do not repopulate, so a bulk download does
		/// not rebuild the table once per finished plate.
		/// </summary>
		bool ignoreDownloadedPlatesChanged;

		protected PlateListScreenBase(ApplicationEnvironment environment, PlateBrowser parent)
		{
			this.environment = environment;
			this.parent = parent;
			LayoutInflater inflater = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
			searchBar = (EditText)inflater.Inflate(Resource.Layout.ICurrentLocationHeader, null);
			searchBar.InputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;
			searchBar.SetTextColor(Color.Black);
			searchBar.Hint = "Search";
			this.HeaderView = searchBar;

			this.ToolBar.BackgroundColor = SlidingViewDelegate.CreateOrange(string.Empty, string.Empty).Color3;
		}

		protected void NotifyBulkDownloadStarting(PlateDownloadAllScreen screen)
		{
			ignoreDownloadedPlatesChanged = true;
			// Each call adds another handler to the given screen, and that handler clears the flag
			// and runs one Populate to catch up on the changes skipped during the download.
			screen.Disappeared += (o, e) =>
			{
				ignoreDownloadedPlatesChanged = false;
				Populate();
			};
		}

		/// <summary>
		/// For an airfield named "Field" whose ICAO entity has the identifier "ABCD", this returns
		/// "Field (ABCD)"; without an ICAO entity it returns only the name.
		/// </summary>
		public static string GetAirfieldName(Aerodrome airfield)
		{
			string name = airfield.Name;
			if (airfield.IcaoEntity != null)
			{
				name = name + " (" + airfield.IcaoEntity.Identifier + ")";
			}
			return name;
		}

		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			// The base handling runs first; the plate file is deleted only when the row is a
			// PlateItem, and other rows get only the base behaviour.
			base.OnDeleteClicked(item);
			PlateItem plateItem = item as PlateItem;
			if (plateItem != null)
			{
				this.environment.PlateFileManager.DeletePlateFile(plateItem.Plate);
			}
		}

		public override void OnAppeared()
		{
			base.OnAppeared();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// These subscriptions must stay paired with the removals in OnDisappeared, or a screen
			// that appears twice would repopulate twice per event.
			this.environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged += this.OnPlateAvailabilityChanged;
			this.environment.PlateFileManager.DownloadedPlatesChanged += this.OnDownloadedPlatesChanged;
			searchBar.TextChanged += OnSearchTextChanged;
		}

		public override void OnDisappeared()
		{
			base.OnDisappeared();
			this.environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged -= this.OnPlateAvailabilityChanged;
			this.environment.PlateFileManager.DownloadedPlatesChanged -= this.OnDownloadedPlatesChanged;
			searchBar.TextChanged -= OnSearchTextChanged;
		}

		public string SearchText
		{
			get
			{
				// Returns the text trimmed, so "  abc " gives "abc"; a missing bar or missing text
				// gives the empty string, which matches everything.
				if (searchBar != null && searchBar.Text != null)
				{
					return searchBar.Text.Trim();
				}
				return string.Empty;
			}
			set
			{
				if (searchBar != null)
				{
					searchBar.Text = value;
				}
			}
		}

		void OnSearchTextChanged(object sender, EventArgs e)
		{
			// Every keystroke repopulates at once; there is no delay here.
			Populate();
		}

		private void OnPlateAvailabilityChanged(object sender, EventArgs e)
		{
			this.OnPlateAvailabilityChanged();
		}

		protected virtual void OnPlateAvailabilityChanged()
		{
			Populate();
		}

		private void OnDownloadedPlatesChanged(object sender, EventArgs e)
		{
			if (!ignoreDownloadedPlatesChanged)
			{
				Populate();
			}
		}

		protected void LaunchPlate(CachedPlateFile cachedPlate, GeoReferencingInformation georef)
		{
			this.parent.LaunchPlate(this, null, allDocuments, cachedPlate.Plate);
		}

		protected void LaunchFile(string file)
		{
			this.parent.LaunchFile(this, null, allFiles, file);
		}

		protected void SetDocumentList(AirfieldPlate[] documents)
		{
			allDocuments = documents;
		}

		protected void SetFileList(string[] files)
		{
			allFiles = files;
		}

		/// <summary>
		/// Matches a case-insensitive substring, so "app" matches "Approach.pdf"; an empty search
		/// matches every file.
		/// </summary>
		protected bool FileMatchesSearchCriteria(string file)
		{
			string searchText = SearchText;
			if (searchText.Length == 0)
			{
				return true;
			}
			return (file.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1);
		}

		protected bool PlateMatchesSearchCriteria(Aerodrome airfield, AirfieldPlate plate)
		{
			string searchText = SearchText;
			if (searchText.Length == 0)
			{
				return true;
			}
			// Airfield and plate names match on any case-insensitive substring, but identifiers
			// must equal the whole search text: "AB" matches the identifier "ABCD" only if "AB"
			// also appears in a name.
			if (airfield != null)
			{
				if (airfield.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					return true;
				}
				if (airfield.IcaoEntity != null)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Compare(airfield.IcaoEntity.Identifier, searchText) == 0)
					{
						return true;
					}
				}
				// An empty local identifier is skipped, so it can never be compared with the
				// search text.
				if (airfield.LocalIdentifier.Length > 0)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Compare(airfield.LocalIdentifier, searchText) == 0)
					{
						return true;
					}
				}
			}
			if (plate != null)
			{
				if (plate.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					return true;
				}
			}
			return false;
		}
	}
}
