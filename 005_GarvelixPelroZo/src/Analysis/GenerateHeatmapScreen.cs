/*
 * Lists cached heatmaps and the date ranges for which a new one can be downloaded, based on the
 * user's cloud flight logs. When the screen appears, it lists the cloud logs once; if there are at
 * least the required number, each log's start time is parsed from its file name, and times and
 * files are sorted together. PopulateCore then shows the cached composites and the date ranges
 * that contain enough logs. Picking a range opens DownloadHeatmapScreen. LaunchHeatmap is shared
 * with that screen and pushes the heatmap view.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Linq;

namespace Garvelix.PelroZo.Analysis
{
	class GenerateHeatmapScreen : SimpleTableViewController
	{
		private const int REQUIREDFLIGHTLOGNUMBER = 50;

		private ApplicationEnvironment environment;
		private CloudStorageFile[] cloudFiles;
		private DateTime[] logStartTimes;

		public GenerateHeatmapScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
			Title = "Explore Heatmap";
		}

		public static string CachedHeatmapFolder
		{
			get
			{
				return Path.Combine(StorageServices.Instance.CachePath, "Heatmaps");
			}
		}

		public override async void OnAppearing()
		{
			base.OnAppearing();

			// The cloud listing happens only once per screen instance. With fewer logs than
			// required, cloudFiles stays null, the table stays empty and EmptyText explains why.
			if (cloudFiles == null)
			{
				Busy = true;
				CloudStorageListFilesJob job = new CloudStorageListFilesJob(CloudStorageRoot.User, string.Empty, "*.flightlog", false);
				try
				{
					var files = await job.ExecuteAsync(environment.InternetConnectivity);
					if (files.Length >= REQUIREDFLIGHTLOGNUMBER)
						await Task.Run(() => PopulateLogStartTimes(files));
					EmptyText = "You need at least " + REQUIREDFLIGHTLOGNUMBER.ToString() + " logs saved in your cloud before you can generate a heatmap.";
					Populate();
				}
				catch (Exception ex)
				{
					EmptyText = ex.Message;
				}
				finally
				{
					Busy = false;
				}
			}
		}

		private void PopulateLogStartTimes(CloudStorageFile[] cloudFiles)
		{
			DateTime[] times = new DateTime[cloudFiles.Length];
			for (int i = 0; i < times.Length; i++)
				times[i] = GetLogStartFromFilename(cloudFiles[i].Name);

			// Sorts the start times and reorders the file array in the same way, so index i still
			// pairs a file with its time. Names that cannot be parsed have DateTime.MinValue and
			// sort first.
			Array.Sort(times, cloudFiles);
			this.cloudFiles = cloudFiles;
			this.logStartTimes = times;
		}

		/// <summary>
		/// Occurs when the user clicked the delete button next to a cached heatmap.
		/// </summary>
		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			FileSystem.TryDeleteFile(((LogCompositeFile)item.Tag).File);
			Populate();
		}

		IEnumerable<LogCompositeFile> GetExistingHeatmapFiles()
		{
			var fileNames = new List<string>(FileSystem.GetFiles(CachedHeatmapFolder, "*.bin"));

			// Sort the files by modified date - so we're favouring the most recently defined files if there are multiple of exactly the same date range
			fileNames.Sort((s1, s2) => File.GetLastWriteTimeUtc(s2).CompareTo(File.GetLastWriteTimeUtc(s1)));

			var composites = new List<LogCompositeFile>();
			foreach (var fileName in fileNames)
			{
				try
				{
					var composite = LogCompositeFile.FromFile(fileName);
					composites.Add(composite);
				}
				catch
				{
					// A cached file that fails to parse is deleted rather than shown.
					FileSystem.TryDeleteFile(fileName);
				}
			}

			// The list is in newest-first order, so for each range the lowest index, which is the
			// newest file, is kept. Walking j downward keeps the indices still to be checked valid
			// after RemoveAt.
			for (int i = 0; i < composites.Count - 1; i++)
			{
				// Delete older composite heatmap files for restricted date periods that exactly match a more recently-modified file
				for (int j = composites.Count - 1; j > i; j--)
				{
					if (composites[j].FromDate == composites[i].FromDate && composites[j].ToDate == composites[i].ToDate)
					{
						FileSystem.TryDeleteFile(composites[j].File);
						composites.RemoveAt(j);
					}
				}
			}

			// At most ten cached composites are kept. For example, with 12 left, the two at
			// indices 10 and 11, the oldest, are deleted.
			while (composites.Count > 10)
			{
				FileSystem.TryDeleteFile(composites[10].File);
				composites.RemoveAt(10);
			}
			return composites;
		}

		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			// A null cloudFiles means the log list was not loaded or was too short, so no rows are
			// built.
			if (cloudFiles == null)
				return new TableViewItemSource(categories);

			var items = new List<TableViewItem>();

			foreach (var file in GetExistingHeatmapFiles())
			{
				var detail = new TableViewDetailItem(file.FriendlyPeriod, file.FlightCount.ToString("n0") + " flights")
				{
					Tag = file,
					Style = TableCellLayout.Value1,
					AllowDelete = true,
				};
				detail.Clicked += OnExistingHeatmapClicked;
				items.Add(detail);
			}

			if (items.Count > 0)
				categories.Add(new TableViewCategory("Existing Heatmaps", items));

			DateTime earliestDate = DateTime.MaxValue;
			// Unparseable times are MinValue and are skipped, so the earliest real start time is
			// found.
			foreach (var time in logStartTimes)
			{
				if (time > DateTime.MinValue && time < earliestDate)
					earliestDate = time;
			}

			items = new List<TableViewItem>();

			// "All My Flights" runs from the first day of the earliest log's month to the first
			// day of the month after the current UTC month. AddDateRangeIfPossible leaves out
			// ranges with too few logs, so either row may be missing.
			AddDateRangeIfPossible(items, new DateTime(earliestDate.Year, earliestDate.Month, 1), new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(1), "All My Flights"); 
			AddDateRangeIfPossible(items, DateTime.UtcNow.Date.AddYears(-1), DateTime.UtcNow.Date, "Past Year");

			items.Add(new TableViewItem("Custom Period")
			{
				Accessory = TableCellAccessory.RightArrow,
			});
			items[items.Count - 1].Clicked += OnCustomPeriodClicked;

			categories.Add(new TableViewCategory("Download New Heatmap", items));
			return new TableViewItemSource(categories);
		}

		private void OnCustomPeriodClicked(object sender, EventArgs e)
		{
			var items = new List<TableViewItem>();
			DateTime lastTime = DateTime.MinValue;
			// logStartTimes is sorted ascending, so checking only the previous month is enough to
			// give one row per distinct month.
			foreach (var time in logStartTimes)
			{
				if (time == DateTime.MinValue)
					continue;
				if (time.Year == lastTime.Year && time.Month == lastTime.Month)
					continue;
				lastTime = new DateTime(time.Year, time.Month, 1);
				var item = new TableViewItem(lastTime.ToString("MMMM yyyy"))
				{
					Tag = lastTime,
					Accessory = TableCellAccessory.RightArrow,
				};
				item.Clicked += OnStartMonthSelected;
				items.Add(item);
			}
			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(items)
			{
				Title = "Choose Start Month",
			});
		}

		private void OnStartMonthSelected(object sender, EventArgs e)
		{
			var monthStart = (DateTime)((TableViewItem)sender).Tag;
			var items = new List<TableViewItem>();
			DateTime lastTime = DateTime.MinValue;
			// Offers one end month for each distinct month from the chosen start onward. Each
			// range runs from the start month to the first day of the month after the end month,
			// and is kept only if it holds enough logs.
			foreach (var time in logStartTimes)
			{
				if (time == DateTime.MinValue)
					continue;
				if (time.Year == lastTime.Year && time.Month == lastTime.Month)
					continue;
				if (time < monthStart)
					continue;
				lastTime = new DateTime(time.Year, time.Month, 1);
				AddDateRangeIfPossible(items, monthStart, lastTime.AddMonths(1), lastTime.ToString("MMMM yyyy"));
			}
			// An empty list means that no end month gives enough logs.
			if (items.Count == 0)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("There are not enough logs saved to display a heatmap.");
				return;
			}
			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(items)
			{
				Title = monthStart.ToString("MMMM yyyy") + " to...",
			});
		}

		public static void LaunchHeatmap(ApplicationEnvironment environment, LogCompositeFile logComposite)
		{
			var heatmapScreen = new HeatmapScreen(environment, logComposite);
			(environment.Interface.MainScreen.Parent as NavigationController).Push(heatmapScreen);
		}

		private void OnExistingHeatmapClicked(object sender, EventArgs e)
		{
			var composite = (LogCompositeFile)((TableViewItem)sender).Tag;
			UserInterfaceHelpers.DismissPopovers();
			LaunchHeatmap(environment, composite);
		}

		/// <summary>
		/// Counts the logs whose parsed start lies in the half-open range [from, to). The row is
		/// added and returned only if the count reaches REQUIREDFLIGHTLOGNUMBER; otherwise the
		/// method returns null and items is unchanged.
		/// </summary>
		private DateRangeTableItem AddDateRangeIfPossible(List<TableViewItem> items, DateTime from, DateTime to, string text)
		{
			int count = 0;
			for (int i = 0; i < cloudFiles.Length; i++)
			{
				var time = logStartTimes[i];
				if (time == DateTime.MinValue)
					continue;
				if (time < from || time >= to)
					continue;
				count++;
			}
			if (count < REQUIREDFLIGHTLOGNUMBER)
				return null;
			var item = new DateRangeTableItem(from, to, text, count);
			item.Clicked += OnDateRangeItemClicked;
			items.Add(item);
			return item;
		}

		private static DateTime GetLogStartFromFilename(string filename)
		{
			string suffix;
			if (SavedFlightLog.DoesFiletitleHaveDateSuffix(Path.GetFileNameWithoutExtension(filename), out suffix))
			{
				DateTime date;
				// The date suffix must match yyyyMMddHHmm exactly and is treated as UTC. Any other
				// name yields MinValue, which callers skip.
				if (DateTime.TryParseExact(suffix, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
				{
					date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
					return date;
				}
			}
			return DateTime.MinValue;
		}

		private void OnDateRangeItemClicked(object sender, EventArgs e)
		{
			var range = (DateRangeTableItem)sender;
			UserInterfaceHelpers.PushOnStack(new DownloadHeatmapScreen(environment, range.From, range.To));
		}
	}
}
