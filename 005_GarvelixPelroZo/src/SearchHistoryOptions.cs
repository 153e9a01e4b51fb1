/*
 * Keeps up to five recent home-screen search positions, newest first, each with optional backup
 * text, and stores them as Result elements. Adding a search puts it at the front, drops older
 * entries at nearly the same place, and trims the oldest from the tail. GetWaypoints resolves each
 * stored position through the waypoint manager. When that finds nothing, it falls back to a user
 * waypoint named by the backup text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// This object accumulates the list of old home screen search results, so that they
    /// can be persisted without being part of the global options system
    /// </summary>
    public class SearchHistoryOptions : CustomSerializedOptions
    {
        /// <summary>
        /// Maximum number of entries kept after each AddRecentSearch.
        /// </summary>
        const int KEEPNUMBER = 5;

        private List<SearchHistoryItem> history;

        public SearchHistoryOptions()
        {
            this.history = new List<SearchHistoryItem>();
        }

        /// <summary>
        /// Records a new result to the search history
        /// </summary>
        public void AddRecentSearch(EarthPosition position, string backupText)
        {
            // Inserted at index 0, so the loop below, which stops before index 0, never removes
            // the new entry itself.
            this.history.Insert(0, new SearchHistoryItem { Position = position, BackupText = backupText });

            // Eliminate near-duplicates
            for (int n = this.history.Count - 1; n >= 1; n--)
            {
                // Walks backwards, so RemoveAt does not shift entries that are still to be
                // checked. Any older entry closer than 0.01 by GreatCircle.CalculateDistance
                // counts as the same place.
                if (GreatCircle.CalculateDistance(this.history[n].Position, position) < 0.01)
                    this.history.RemoveAt(n);
            }

            // Truncate to the correct number
            while (this.history.Count > KEEPNUMBER)
                this.history.RemoveAt(this.history.Count - 1);
        }

        public int HistoryCount { get { return this.history.Count; } }

        public IEnumerable<Waypoint> GetWaypoints(DataManager dataManager)
        {
            foreach (var item in this.history)
            {
                Waypoint wp = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(item.Position);
                // An entry with no matching waypoint and no backup text yields nothing, so fewer
                // waypoints than HistoryCount can come back.
                if (wp != null)
                    yield return wp;
                else if (!String.IsNullOrEmpty(item.BackupText))
                    yield return new UserWaypoint(item.BackupText, String.Empty, item.Position);
            }
        }

        internal override void Deserialize(ApplicationEnvironment environment, XmlNode node)
        {
            this.history.Clear();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "Result")
                {
                    EarthPosition position = EarthPosition.Parse(child.Attributes["Position"].Value);
                    // Invalid positions are skipped on load. A missing BackupText attribute is
                    // kept as null.
                    if (EarthPosition.IsValid(position))
                    {
                        var backup = child.Attributes["BackupText"]?.Value;
                        this.history.Add(new SearchHistoryItem(){Position = position, BackupText = backup});
                    }
                }
            }
        }

        internal override void Serialize(ApplicationEnvironment environment, XmlTextWriter writer)
        {
            foreach (var item in this.history)
            {
                writer.WriteStartElement("Result");
                // Position is written with ToString and read back with EarthPosition.Parse.
                writer.WriteAttributeString("Position", item.Position.ToString());
                writer.WriteAttributeString("BackupText", item.BackupText);
                writer.WriteEndElement();
            }
        }
    }
}
