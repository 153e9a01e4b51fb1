/*
 * Builds a table screen where the pilot picks a circuit and a join type for one runway end, then
 * hands the resulting approach to the extended centreline plotter. The constructor splits the
 * runway's full circuits by direction, finds an orientation-only circuit per direction, and
 * preselects either a circuit that suits the aircraft's airframe type or a fallback direction.
 * PopulateCore rebuilds every row from three shared fields: selectedFullCircuit,
 * selectedGenericCircuitDirection and showingExtraCircuits. Circuit clicks change those fields and
 * call Populate to redraw, while join clicks call CreateApproach, which uses the selected full
 * circuit if there is one, otherwise the generic direction.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Color = System.Drawing.Color;
using Garvelix.PelroZo.UI;
using Android.Views;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Screen for one runway end; its selection state lives in fields so that each Populate call
    /// redraws the rows with the current checkmark.
    /// </summary>
    class VisualApproachScreen : SimpleTableViewController
    {
        ApplicationEnvironment environment;

        RunwayAtAirfield selectedRunway;

        /// <summary>
        /// Full circuits for this runway end, in the order GetFullCircuits yields them; set once in
        /// the constructor.
        /// </summary>
        List<AirfieldCircuit> leftFullCircuits;
        List<AirfieldCircuit> rightFullCircuits;

        /// <summary>
        /// Orientation-only circuits per direction; either may be null when the airfield guidance
        /// has none.
        /// </summary>
        AirfieldTrafficGuidance leftOrientationCircuit;
        AirfieldTrafficGuidance rightOrientationCircuit;

        /// <summary>
        /// Once true, unsuitable circuits are listed and the "Show More Circuits" row is dropped;
        /// no code shown sets it back to false.
        /// </summary>
        bool showingExtraCircuits;
        /// <summary>
        /// When non-null this circuit drives CreateApproach; when null,
        /// selectedGenericCircuitDirection is used instead.
        /// </summary>
        AirfieldCircuit selectedFullCircuit;
        /// <summary>
        /// Starts at the same cast value that OnSpecificCircuitApproachClicked assigns when a full
        /// circuit is picked.
        /// </summary>
        Garvelix.Aviation.CircuitDirection selectedGenericCircuitDirection = (Garvelix.Aviation.CircuitDirection)255;

        public VisualApproachScreen(ApplicationEnvironment environment, RunwayAtAirfield runway)
        {
            this.environment = environment;
            selectedRunway = runway;
            Title = "Runway " + runway.RunwayEnd.Identifier + " Visual Approach";

            // Warnings are gathered first so the header layout is only attached when at least one
            // NOTAM exists.
            List<View> warningViews = new List<View>();
            AddRunwayNotamWarnings(warningViews);

            LinearLayout headerView = new(Context) { Orientation = Orientation.Vertical };
            foreach (View warningView in warningViews)
                headerView.AddView(warningView);

            if (warningViews.Count > 0)
                HeaderView = headerView;

            leftOrientationCircuit = AirfieldTrafficGuidance.FindNonFullLateralCircuit(runway.Airfield, runway.RunwayEnd, Garvelix.Aviation.CircuitDirection.LeftHand);
            leftFullCircuits = new List<AirfieldCircuit>(GetFullCircuits(runway, Garvelix.Aviation.CircuitDirection.LeftHand));
            rightOrientationCircuit = AirfieldTrafficGuidance.FindNonFullLateralCircuit(runway.Airfield, runway.RunwayEnd, Garvelix.Aviation.CircuitDirection.RightHand);
            rightFullCircuits = new List<AirfieldCircuit>(GetFullCircuits(runway, Garvelix.Aviation.CircuitDirection.RightHand));

            List<AirfieldCircuit> allCircuits = new List<AirfieldCircuit>();
            allCircuits.AddRange(leftFullCircuits);
            allCircuits.AddRange(rightFullCircuits);

            // Left circuits are added before right ones, so when both sides have a suitable
            // circuit the first suitable left-hand one is preselected.
            selectedFullCircuit = GetFirstCircuitMatchingAircraftType(allCircuits, environment.Trip.Aircraft.AirframeType);

            // No suitable full circuit was found, so the fallback chain below picks something and
            // also turns on the extra listing.
            if (selectedFullCircuit == null)
            {
                // Nothing appropriate, show extras.
                showingExtraCircuits = true;

                // If only one side has full circuits, its first one is chosen even though it
                // failed the suitability test.
                if (leftFullCircuits.Count > 0 && rightFullCircuits.Count == 0)
                {
                    selectedFullCircuit = leftFullCircuits[0];
                }
                else if (rightFullCircuits.Count > 0 && leftFullCircuits.Count == 0)
                {
                    selectedFullCircuit = rightFullCircuits[0];
                }
                else if (leftOrientationCircuit != null && IsGenericCircuitSuitableForAircraftType(leftOrientationCircuit, environment.Trip.Aircraft.AirframeType))
                {
                    selectedGenericCircuitDirection = Garvelix.Aviation.CircuitDirection.LeftHand;
                }
                else if (rightOrientationCircuit != null && IsGenericCircuitSuitableForAircraftType(rightOrientationCircuit, environment.Trip.Aircraft.AirframeType))
                {
                    selectedGenericCircuitDirection = Garvelix.Aviation.CircuitDirection.RightHand;
                }
                else if (leftOrientationCircuit == null && rightOrientationCircuit != null)
                {
                    selectedGenericCircuitDirection = Garvelix.Aviation.CircuitDirection.RightHand;
                }
                else
                {
                    selectedGenericCircuitDirection = Garvelix.Aviation.CircuitDirection.LeftHand;
                }
            }
        }

        /// <summary>
        /// True if any circuit data at all exists for this runway end; PopulateCore uses it to
        /// decide whether a missing side may be hidden.
        /// </summary>
        bool KnownCircuits
        {
            get
            {
                return leftFullCircuits.Count > 0 || rightFullCircuits.Count > 0 || leftOrientationCircuit != null || rightOrientationCircuit != null;
            }
        }

        /// <summary>
        /// A circuit with no traffic levels counts as suitable; otherwise only the first level is
        /// checked.
        /// </summary>
        bool IsGenericCircuitSuitableForAircraftType(AirfieldTrafficGuidance circuit, AircraftSymbolType airframeType)
        {
            return circuit.TrafficLevels.Length == 0 || circuit.TrafficLevels[0].IsSuitableForAircraft(airframeType);
        }

        /// <summary>
        /// Returns the first circuit in list order whose traffic level is null or suits the
        /// airframe, or null if none does.
        /// </summary>
        AirfieldCircuit GetFirstCircuitMatchingAircraftType(List<AirfieldCircuit> circuits, AircraftSymbolType airframeType)
        {
            foreach (AirfieldCircuit circuit in circuits)
            {
                if (circuit.TrafficLevel == null || circuit.TrafficLevel.IsSuitableForAircraft(airframeType))
                    return circuit;
            }

            return null;
        }

        /// <summary>
        /// Lazy iterator: the guidance lookup and the filtering run each time the result is
        /// enumerated, which is why the constructor copies it into lists.
        /// </summary>
        public static IEnumerable<AirfieldCircuit> GetFullCircuits(RunwayAtAirfield selectedRunway, Garvelix.Aviation.CircuitDirection direction)
        {
            foreach (AirfieldCircuit circuit in AirfieldTrafficGuidance.GetCircuitsForRunway(selectedRunway.Airfield, selectedRunway.RunwayEnd, false))
            {
                if (circuit.LateralCircuit.IsFullCircuit(selectedRunway.Runway) &&
                    AirfieldTrafficGuidance.GetCircuitDirection(circuit.LateralCircuit, selectedRunway.RunwayEnd) == direction)
                {
                    yield return circuit;
                }
            }
        }

        /// <summary>
        /// Airfields without an ICAO entity get no NOTAM warnings. Each NOTAM's E item becomes one
        /// yellow warning view sized to the current Width.
        /// </summary>
        void AddRunwayNotamWarnings(List<View> warningViews)
        {
            if (selectedRunway.Airfield.IcaoEntity == null)
                return;

            foreach (var notam in environment.DataManager.NotamManager.GetFilteredRunwayNotams(selectedRunway.Airfield.IcaoEntity, selectedRunway.RunwayEnd.Identifier))
            {
                string notamText = notam.ItemE;
                warningViews.Add(new Planning.PlanningWarningView(notamText, PelroZoColorTable.YellowWarningColors, WarningActionType.None, Width));
            }
        }

        /// <summary>
        /// Rows are built in three groups: an optional cancel row, then circuits, then join types.
        /// The circuit group reads the selection fields, so this must run again after any selection
        /// change.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

            if (environment.InFlightServices.ExtendedCentrelinePlotter.IsExplicitApproach)
            {
                var cancelItems = new List<TableViewItem>();
                cancelItems.Add(new TableViewItem("Cancel Current Approach"));
                cancelItems[cancelItems.Count - 1].Clicked += (sender, e) => { CancelCurrentApproach(); };
                categories.Add(new TableViewCategory(null, cancelItems));
            }

            // Set by AddFullCircuits and by the orientation checks whenever a row was hidden; it
            // later decides whether "Show More Circuits" appears.
            List<TableViewItem> circuitItems = new List<TableViewItem>();
            bool extraAvailable = false;

            AddFullCircuits(circuitItems, Garvelix.Aviation.CircuitDirection.LeftHand, ref extraAvailable);
            AddFullCircuits(circuitItems, Garvelix.Aviation.CircuitDirection.RightHand, ref extraAvailable);

            // With no full left circuit, the left orientation row is hidden (and the extras flag
            // raised) only if circuits are known elsewhere, the left one is missing or unsuitable,
            // and extras are off. Example: an airfield with no circuit data has KnownCircuits
            // false, so both orientation rows are shown with no highlight.
            if (leftFullCircuits.Count == 0)
            {
                if (KnownCircuits && (leftOrientationCircuit == null || !IsGenericCircuitSuitableForAircraftType(leftOrientationCircuit, environment.Trip.Aircraft.AirframeType)) && !showingExtraCircuits)
                {
                    extraAvailable = true;
                }
                else
                {
                    string text = "Left Hand";
                    string detail = "Orientation Purposes Only";

                    // The traffic label and level are used only when there is exactly one traffic
                    // level; with several, the row keeps the plain text.
                    if (leftOrientationCircuit != null && leftOrientationCircuit.TrafficLevels.Length == 1 && leftOrientationCircuit.TrafficLevels[0].Traffic != AirfieldTrafficGuidanceTrafficType.Unspecified)
                        text += " (" + leftOrientationCircuit.TrafficLevels[0].GetFriendlyApplicableTraffic(", ") + ")";

                    if (leftOrientationCircuit != null && leftOrientationCircuit.TrafficLevels.Length == 1)
                        detail = AirfieldTrafficGuidanceLevel.FormatCircuitLevel(leftOrientationCircuit.TrafficLevels[0].Level) + ", " + detail;

                    circuitItems.Add(new TableViewDetailItem(text, detail) { Accessory = (selectedGenericCircuitDirection == Garvelix.Aviation.CircuitDirection.LeftHand) ? TableCellAccessory.Checkmark : TableCellAccessory.None });
                    // Highlighted only when an orientation circuit really exists; a row shown
                    // purely as a fallback direction stays uncoloured.
                    circuitItems[circuitItems.Count - 1].BackColor = (leftOrientationCircuit != null) ? suitableColor : Color.Empty;
                    circuitItems[circuitItems.Count - 1].Clicked += (sender, e) => { SelectCircuitDirection(Garvelix.Aviation.CircuitDirection.LeftHand); };
                }
            }

            if (rightFullCircuits.Count == 0)
            {
                // Same rule as the left-hand block, applied to the right side.
                if (KnownCircuits && (rightOrientationCircuit == null || !IsGenericCircuitSuitableForAircraftType(rightOrientationCircuit, environment.Trip.Aircraft.AirframeType)) && !showingExtraCircuits)
                {
                    extraAvailable = true;
                }
                else
                {
                    string text = "Right Hand";
                    string detail = "Orientation Purposes Only";

                    if (rightOrientationCircuit != null && rightOrientationCircuit.TrafficLevels.Length == 1 && rightOrientationCircuit.TrafficLevels[0].Traffic != AirfieldTrafficGuidanceTrafficType.Unspecified)
                        text += " (" + rightOrientationCircuit.TrafficLevels[0].GetFriendlyApplicableTraffic(", ") + ")";

                    if (rightOrientationCircuit != null && rightOrientationCircuit.TrafficLevels.Length == 1)
                        detail = AirfieldTrafficGuidanceLevel.FormatCircuitLevel(rightOrientationCircuit.TrafficLevels[0].Level) + ", " + detail;

                    circuitItems.Add(new TableViewDetailItem(text, detail) { Accessory = (selectedGenericCircuitDirection == Garvelix.Aviation.CircuitDirection.RightHand) ? TableCellAccessory.Checkmark : TableCellAccessory.None });
                    circuitItems[circuitItems.Count - 1].BackColor = (rightOrientationCircuit != null) ? suitableColor : Color.Empty;
                    circuitItems[circuitItems.Count - 1].Clicked += (sender, e) => { SelectCircuitDirection(Garvelix.Aviation.CircuitDirection.RightHand); };
                }
            }

            // The row appears only while extras are hidden and at least one circuit or orientation
            // row was held back.
            if (extraAvailable && !showingExtraCircuits)
            {
                circuitItems.Add(new TableViewItem("Show More Circuits"));
                circuitItems[circuitItems.Count - 1].Clicked += OnMoreCircuitsClicked;
            }

            categories.Add(new TableViewCategory("Circuit", circuitItems));
            List<TableViewItem> joinItems = new List<TableViewItem>();

            // The overhead join row is offered only for airfields matched by
            // ShouldOfferStandardOverheadJoin; the other join rows are always listed.
            if (ShouldOfferStandardOverheadJoin())
            {
                joinItems.Add(new TableViewItem("Standard Overhead"));
                joinItems[joinItems.Count - 1].Clicked += (sender, e) => { CreateApproach(CircuitJoinType.StandardOverhead); };
            }
            joinItems.Add(new TableViewItem("Downwind"));
            joinItems[joinItems.Count - 1].Clicked += (sender, e) => { CreateApproach(CircuitJoinType.Downwind); };

            joinItems.Add(new TableViewItem("Downwind 45°"));
            joinItems[joinItems.Count - 1].Clicked += (sender, e) => { CreateApproach(CircuitJoinType.StandardDownwind45); };

            joinItems.Add(new TableViewItem("Downwind 90°"));
            joinItems[joinItems.Count - 1].Clicked += (sender, e) => { CreateApproach(CircuitJoinType.StandardDownwind90); };

            joinItems.Add(new TableViewItem("Base"));
            joinItems[joinItems.Count - 1].Clicked += (sender, e) => { CreateApproach(CircuitJoinType.Base); };

            joinItems.Add(new TableViewItem("Long Finals"));
            joinItems[joinItems.Count - 1].Clicked += (sender, e) => { CreateApproach(CircuitJoinType.LongFinals); };

            categories.Add(new TableViewCategory("Join", joinItems));

            return new TableViewItemSource(categories);
        }

        /// <summary>
        /// Shows the held-back circuits; the redraw then omits this row because
        /// showingExtraCircuits is now true.
        /// </summary>
        void OnMoreCircuitsClicked(object sender, EventArgs e)
        {
            showingExtraCircuits = true;
            Populate();
        }

        /// <summary>
        /// Appends one row per full circuit in the given direction. Unsuitable circuits are skipped
        /// while extras are hidden, and extraAvailable is raised so the caller can offer them.
        /// </summary>
        void AddFullCircuits(List<TableViewItem> items, Garvelix.Aviation.CircuitDirection direction, ref bool extraAvailable)
        {
            IEnumerable<AirfieldCircuit> circuits = (direction == Garvelix.Aviation.CircuitDirection.LeftHand) ? leftFullCircuits : rightFullCircuits;

            foreach (AirfieldCircuit circuit in circuits)
            {
                bool suitable = circuit.TrafficLevel == null || circuit.TrafficLevel.IsSuitableForAircraft(environment.Trip.Aircraft.AirframeType);

                if (!suitable && !showingExtraCircuits)
                {
                    extraAvailable = true;
                    continue;
                }

                string text = (direction == Garvelix.Aviation.CircuitDirection.LeftHand) ? "Left Hand" : "Right Hand";
                string detail;

                if (circuit.TrafficLevel != null && circuit.TrafficLevel.Traffic != AirfieldTrafficGuidanceTrafficType.Unspecified)
                    text += " (" + circuit.TrafficLevel.GetFriendlyApplicableTraffic(", ") + ")";

                // With no traffic level, VerticalPosition.Invalid is passed to the level
                // formatter.
                detail = AirfieldTrafficGuidanceLevel.FormatCircuitLevel((circuit.TrafficLevel != null) ? circuit.TrafficLevel.Level : VerticalPosition.Invalid);

                // Non-empty lateral notes are appended to the detail after a comma.
                if (circuit.LateralCircuit.Notes != null && circuit.LateralCircuit.Notes.Length > 0)
                    detail += ", " + circuit.LateralCircuit.Notes;

                // Tag holds the circuit so the shared click handler can tell which row was tapped.
                items.Add(new TableViewDetailItem(text, detail) { Tag = circuit, Accessory = (circuit == selectedFullCircuit) ? TableCellAccessory.Checkmark : TableCellAccessory.None });
                items[items.Count - 1].BackColor = suitable ? suitableColor : Color.Empty;
                items[items.Count - 1].Clicked += OnSpecificCircuitApproachClicked;
            }
        }

        /// <summary>
        /// Selecting a full circuit clears the generic direction, so only this circuit shows a
        /// checkmark after the redraw.
        /// </summary>
        void OnSpecificCircuitApproachClicked(object sender, EventArgs e)
        {
            AirfieldCircuit circuit = (AirfieldCircuit)((TableViewItem)sender).Tag;

            selectedFullCircuit = circuit;
            selectedGenericCircuitDirection = (Garvelix.Aviation.CircuitDirection)255;

            Populate();
        }

        /// <summary>
        /// Selecting a direction clears the full circuit, which makes CreateApproach build a
        /// generic approach.
        /// </summary>
        void SelectCircuitDirection(Garvelix.Aviation.CircuitDirection direction)
        {
            selectedFullCircuit = null;
            selectedGenericCircuitDirection = direction;

            Populate();
        }

        /// <summary>
        /// True when the airfield's ICAO identifier starts with "EG"; airfields without an
        /// identifier, or with another prefix, fall back to the position test.
        /// </summary>
        bool ShouldOfferStandardOverheadJoin()
        {
            Aerodrome airfield = selectedRunway.Airfield;

            if (airfield.IcaoEntity != null && airfield.IcaoEntity.Identifier.StartsWith("EG"))
                return true;

            return IsInUK(airfield.Position);
        }

        /// <summary>
        /// Tests the position against three polygons in turn and stops at the first hit.
        /// </summary>
        static bool IsInUK(EarthPosition position)
        {
            return GeometryUtilities.PointInPolygon(Gar.mainLandPolygon, position) ||
                   GeometryUtilities.PointInPolygon(Gar.isleOfManPolygon, position) ||
                   GeometryUtilities.PointInPolygon(Gar.northernIrelandPolygon, position);
        }

        /// <summary>
        /// Reads and writes selectedGenericCircuitDirection directly, without the redraw that
        /// SelectCircuitDirection performs.
        /// </summary>
        Garvelix.Aviation.CircuitDirection CircuitDirection
        {
            get { return selectedGenericCircuitDirection; }
            set { selectedGenericCircuitDirection = value; }
        }

        /// <summary>
        /// Closes any popovers before clearing the plotter's explicit approach.
        /// </summary>
        void CancelCurrentApproach()
        {
            UserInterfaceHelpers.DismissPopovers();
            environment.InFlightServices.ExtendedCentrelinePlotter.ClearExplicitApproach();
        }

        /// <summary>
        /// Popovers are dismissed first. A selected full circuit yields a specific approach whose
        /// direction is derived from the circuit's lateral path relative to the runway end;
        /// otherwise a generic approach uses the stored direction. The choice is then handed to the
        /// plotter and recorded as feature use.
        /// </summary>
        void CreateApproach(CircuitJoinType joinType)
        {
            UserInterfaceHelpers.DismissPopovers();
            RunwayApproach approach;

            if (selectedFullCircuit != null)
                approach = new SpecificCircuitApproach(selectedRunway.Airfield, selectedRunway.RunwayEnd, AirfieldTrafficGuidance.GetCircuitDirection(selectedFullCircuit.LateralCircuit, selectedRunway.RunwayEnd), joinType, selectedFullCircuit);
            else
                approach = new GenericCircuitApproach(selectedRunway.Airfield, selectedRunway.RunwayEnd, selectedGenericCircuitDirection, joinType);

            environment.InFlightServices.ExtendedCentrelinePlotter.SelectExplicitApproach(approach);
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.SelectedVisualApproach);
        }

        /// <summary>
        /// Background for suitable rows, made by interpolating between green and white with a
        /// factor of 0.85.
        /// </summary>
        static readonly Color suitableColor = ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.85f);
    }
}
