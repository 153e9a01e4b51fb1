/*
 * Keeps the set of loaded charts in step with the newest chart files on disk plus a packaged
 * world.skydata file. PerformChartLoad asks FindNextChartLoadingOperation for one unload and/or
 * one load at a time and applies them until neither is left. LoadChart registers each embedded
 * data package with the DataManager and records it so UnloadChart can unregister it later.
 * Embedded .SKG files also get scenery metadata: a clipping region and scale limits taken from the
 * file name or, for the region, from the file contents. The shared loadedCharts list is locked
 * where it is copied, added to or removed from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	public class ChartLoader
	{
		private DataManager dataManager;
		private string chartsPath;
		/// <summary>
		/// This list holds only charts that loaded without an exception.
		/// FindNextChartLoadingOperation compares it with the charts on disk.
		/// </summary>
		private List<LoadedChartFile> loadedCharts;

		public ChartLoader(DataManager dataManager, string chartsPath)
		{
			this.dataManager = dataManager;
			this.chartsPath = chartsPath;
			this.loadedCharts = new List<LoadedChartFile>();
		}

		public string ChartsPath
		{
			get { return chartsPath; }
		}

		public IEnumerable<LoadedChartFile> GetLoadedCharts()
		{
			lock (loadedCharts)
			{
				// Returns a copy taken under the lock, so callers can iterate over it while loads
				// or unloads change the list.
				return loadedCharts.ToArray();
			}
		}

		/// <returns>True if it did something.</returns>
		public bool PerformChartLoad(ChartLoadingEnvironment loadingEnvironment)
		{
			// The candidates are the latest charts under ChartsPath plus the packaged backup. An
			// unreadable backup is skipped without notice, and a missing one throws only when a
			// debugger is attached.
			var availableChartFiles = new List<ChartFile>(ChartFile.GetOnlyLatestCharts(this.ChartsPath));

			var backupDataFile = Path.Combine(dataManager.PackagedResourcesPath, "world.skydata");
			if (File.Exists(backupDataFile))
			{
				try
				{
					using var stream = File.OpenRead(backupDataFile);
					var backup = ChartFile.FromFile(backupDataFile, stream);
					if (backup != null)
						availableChartFiles.Add(backup);
				}
				catch
				{
					// ignore malformed stream
				}
			}
			else if (Debugger.IsAttached)
				throw new NotSupportedException();

			var didSomeLoading = false;
			// Loads that return null are remembered here so later searches skip them. Each unload
			// removes its chart from loadedCharts, so every pass changes the state, and the loop
			// ends once nothing is left to unload or load.
			var previouslyFailed = new List<ChartFile>();
			while (true)
			{
				FindNextChartLoadingOperation(availableChartFiles, previouslyFailed, out var unload, out var load);
				if (unload != null)
				{
					this.UnloadChart(unload);
					didSomeLoading = true;
				}
				if (load != null)
				{
					// The stream is disposed at the end of this block, after LoadChart has read
					// all embedded files from it.
					using var chartFileStream = FileSystem.OpenReadStream(load.Filename);
					var @ref = LoadChart(load, chartFileStream, loadingEnvironment);
					if (@ref != null)
					{
						didSomeLoading = true;
					}
					else
					{
						previouslyFailed.Add(load);
					}
				}

				if (unload == null && load == null) break;
			}

			if (didSomeLoading)
				dataManager.Host.EnqueueOperation(() => dataManager.MapData.RaiseMappedEntitiesChanged());

			return didSomeLoading;
		}

		public void UnloadChart(LoadedChartFile chartFile)
		{
			// Unregisters each entity package the chart registered, then drops the chart from the
			// list. A chart that is not in the list is tolerated.
			if (chartFile == null) throw new ArgumentNullException(nameof(chartFile));

			foreach (var currentPackage in chartFile.EntityPackages)
				dataManager.LoadOrUnloadEntityPackage(currentPackage, false);

			lock (loadedCharts)
			{
				if (loadedCharts.Contains(chartFile)) loadedCharts.Remove(chartFile);
			}
		}

		public LoadedChartFile LoadChart(ChartFile headers, Stream inputStream, ChartLoadingEnvironment loadingEnvironment)
		{
			// Packages are registered with the DataManager as they are read, before the chart is
			// added to loadedCharts. Any exception makes the method return null, or rethrow under
			// a debugger, and the chart is then not recorded.
			var loadedChart = new LoadedChartFile(headers);

			try
			{
				foreach (ChartFileEmbeddedFile lump in headers.EmbeddedFiles)
				{
					// An .SKG file is recorded as scenery here and still goes through the chain
					// below, so it may also be loaded as a data package.
					if (lump.Filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase))
					{
						using var sceneryStream = lump.Read(inputStream);
						var scenery = CreateSceneryMetadata(lump, sceneryStream, loadingEnvironment);
						if (scenery != null)
							loadedChart.SceneryFiles.Add(scenery);
					}

					// Files the host declines are skipped; at most, scenery metadata has already
					// been taken from them above.
					if (!dataManager.Host.CanLoadData(lump))
					{
						;
					}
					else if (lump.Filename.EndsWith(".metadata.xml"))
					{
						using var lumpStream = lump.Read(inputStream);
						// This suffix test is case-sensitive, unlike the .SKG test above. A null
						// result is ignored.
						var metadata = CountryMetadata.FromStream(lumpStream);
						if (metadata != null)
							loadedChart.CountryMetadata.Add(metadata);
					}
					else
					{
						// The stream is closed as soon as LoadDataFileContents returns. A non-null
						// package is then registered at once and kept so UnloadChart can remove
						// it.
						var packageStream = lump.Read(inputStream);
						var package = dataManager.LoadDataFileContents(lump, lump.Filename, packageStream, loadingEnvironment, false);
						packageStream.Close();
						if (package != null)
						{
							dataManager.LoadOrUnloadEntityPackage(package, true);
							loadedChart.EntityPackages.Add(package);
						}
					}

				}
			}
			catch
			{
				if (Debugger.IsAttached)
					throw;

				return null;
			}

			lock (loadedCharts)
			{
				loadedCharts.Add(loadedChart);
			}
			return loadedChart;
		}

		private SceneryFile CreateSceneryMetadata(ChartFileEmbeddedFile file, Stream stream, ChartLoadingEnvironment loadingEnvironment)
		{
			// The method returns null when no clipping region can be found, and the file is then
			// not recorded as scenery.
			var clippingRegion = SphereRegion.Empty;

			// A name part ".c(a,b,c,d)" gives west a, south b, east a+c and north b+d. For
			// example, ".c(10,45,2,3)" gives west 10, south 45, east 12 and north 48. The region
			// stays empty unless all four values parse as integers.
			var index = file.Filename.IndexOf(".c(", StringComparison.InvariantCultureIgnoreCase);
			if (index != -1)
			{
				var endIndex = file.Filename.IndexOf(")", index + 1);
				if (endIndex != -1)
				{
					var clippingBoundsString = file.Filename.Substring(index + 3, endIndex - index - 3);
					var split = clippingBoundsString.Split(',');
					var parts = new int[4];
					if (split.Length == 4 && FlightPlan.TryParseInt(split[0], out parts[0]) &&
						FlightPlan.TryParseInt(split[1], out parts[1]) && FlightPlan.TryParseInt(split[2], out parts[2]) &&
						FlightPlan.TryParseInt(split[3], out parts[3]))
					{
						clippingRegion = SphereRegion.FromWNES(parts[0], parts[1] + parts[3], parts[0] + parts[2], parts[1]);
					}
				}
			}

			// When the name gives no region, the bounds are read from the stream: .POINTS.SKG and
			// .SHAPES.SKG files through ShapeGeographyLoader, all others through SkgLoader.
			if (clippingRegion.IsEmpty)
			{
				if (file.Filename.EndsWith(".POINTS.SKG", StringComparison.InvariantCultureIgnoreCase) ||
				    file.Filename.EndsWith(".SHAPES.SKG", StringComparison.InvariantCultureIgnoreCase))
				{
                    clippingRegion = ShapeGeographyLoader.GetClippingRegion(stream, loadingEnvironment);
				}
				else
					clippingRegion = SkgLoader.GetClippingRegion(stream, loadingEnvironment);
			}

			if (clippingRegion.IsEmpty)
				return null;

			var result = new SceneryFile
			{
				File = file,
				ClippingRegion = clippingRegion,
			};

			// The controls run from the "(" after ".z" up to the next '.'. For example,
			// "x.z(G12)(LE1000).skg" yields "(G12)(LE1000)".
			index = file.Filename.IndexOf(".z(", StringComparison.InvariantCultureIgnoreCase);
			if (index != -1)
			{
				var endIndex = file.Filename.IndexOf('.', index + 1);
				if (endIndex != -1)
				{
					// [.Z(sgblah).]
					var scaleControls = file.Filename.Substring(index + 2, endIndex - index - 2);

					ApplyScaleControls(result, scaleControls);
				}
			}

			// Files whose names start with "world" keep only the limits set by .z() controls. For
			// other files, the first branch whose test passes sets ScaleLessThanOrEqualTo:
			// 2,000,000 for trees, 250,000 for powerlines and 1,000,000 for everything else. Most
			// branches act only while that limit is still zero, so an LE value from .z() is kept.
			// The .land.skg branch tests ScaleLessThan instead.
			if (!file.Filename.StartsWith("world", StringComparison.InvariantCultureIgnoreCase))
			{
				if ((file.Filename.IndexOf(".trees.", StringComparison.InvariantCultureIgnoreCase) != -1 || file.Filename.IndexOf(".tree.", StringComparison.InvariantCultureIgnoreCase) != -1) && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 2000000;
				else if (file.Filename.IndexOf(".powerlines.", StringComparison.InvariantCultureIgnoreCase) != -1 && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 250000;
				else if (file.Filename.IndexOf(".railways.", StringComparison.InvariantCultureIgnoreCase) != -1 && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if ((file.Filename.IndexOf(".roads.", StringComparison.InvariantCultureIgnoreCase) != -1 || file.Filename.IndexOf(".primaryroad.", StringComparison.InvariantCultureIgnoreCase) != -1) && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (file.Filename.IndexOf(".water.", StringComparison.InvariantCultureIgnoreCase) != -1 && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (file.Filename.IndexOf(".urban.", StringComparison.InvariantCultureIgnoreCase) != -1 && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if ((file.Filename.IndexOf(".rivers.", StringComparison.InvariantCultureIgnoreCase) != -1 || file.Filename.IndexOf(".river.", StringComparison.InvariantCultureIgnoreCase) != -1) && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (file.Filename.IndexOf(".names.", StringComparison.InvariantCultureIgnoreCase) != -1 && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (file.Filename.IndexOf(".points.", StringComparison.InvariantCultureIgnoreCase) != -1 && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (file.Filename.EndsWith(".land.shapes.skg", StringComparison.InvariantCultureIgnoreCase) && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (file.Filename.EndsWith(".land.skg", StringComparison.InvariantCultureIgnoreCase) && result.ScaleLessThan == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (file.Filename.EndsWith(".shapes.skg", StringComparison.InvariantCultureIgnoreCase) && result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
				else if (result.ScaleLessThanOrEqualTo == 0) result.ScaleLessThanOrEqualTo = 1000000;
			}

			return result;
		}

		/// <summary>
		/// Apply contents of [.Z(sgblah).]
		/// </summary>
		private void ApplyScaleControls(SceneryFile result, string scaleControls)
		{
			// Statements are read from left to right. The loop stops at the first one that does
			// not start with '(', lacks a ')', has no digit after its first character or has a
			// non-integer value, and keeps whatever earlier statements set. Unknown keys are
			// skipped and parsing continues.
			var i = 0;
			while (i < scaleControls.Length)
			{
				if (scaleControls[i] != '(') break;

				var endIndex = scaleControls.IndexOf(')', i);
				if (endIndex == -1) break;

				// (G12.0)(LE1.0)
				var statement = scaleControls.Substring(i + 1, endIndex - i - 1);
				i = endIndex + 1;

				// picking apart "G27" into KEY="G" and VALUE="27".
				var n = 1; // do not start at pos 0 because LE does not end with a number
				for (; n < statement.Length; n++)
				{
					if (char.IsDigit(statement, n))
					{
						break;
					}
				}
				if (n == statement.Length)
					break;

				var key = statement.Substring(0, n);
				if (!int.TryParse(statement.Substring(n), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
					break;

				// Values are given in thousands, so "(G12)(LE1000)" sets ScaleGreaterThan to 12000
				// and ScaleLessThanOrEqualTo to 1000000.
				value *= 1000;

				switch (key)
				{
					case "LE":
						result.ScaleLessThanOrEqualTo = value;
						break;
					case "L":
						result.ScaleLessThan = value;
						break;
					case "GE":
						result.ScaleGreaterThanOrEqualTo = value;
						break;
					case "G":
						result.ScaleGreaterThan = value;
						break;
				}
			}
		}

		private void FindNextChartLoadingOperation(List<ChartFile> chartsOnDisk, List<ChartFile> ignoreCharts, out LoadedChartFile unloadChart, out ChartFile loadChart)
		{
			// Each call yields at most one unload and one load. Loaded charts that are no longer
			// on disk come first: the first one found is unloaded, and the first disk chart with
			// the same Country and Part is loaded in its place. Only when every loaded chart is
			// still on disk is the first disk chart that is neither loaded nor in ignoreCharts
			// chosen for loading.
			unloadChart = null;
			loadChart = null;

			foreach (var loadedChart in loadedCharts)
				if (!ChartListContainsChart(chartsOnDisk, loadedChart.Chart))
				{
					// Loaded chart not available anymore, unload it.
					unloadChart = loadedChart;

					foreach (var chartOnDisk in chartsOnDisk)
						if (chartOnDisk.Country == loadedChart.Chart.Country && chartOnDisk.Part == loadedChart.Chart.Part)
						{
							// Loaded chart got updated, reload it.
							loadChart = chartOnDisk;
							break;
						}

					return;
				}

			foreach (var chartOnDisk in chartsOnDisk)
				if (!ChartListContainsChart(loadedCharts, chartOnDisk) && !ChartListContainsChart(ignoreCharts, chartOnDisk))
				{
					// Chart got updated or inserted, load it.
					loadChart = chartOnDisk;
					return;
				}
		}

		private static bool ChartListContainsChart(IEnumerable<LoadedChartFile> chartList, ChartFile chart)
		{
			// Two charts match when Country and Part are equal and their Produced times differ by
			// less than 10 seconds. For example, times 5 s apart match, while times 12 s apart
			// count as a different chart.
			foreach (var currentChart in chartList)
				if (currentChart.Chart.Country == chart.Country && currentChart.Chart.Part == chart.Part &&
					Math.Abs((currentChart.Chart.Produced - chart.Produced).TotalSeconds) < 10)
					return true;
			return false;
		}

		private static bool ChartListContainsChart(IEnumerable<ChartFile> chartList, ChartFile chart)
		{
			// Applies the same matching rule to plain ChartFile lists, such as the disk list and
			// the list of failed loads.
			foreach (var currentChart in chartList)
				if (currentChart.Country == chart.Country && currentChart.Part == chart.Part &&
					Math.Abs((currentChart.Produced - chart.Produced).TotalSeconds) < 10)
					return true;
			return false;
		}
	}
}
