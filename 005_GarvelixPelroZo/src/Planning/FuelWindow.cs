/*
 * Lets the user review and change how much fuel is loaded in each tank for a journey, next to a
 * read-only breakdown of the minimum fuel required. The constructor fills a two-group list: the
 * first group has one row per fuel tank, and the second lists the minimum-fuel components with a
 * bold total. Once loading is done, a track bar is placed over the value cell of each tank row.
 * Moving a slider stores the new amount on its row and enables Save. Save writes back only the
 * tanks whose slider was moved, inside one bulk change, and closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning {
	partial class FuelWindow : Form {
		/// <summary>
		/// Supplies the aircraft, the current tank loads and the fuel results, and receives the
		/// saved tank values.
		/// </summary>
		readonly Journey journey;

		public FuelWindow (Journey journey) {
			this.journey = journey;

			// Must run before PopulateListView, because listView1 and the Save button are created
			// here.
			this.InitializeComponent ();

			PopulateListView ();
		}

		void LaunchEdit (ListViewItem item) {
			var aircraft = this.journey.Trip.Aircraft;
			// Only rows in the first group carry a FuelLoadingPoint in Tag, so this is called only
			// for those rows.
			var fuelLoadingPoint = (FuelLoadingPoint) item.Tag;

			var trackBar = new TrackBar ();
			// Lets OnSliderValueChanged find the row whose value cell it has to update.
			trackBar.Tag = item;
			trackBar.TickStyle = TickStyle.None;
			trackBar.AutoSize = false;

			// As a child of the list view, the slider uses the same coordinates as the sub-item
			// bounds used below.
			this.listView1.Controls.Add (trackBar);

			trackBar.Minimum = 0;
			// Maximum is set before Value because a TrackBar throws if Value is outside Minimum to
			// Maximum. The int casts drop any fraction of the converted amounts.
			trackBar.Maximum = (int) aircraft.ConvertFuel (fuelLoadingPoint.Capacity);
			trackBar.Value = (int) aircraft.ConvertFuel (this.journey.WeightBalanceFuel.GetLoadingPointValue (fuelLoadingPoint));
			// Attached after the initial Value is set, so setting up the slider neither marks the
			// row as changed nor enables Save.
			trackBar.ValueChanged += this.OnSliderValueChanged;

			var bounds = item.SubItems [1].Bounds;
			// Leaves the first 15 mm of the value cell uncovered, so part of the formatted amount
			// stays visible beside the slider.
			int indent = (int) ScaledRendering.MM (15);
			bounds.X += indent;
			bounds.Width -= indent;
			trackBar.Bounds = bounds;
		}

		void OnSliderValueChanged (object sender, EventArgs e) {
			var trackBar = (TrackBar) sender;
			var item = (ListViewItem) trackBar.Tag;
			// Turns the integer slider position back into the kind of value that
			// GetLoadingPointValue returns and SetLoadingPointValue accepts.
			double value = this.journey.Trip.Aircraft.ConvertFuelBack (trackBar.Value);

			// A double in this Tag marks the row as changed. Rows whose slider was never moved
			// keep no Tag, and buttonOk_Click skips them.
			item.SubItems [1].Tag = value;
			item.SubItems [1].Text = this.journey.Trip.Aircraft.FormatFuel (value);

			if (!this.buttonOk.Enabled)
				this.buttonOk.Enabled = true;
		}

		void PopulateListView () {
			var aircraft = this.journey.Trip.Aircraft;

			var imageList = new ImageList ();
			// The images are 1 pixel wide and serve only to set the row height: the larger of the
			// default font height and 5 mm, which gives the sliders room.
			int imageHeight = Math.Max (Control.DefaultFont.Height, (int) ScaledRendering.MM (5));
			imageList.ImageSize = new Size (1, imageHeight);
			listView1.SmallImageList = imageList;

			// The groups are added only once, and the items are cleared so that repeating this
			// method does not duplicate rows.
			if (listView1.Groups.Count == 0) {
				listView1.Groups.Add (new ListViewGroup ("Planned Fuel"));
				listView1.Groups.Add (new ListViewGroup ("Minimum Fuel"));
			}

			listView1.Items.Clear ();

			foreach (FuelLoadingPoint loadingPoint in aircraft.GetFuelTanks ()) {
				var item = new ListViewItem (new string [] { loadingPoint.Name, aircraft.FormatFuel (this.journey.WeightBalanceFuel.GetLoadingPointValue (loadingPoint)) });
				item.Tag = loadingPoint;
				item.Group = listView1.Groups [0];

				listView1.Items.Add (item);
			}

			// Rows in the minimum-fuel group have no Tag, so they are never edited or saved.
			listView1.Items.Add (new ListViewItem (new string [] {
					FlightLogPrinter.TrimColon (LanguageStrings.LabelTaxiTakeoff),
					aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.TaxiFuel) })
				{ Group = listView1.Groups [1] });

			listView1.Items.Add (new ListViewItem (new string [] {
					FlightLogPrinter.TrimColon (LanguageStrings.LabelCruise),
					aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.CruiseFuel) })
				{ Group = listView1.Groups [1] });

			listView1.Items.Add (new ListViewItem (new string [] {
					FlightLogPrinter.TrimColon (LanguageStrings.LabelDiversion),
					aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.DiversionFuel) })
				{ Group = listView1.Groups [1] });

			// The holding row, with its minutes in the label, appears only when the holding fuel
			// is nonzero.
			if (this.journey.WeightBalanceFuel.FuelResults.HoldingFuel != 0) {
				var holdingText = FlightLogPrinter.TrimColon (LanguageStrings.LabelHoldingTime) + " (" + FormattingOptions.Default.FormatTimeSpan (TimeSpan.FromMinutes (this.journey.Trip.Aircraft.HoldingMinutes), true) + ")";
				listView1.Items.Add (new ListViewItem (new string [] {
						holdingText,
						aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.HoldingFuel) })
					{ Group = listView1.Groups [1] });
			}

			listView1.Items.Add (new ListViewItem (new string [] {
					FlightLogPrinter.TrimColon (LanguageStrings.LabelLanding),
					aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.LandingFuel) })
				{ Group = listView1.Groups [1] });


			listView1.Items.Add (new ListViewItem (new string [] {
					FlightLogPrinter.TrimColon (LanguageStrings.LabelContingency),
					aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.ContingencyFuel) })
				{ Group = listView1.Groups [1] });

			var finalReserveFuelText = FlightLogPrinter.TrimColon (LanguageStrings.LabelFinalReserve) + " (" + FormattingOptions.Default.FormatTimeSpan (TimeSpan.FromMinutes (this.journey.Trip.Aircraft.FinalReserveMinutes), true) + ")";
			listView1.Items.Add (new ListViewItem (new string [] {
					finalReserveFuelText,
					aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.FinalReserveFuel) })
				{ Group = listView1.Groups [1] });


			var boldFont = new Font (this.Font, FontStyle.Bold);
			// The bold total row shows MinimumFuel.
			listView1.Items.Add (new ListViewItem (new string [] {
					FlightLogPrinter.TrimColon (LanguageStrings.LabelTotal),
					aircraft.FormatFuel (this.journey.WeightBalanceFuel.FuelResults.MinimumFuel) })
				{ Group = listView1.Groups [1], Font = boldFont });
		}

		void listView1_Click (object sender, EventArgs e) {

		}

		void FuelWindow_Load (object sender, EventArgs e) {
			// Posted to run after the Load handler returns, so the sliders are created once the
			// form has finished loading.
			this.BeginInvoke (new EventHandler ((a, b) => {
				foreach (ListViewItem item in this.listView1.Groups [0].Items)
					this.LaunchEdit (item);
			}));
		}

		void buttonOk_Click (object sender, EventArgs e) {
			// Groups all tank updates into a single bulk change. EndBulkChanges must follow.
			this.journey.BeginBulkChanges ();

			foreach (ListViewItem item in this.listView1.Groups [0].Items) {
				var value = (FuelLoadingPoint) item.Tag;

				if (item.SubItems [1].Tag is double) {
					var newFuelValue = (double) item.SubItems [1].Tag;
					this.journey.WeightBalanceFuel.SetLoadingPointValue (value, newFuelValue);
				}
			}

			this.journey.EndBulkChanges ();

			// The Save button has no DialogResult of its own, so the dialog is closed with OK
			// here.
			this.DialogResult = DialogResult.OK;
		}
	}
}
