using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Setup;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Saves and loads state relating to the logged-in user, including a
	/// deserialized settings file.
	/// </summary>
	class StateSerialization
	{
		private ApplicationEnvironment environment;
		private IndependentTimer minuteTimer;

		private bool plateCacheDirty;
		private bool notamHidingStateDirty;

		/// <summary>
		/// The minute timer is created disabled; it is enabled only after LoadStateBackgroundThread
		/// has queued its loads, so periodic saves never overwrite state that has not been read
		/// yet.
		/// </summary>
		public StateSerialization(ApplicationEnvironment environment)
		{
			this.environment = environment;

			minuteTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
			minuteTimer.Tick += OnMinuteTimerTick;
		}

		/// <summary>
		/// A missing settings file leaves the options at their defaults; any read or parse failure
		/// is shown to the user rather than thrown, so startup continues with whatever was
		/// deserialized before the failure.
		/// </summary>
		public void LoadSettingsFromSettingsFile()
		{
			try
			{
				string settingsFile = Path.Combine(StorageServices.Instance.SettingsPath, "settings.xml");
				if (!File.Exists(settingsFile)) { return; }

				using (FileStream stream = File.OpenRead(settingsFile))
				{
					XmlOptionsSerializer.DeserializeOptions(environment.Options, stream, environment, false);
				}

			}
			catch (System.Xml.XmlException exception)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeErrorReadingSettingsFile, "XML", exception.Message));
			}
			catch (UnauthorizedAccessException exception)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeErrorReadingSettingsFile, "Unauthorised Access", exception.Message));
			}
			catch (IOException exception)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeErrorReadingSettingsFile, "IO", exception.Message));
			}
			catch (Exception exception)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeErrorReadingSettingsFile, exception.GetType().Name, exception.Message));
			}
		}

		private void OnMinuteTimerTick(object sender, EventArgs e)
		{
			SaveState();
		}

		/// <summary>
		/// Runs every minute once loading is enabled. Settings are always written; the other caches
		/// are written only after the timer has been enabled, so an early call cannot replace saved
		/// files with empty state.
		/// </summary>
		public void SaveState()
		{
			// An empty title means no aircraft file matched, and LoadAircraft skips restoring when
			// the title is empty.
			AircraftFile smf = environment.AircraftManager.FindFileForAircraft(environment.Trip.Aircraft);
			environment.Options.LastDisplayOptions.LastAircraftFileTitle = smf != null ? Path.GetFileNameWithoutExtension(smf.File) : string.Empty;

			if (environment.Interface.MapController != null)
			{
				environment.Options.LastDisplayOptions.LastMapCentrePosition = environment.Interface.MapController.MapView.Projection.CentrePoint;
				environment.Options.LastDisplayOptions.LastMapScale = environment.Interface.MapController.MapView.Projection.Scale;
			}

			// Serialize settings to temporary file
			try
			{
				// Writing to a temporary file first means a serialization failure leaves the
				// existing settings.xml untouched; only a complete file is moved into place.
				string tempFile = Path.GetTempFileName();
				XmlOptionsSerializer.SerializeOptions(environment.Options, tempFile, environment);

				// Move to final name, and do it on the same thread as the other operations
				string finalTarget = Path.Combine(StorageServices.Instance.SettingsPath, "settings.xml");
				// File.Move throws if the target exists, so the old file must be deleted first; a
				// crash between the delete and the move leaves no settings file, which loads as
				// defaults.
				if (File.Exists(finalTarget))
				{
					File.Delete(finalTarget);
				}
				File.Move(tempFile, finalTarget);
			}
			catch (Exception exception)
			{
				// If settings could not be saved, nothing else is saved on this tick either.
				Console.WriteLine(exception);
				return;
			}

			// Anything below this point only runs once the saved state has been loaded

			if (!minuteTimer.IsEnabled)
			{
				return;
			}

			if (notamHidingStateDirty)
			{
				environment.NotamDownloadManager.SaveState();
				notamHidingStateDirty = false;
			}

			environment.TafMetarService.SerializeIfNecessary();

			if (plateCacheDirty)
			{
				string plateCacheMetaFile = Path.Combine(StorageServices.Instance.PlatesCachePath, "index.xml");
				try
				{
					// This is a safe write - if the main body fails, it won't delete the output file
					using (SwitchedFileStream2 stream2 = new SwitchedFileStream2(plateCacheMetaFile))
					{
						environment.PlanningServices.PlateDownloadManager.Serialize(stream2.Stream);
						stream2.NotifySuccess();
					}
				}
				catch
				{
				}
				// The flag is cleared even if the write failed, so a failed write is retried only
				// after the next availability change.
				plateCacheDirty = false;
			}

			string gaforPath = Path.Combine(StorageServices.Instance.SettingsPath, "gafor.bin");
			try
			{
				// With no forecasts the stale file is removed, so an empty set is never restored
				// from an older save.
				if (environment.GaforForecastManager.ForecastCount > 0)
				{
					// This is a safe write - if the main body fails, it won't delete the output file
					using (SwitchedFileStream2 stream = new SwitchedFileStream2(gaforPath))
					{
						environment.GaforForecastManager.Serialize(stream.Stream);
						stream.NotifySuccess();
					}
				}
				else if (File.Exists(gaforPath))
				{
					File.Delete(gaforPath);
				}
			}
			catch { }

			// Save autosave
			try
			{
				// An empty journey is treated as an unmodified trip, so the auto-save and its
				// companion filename file are not kept.
				if (environment.Trip.SelectedJourney.Legs.Count == 0)
				{
					// Trip hasn't been changed from default, so just delete any
					// outstanding auto-save state
					if (File.Exists(StorageServices.Instance.AutoSaveFile))
					{
						File.Delete(StorageServices.Instance.AutoSaveFile);
					}
				}
				else
				{
					using (Stream stream = FileSystem.OpenWriteStream(StorageServices.Instance.AutoSaveFile))
					{
						FlightplanFile.Save(stream, environment.DataManager, environment.Trip, true);
					}

					// Save the filename 
					string fnFile = StorageServices.Instance.AutoSaveFile + ".filename";
					// The companion file records which document the auto-save came from; it is
					// removed for an unsaved trip so a stale name is not paired with the new
					// auto-save.
					if (environment.DocumentManagement.Filename.Length > 0)
					{
						File.WriteAllText(fnFile, environment.DocumentManagement.Filename, System.Text.Encoding.UTF8);
					}
					else
					{
						FileSystem.TryDeleteFile(fnFile);
					}
				}
			}
			catch
			{
			}

			environment.UsageStatisticsManager.Flush();
		}

		/// <summary>
		/// Loads all saved app state away from the application thread.
		/// </summary>
		public void LoadStateBackgroundThread()
		{
			LoadUserWaypoints();
			LoadAircraft();
			LoadState();

			environment.EnqueueOperation(delegate
			{
				minuteTimer.IsEnabled = true;
			});

			// Handlers are attached after loading, so changes caused by loading itself do not mark
			// the caches dirty.
			environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged += OnPlateAvailabilityChanged;
			environment.DataManager.NotamManager.NotamHidingChanged += OnNotamHidingChanged;
		}

		private void OnNotamHidingChanged(object sender, EventArgs e)
		{
			notamHidingStateDirty = true;
		}

		private void OnPlateAvailabilityChanged(object sender, EventArgs e)
		{
			plateCacheDirty = true;
		}
		
		private void LoadState()
		{
			// Load NOTAMs
			SerializedNotamState notamState = environment.NotamDownloadManager.LoadSerializedState(StorageServices.Instance.SettingsPath);
			// The NOTAM state is read on this thread but applied on the application thread.
			environment.EnqueueOperation(delegate { environment.DataManager.NotamManager.LoadSerializedState(notamState); });

			// Load METARs
			environment.TafMetarService.Deserialize();

			// Load SIGMETs
			environment.SigmetService.Deserialize();

			environment.AtmosphericModelDownloader.Deserialize();
			environment.GaforService.Deserialize();

			string plateIndex = Path.Combine(StorageServices.Instance.PlatesCachePath, "index.xml");
			if (File.Exists(plateIndex))
			{
				// We deserialize this here so we can populate the plate file cache as quickly as possible
				List<AirfieldPlateResults> resultsFromFile = null;
				// A malformed index is ignored without logging; other exceptions are logged, and
				// in both cases the plate cache starts empty.
				try
				{
					using (System.IO.Stream stream = FileSystem.OpenReadStream(plateIndex))
					{
						resultsFromFile = AirfieldPlateContainer.Deserialize(stream);
					}
				}
				catch (System.Xml.XmlException)
				{
				}
				catch (Exception ex)
				{
					CrashReporter.LogException(ex, "Deserializing Plate Index");
				}

				if (resultsFromFile != null)
				{
					environment.EnqueueOperation(new Action(delegate
					{
						environment.PlanningServices.PlateDownloadManager.MergeResults(resultsFromFile);
						environment.PlateFileManager.Initialize(environment.PlanningServices.PlateDownloadManager);
					}));
				}
			}

			environment.DynamicDataManager.Deserialize();

			environment.AupService.Deserialize();

			environment.AirfieldFeedbackService.Deserialize();
			environment.AirfieldExtendedFeedbackDownloader.Deserialize();
		}

		private void LoadAircraft()
		{
			AircraftManager manager = environment.AircraftManager;

			// Already loaded from a previous login, so loading again would duplicate files.
			if (manager.SuccessfullyLoaded)
			{
				return;
			}

			// Before we proceed, kick off the next load operation so it can run concurrently with
			// subsequent ones
			IEnumerable<AircraftFile> pendingFiles = AircraftManager.BeginInitialLoad(StorageServices.Instance.AircraftPath);

			environment.EnqueueOperation(new Action(delegate
			{
				// This will register anything that was already loaded at the time of the previous call
				manager.EndInitialLoad(pendingFiles);

				// Restores the aircraft recorded by SaveState; a title with no matching file, or a
				// file with no aircraft, leaves the trip's aircraft unchanged.
				if (environment.Options.LastDisplayOptions.LastAircraftFileTitle.Length > 0)
				{
					AircraftFile smf = manager.FindAircraftFile(environment.Options.LastDisplayOptions.LastAircraftFileTitle);
					if (smf != null && smf.Aircraft != null)
					{
						environment.Trip.Aircraft = smf.Aircraft;
					}
				}
			}));
		}

		private void LoadUserWaypoints()
		{
			UserWaypointManager userWaypointManager = environment.DataManager.WaypointManager.UserWaypointManager;

			if (userWaypointManager.SuccessfullyLoaded)
			{
				// Left over from previous login
				return;
			}

			// Before we proceed, kick off the next load operation so it can run concurrently with
			// subsequent ones
			IEnumerable<UserWaypointFile> pendingFiles = UserWaypointManager.BeginInitialLoad(StorageServices.Instance.SettingsPath, StorageServices.Instance.WaypointsPath);

			environment.EnqueueOperation(new Action(delegate
			{
				// This will register anything that was already loaded at the time of the previous call
				userWaypointManager.EndInitialLoad(pendingFiles);
			}));
		}
	}
}
