using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Setup
{
	/// <summary>
	/// Lists the countries whose charts the server offers, one row each, ticked when their charts
	/// are installed or were asked for, and downloads the charts and terrain of the ticked
	/// countries into the charts folder through DataSetup. Done is raised once a download has
	/// finished and the screen has closed; Cancel closes it without raising Done. What the login
	/// may download is for the server to decide, as it answers each download.
	/// </summary>
	internal class ChartSelectionScreen : SimpleTableViewController
	{
		ApplicationEnvironment environment;
		InternetConnectivity connectivity;
		HashSet<int> selectedCountries;
		AvailableData availableData;
		DataSetup dataSetup;
		TableViewButton downloadButton;

		public event EventHandler Done;

		/// <summary>
		/// For the first start, before the environment exists; preselectCharts holds the country
		/// ids to tick besides the installed ones, or is null.
		/// </summary>
		public ChartSelectionScreen(Context context, HashSet<int> preselectCharts, InternetConnectivity connectivity, PelroZoLicenseContainer licenses)
			: base(context)
		{
			this.connectivity = connectivity;
			this.selectedCountries = new HashSet<int>(ChartFile.GetOnlyLatestCharts(StorageServices.Instance.ChartsPath).Select(chart => chart.Country));
			if (preselectCharts != null)
				this.selectedCountries.UnionWith(preselectCharts);

			Title = "Charts";
			EmptyText = LanguageStrings.StatusPleaseWait;
			downloadButton = new TableViewButton("Download", OnDownloadClicked) { Enabled = false };
			RightButton = downloadButton;
			LeftButton = new TableViewButton(LanguageStrings.ButtonCancel, OnCancelClicked);
		}

		/// <summary>
		/// From the running program: the charts the data manager loads are reloaded once the
		/// download has finished.
		/// </summary>
		public ChartSelectionScreen(ApplicationEnvironment environment, InternetConnectivity connectivity, HashSet<int> preselectCharts)
			: this(UserInterfaceHelpers.CurrentActivity, preselectCharts, connectivity, environment.Licensing.Licenses)
		{
			this.environment = environment;
		}

		protected virtual void OnDone(EventArgs e)
		{
			if (Done != null)
				Done(this, e);
		}

		/// <summary>
		/// The server's list is fetched the first time the screen shows.
		/// </summary>
		public override async void OnAppearing()
		{
			base.OnAppearing();
			if (availableData != null)
				return;

			Busy = true;
			try
			{
				availableData = await AvailableData.GetFromServer(connectivity);
			}
			catch (Exception ex)
			{
				EmptyText = ex.Message;
				return;
			}
			finally
			{
				Busy = false;
			}
			downloadButton.Enabled = true;
			Populate();
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewItem> items = new List<TableViewItem>();
			if (availableData != null)
			{
				foreach (AvailableCountry country in availableData.AvailableCountries)
				{
					TableViewItem item = new TableViewItem(country.Name)
					{
						Tag = country,
						Accessory = selectedCountries.Contains(country.ID) ? TableCellAccessory.Checkmark : TableCellAccessory.None
					};
					item.Clicked += OnCountryClicked;
					items.Add(item);
				}
			}
			return new TableViewItemSource(new List<TableViewCategory> { new TableViewCategory(null, items) });
		}

		void OnCountryClicked(object sender, EventArgs e)
		{
			TableViewItem item = (TableViewItem)sender;
			AvailableCountry country = (AvailableCountry)item.Tag;
			if (!selectedCountries.Remove(country.ID))
				selectedCountries.Add(country.ID);
			item.Accessory = selectedCountries.Contains(country.ID) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
		}

		async void OnDownloadClicked(object sender, EventArgs e)
		{
			List<AvailableCountry> countries = availableData.AvailableCountries.Where(country => selectedCountries.Contains(country.ID)).ToList();
			if (countries.Count == 0)
			{
				UserInterfaceServices.Instance.ShowWarningMessage("Select the countries whose charts you need.");
				return;
			}

			downloadButton.Enabled = false;
			Busy = true;
			dataSetup = new DataSetup(connectivity, StorageServices.Instance.ChartsPath, false);
			dataSetup.DownloadProgress += OnDownloadProgress;
			if (environment != null)
				dataSetup.TerrainDownloaded += OnTerrainDownloaded;
			try
			{
				await dataSetup.StartChartDownload(availableData, countries, countries.SelectMany(country => country.Charts));
			}
			catch (Exception ex)
			{
				// Cancel throws here too; the screen has gone by then.
				if (dataSetup != null)
				{
					Busy = false;
					Title = "Charts";
					downloadButton.Enabled = true;
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				}
				return;
			}
			finally
			{
				if (dataSetup != null)
					dataSetup.DownloadProgress -= OnDownloadProgress;
			}

			dataSetup = null;
			if (environment != null)
				environment.DataManager.NotifyChartFilesChanged();
			UserInterfaceHelpers.CloseModal();
			OnDone(EventArgs.Empty);
		}

		/// <summary>
		/// As the terrain downloader hands on a tile: the low-resolution terrain cached for its degree
		/// square is erased and the terrain provider told, so the map shades it without a restart.
		/// </summary>
		void OnTerrainDownloaded(object sender, TerrainTileEventArgs e)
		{
			int lon, lat;
			if (Srtm3Dem.ParseFilename(e.Filename, out lon, out lat))
				environment.TerrainTileDiskCache.DeleteCachedTiles(SphereRegion.FromSpan(lon, 1, lat, lat + 1));
			environment.DataManager.TerrainElevation.NotifyTerrainDataAvailabilityChanged();
		}

		void OnDownloadProgress(object sender, DownloadProgressEventArgs e)
		{
			// For example "Downloading France Chart 45%".
			int percent = e.BytesToReceive > 0 ? (int)(100L * e.BytesReceived / e.BytesToReceive) : 0;
			Title = e.Text + " " + percent.ToString(CultureInfo.InvariantCulture) + "%";
		}

		void OnCancelClicked(object sender, EventArgs e)
		{
			if (dataSetup != null)
			{
				DataSetup running = dataSetup;
				dataSetup = null;
				running.Cancel();
			}
			UserInterfaceHelpers.CloseModal();
		}
	}
}
