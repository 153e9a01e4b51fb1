/*
 * Presents the trip's selected journey as a weight and balance table. It holds one text field per
 * fuel tank, one item per weight point, an envelope graph for Standard and Helicopter aircraft,
 * and read-only weight and centre of gravity figures for the initial and landing situations. The
 * screen follows trip.SelectedJourney only while it is shown: handlers are attached in OnAppearing
 * and detached in OnDisappeared. A change of journey, of results or of formatting options rebuilds
 * the whole table through Populate. EnvelopeView draws the graph, and FuelPlannedTableItem2 edits
 * one tank's planned fuel.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using TableCell = Garvelix.PelroZo.UI.TableCell;

namespace Garvelix.PelroZo.Briefing
{
    internal class WeightBalanceScreen : SimpleTableViewController
    {
        private DataManager dataManager;
        private Trip trip;
        private Journey selectedJourney;
        private LicensingService licensing;

        /// <summary>
        /// This view is kept across rebuilds so that each Populate reuses it. The SelectedJourney
        /// setter discards it whenever the journey changes.
        /// </summary>
        private EnvelopeView envelopeView;

        public WeightBalanceScreen(DataManager dataManager, Trip trip, LicensingService licensing)
        {
            this.dataManager = dataManager;
            this.trip = trip;
            this.licensing = licensing;
            Title = Properties.LanguageStrings.WindowWeightAmpersandBalance;
        }

        private void OnBackClicked(object sender, EventArgs e)
        {
            ((NavigationController)Parent).Pop();
        }

        /// <summary>
        /// Returns false so the base table view does not focus the first item. When a journey is
        /// shown, that first item is normally a fuel text field.
        /// </summary>
        public override bool AutoFocusFirstItem
        {
            get { return false; }
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();
            // With no journey or no trip, the table is left empty, as happens after the screen has
            // disappeared.
            if (SelectedJourney != null && SelectedJourney.Trip != null)
            {
                // Fuel points.
                var items = new List<TableViewItem>();
                var fuelPoints = selectedJourney.Trip.Aircraft.GetFuelTanks();
                foreach (var fuelPoint in fuelPoints)
                {
                    // When there is only one tank, it is labelled with the generic planned-fuel
                    // text instead of its own name.
                    items.Add(new FuelPlannedTableItem2(SelectedJourney, fuelPoint, fuelPoints.Count == 1));
                }
                categories.Add(new TableViewCategory(null, items));

                // Weight points.
                items = new List<TableViewItem>();
                foreach (var weightPoint in SelectedJourney.Trip.Aircraft.GetWeightPoints())
                {
                    items.Add(new WeightPlannedTableItem(SelectedJourney, weightPoint));
                }
                categories.Add(new TableViewCategory(null, items));

                // The envelope.
                if (SelectedJourney.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Standard || SelectedJourney.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
                {
                    // The view is created on the first rebuild after a journey change and then
                    // kept. Rebuilds caused by result or formatting changes therefore reuse the
                    // same view.
                    if (envelopeView == null)
                    {
                        envelopeView = new EnvelopeView(SelectedJourney);
                    }
                    items = new List<TableViewItem>();
                    items.Add(new TableViewControlHostItem(envelopeView, 0));
                    categories.Add(new TableViewCategory(null, items));
                }

                // Initial situation.
                items = new List<TableViewItem>();
                var initialSituation = SelectedJourney.WeightBalanceFuel.Results.InitialSituation;
                // The section is headed Takeoff when a takeoff result exists, and Start otherwise.
                string title = SettingsScreen.TrimColon((SelectedJourney.WeightBalanceFuel.Results.Takeoff != null) ? Properties.LanguageStrings.LabelTakeoff : Properties.LanguageStrings.LabelStart);

                // Aircraft weight, CG.
                items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelWeight), FormattingOptions.Default.FormatMass(initialSituation.Total.Weight)) { Style = TableCellLayout.Value1 });
                // Standard aircraft get one CG or moment row, and helicopters get a longitudinal
                // arm row and a lateral arm row. Other types show only the weight.
                if (SelectedJourney.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Standard)
                {
                    AddCGOrMomentItem(selectedJourney.Trip.Aircraft, items, initialSituation.Total);
                }
                else if (SelectedJourney.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
                {
                    items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelCentreOfGravityLon), initialSituation.Total.ArmLon.ToString("f2")) { Style = TableCellLayout.Value1 });
                    items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelCentreOfGravityLat), initialSituation.Total.ArmLat.ToString("f2")) { Style = TableCellLayout.Value1 });
                    // Only the lateral row is tinted, with a red-white blend, and only when the
                    // lateral envelope is invalid. Color.Empty leaves a valid row at its default
                    // background.
                    items[items.Count - 1].BackColor = initialSituation.LatEnvelopeValid ? System.Drawing.Color.Empty : Garvelix.PelroZo.Drawing.ColorUtility.InterpolateColors(Color.Red, Color.White, 0.8F);
                }
                categories.Add(new TableViewCategory(title, items));

                // Landing.
                if (SelectedJourney.WeightBalanceFuel.Results.Landing != null)
                {
                    WeightAndBalanceSituation sit = SelectedJourney.WeightBalanceFuel.Results.Landing;
                    items = new List<TableViewItem>();

                    // Aircraft weight, CG.
                    items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelWeight), FormattingOptions.Default.FormatMass(sit.Total.Weight)) { Style = TableCellLayout.Value1 });
                    if (SelectedJourney.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Standard)
                    {
                        AddCGOrMomentItem(selectedJourney.Trip.Aircraft, items, sit.Total);
                    }
                    else if (SelectedJourney.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
                    {
                        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelCentreOfGravityLon), sit.Total.ArmLon.ToString("f2")) { Style = TableCellLayout.Value1 });
                        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelCentreOfGravityLat), sit.Total.ArmLat.ToString("f2")) { Style = TableCellLayout.Value1 });
                        items[items.Count - 1].BackColor = sit.LatEnvelopeValid ? System.Drawing.Color.Empty : Garvelix.PelroZo.Drawing.ColorUtility.InterpolateColors(Color.Red, Color.White, 0.8F);
                    }
                    categories.Add(new TableViewCategory(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelLanding), items));
                }
            }
            return new TableViewItemSource(categories);
        }

        /// <summary>
        /// Adds the single longitudinal row for a Standard aircraft: the moment when the envelope
        /// is moment-based, and the arm otherwise.
        /// </summary>
        private void AddCGOrMomentItem(Aircraft aircraft, List<TableViewItem> items, WeightBalanceCalculationEntry initialEntry)
        {
            if (aircraft.EnvelopeType == CGEnvelopeType.Moment)
            {
                // The moment is passed through ConvertMass and then divided by 1000, so a
                // converted moment of 125000 displays as 125.00.
                items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelCGEnvelopeMoment), (FormattingOptions.Default.ConvertMass(initialEntry.MomentLon) / 1000.0).ToString("f2")) { Style = TableCellLayout.Value1 });
            }
            else
            {
                items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelCentreOfGravity), initialEntry.ArmLon.ToString("f2")) { Style = TableCellLayout.Value1 });
            }
        }

        public override void OnAppearing()
        {
            // The journey is read and the handlers are attached after the base call. Assigning
            // SelectedJourney triggers the first Populate.
            base.OnAppearing();
            SelectedJourney = trip.SelectedJourney;
            trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
            FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;
        }

        public override void OnDisappeared()
        {
            base.OnDisappeared();
            // Every handler attached in OnAppearing is detached here. Clearing SelectedJourney
            // also removes the results handler and drops the envelope view, so none of this
            // screen's handlers stay registered while it is hidden.
            trip.SelectedJourneyChanged -= OnSelectedJourneyChanged;
            FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;
            SelectedJourney = null;
        }

        /// <summary>
        /// This is raised by the trip. The setter ignores the call when the journey has not
        /// changed.
        /// </summary>
        private void OnSelectedJourneyChanged(object sender, EventArgs e)
        {
            SelectedJourney = trip.SelectedJourney;
        }

        private Journey SelectedJourney
        {
            get
            {
                return selectedJourney;
            }
            set
            {
                // Assigning the current journey again does nothing, so no rebuild happens.
                if (value != selectedJourney)
                {
                    if (selectedJourney != null)
                    {
                        // The old journey's results handler is removed before the field changes;
                        // otherwise that journey would keep calling into this screen.
                        selectedJourney.WeightBalanceFuel.ResultsChanged -= OnResultsChanged;
                    }
                    selectedJourney = value;

                    if (envelopeView != null)
                    {
                        // Clearing the view's Journey detaches the view's own results handler.
                        // Dropping the reference makes the next Populate create a new view for the
                        // new journey.
                        envelopeView.Journey = null;
                        envelopeView = null;
                    }

                    if (selectedJourney != null)
                    {
                        selectedJourney.WeightBalanceFuel.ResultsChanged += OnResultsChanged;
                    }
                    // Populate also runs when the new value is null, which rebuilds the table as
                    // empty.
                    Populate();
                }
            }
        }

        private void OnResultsChanged(object sender, EventArgs e)
        {
            // The rebuild is deferred through Post, like EnvelopeView's redraw, rather than done
            // inside the event.
            Post(() => Populate());
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            // A change of formatting options rebuilds the table at once, so the mass and moment
            // texts use the new settings.
            Populate();
        }
    }

    /// <summary>
    /// Draws a weight and centre of gravity envelope inside a blue border. With a journey that has
    /// a trip, it plots that aircraft's envelope together with the journey's results. Otherwise it
    /// falls back to TemplateEnvelope and EnvelopeType, with no results.
    /// </summary>
    internal class EnvelopeView : BasicView
    {
        private Journey journey;
        private List<KeyValuePair<double, double>> templateEnvelope;
        private CGEnvelopeType envelopeType;

        public EnvelopeView()
        {
            SetBackgroundColor(Color.White);
        }

        public EnvelopeView(Journey journey)
            : this()
        {
            Journey = journey;
        }

        public override SizeF Measure(int availableWidth, int availableHeight)
        {
            // The view takes the full available width and a fixed height of 30 mm on phones or 40
            // mm otherwise, converted through ScaledRendering.MM.
            float height = ScaledRendering.MM(ScaledRendering.IsPhone ? 30 : 40);
            return new SizeF(availableWidth, height);
        }

        public List<KeyValuePair<double, double>> TemplateEnvelope
        {
            get { return templateEnvelope; }
            // Null is accepted. Any point with a NaN or infinite coordinate rejects the whole
            // list, and the exception message lists every point, for example "list: [1,2],
            // [3,NaN]".
            set
            {
                if (value != null)
                {
                    foreach (var pair in value)
                    {
                        if (double.IsNaN(pair.Key) || double.IsNaN(pair.Value) || double.IsInfinity(pair.Key) || double.IsInfinity(pair.Value))
                        {
                            string s = string.Empty;
                            foreach (var p in value)
                            {
                                s += (s.Length != 0 ? ", " : "") + "[" + p.Key.ToString() + "," + p.Value.ToString() + "]";
                            }
                            throw new ArgumentException("list: " + s);
                        }
                    }
                }
                // Unlike the other setters, this one redraws even when the same list is assigned
                // again.
                templateEnvelope = value;
                OnDependentItemChanged(null, null);
            }
        }

        public CGEnvelopeType EnvelopeType
        {
            get { return envelopeType; }
            set
            {
                if (value != envelopeType)
                {
                    envelopeType = value;
                    OnDependentItemChanged(null, null);
                }
            }
        }

        public Journey Journey
        {
            get
            {
                return journey;
            }
            set
            {
                // Moves the results subscription from the old journey to the new one, so only the
                // journey on display triggers redraws.
                if (value != journey)
                {
                    if (journey != null)
                    {
                        journey.WeightBalanceFuel.ResultsChanged -= OnResultsChanged;
                    }
                    journey = value;
                    if (journey != null)
                    {
                        journey.WeightBalanceFuel.ResultsChanged += OnResultsChanged;
                    }
                    OnDependentItemChanged(null, null);
                }
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void OnResultsChanged(object sender, EventArgs e)
        {
            // Results may change on another thread, so the redraw is posted to the UI thread.
            Post(Invalidate);
        }

        protected override void Draw(DrawingContext context)
        {
            Rectangle bounds = Bounds;
            context.DrawRectangle(bounds, null, new PelroZoPen(Garvelix.PelroZo.Drawing.ColorUtility.FromArgb(0, 0, 160)));
            // Shrinking the bounds by one pixel on each side keeps the graph inside the border
            // just drawn.
            bounds.Inflate(-1, -1);
            try
            {
                // A journey with a trip takes precedence over a template envelope. When there is
                // neither, only the border is drawn.
                if (Journey != null && Journey.Trip != null)
                {
                    EnvelopeDrawing.DrawEnvelopeGraph(context, journey.Trip.Aircraft.WeightCogEnvelope, bounds, journey.WeightBalanceFuel.Results, false, journey.Trip.Aircraft.EnvelopeType == CGEnvelopeType.Moment);
                }
                else if (TemplateEnvelope != null)
                {
                    EnvelopeDrawing.DrawEnvelopeGraph(context, templateEnvelope, bounds, (WeightAndBalanceResults)null, true, EnvelopeType == CGEnvelopeType.Moment);
                }
            }
            catch (Exception ex)
            {
                // Any drawing failure is rethrown with a message naming the active mode, and the
                // original exception is kept as the inner exception.
                throw new Exception(Journey != null && Journey.Trip != null ? "showing graph for journey" : "showing graph for aircraft editor", ex);
            }
        }
    }

    /// <summary>
    /// A text field row that shows and edits one tank's planned fuel for a journey. It displays the
    /// value through the aircraft's fuel formatting and writes edits back through
    /// WeightBalanceFuel.
    /// </summary>
    internal class FuelPlannedTableItem2 : TableViewTextFieldItem
    {
        private Journey journey;
        private FuelLoadingPoint fuel;

        public FuelPlannedTableItem2(Journey journey, FuelLoadingPoint fuel, bool isOnlyTank)
            : base(isOnlyTank ? Properties.LanguageStrings.LabelFuelPlanned : fuel.Name)
        {
            this.journey = journey;
            this.fuel = fuel;
            this.Style = TableCellLayout.Value1;
            // Requests numeric input that allows a decimal point.
            InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;
            ClearsOnFocus = true;
        }

        public Journey Journey
        {
            get { return journey; }
        }

        public FuelLoadingPoint Fuel
        {
            get { return fuel; }
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();
            // The handler is subscribed here and removed in OnDidDisappear, so only rows that are
            // on screen react to fuel result changes.
            this.journey.WeightBalanceFuel.FuelResultsChanged += OnDependentItemChanged;
            UpdateDetailLabel();
        }

        protected override void OnDidDisappear(TableCell oldCell)
        {
            base.OnDidDisappear(oldCell);
            this.journey.WeightBalanceFuel.FuelResultsChanged -= OnDependentItemChanged;
        }

        protected override void OnEditingCommitted()
        {
            if ((journey == null) || (journey.Trip == null))
                return;
            // Empty text resets the tank to its default value. Text that ConvertFuelBack turns
            // into NaN is ignored, and UpdateDetailLabel then puts the stored value back into the
            // field.
            if (this.EditingText.Length == 0)
            {
                journey.WeightBalanceFuel.SetLoadingPointValue(this.fuel, fuel.DefaultValue);
            }
            else
            {
                double d = journey.Trip.Aircraft.ConvertFuelBack(EditingText);
                if (!double.IsNaN(d))
                    journey.WeightBalanceFuel.SetLoadingPointValue(this.fuel, d);
            }
            UpdateDetailLabel();
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            UpdateDetailLabel();
        }

        private void UpdateDetailLabel()
        {
            if ((journey == null) || (journey.Trip == null))
                return;
            // Overwrites the editing text with the stored value as formatted by the aircraft, so
            // after each update the field shows what was saved rather than what was typed.
            EditingText = journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.GetLoadingPointValue((LoadingPointBase)fuel));
        }
    }
}
