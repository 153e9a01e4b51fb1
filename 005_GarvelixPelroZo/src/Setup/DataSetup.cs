/*
 * Works out which chart files and terrain tiles are missing or out of date, downloads them one at
 * a time into the charts folder, and raises progress and per-file events while doing so.
 * PrepareChartDownload compares the requested charts and country terrain lists with what is on
 * disk and fills two queues and the byte totals. StartChartDownload then drains the chart queue
 * before the terrain queue, and ReportDownloadProgress reads the same counters to turn per-file
 * progress into overall progress. A separate static path picks chart ids for a country by
 * buffering its largest land polygon and sampling whole-degree points inside it. The helper types
 * carry the terrain tile sizes, each country's parsed terrain list and the event payloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System.Threading;
using System.Threading.Tasks;

namespace Garvelix.PelroZo.Setup
{
	/// <summary>
	/// Holds the state of one download job; the queues and byte counters are shared between the
	/// preparation step, the download loop and the progress callback, so one instance runs one job
	/// at a time.
	/// </summary>
	class DataSetup
	{
		InternetConnectivity connectivity;
		string chartsPath;
		bool suppressCountryNameOutput;
		/// <summary>
		/// Filled by PrepareChartDownload; the download loop removes the head entry only after that
		/// file finishes, so a failing file stays at the head of the queue.
		/// </summary>
		List<ChartFile> downloadChartQueue;
		List<AvailableTerrainFile> downloadTerrainQueue;
		/// <summary>
		/// Bytes expected over the network: full chart sizes plus compressed terrain sizes, or
		/// uncompressed sizes where the compressed size is unknown.
		/// </summary>
		int totalBytesToDownload;
		/// <summary>
		/// Bytes the selection occupies on disk, counting files that are already present as well as
		/// those to be downloaded.
		/// </summary>
		int totalBytesToStore;
		/// <summary>
		/// Bytes of files that have fully finished; progress for the file still running is added on
		/// top of this in ReportDownloadProgress.
		/// </summary>
		int alreadyDownloadedBytes;
		/// <summary>
		/// Created at the start of each download run and handed to each query as its cancellation
		/// token; set back to null when the run ends or is cancelled.
		/// </summary>
		CancellationTokenSource cancellationTokenSource;

		public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
		public event EventHandler<ChartEventArgs> ChartDownloaded;
		public event EventHandler<TerrainTileEventArgs> TerrainDownloaded;

		public DataSetup(InternetConnectivity connectivity, string chartsPath, bool suppressCountryNameOutput)
		{
			this.connectivity = connectivity;
			this.chartsPath = chartsPath;
			this.suppressCountryNameOutput = suppressCountryNameOutput;
		}

		/// <summary>
		/// Cancels the running queries, then disposes and clears the token source so a second call
		/// does nothing.
		/// </summary>
		public void Cancel()
		{
			if (this.cancellationTokenSource != null)
			{
				this.cancellationTokenSource.Cancel();
				this.cancellationTokenSource.Dispose();
				this.cancellationTokenSource = null;
			}
		}

		protected virtual void OnChartDownloaded(ChartEventArgs e)
		{
			if (this.ChartDownloaded != null) this.ChartDownloaded(this, e);
		}

		protected virtual void OnTerrainDownloaded(TerrainTileEventArgs e)
		{
			if (this.TerrainDownloaded != null) this.TerrainDownloaded(this, e);
		}

		protected virtual void OnDownloadProgress(DownloadProgressEventArgs e)
		{
			if (this.DownloadProgress != null) this.DownloadProgress(this, e);
		}


		/// <summary>
		/// Runs after a chart has been installed: deletes any installed file of the same country
		/// and part that is older, then raises ChartDownloaded.
		/// </summary>
		void ProcessDownloadedChart(ChartFile chart, IEnumerable<ChartFile> installedCharts)
		{
			// See if we can clear up an old one
			foreach (ChartFile installedChart in installedCharts)
			{
				if (installedChart.Country == chart.Country &&
					installedChart.Part == chart.Part)
				{
					// The old file goes only if it is more than ten seconds older; e.g. installed
					// 12:00:00 and new 12:00:05 gives 12:00:10 < 12:00:05, false, so it is kept,
					// while a new chart from 12:00:30 causes the delete.
					if (installedChart.Produced.AddSeconds(10f) < chart.Produced) // small buffer in case times are slightly out. Server can still supply old ones, in the event that it does not have new ones.
					{
						FileSystem.TryDeleteFile(installedChart.Filename);
					}
				}
			}

			this.OnChartDownloaded(new ChartEventArgs(chart));
		}

		/// <summary>
		/// Returns the first installed chart with the same country and part, ignoring production
		/// time, or null when none matches.
		/// </summary>
		public static ChartFile FindInstalledChart(IEnumerable<ChartFile> installedCharts, ChartFile chart)
		{
			foreach (ChartFile installedChart in installedCharts)
			{
				if (installedChart.Country == chart.Country &&
					installedChart.Part == chart.Part)
				{
					return installedChart;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads every .skydata file in the charts folder; files that fail to open or parse, or
		/// parse to null, are left out of the result without an error.
		/// </summary>
		public IEnumerable<ChartFile> GetAllInstalledChartFiles()
		{
			List<ChartFile> installedCharts = new List<ChartFile>();
			foreach (string file in FileSystem.GetFiles(this.chartsPath, "*.skydata"))
			{
				try
				{
					using (Stream stream = FileSystem.OpenReadStream(file))
					{
						ChartFile installedChart = ChartFile.FromFile(file, stream);
						if (installedChart != null)
						{
							installedCharts.Add(installedChart);
						}
					}
				}
				catch
				{
				}
			}
			return installedCharts;
		}

		/// <summary>
		/// Resets all three counters, then builds both queues from scratch, so it also clears a
		/// queue left over from an earlier failed run; it returns true in every path.
		/// </summary>
		public bool PrepareChartDownload(AvailableData availableData, IEnumerable<AvailableCountry> countries, IEnumerable<ChartFile> charts)
		{
			this.totalBytesToDownload = 0;
			this.totalBytesToStore = 0;
			this.alreadyDownloadedBytes = 0;

			// Enumerate existing charts
			List<ChartFile> installedCharts = new List<ChartFile>(GetAllInstalledChartFiles());

			// Calculate which charts are new
			this.downloadChartQueue = new List<ChartFile>();
			// A chart is queued unless an installed file of the same country and part is at least
			// as new, within the ten-second buffer.
			foreach (ChartFile chart in charts)
			{
				if (!ChartIsInstalledAndCurrent(installedCharts, chart))
				{
					this.downloadChartQueue.Add(chart);
					this.totalBytesToDownload += chart.Size;
				}

				// Added for every requested chart, queued or not, so the store total is never
				// smaller than the chart part of the download total.
				this.totalBytesToStore += chart.Size;
			}

			// Enumerate scenery files
			List<string> terrainFilesNeeded = new List<string>();
			foreach (AvailableCountry country in countries)
			{
				foreach (string terrainFile in country.TerrainFiles)
				{
					// Names are uppercased before the duplicate check, so two countries listing
					// the same tile in different case yield one entry.
					if (!terrainFilesNeeded.Contains(terrainFile.ToUpperInvariant())) terrainFilesNeeded.Add(terrainFile.ToUpperInvariant());
				}
				if (country.HighResTerrainTiles != null)
				{
					foreach (string terrainFile in country.HighResTerrainTiles)
					{
						if (!terrainFilesNeeded.Contains(terrainFile.ToUpperInvariant())) terrainFilesNeeded.Add(terrainFile.ToUpperInvariant());
					}
				}
			}

			// Calculate terrain files needed
			this.downloadTerrainQueue = new List<AvailableTerrainFile>();
			foreach (string terrainFilename in terrainFilesNeeded)
			{
				AvailableTerrainFile terrainTile = FindAvailableTerrainTile(availableData, terrainFilename);
				if (terrainTile != null)
				{
					string fullPath = Path.Combine(this.chartsPath, terrainTile.UncompressedFilename);
					// A tile counts as present only when the uncompressed file exists and its size
					// matches the expected uncompressed size exactly; any other size causes a
					// fresh download.
					if (!FileSystem.FileExists(fullPath) ||
						(FileSystem.GetFileSize(fullPath) != terrainTile.UncompressedSize))
					{
						if (!this.downloadTerrainQueue.Contains(terrainTile))
						{
							this.downloadTerrainQueue.Add(terrainTile);
							// When the compressed size is unknown the uncompressed size stands in,
							// so the download total can overstate the real transfer.
							this.totalBytesToDownload += terrainTile.CompressedSizeKnown ? terrainTile.CompressedSize : terrainTile.UncompressedSize;
						}
					}
					// Names that FindAvailableTerrainTile cannot resolve reach neither queue nor
					// either total.
					this.totalBytesToStore += terrainTile.UncompressedSize;
				}
			}

			// Done
			return true;
		}

		public int TotalBytesToStore
		{
			get
			{
				return this.totalBytesToStore;
			}
		}

		public int TotalBytesToDownload
		{
			get
			{
				return this.totalBytesToDownload;
			}
		}

		/// <summary>
		/// Prepares the queues, then downloads every chart and afterwards every terrain tile in
		/// order, one awaited download at a time; any exception from a download ends the run and
		/// propagates to the caller.
		/// </summary>
		public async Task StartChartDownload(AvailableData availableData, IEnumerable<AvailableCountry> countries, IEnumerable<ChartFile> charts)
		{
			if (PrepareChartDownload(availableData, countries, charts) == false) throw new InvalidOperationException();

			this.cancellationTokenSource = new CancellationTokenSource();

			// This list, not the one built during preparation, is what the delta requests and the
			// cleanup of older files are compared against.
			IEnumerable<ChartFile> installedCharts = ChartFile.GetOnlyLatestCharts(this.chartsPath);

			while (this.downloadChartQueue.Count != 0)
			{
				ChartFile chart = this.downloadChartQueue[0];
				await DownloadChart(chart, installedCharts);
				// Removing only after the await completes keeps the queue head pointing at the
				// file in progress.
				this.downloadChartQueue.RemoveAt(0);
			}

			while (this.downloadTerrainQueue.Count != 0)
			{
				AvailableTerrainFile terrain = this.downloadTerrainQueue[0];
				await DownloadTerrain(availableData, terrain);
				this.downloadTerrainQueue.RemoveAt(0);
			}

			if (this.cancellationTokenSource != null)
			{
				this.cancellationTokenSource.Dispose();
				this.cancellationTokenSource = null;
			}
		}

		/// <summary>
		/// Matches the requested name against the published terrain list without regard to case;
		/// the name arrives uppercased from PrepareChartDownload.
		/// </summary>
		AvailableTerrainFile FindAvailableTerrainTile(AvailableData availableData, string compressedFilename)
		{
			foreach (AvailableTerrainFile availableTerrainFile in availableData.AvailableTerrain)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(compressedFilename, availableTerrainFile.CompressedFilename) == 0) return availableTerrainFile;
			}

			// Not in the available list. See if it is just a regular SRTM3 tile, and create a file entry for it that can be downloaded if so
			if (compressedFilename.EndsWith(".ZIP", StringComparison.InvariantCultureIgnoreCase))
			{
				// The entry made here has no compressed size, and it is added to the published
				// list so later lookups in this job find the same object and the queue's Contains
				// check sees it.
				AvailableTerrainFile availableTerrainFile = AvailableTerrainFile.FromUnknownSrtm3Tile(compressedFilename);
				availableData.AvailableTerrain.Add(availableTerrainFile);
				return availableTerrainFile;
			}

			return null;
		}


		/// <summary>
		/// Downloads one compressed tile to a temporary file, checks its length when the compressed
		/// size is known, counts its bytes as finished, then decompresses it into the charts folder
		/// and raises TerrainDownloaded.
		/// </summary>
		async Task DownloadTerrain(AvailableData availableData, AvailableTerrainFile terrain)
		{
			string url = InternetConnectivity.GetUrlForApi("Chart/Terrain/" + terrain.CompressedFilename);

			ServerDownloadFileQuery query = new ServerDownloadFileQuery(url, "application/x-skydemon-terrainfile");
			query.Data = terrain;
			query.CancellationToken = this.cancellationTokenSource.Token;
			query.DownloadProgress = new Progress<ServerDownloadProgressEventArgs>(ReportDownloadProgress);

			ServerQueryFinishedEventArgs e2 = await query.ExecuteAsync(this.connectivity, true);
			// A failed query stops here before any file handling, so the byte counter is
			// unchanged.
			if (e2.Exception != null) throw e2.Exception;

			try
			{
				// The length is read from the temporary file on disk.
				int originalFileLength = (int)(new FileInfo(query.TempFile).Length);
				if (terrain.CompressedSizeKnown && originalFileLength != terrain.CompressedSize)
				{
					// Something has gone wrong
					query.DeleteFile();
					throw new Exception("The size of the downloaded file is " + originalFileLength.ToString() + " when it should be " + terrain.CompressedSize.ToString() + ". Check that you do not have a firewall or similar service intercepting internet communications.");
				}
				// Counted as finished before decompression, so a later decompression failure still
				// leaves these bytes in the total of finished bytes.
				this.alreadyDownloadedBytes += (terrain.CompressedSizeKnown ? terrain.CompressedSize : terrain.UncompressedSize);
			}
			catch
			{
				throw new Exception("The file downloaded but was immediately deleted by your device. Please try again.");
			}

			try
			{
				// On failure the temporary file is deleted and the exception rethrown; the target
				// file may be left partly written.
				this.CommitTemporaryFileWithDecompression(query.TempFile, Path.Combine(this.chartsPath, terrain.UncompressedFilename));
			}
			catch
			{
				query.DeleteFile();
				throw;
			}

			this.OnTerrainDownloaded(new TerrainTileEventArgs(terrain.UncompressedFilename));
		}


		/// <summary>
		/// Downloads one chart, asking for a delta when an installed chart of the same country and
		/// part exists, and installs it either by rebuilding it from the delta or by moving the
		/// full file into place.
		/// </summary>
		async Task DownloadChart(ChartFile chart, IEnumerable<ChartFile> installedCharts)
		{
			string url = InternetConnectivity.GetUrlForApi("Chart/" + InternetConnectivity.UrlEncode(chart.Filename));

			ChartFileSceneryFiles sceneryFiles = null;

			// Get the offset of the old scenery files (basically, where all the shapes files, etc are) so that the server doesnt need to send them if it has the same ones.
			foreach (ChartFile installedChart in installedCharts)
			{
				// Only the first matching installed chart supplies the scenery block whose hash
				// and length are sent with the request.
				if (installedChart.Country == chart.Country && installedChart.Part == chart.Part)
				{
					sceneryFiles = await ChartFileSceneryFiles.FromChartAsync(installedChart);
					break;
				}
			}
			if (sceneryFiles != null)
			{
				// The length is formatted with the invariant culture so the query string does not
				// depend on the device locale.
				url += "?sceneryhash=" + sceneryFiles.Hash + "&scenerylength=" + sceneryFiles.Length.ToString(CultureInfo.InvariantCulture);
			}

			ServerDownloadFileQuery query = new ServerDownloadFileQuery(url, "application/x-skydemon-chartfile");
			query.Data = new Object[] { chart, sceneryFiles };
			query.CancellationToken = this.cancellationTokenSource.Token;
			query.DownloadProgress = new Progress<ServerDownloadProgressEventArgs>(ReportDownloadProgress);

			ServerQueryFinishedEventArgs e2 = await query.ExecuteAsync(this.connectivity, true);
			if (e2.Exception != null) throw e2.Exception;

			string finalChartPath = Path.Combine(this.chartsPath, chart.Filename);
			// The delta path is taken only when a local scenery block was offered and the response
			// carries both the offset and hash headers; otherwise the response is treated as a
			// full chart file.
			if (sceneryFiles != null && e2.Headers["X-SkyDemon-SceneryOffset"] != null
				&& e2.Headers["X-SkyDemon-SceneryHash"] != null)
			{
				// A hash differing from the local block means the response cannot be combined with
				// it, so the download is discarded.
				if (sceneryFiles.Hash != e2.Headers["X-SkyDemon-SceneryHash"])
				{
					query.DeleteFile();
					throw new Exception("The data returned from the server was not valid.");
				}
				// Parsed with the invariant culture; a non-numeric header throws FormatException
				// here, before the temporary file is touched.
				int offset = int.Parse(e2.Headers["X-SkyDemon-SceneryOffset"], CultureInfo.InvariantCulture);
				try
				{
					// Builds the final chart at its target path from the downloaded part and the
					// local scenery block at the given offset; the temporary file is deleted on
					// success and on failure.
					sceneryFiles.SynthesizeChartFileClientSide(finalChartPath, query.TempFile, offset);
					query.DeleteFile();
				}
				catch
				{
					query.DeleteFile();
					throw;
				}

				// The full chart size is counted, not the smaller number of bytes received,
				// matching the scaled progress in ReportDownloadProgress.
				this.alreadyDownloadedBytes += chart.Size;
				ProcessDownloadedChart(chart, installedCharts);
			}
			else
			{
				try
				{
					// A full download must match the advertised chart size exactly.
					int originalFileLength = (int)(new FileInfo(query.TempFile).Length);
					if (originalFileLength != chart.Size)
					{
						// Something has gone wrong
						query.DeleteFile();
						throw new Exception("The size of the downloaded file is " + originalFileLength.ToString() + " when it should be " + chart.Size.ToString() + ". Check that you do not have a firewall or similar service intercepting internet communications.");
					}
					// Equal to chart.Size at this point, since any other length was rejected
					// above.
					this.alreadyDownloadedBytes += (int)originalFileLength;
				}
				catch
				{
					throw new Exception("The file downloaded but was immediately deleted by your device. Please try again.");
				}

				try
				{
					// Moves the temporary file to the target; on failure the temporary file is
					// deleted and the exception rethrown.
					query.CommitFile(finalChartPath);
				}
				catch
				{
					query.DeleteFile();
					throw;
				}

				ProcessDownloadedChart(chart, installedCharts);
			}
		}


		bool ChartIsInstalledAndCurrent(List<ChartFile> installedCharts, ChartFile proposedChart)
		{
			foreach (ChartFile installedChart in installedCharts)
			{
				// Same country and part plus a production time no more than ten seconds earlier;
				// e.g. installed 12:00:00 against proposed 12:00:08 gives 11:59:58, so the
				// installed one is current.
				if (installedChart.Country == proposedChart.Country &&
					installedChart.Part == proposedChart.Part)
				{
					// buffer again
					if (installedChart.Produced >= proposedChart.Produced.AddSeconds(-10f)) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Picks the install step from the target's extension: gzip for .DEM, a single-entry zip
		/// for the SRTM3 extension, and a plain move for anything else.
		/// </summary>
		void CommitTemporaryFileWithDecompression(string tempFile, string targetFile)
		{
			// The comparison is case-sensitive; terrain targets come from the uppercased
			// UncompressedFilename, so the legacy gzip tiles end in exactly .DEM.
			if (Path.GetExtension(targetFile) == ".DEM")
			{
				using (Stream input = new FileStream(tempFile, FileMode.Open, FileAccess.Read))
				{
					using (Stream output = new FileStream(targetFile, FileMode.Create, FileAccess.Write))
					{
						using (Stream decompressor = new GZipStream(input, CompressionMode.Decompress))
						{
							byte[] buffer = new byte[16384];
							while (true)
							{
								int read = decompressor.Read(buffer, 0, buffer.Length);
								if (read == 0) break;
								output.Write(buffer, 0, read);
							}
						}
					}
				}
				FileSystem.TryDeleteFile(tempFile);
			}
			else if (Path.GetExtension(targetFile) == Srtm3Dem.EXTENSION)
			{
				using (FileStream fs = File.OpenRead(tempFile))
				{
					using (ZipArchive archive = new ZipArchive(fs))
					{
						// The archive must hold exactly one entry named like the target file;
						// anything else throws and the temporary file stays for the caller to
						// delete.
						if (archive.Entries.Count != 1 || archive.Entries[0].Name != Path.GetFileName(targetFile))
						{
							throw new InvalidOperationException();
						}
						archive.Entries[0].ExtractToFile(targetFile, true);
					}
				}
				FileSystem.TryDeleteFile(tempFile);
			}
			else
			{
				// The target is removed first so the move does not collide with an existing file.
				if (FileSystem.FileExists(targetFile)) FileSystem.TryDeleteFile(targetFile);
				FileSystem.MoveFile(tempFile, targetFile);
			}
		}

		/// <summary>
		/// Called through Progress&lt;T&gt;, which posts to the synchronization context captured
		/// when the query was set up; it works out which file is running from the query's Data,
		/// which holds a terrain entry or a chart/scenery pair.
		/// </summary>
		void ReportDownloadProgress(ServerDownloadProgressEventArgs e)
		{
			ChartFile chart = null;
			AvailableTerrainFile terrainFile = (e.Job.Data as AvailableTerrainFile);
			Object[] chartAndSceneryFile = e.Job.Data as Object[];
			if (chartAndSceneryFile != null)
			{
				chart = (chartAndSceneryFile[0] as ChartFile);
			}

			int bytesReceivedFromStillRunningFiles = e.BytesDownloaded;
			// When the scenery slot is non-null the chart is a delta download.
			if (chartAndSceneryFile != null && chart != null && (ChartFileSceneryFiles)chartAndSceneryFile[1] != null)
			{
				// if delta-update, just show progress relative to "partial" charts
				float proportion = ((float)e.BytesDownloaded) / e.TotalBytes;
				// Delta progress is scaled to the full chart size: with a 10,000,000-byte chart
				// and 250,000 of 1,000,000 delta bytes received, proportion 0.25 gives 2,500,000.
				bytesReceivedFromStillRunningFiles = (int)(chart.Size * proportion);
			}

			string statusText;
			if (chart != null)
			{
				statusText = (this.suppressCountryNameOutput ? "Downloading Charts" : "Downloading " + chart.Name + " Chart");
			}
			else if (terrainFile != null)
			{
				statusText = "Downloading Terrain";
			}
			else
			{
				statusText = "Downloading";
			}

			// Reported as finished bytes plus the running file against the total from preparation.
			this.OnDownloadProgress(new DownloadProgressEventArgs(statusText, this.alreadyDownloadedBytes + bytesReceivedFromStillRunningFiles, this.totalBytesToDownload));
		}

		/// <summary>
		/// Returns chart ids for the home country and for other countries whose land lies within
		/// about 100 nautical miles of its largest land area; the set stays empty for "US", when
		/// the world data cannot be read, or when the country has no land there.
		/// </summary>
		public static HashSet<int> SuggestChartsForCountry(DataManager dataManager, string countryCode)
		{
			HashSet<int> suggestedCharts = new HashSet<int>();
			// The early return happens before any file work.
			if (countryCode == "US") return suggestedCharts; // dont need to add any charts

			//
			// Load world terrain
			//

			List<TerrainGeography> worldTerrain = new List<TerrainGeography>();
			try
			{
				string worldChartPath = Path.Combine(dataManager.PackagedResourcesPath, "world.skydata");
				if (System.IO.File.Exists(worldChartPath))
				{
					using (FileStream fileStream = System.IO.File.OpenRead(worldChartPath))
					{
						// Any error reading the packaged file or its shapes is swallowed, leaving
						// worldTerrain partly or fully empty, which then yields an empty
						// suggestion.
						ChartFile chart = ChartFile.FromFile(String.Empty, fileStream);
						if (chart != null)
						{
							ChartLoadingEnvironment environment = new ChartLoadingEnvironment();
							foreach (ChartFileEmbeddedFile embeddedFile in chart.EmbeddedFiles)
							{
								// Only embedded land shape files are decoded, and only their
								// entities of type Land are kept.
								if (embeddedFile.Filename.EndsWith(".land.shapes.skg", StringComparison.InvariantCultureIgnoreCase))
								{
									Stream contents = embeddedFile.Read(fileStream);
									EntityPackage<GeographyEntity> package = ShapeGeographyLoader.ReadBinaryGeography(embeddedFile.Filename, contents, SphereRegion.Empty, float.NaN, environment, false);
									if (package != null)
									{
										foreach (GeographyEntity entry2 in package.Entities)
										{
											TerrainGeography terrainGeography = (entry2 as TerrainGeography);
											if (terrainGeography != null && terrainGeography.Type == TerrainGeographyType.Land)
											{
												worldTerrain.Add(terrainGeography);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}

			//
			// Find the region of the user's home country
			//

			PolygonGeometry polygon;
			// The 100 is the buffer radius in nautical miles applied around the largest land
			// piece.
			TerrainGeography homeCountry = FindMainLandMass(worldTerrain, countryCode, 100f, out polygon);
			if (homeCountry == null) // Somewhere we don't have landmass. Just leave the selection as it will load the world.
			{
				return suggestedCharts;
			}

			// Codes absent from the switch give -1, which is not added.
			int homeCountryChartFile = GetChartFileFromCountryCode(homeCountry.CountryCode);
			if (homeCountryChartFile != -1)
			{
				suggestedCharts.Add(homeCountryChartFile);
			}

			//
			// Calculate which countries are within this region
			//

			SphereRegion bounds = polygon.ClippingRegion;
			// Samples every whole degree inside the buffered bounds; e.g. LongitudeStart -10.5
			// with span 12 visits -10 through 1, and Normalize180 folds values past 180 back into
			// range.
			for (int longInt = (int)Math.Ceiling(bounds.LongitudeStart); longInt < (bounds.LongitudeStart + bounds.LongitudeSpan); longInt++)
			{
				double lon = BearingUtilities.Normalize180(longInt);
				// Latitudes run from the southern bound rounded up to below the northern bound.
				for (int latInt = (int)Math.Ceiling(bounds.FurthestSouth); latInt < (bounds.FurthestNorth); latInt++)
				{
					EarthPosition pt = new EarthPosition(lon, latInt);
					if (polygon.ContainsPosition(pt))
					{
						// Charts already in the set are skipped during lookup, so each point can
						// add only a chart not yet suggested.
						TerrainGeography terrainAtThisPoint = FindTerrainAtPosition(worldTerrain, pt, suggestedCharts);
						if (terrainAtThisPoint != null)
						{
							int chartFile = GetChartFileFromCountryCode(terrainAtThisPoint.CountryCode);
							suggestedCharts.Add(chartFile);
						}
					}
				}
			}

			//
			// Done
			//

			return suggestedCharts;
		}

		/// <summary>
		/// Returns the first land piece that contains the point and maps to a known chart not
		/// already chosen, or null.
		/// </summary>
		static TerrainGeography FindTerrainAtPosition(List<TerrainGeography> worldTerrain, EarthPosition position, HashSet<int> chartsNotToInclude)
		{
			foreach (TerrainGeography geography in worldTerrain)
			{
				int chartFile = GetChartFileFromCountryCode(geography.CountryCode);
				if (chartFile != -1 && !chartsNotToInclude.Contains(chartFile) && geography.Geometry.ContainsPosition(position))
				{
					return geography;
				}
			}
			return null;
		}

		/// <summary>
		/// Chooses the country's land piece with the largest bounding-box area (width times height,
		/// not true area), then buffers it in a Mercator projection and returns the buffered
		/// outline through polygon.
		/// </summary>
		static TerrainGeography FindMainLandMass(List<TerrainGeography> worldTerrain, string countryCode, float radiusNm, out PolygonGeometry polygon)
		{
			polygon = null;

			// Find the biggest bit of the country's area
			double maxArea = 0;
			TerrainGeography maxTerrainGeography = null;
			foreach (TerrainGeography terrainGeography in worldTerrain)
			{
				if (terrainGeography.CountryCode != countryCode) continue;
				// A piece whose area is not above zero is never chosen, so null is returned when
				// every piece has zero area.
				double area = terrainGeography.Geometry.ClippingRegion.GetApproximateWidth() * terrainGeography.Geometry.ClippingRegion.GetApproximateHeight();
				if (area > maxArea)
				{
					maxArea = area;
					maxTerrainGeography = terrainGeography;
				}
			}
			if (maxTerrainGeography == null)
			{
				return null;
			}

			// Project that polygon onto a mercator projection, and buffer it (so that it's likely to include nearby coastline and islands)
			MercatorProjection mercatorProjection = new MercatorProjection(96f);
			// Projection is centred on the piece's first point with a fixed client box and scale,
			// so buffering happens in local pixel space.
			mercatorProjection.ClientBounds = new System.Drawing.RectangleF(0f, 0f, 100f, 100f);
			mercatorProjection.CentrePoint = maxTerrainGeography.Geometry.GetPointsUnfiltered()[0];
			mercatorProjection.Scale = 500000;

			// Positions are projected to pixels and converted to integer points for the clipper
			// library.
			List<ClipperLib.IntPoint> projectedPoints = ClipperBridge.PointsToIntPoints(MapDrawingUtilities.ProjectPositions(null, mercatorProjection, maxTerrainGeography.Geometry));

			try
			{
				// The buffer distance is the radius turned into pixels; only the first resulting
				// polygon is kept, and any clipper failure makes the method return null.
				projectedPoints = ClipperBridge.BufferPolygons(
						new List<List<ClipperLib.IntPoint>>(new List<ClipperLib.IntPoint>[] { projectedPoints }),
						(float)mercatorProjection.RoughPixelsPerNauticalMile * radiusNm)[0];
				EarthPosition[] positions = ClipperBridge.IntPointsToPositions(projectedPoints, mercatorProjection);
				polygon = new PolygonGeometry(positions);
				return maxTerrainGeography;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Maps a two-letter country code to a chart id; several codes share an id, e.g. "GB",
		/// "GG", "JE" and "IM" all give 0, and unlisted codes give -1.
		/// </summary>
		public static int GetChartFileFromCountryCode(string countryCode)
		{
			switch (countryCode)
			{
				case "GG":
				case "JE":
				case "IM":
				case "GB":
					return 0;
				case "IE":
					return 1;

				case "FR":
				case "MC":
					return 3;

				case "SE":
					return 4;

				case "DE":
					return 5;

				case "FO":
				case "IS":
					return 6;

				case "BE":
				case "NL":
				case "LU":
					return 7;

				case "DK":
					return 8;

				case "GI":
				case "ES":
					return 9;

				case "LI":
				case "CH":
					return 10;

				case "VA":
				case "IT":
				case "SM":
					return 11;

				case "HU":
					return 12;

				case "NO":
					return 13;

				case "AT":
					return 14;

				case "SK":
					return 15;

				case "CZ":
					return 16;

				case "SI":
					return 17;

				case "PL":
					return 18;

				case "PT":
					return 19;

				case "FI":
					return 20;

				case "BA":
				case "HR":
					return 21;

				case "MW":
				case "MZ":
				case "TZ":
					return 23;

				case "BW":
				case "ZW":
					return 24;

				case "AO":
					return 25;

				case "ZM":
					return 26;

				case "CD":
					return 27;

				case "EE":
				case "LV":
				case "LT":
					return 28;

				case "ZA":
					return 29;

				case "NA":
					return 30;

				case "NZ":
					return 31;

				case "MT":
					return 32;

				case "MA":
					return 34;

				case "GR":
					return 36;

				case "RO":
					return 37;

				case "CA":
					return 38;

				case "AL":
				case "MK":
					return 39;

				case "BG":
					return 40;

				case "BY":
					return 41;

				case "UA":
					return 42;

				case "ME":
				case "RS":
					return 43;

				case "GL":
					return 44;

				case "MD":
					return 45;

				case "CY":
					return 46;

				case "KE":
					return 47;

				case "TR":
					return 48;

				case "US":
					return 49;

				case "GE":
					return 50;

				case "DZ":
					return 53;

				case "TN":
					return 54;
			}
			return -1;
		}
	}

	/// <summary>
	/// Payload for DownloadProgress; BytesReceived is cumulative over the whole job, not per file.
	/// </summary>
	class DownloadProgressEventArgs : EventArgs
	{
		string text;
		int bytesReceived;
		int bytesToReceive;

		public DownloadProgressEventArgs(string text, int bytesReceived, int bytesToReceive)
		{
			this.text = text;
			this.bytesReceived = bytesReceived;
			this.bytesToReceive = bytesToReceive;
		}

		public string Text
		{
			get
			{
				return this.text;
			}
		}

		public int BytesReceived
		{
			get
			{
				return this.bytesReceived;
			}
		}

		public int BytesToReceive
		{
			get
			{
				return this.bytesToReceive;
			}
		}
	}

	/// <summary>
	/// Describes one downloadable terrain tile; a compressed size of zero means the size is
	/// unknown.
	/// </summary>
	class AvailableTerrainFile
	{
		string compressedFilename;
		string uncompressedFilename;
		int compressedSize;
		int uncompressedSize;

		AvailableTerrainFile(string compressedFilename, int uncompressedSize)
		{
			this.compressedFilename = compressedFilename;
			this.uncompressedSize = uncompressedSize;

			this.uncompressedFilename = GetUncompressedFilename(compressedFilename);
		}

		public static AvailableTerrainFile FromKnownSrtm30Tile(string compressedFilename, int compressedSize)
		{
			return new AvailableTerrainFile(compressedFilename, 57600000) { compressedSize = compressedSize };
		}

		public static AvailableTerrainFile FromKnownSrtm3Tile(string compressedFilename, int compressedSize)
		{
			// The uncompressed size is 1201 × 1201 × 2 = 2,884,802 bytes.
			return new AvailableTerrainFile(compressedFilename, 1201 * 1201 * 2) { compressedSize = compressedSize };
		}

		/// <summary>
		/// Leaves the compressed size at zero, so CompressedSizeKnown is false and the downloaded
		/// length is not checked.
		/// </summary>
		public static AvailableTerrainFile FromUnknownSrtm3Tile(string compressedFilename)
		{
			return new AvailableTerrainFile(compressedFilename, 1201 * 1201 * 2);
		}

		/// <summary>
		/// Strips the compression suffix and uppercases the rest; any name with neither supported
		/// suffix throws NotSupportedException, which also stops the constructor.
		/// </summary>
		string GetUncompressedFilename(string compressedFilename)
		{
			string uncompressedFilename;
			if (compressedFilename.EndsWith(".DEM.GZ", StringComparison.InvariantCultureIgnoreCase)) // Legacy format compatibility
			{
				// E.g. "a.dem.gz" loses three characters and becomes "A.DEM".
				uncompressedFilename = compressedFilename.Substring(0, compressedFilename.Length - 3);
			}
			else if (compressedFilename.EndsWith(Srtm3Dem.EXTENSION + ".ZIP", StringComparison.InvariantCultureIgnoreCase))
			{
				// Drops the four characters of ".ZIP", leaving the name with the SRTM3 extension.
				uncompressedFilename = compressedFilename.Substring(0, compressedFilename.Length - 4);
			}
			else
			{
				throw new NotSupportedException();
			}
			uncompressedFilename = uncompressedFilename.ToUpperInvariant();
			return uncompressedFilename;
		}

		public string CompressedFilename
		{
			get
			{
				return this.compressedFilename;
			}
		}

		public string UncompressedFilename
		{
			get
			{
				return this.uncompressedFilename;
			}
		}

		public int CompressedSize
		{
			get
			{
				return this.compressedSize;
			}
		}

		public bool CompressedSizeKnown
		{
			get
			{
				return (this.compressedSize != 0);
			}
		}

		public int UncompressedSize
		{
			get
			{
				return this.uncompressedSize;
			}
		}
	}

	/// <summary>
	/// One country offered for download, holding its comma-separated terrain names split into a
	/// list and its high-resolution tiles expanded to file names.
	/// </summary>
	class AvailableCountry
	{
		int id;
		string name;
		IEnumerable<string> terrainFiles;
		IEnumerable<string> highResTerrainTiles;
		List<ChartFile> charts;

		public AvailableCountry(int id, string name, string terrainFiles, string highResTerrainTiles)
		{
			this.id = id;
			this.name = name;
			// Empty entries are dropped; a null string throws here, whereas a null high-resolution
			// string just leaves that list null.
			this.terrainFiles = terrainFiles.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (highResTerrainTiles != null)
			{
				this.highResTerrainTiles = ParseHighResTerrainTiles(highResTerrainTiles);
			}
			this.charts = new List<ChartFile>();
		}

		/// <summary>
		/// Every entry must be an integer after trimming; an empty entry such as in "1,,2" throws
		/// FormatException.
		/// </summary>
		IEnumerable<string> ParseHighResTerrainTiles(string highResTerrainTiles)
		{
			List<string> requiredTerrainTiles = new List<string>();

			string[] terrains = highResTerrainTiles.Split(new char[] { ',' });
			int[] values = new int[terrains.Length];
			for (int i = 0; i < terrains.Length; i++)
			{
				values[i] = int.Parse(terrains[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
			}
			AddTerrainTiles(requiredTerrainTiles, values);

			return requiredTerrainTiles;
		}

		/// <summary>
		/// Reads the numbers as triples of latitude, first longitude and last longitude; a count
		/// not divisible by three reads past the array end and throws.
		/// </summary>
		void AddTerrainTiles(List<string> requiredTerrainTiles, params int[] coordinates)
		{
			for (int i = 0; i < coordinates.Length; )
			{
				int latitude = coordinates[i++];
				int longitudeStart = coordinates[i++];
				int longitudeEnd = coordinates[i++];
				for (int thisLongitude = longitudeStart; thisLongitude <= longitudeEnd; thisLongitude++)
				{
					// E.g. the triple 50, -2, 0 gives three tile names at latitude 50 for
					// longitudes -2, -1 and 0, each ending in the SRTM3 extension plus ".ZIP".
					string f = Srtm3Dem.GetTileName(thisLongitude, latitude) + Srtm3Dem.EXTENSION + ".ZIP";
					if (!requiredTerrainTiles.Contains(f)) requiredTerrainTiles.Add(f);
				}
			}
		}

		public override string ToString()
		{
			return this.Name;
		}

		public int ID
		{
			get
			{
				return this.id;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public IEnumerable<string> TerrainFiles
		{
			get
			{
				return this.terrainFiles;
			}
		}

		public IEnumerable<string> HighResTerrainTiles
		{
			get
			{
				return this.highResTerrainTiles;
			}
		}

		public List<ChartFile> Charts
		{
			get
			{
				return this.charts;
			}
		}
	}

	class TerrainTileEventArgs : EventArgs
	{
		string filename;

		public TerrainTileEventArgs(string filename)
		{
			this.filename = filename;
		}

		public string Filename
		{
			get
			{
				return this.filename;
			}
		}
	}

	class ChartEventArgs : EventArgs
	{
		ChartFile chart;

		public ChartEventArgs(ChartFile chart)
		{
			this.chart = chart;
		}

		public ChartFile Chart
		{
			get
			{
				return this.chart;
			}
		}
	}
}
