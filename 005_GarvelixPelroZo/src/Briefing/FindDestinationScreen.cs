/*
 * Lets the user pick one criterion (ratings and facilities, fuel, or runway) and applies it to the
 * map's airfield feedback overlay, which this form enables while open and disables when it closes.
 * The radio buttons choose which highlighter object the overlay holds and which options group is
 * shown. The fuel and runway controls then adjust that highlighter in place. The facility
 * checkboxes set requirement flags on the overlay itself whatever criterion is chosen. If the
 * overlay is turned off elsewhere while the form is visible, the form closes itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
    internal class FindDestinationScreen : Form
	{
        /// <summary>
        /// Cleared when the form closes.
        /// </summary>
        public static FindDestinationScreen Instance;

        private ApplicationEnvironment environment;

        private AirfieldFeedbackOverlay overlay;

        private IContainer components;
        private RadioButton rdoRatings;
        private RadioButton rdoFuel;
        private GroupBox groupRating;
        private CheckBox chkRequireFood;
        private GroupBox groupFuel;
        private CheckBox chkAvGasUL91;
        private CheckBox chkAvGas100LL;
        private CheckBox chkJetA;
        private CheckBox chkMogas;
        private RadioButton rdoRunway;
        private GroupBox groupRunway;
        private NumericUpDown nudRunwayLength;
        private Label label2;
        private Label lblRunwayLengthUnits;
        private CheckBox chkRunwayHardSurface;
        private CheckBox chkMoDiesel;
        private CheckBox chkElectricity;
        private CheckBox chkRequireDisabledAccess;
        private CheckBox chkRequireCustoms;

        public FindDestinationScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;

            // The form holds this shared overlay rather than creating one, so the handlers below
            // read and change state other parts of the map also see.
            this.overlay = environment.Interface.MapController.AirfieldFeedbackOverlay;

            this.InitializeComponent();

            this.overlay.Enabled = true;

            // Starts with no highlighter, which matches the ratings radio being checked by default
            // in InitializeComponent.
            this.overlay.Highlighter = null;

            // Replaces the designer's placeholder unit text with the unit used by the current
            // formatting options.
            this.lblRunwayLengthUnits.Text = FormattingOptions.Default.GetLengthUnits();

            this.overlay.HighlightingChanged += this.OnHighlightingChanged;
        }

        private void OnHighlightingChanged(object sender, EventArgs e)
        {
            // Closes the form only while it is visible, so disabling the overlay from this form's
            // own close path does not call Close again.
            if (!this.overlay.Enabled && this.Visible)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Runs for both radios whose state flips on each switch, and reads only the current
        /// Checked values, so both calls give the same result.
        /// </summary>
        private void OnMainItemChanged(object sender, EventArgs e)
        {
            if (this.rdoFuel.Checked)
            {
                List<FuelType> fuels = new List<FuelType>();

                fuels.Add(this.environment.Trip.Aircraft.FuelType);

                // An aircraft with no alternate fuel contributes just its main fuel type.
                if (this.environment.Trip.Aircraft.AlternateFuelType != FuelType.None)
                {
                    fuels.Add(this.environment.Trip.Aircraft.AlternateFuelType);
                }

                // Set before the checkboxes below, because each Checked change runs
                // OnFuelTypesCheckedChanged, which copies the boxes into whatever fuel highlighter
                // the overlay holds at that moment.
                this.overlay.Highlighter = new FuelPresenceAirfieldHighlighter(fuels);

                this.chkAvGas100LL.Checked = fuels.Contains(FuelType.AvGas100LL);
                this.chkAvGasUL91.Checked = fuels.Contains(FuelType.AvGasUL91);
                this.chkMogas.Checked = fuels.Contains(FuelType.Mogas);
                this.chkJetA.Checked = fuels.Contains(FuelType.JetA);
                this.chkMoDiesel.Checked = fuels.Contains(FuelType.MoDiesel);
                this.chkElectricity.Checked = fuels.Contains(FuelType.Electricity);
            }
            else if (this.rdoRunway.Checked)
            {   
                // Zero means no minimum is set, so the box keeps its current value, which is 800
                // at first.
                if (this.environment.Trip.Aircraft.MinimumRunwayLengthMetres != 0.0f)
                {
                    decimal length = (decimal)FormattingOptions.Default.ConvertLength(environment.Trip.Aircraft.MinimumRunwayLengthMetres);
                    // Clamps to the control's range, 0 to 5000 with the default Minimum, because
                    // setting Value outside it throws; a converted 6200 becomes 5000.
                    length = Math.Max(this.nudRunwayLength.Minimum, Math.Min(this.nudRunwayLength.Maximum, length));
                    this.nudRunwayLength.Value = length;
                }

                // Converts the displayed length back into the units ConvertLength starts from
                // before building the highlighter.
                this.overlay.Highlighter = new RunwayAvailabilityAirfieldHighlighter((float)FormattingOptions.Default.ConvertLengthBack((double)this.nudRunwayLength.Value), this.chkRunwayHardSurface.Checked);
            }
            else
            {
                this.overlay.Highlighter = null;
            }

            this.groupFuel.Visible = rdoFuel.Checked;
            this.groupRating.Visible = this.rdoRatings.Checked;
            this.groupRunway.Visible = this.rdoRunway.Checked;
		}

		private void FindDestinationScreen_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaches from the shared overlay so it no longer holds a reference to this closed
            // form.
            this.overlay.HighlightingChanged -= this.OnHighlightingChanged;

            this.overlay.Enabled = false;
            
            FindDestinationScreen.Instance = null;
		}

		private void OnFuelTypesCheckedChanged(object sender, EventArgs e)
        {
            FuelPresenceAirfieldHighlighter fuelHighlighter = this.overlay.Highlighter as FuelPresenceAirfieldHighlighter;

            // Fuel boxes only matter while the fuel highlighter is active; otherwise nothing is
            // changed.
            if (fuelHighlighter == null)
            {
                return;
            }

            fuelHighlighter.AvGas100LL = this.chkAvGas100LL.Checked;

            fuelHighlighter.AvGasUL91 = this.chkAvGasUL91.Checked;

            fuelHighlighter.Mogas = this.chkMogas.Checked;

            fuelHighlighter.JetA = this.chkJetA.Checked;

            fuelHighlighter.Diesel = this.chkMoDiesel.Checked;

            fuelHighlighter.Electricity = this.chkElectricity.Checked;
        }

		private void OnRequirementCheckedChanged(object sender, EventArgs e)
		{
			this.overlay.RequireFood = this.chkRequireFood.Checked;
            this.overlay.RequireCustoms = this.chkRequireCustoms.Checked;
            this.overlay.RequireDisabled = this.chkRequireDisabledAccess.Checked;
		}

		private void OnRunwayItemChanged(object sender, EventArgs e)
        {
            RunwayAvailabilityAirfieldHighlighter runwayHighlighter = this.overlay.Highlighter as RunwayAvailabilityAirfieldHighlighter;

            // Ignores length and surface edits unless the runway highlighter is active, including
            // edits made by OnMainItemChanged before it installs that highlighter.
            if (runwayHighlighter == null)
            {
                return;
            }

            runwayHighlighter.RequiredLength = (float)FormattingOptions.Default.ConvertLengthBack((double)this.nudRunwayLength.Value);

            runwayHighlighter.RequireHard = this.chkRunwayHardSurface.Checked;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rdoRatings = new RadioButton();
            this.rdoFuel = new RadioButton();
            this.groupRating = new GroupBox();
            this.chkRequireDisabledAccess = new CheckBox();
            this.chkRequireCustoms = new CheckBox();
            this.chkRequireFood = new CheckBox();
            this.groupFuel = new GroupBox();
            this.chkElectricity = new CheckBox();
            this.chkMoDiesel = new CheckBox();
            this.chkJetA = new CheckBox();
            this.chkMogas = new CheckBox();
            this.chkAvGasUL91 = new CheckBox();
            this.chkAvGas100LL = new CheckBox();
            this.rdoRunway = new RadioButton();
            this.groupRunway = new GroupBox();
            this.chkRunwayHardSurface = new CheckBox();
            this.nudRunwayLength = new NumericUpDown();
            this.label2 = new Label();
            this.lblRunwayLengthUnits = new Label();
            this.groupRating.SuspendLayout();
            this.groupFuel.SuspendLayout();
            this.groupRunway.SuspendLayout();
            ((ISupportInitialize)this.nudRunwayLength).BeginInit();
            this.SuspendLayout();

            // rdoRatings
            this.rdoRatings.AutoSize = true;
            this.rdoRatings.Checked = true;
            this.rdoRatings.Location = new Point(12, 12);
            this.rdoRatings.Name = "rdoRatings";
            this.rdoRatings.Size = new Size(168, 17);
            this.rdoRatings.TabIndex = 0;
            this.rdoRatings.TabStop = true;
            this.rdoRatings.Text = "Rating, Landing Fee, Facilities";
            this.rdoRatings.UseVisualStyleBackColor = true;
            this.rdoRatings.CheckedChanged += this.OnMainItemChanged;

            // rdoFuel
            this.rdoFuel.AutoSize = true;
            this.rdoFuel.Location = new Point(12, 35);
            this.rdoFuel.Name = "rdoFuel";
            this.rdoFuel.Size = new Size(99, 17);
            this.rdoFuel.TabIndex = 0;
            this.rdoFuel.Text = "Fuel Availability";
            this.rdoFuel.UseVisualStyleBackColor = true;
            this.rdoFuel.CheckedChanged += this.OnMainItemChanged;

            // groupRating
            this.groupRating.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupRating.Controls.Add(this.chkRequireDisabledAccess);
            this.groupRating.Controls.Add(this.chkRequireCustoms);
            this.groupRating.Controls.Add(this.chkRequireFood);
            this.groupRating.Location = new Point(12, 91);
            this.groupRating.Name = "groupRating";
            this.groupRating.Size = new Size(251, 101);
            this.groupRating.TabIndex = 0;
            this.groupRating.TabStop = false;
            this.groupRating.Text = "Requirements";

            // chkRequireDisabledAccess
            this.chkRequireDisabledAccess.AutoSize = true;
            this.chkRequireDisabledAccess.Location = new Point(22, 75);
            this.chkRequireDisabledAccess.Name = "chkRequireDisabledAccess";
            this.chkRequireDisabledAccess.Size = new Size(96, 17);
            this.chkRequireDisabledAccess.TabIndex = 2;
            this.chkRequireDisabledAccess.Text = "Disabled Access";
            this.chkRequireDisabledAccess.UseVisualStyleBackColor = true;
            this.chkRequireDisabledAccess.CheckedChanged += this.OnRequirementCheckedChanged;

            // chkRequireCustoms
            this.chkRequireCustoms.AutoSize = true;
            this.chkRequireCustoms.Location = new Point(22, 52);
            this.chkRequireCustoms.Name = "chkRequireCustoms";
            this.chkRequireCustoms.Size = new Size(182, 17);
            this.chkRequireCustoms.TabIndex = 1;
            this.chkRequireCustoms.Text = "Permanent Customs/Immigration";
            this.chkRequireCustoms.UseVisualStyleBackColor = true;
            this.chkRequireCustoms.CheckedChanged += this.OnRequirementCheckedChanged;

            // chkRequireFood
            this.chkRequireFood.AutoSize = true;
            this.chkRequireFood.Location = new Point(22, 29);
            this.chkRequireFood.Name = "chkRequireFood";
            this.chkRequireFood.Size = new Size(50, 17);
            this.chkRequireFood.TabIndex = 0;
            this.chkRequireFood.Text = "Food";
            this.chkRequireFood.UseVisualStyleBackColor = true;
            this.chkRequireFood.CheckedChanged += this.OnRequirementCheckedChanged;

            // groupFuel
            this.groupFuel.Controls.Add(this.chkElectricity);
            this.groupFuel.Controls.Add(this.chkMoDiesel);
            this.groupFuel.Controls.Add(this.chkJetA);
            this.groupFuel.Controls.Add(this.chkMogas);
            this.groupFuel.Controls.Add(this.chkAvGasUL91);
            this.groupFuel.Controls.Add(this.chkAvGas100LL);
            this.groupFuel.Location = new Point(12, 91);
            this.groupFuel.Name = "groupFuel";
            this.groupFuel.Size = new Size(251, 103);
            this.groupFuel.TabIndex = 2;
            this.groupFuel.TabStop = false;
            this.groupFuel.Text = "Fuel Types";
            this.groupFuel.Visible = false;

            // chkElectricity
            this.chkElectricity.AutoSize = true;
            this.chkElectricity.Location = new Point(132, 75);
            this.chkElectricity.Name = "chkElectricity";
            this.chkElectricity.Size = new Size(72, 17);
            this.chkElectricity.TabIndex = 4;
            this.chkElectricity.Text = "Electricity";
            this.chkElectricity.UseVisualStyleBackColor = true;
            this.chkElectricity.CheckedChanged += this.OnFuelTypesCheckedChanged;

            // chkMoDiesel
            this.chkMoDiesel.AutoSize = true;
            this.chkMoDiesel.Location = new Point(22, 75);
            this.chkMoDiesel.Name = "chkMoDiesel";
            this.chkMoDiesel.Size = new Size(54, 17);
            this.chkMoDiesel.TabIndex = 3;
            this.chkMoDiesel.Text = "Diesel";
            this.chkMoDiesel.UseVisualStyleBackColor = true;
            this.chkMoDiesel.CheckedChanged += this.OnFuelTypesCheckedChanged;

            // chkJetA
            this.chkJetA.AutoSize = true;
            this.chkJetA.Location = new Point(132, 52);
            this.chkJetA.Name = "chkJetA";
            this.chkJetA.Size = new Size(51, 17);
            this.chkJetA.TabIndex = 2;
            this.chkJetA.Text = "Jet A";
            this.chkJetA.UseVisualStyleBackColor = true;
            this.chkJetA.CheckedChanged += this.OnFuelTypesCheckedChanged;

            // chkMogas
            this.chkMogas.AutoSize = true;
            this.chkMogas.Location = new Point(132, 29);
            this.chkMogas.Name = "chkMogas";
            this.chkMogas.Size = new Size(57, 17);
            this.chkMogas.TabIndex = 0;
            this.chkMogas.Text = "Mogas";
            this.chkMogas.UseVisualStyleBackColor = true;
            this.chkMogas.CheckedChanged += this.OnFuelTypesCheckedChanged;

            // chkAvGasUL91
            this.chkAvGasUL91.AutoSize = true;
            this.chkAvGasUL91.Location = new Point(22, 52);
            this.chkAvGasUL91.Name = "chkAvGasUL91";
            this.chkAvGasUL91.Size = new Size(84, 17);
            this.chkAvGasUL91.TabIndex = 1;
            this.chkAvGasUL91.Text = "AvGas UL91";
            this.chkAvGasUL91.UseVisualStyleBackColor = true;
            this.chkAvGasUL91.CheckedChanged += this.OnFuelTypesCheckedChanged;

            // chkAvGas100LL
            this.chkAvGas100LL.AutoSize = true;
            this.chkAvGas100LL.Location = new Point(22, 29);
            this.chkAvGas100LL.Name = "chkAvGas100LL";
            this.chkAvGas100LL.Size = new Size(88, 17);
            this.chkAvGas100LL.TabIndex = 0;
            this.chkAvGas100LL.Text = "AvGas 100LL";
            this.chkAvGas100LL.UseVisualStyleBackColor = true;
            this.chkAvGas100LL.CheckedChanged += this.OnFuelTypesCheckedChanged;

            // rdoRunway
            this.rdoRunway.AutoSize = true;
            this.rdoRunway.Location = new Point(12, 58);
            this.rdoRunway.Name = "rdoRunway";
            this.rdoRunway.Size = new Size(118, 17);
            this.rdoRunway.TabIndex = 0;
            this.rdoRunway.Text = "Runway Availability";
            this.rdoRunway.UseVisualStyleBackColor = true;
            this.rdoRunway.CheckedChanged += this.OnMainItemChanged;

            // groupRunway
            this.groupRunway.Controls.Add(this.chkRunwayHardSurface);
            this.groupRunway.Controls.Add(this.nudRunwayLength);
            this.groupRunway.Controls.Add(this.label2);
            this.groupRunway.Controls.Add(this.lblRunwayLengthUnits);
            this.groupRunway.Location = new Point(12, 91);
            this.groupRunway.Name = "groupRunway";
            this.groupRunway.Size = new Size(251, 103);
            this.groupRunway.TabIndex = 3;
            this.groupRunway.TabStop = false;
            this.groupRunway.Text = "Runway Requirements";
            this.groupRunway.Visible = false;

            // chkRunwayHardSurface
            this.chkRunwayHardSurface.AutoSize = true;
            this.chkRunwayHardSurface.Location = new Point(22, 62);
            this.chkRunwayHardSurface.Name = "chkRunwayHardSurface";
            this.chkRunwayHardSurface.Size = new Size(89, 17);
            this.chkRunwayHardSurface.TabIndex = 10;
            this.chkRunwayHardSurface.Text = "Hard Surface";
            this.chkRunwayHardSurface.UseVisualStyleBackColor = true;
            this.chkRunwayHardSurface.CheckedChanged += this.OnRunwayItemChanged;

            // nudRunwayLength
            this.nudRunwayLength.Increment = 50m;
            this.nudRunwayLength.Location = new Point(78, 31);
            this.nudRunwayLength.Maximum = 5000m;
            this.nudRunwayLength.Name = "nudRunwayLength";
            this.nudRunwayLength.Size = new Size(68, 21);
            this.nudRunwayLength.TabIndex = 8;
            this.nudRunwayLength.Value = 800m;
            this.nudRunwayLength.ValueChanged += this.OnRunwayItemChanged;

            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new Point(19, 33);
            this.label2.Name = "label2";
            this.label2.Size = new Size(44, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Length:";

            // lblRunwayLengthUnits
            this.lblRunwayLengthUnits.AutoSize = true;
            this.lblRunwayLengthUnits.Location = new Point(152, 33);
            this.lblRunwayLengthUnits.Name = "lblRunwayLengthUnits";
            this.lblRunwayLengthUnits.Size = new Size(39, 13);
            this.lblRunwayLengthUnits.TabIndex = 0;
            this.lblRunwayLengthUnits.Text = "ft amsl";

            // FindDestinationScreen
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(275, 206);
            this.Controls.Add(this.rdoRunway);
            this.Controls.Add(this.rdoFuel);
            this.Controls.Add(this.rdoRatings);
            this.Controls.Add(this.groupRating);
            this.Controls.Add(this.groupRunway);
            this.Controls.Add(this.groupFuel);
            this.Font = new Font("Tahoma", 8.25F);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindDestinationScreen";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Find a Destination";
            this.FormClosed += this.FindDestinationScreen_FormClosed;
            this.groupRating.ResumeLayout(false);
            this.groupRating.PerformLayout();
            this.groupFuel.ResumeLayout(false);
            this.groupFuel.PerformLayout();
            this.groupRunway.ResumeLayout(false);
            this.groupRunway.PerformLayout();
            ((ISupportInitialize)this.nudRunwayLength).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
