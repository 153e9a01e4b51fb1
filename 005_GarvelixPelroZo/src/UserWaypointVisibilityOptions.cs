using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Options collection which stores flags related to the visibility of user waypoint files.
    /// </summary>
    [NoCloud]
    public class UserWaypointVisibilityOptions : CustomSerializedOptions, IUserWaypointVisibilityOptions
    {
        /// <summary>
        /// Default ctor.
        /// </summary>
        public UserWaypointVisibilityOptions()
        {
            // File names are matched case-insensitively and culture-invariantly, so "A.wpt" and
            // "a.wpt" share one entry.
            this.hiddenFiles = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Event that's fired when these options change.
        /// </summary>
        public event EventHandler OptionsChanged;

        /// <summary>
        /// Fire the OptionsChanged event.
        /// </summary>
        protected virtual void OnOptionsChanged(EventArgs e)
        {
            // Fire event
            if (this.OptionsChanged != null)
                this.OptionsChanged(this, e);
        }
        
        /// <summary>
        /// Not written by Serialize, so this flag lasts only for the session.
        /// </summary>
        bool cloudFilesDirty;
        /// <summary>
        /// 'Dirty' flag for the cloud synced files package
        /// </summary>
        public bool CloudFilesDirty
        {
            get { return this.cloudFilesDirty; }
            set
            {
                // Raises OptionsChanged only on an actual change, so setting the same value twice
                // fires nothing.
                if (value != this.cloudFilesDirty)
                {
                    this.cloudFilesDirty = value;
                    this.OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Used as a set: only the keys matter, and every stored value is true.
        /// </summary>
        private Dictionary<String, bool> hiddenFiles;

        private bool initialInformationShown;
        /// <summary>
        /// Set to true once we've shown the initial 'user waypoints can be cloud synced, you have X files' dialog
        /// </summary>
        public bool InitialInformationShown
        {
            get { return this.initialInformationShown; }
            // Unlike CloudFilesDirty, this setter raises no OptionsChanged event.
            set { this.initialInformationShown = value;  }
        }
        
        private bool aerialPhotographyShown;
        /// <summary>
        /// Flag to determine if the aerial photography layer is set to be visible
        /// </summary>
        public bool AerialPhotographyShown
        {
            get { return this.aerialPhotographyShown; }
            // Not written by Serialize, so this flag is not persisted.
            set { this.aerialPhotographyShown = value; }
        }

        /// <summary>
        /// Records the visibility status for the given UserWaypoint file.
        /// </summary>
        public void SetVisibilityForFile(UserWaypointFile file, bool visible)
        {
            bool changed = false;
            // Only the file name is stored, so files with the same name in different folders share
            // one visibility flag.
            string filename = Path.GetFileName(file.File);
            if (visible)
            {
                if (this.hiddenFiles.ContainsKey(filename)) { this.hiddenFiles.Remove(filename); changed = true; }
            }
            else
            {
                if (!this.hiddenFiles.ContainsKey(filename)) { this.hiddenFiles[filename] = true; changed = true; }
            }

            // The event fires only when the hidden set actually changed.
            if (changed)
                this.OnOptionsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Determines if the given UserWaypoint file should be mapped by PelroZo, based on
        /// the options set therein.
        /// </summary>
        public bool ShouldMapUserWaypointFile(UserWaypointFile file)
        {
            bool result = true;
            // Any file not listed as hidden is mapped by default.
            if (this.hiddenFiles.ContainsKey(Path.GetFileName(file.File))) result = false;
            return result;
        }

        internal override void Serialize(ApplicationEnvironment environment, XmlTextWriter writer)
        {
            // The General element always comes first, followed by one HiddenFile element per
            // hidden file.
            writer.WriteStartElement("General");
            writer.WriteAttributeString("InitialInformationShown", this.InitialInformationShown.ToString());
            writer.WriteEndElement();
            foreach (var item in this.hiddenFiles)
            {
                writer.WriteStartElement("HiddenFile");
                writer.WriteAttributeString("Name", item.Key);
                writer.WriteEndElement();
            }
        }

        internal override void Deserialize(ApplicationEnvironment environment, XmlNode node)
        {
            // Loading replaces the hidden set; InitialInformationShown keeps its prior value when
            // there is no General element.
            this.hiddenFiles.Clear();

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "HiddenFile")
                {
                    // A HiddenFile element without a Name attribute throws here.
                    string name = child.Attributes["Name"].Value;
                    this.hiddenFiles[name] = true;
                }
                else if (child.Name == "General")
                {
                    // Boolean.Parse throws on anything except "True" or "False", in any letter
                    // case.
                    this.initialInformationShown = Boolean.Parse(child.Attributes["InitialInformationShown"].Value);
                }
            }

            // Fires unconditionally after loading, even when nothing changed.
            this.OnOptionsChanged(EventArgs.Empty);
        }
    }
}
