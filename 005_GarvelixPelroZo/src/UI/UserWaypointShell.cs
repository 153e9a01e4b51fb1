using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// The rules the screens follow for the user's waypoint folders: which folders take new
	/// waypoints, which folder a new waypoint goes to by default, and how a waypoint is added to
	/// or changed in a folder on disk.
	/// </summary>
	internal static class UserWaypointShell
	{
		/// <summary>
		/// The folders the program fills itself: the waypoints left from the old single file, and
		/// those dropped in flight. The title is compared without its no-sync prefix.
		/// </summary>
		public static bool IsTemporaryWaypointFolder(UserWaypointFile folder)
		{
			string title = CloudStorageSync.StripNoSyncPrefix(folder.Title);
			return title == UserWaypointManager.LegacyWaypointsFileTitle || title == UserWaypointManager.DroppedWaypointsFileTitle;
		}

		/// <summary>
		/// The user creates waypoints in every folder but the temporary ones.
		/// </summary>
		public static bool CanUserCreateWaypointsIn(UserWaypointFile folder)
		{
			return !IsTemporaryWaypointFolder(folder);
		}

		/// <summary>
		/// The folder written most recently among those the user may add to, or null when there is
		/// none.
		/// </summary>
		public static UserWaypointFile GetMostRecentlyUpdatedWaypointFolder(UserWaypointManager manager)
		{
			UserWaypointFile result = null;
			foreach (UserWaypointFile folder in manager.LoadedFiles)
			{
				if (!CanUserCreateWaypointsIn(folder))
					continue;
				if (result == null || folder.FileModified > result.FileModified)
					result = folder;
			}
			return result;
		}

		/// <summary>
		/// Saves newWaypoint into folder, in place of existingWaypoint when one is being edited; an
		/// edited waypoint that moves to another folder leaves its old one. Returns false, after
		/// telling the user, when a folder cannot be written; nothing is then changed.
		/// </summary>
		public static bool AddOrEditWaypoint(UserWaypointManager manager, UserWaypoint existingWaypoint, UserWaypointFile folder, UserWaypoint newWaypoint)
		{
			string directory = StorageServices.Instance.WaypointsPath;
			try
			{
				UserWaypointFile oldFolder = existingWaypoint != null ? manager.FindFolder(existingWaypoint) : null;
				if (oldFolder != null && oldFolder != folder)
					manager.SaveChanges(directory, oldFolder, Without(oldFolder, existingWaypoint));

				List<UserWaypoint> contents = Without(folder, existingWaypoint);
				contents.Add(newWaypoint);
				manager.SaveChanges(directory, folder, contents);
				CloudStorageSyncManager.Instance?.NotifyFileSavedForImmediateUpload(folder.File);
				return true;
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return false;
			}
		}

		private static List<UserWaypoint> Without(UserWaypointFile folder, UserWaypoint waypoint)
		{
			var contents = new List<UserWaypoint>();
			if (folder.Waypoints != null)
			{
				foreach (UserWaypoint w in folder.Waypoints.Entities)
				{
					if (!object.ReferenceEquals(w, waypoint))
						contents.Add(w);
				}
			}
			return contents;
		}
	}
}
