/*
 * A text box that turns typed text into a Waypoint by looking it up in a WaypointManager, and
 * shows the match with a green tint. Each text change runs a search chosen by SelectionMode:
 * aerodrome mode splits text such as "Name (CODE)" into a name and an identifier, while waypoint
 * mode compares the raw text. Setting the Waypoint property from code does the reverse and
 * rewrites the text. The ignoreEvents flag stops these two paths from triggering each other. In
 * aerodrome mode, suggestions come from one static string collection that all instances share.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Garvelix.Mapping.Managers;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	internal class WaypointTextBox : InputTextBox
	{
        #region Events

        public event EventHandler WaypointChanged;

        #endregion

        #region Construction

        public WaypointTextBox()
        {
        }
        #endregion

        #region Event handling

        protected virtual void OnWaypointChanged(EventArgs e)
        {
            if (WaypointChanged != null)
                WaypointChanged(this, e);
        }

        /// <summary>
        /// Any edit clears Waypoint when nothing matches, including when no WaypointManager is
        /// assigned, because waypoint stays null and is still assigned below.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            if (!ignoreEvents)
            {
                Waypoint waypoint = null;

                if (WaypointManager != null)
                {
                    switch (SelectionMode)
                    {
                        case WaypointTextBoxSelectionMode.Aerodromes:
                            waypoint = PerformAerodromeSearch(Text);
                            break;
                        case WaypointTextBoxSelectionMode.Waypoints:
                            waypoint = PerformWaypointSearch(Text);
                            break;
                    }
                }

                // The flag stops the Waypoint setter from rewriting Text while the user is typing.
                // That rewrite would replace their input and raise OnTextChanged again.
                ignoreEvents = true;
                try
                {
                    Waypoint = waypoint;
                }
                finally
                {
                    ignoreEvents = false;
                }
            }
        }

        /// <summary>
        /// Every identifier is tried before any name, so an identifier match beats an earlier name
        /// match. Within each pass, the first match in AllWaypoints order wins. Comparison is
        /// case-insensitive and invariant.
        /// </summary>
        private Waypoint PerformWaypointSearch(String value)
        {
            // Look for matching identifier first
            foreach (Waypoint waypoint in WaypointManager.AllWaypoints)
                if (StringComparer.InvariantCultureIgnoreCase.Compare(waypoint.Identifier, value) == 0)
                    return waypoint;

            // Now look for matching names
            foreach (Waypoint waypoint in WaypointManager.AllWaypoints)
                if (StringComparer.InvariantCultureIgnoreCase.Compare(waypoint.Name, value) == 0)
                    return waypoint;

            return null;
        }

        /// <summary>
        /// Splits on the last '(' and only when a ')' follows it. For "ABCD (Some Field)", if
        /// IsValidIdentifier accepts ABCD, it gives identifier ABCD and name "Some Field". For
        /// "Some Field (ABCD)", the first part is not all uppercase, so the second branch gives
        /// name "Some Field" and identifier ABCD.
        /// </summary>
        private void GetNameAndIdentifierFromTypedValue(String value, out String name, out String identifier)
        {
            int open = value.LastIndexOf('(');
            if (open != -1 && value.IndexOf(')', open) != -1)
            {
                String firstBit = value.Substring(0, open).Trim();
                int close = value.IndexOf(')', open);
                String secondBit = value.Substring(open + 1, close - open - 1).Trim();

                if (firstBit == firstBit.ToUpper() && IcaoEntity.IsValidIdentifier(firstBit))
                {
                    identifier = firstBit;
                    name = secondBit;
                }
                else if ((secondBit.ToUpper() == secondBit) || (secondBit.ToLower() == secondBit))
                {
                    name = firstBit;
                    identifier = secondBit;
                }
                else
                {
                    name = value;
                    identifier = String.Empty;
                }
            }
            else if (value == value.ToUpper() && IcaoEntity.IsValidIdentifier(value))
            {
                name = String.Empty;
                identifier = value;
            }
            else
            {
                identifier = String.Empty;
                name = value;
            }
        }

        /// <summary>
        /// Match order, first hit returned: exact ICAO code, aerodrome LocalIdentifier, user
        /// waypoint identifier, aerodrome name, user waypoint name, then the name read as a
        /// four-character ICAO code. The identifier steps are skipped when parsing found no
        /// identifier.
        /// </summary>
        private Waypoint PerformAerodromeSearch(String value)
        {
            String name;
            String identifier;

            GetNameAndIdentifierFromTypedValue(value, out name, out identifier);

            // If we have an identifier, exact matches on that code are most likely
            if (identifier.Length > 0)
            {
                // If it's a valid ICAO, try and do an exact match with this. Highest priority.
                if (IcaoEntity.IsValidIdentifier(identifier))
                {
                    Aerodrome aerodrome = WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(identifier));
                    if (aerodrome != null)
                        return aerodrome;
                }

                // Now try and match with an aerodrome identifier
                foreach (Aerodrome aerodrome in WaypointManager.AerodromeManager)
                    if (aerodrome.LocalIdentifier != null && StringComparer.InvariantCultureIgnoreCase.Compare(aerodrome.LocalIdentifier, identifier) == 0)
                        return aerodrome;

                // Now try and match with a user waypoint
                foreach (UserWaypoint userWaypoint in WaypointManager.UserWaypointManager)
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(userWaypoint.Identifier, identifier) == 0)
                        return userWaypoint;
            }

            // Try and match with aerodrome names
            foreach (Aerodrome aerodrome in WaypointManager.AerodromeManager)
                if (StringComparer.InvariantCultureIgnoreCase.Compare(aerodrome.Name, name) == 0)
                    return aerodrome;

            // Now try and match with user waypoint names
            foreach (UserWaypoint userWaypoint in WaypointManager.UserWaypointManager)
                if (StringComparer.InvariantCultureIgnoreCase.Compare(userWaypoint.Name, name) == 0)
                    return userWaypoint;

            // We have no exact match. If the name is formatted as a 4 letter ICAO code,
            // try an exact match on that code
            if (name.Length == 4 && IcaoEntity.IsValidIdentifier(name))
            {
                // Now try and find an exact match for the code
                Aerodrome aerodrome = WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(name));
                // This last step covers text that parsing did not treat as an identifier, such as
                // a four-character code that is not all uppercase, provided IsValidIdentifier
                // accepts it.
                if (aerodrome != null)
                    return aerodrome;
            }

            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning a different manager rebuilds or removes autocomplete for the current mode.
        /// Existing Text is not searched again until it next changes.
        /// </summary>
        public WaypointManager WaypointManager
        {
            get
            {
                return waypointManager;
            }
            set
            {
                if (value != waypointManager)
                {
                    waypointManager = value;
                    if (SelectionMode == WaypointTextBoxSelectionMode.Aerodromes)
                        ConfigureAerodromeAutoComplete();
                    else
                        RemoveAutoComplete();
                }
            }
        }

        /// <summary>
        /// Only switches suggestions off. AutoCompleteCustomSource keeps referring to the shared
        /// collection.
        /// </summary>
        private void RemoveAutoComplete()
        {
            this.AutoCompleteMode = AutoCompleteMode.None;
        }

        /// <summary>
        /// The setter can run before a manager is assigned, because ConfigureAerodromeAutoComplete
        /// returns early when there is none.
        /// </summary>
        public WaypointTextBoxSelectionMode SelectionMode
        {
            get
            {
                return this.selectionMode;
            }
            set
            {
                if (value != selectionMode)
                {
                    selectionMode = value;
                    if (selectionMode == WaypointTextBoxSelectionMode.Aerodromes)
                        ConfigureAerodromeAutoComplete();
                    else
                        RemoveAutoComplete();
                }
            }
        }

        /// <summary>
        /// The shared list is rebuilt only when aerodrome count plus user waypoint count differs
        /// from the cached total. With 120 aerodromes and 5 user waypoints, the key is 125. A later
        /// call with the same total reuses the existing strings.
        /// </summary>
        private void ConfigureAerodromeAutoComplete()
        {
            if (waypointManager == null)
                return;

            AutoCompleteMode = AutoCompleteMode.Suggest;
            AutoCompleteSource = AutoCompleteSource.CustomSource;

            // The initial list capacity uses this total. The list can still grow past it, because
            // an aerodrome with an ICAO entity adds two entries.
            int aerodromeAndUserCount = waypointManager.AerodromeManager.Count + waypointManager.UserWaypointManager.Count;

            if (aerodromeAndUserCount != cachedAerodromeCount)
            {
                if (aerodromeStrings == null)
                    aerodromeStrings = new AutoCompleteStringCollection();
                else
                    aerodromeStrings.Clear();

                // Add to list
                List<String> aerodromeList = new List<String>(aerodromeAndUserCount);
                foreach (Aerodrome aerodrome in waypointManager.AerodromeManager)
                {
                    if (aerodrome.IcaoEntity != null)
                    {
                        // Both orders, "Name (CODE)" and "CODE (Name)", are offered.
                        // GetNameAndIdentifierFromTypedValue parses either order back into a name
                        // and a code.
                        aerodromeList.Add(aerodrome.Name + " (" + aerodrome.IcaoEntity.Identifier + ")");
                        aerodromeList.Add(aerodrome.IcaoEntity.Identifier + " (" + aerodrome.Name + ")");
                    }
                    else
                        aerodromeList.Add(aerodrome.Name);
                }

                // User waypoints are listed only as "Name (ID)". A selected entry resolves through
                // the identifier steps only when the ID is all upper or all lower case.
                foreach (UserWaypoint userWaypoint in waypointManager.UserWaypointManager)
                {
                    if (userWaypoint.Identifier.Length > 0)
                        aerodromeList.Add(userWaypoint.Name + " (" + userWaypoint.Identifier + ")");
                    else
                        aerodromeList.Add(userWaypoint.Name);
                }

                aerodromeStrings.AddRange(aerodromeList.ToArray());

                cachedAerodromeCount = aerodromeAndUserCount;
            }

            AutoCompleteCustomSource = aerodromeStrings;
        }

        /// <summary>
        /// The setter tints the box, raises WaypointChanged, and then, unless the change came from
        /// typing, rewrites the text. The event fires before the text is updated.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public Waypoint Waypoint
        {
            get
            {
                return waypoint;
            }
            
            set
            {
                if (value != waypoint)
                {
                    waypoint = value;
                    if (Waypoint != null)
                        BackColor = ColorUtility.InterpolateColors(SystemColors.Window, Color.Green, 0.1f);
                    else
                        BackColor = SystemColors.Window;

                    // Notify change
                    OnWaypointChanged(EventArgs.Empty);

                    // Additionally, update the string below if necessary
                    if (!ignoreEvents)
                    {
                        ignoreEvents = true;
                        try
                        {
                            if (Waypoint == null)
                                Text = String.Empty;
                            else
                            {
                                // Aerodromes with an ICAO entity display as "Name (CODE)". Other
                                // waypoints show only their name, so later parsing of that text
                                // relies on name matching.
                                String displayText = Waypoint.Name;
                                Aerodrome identifiedAerodrome = Waypoint as Aerodrome;
                                if (identifiedAerodrome != null && identifiedAerodrome.IcaoEntity != null)
                                    displayText += " (" + identifiedAerodrome.IcaoEntity.Identifier + ")";
                                // Setting Text raises OnTextChanged, which skips its search while
                                // ignoreEvents is true. This keeps the assigned waypoint from
                                // being replaced by a fresh lookup.
                                Text = displayText;
                            }
                        }
                        finally
                        {
                            ignoreEvents = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Static, so every WaypointTextBox shares one suggestion list and one cache key. This
        /// holds even when instances use different managers.
        /// </summary>
        private static AutoCompleteStringCollection aerodromeStrings;
        private static int cachedAerodromeCount = 0;

        private WaypointManager waypointManager;
        private Waypoint waypoint;
        private WaypointTextBoxSelectionMode selectionMode;

        /// <summary>
        /// True while one of the two paths is writing into the other. Both paths reset it in a
        /// finally block, so an exception cannot leave it set.
        /// </summary>
        private bool ignoreEvents;

        #endregion
	}
}
