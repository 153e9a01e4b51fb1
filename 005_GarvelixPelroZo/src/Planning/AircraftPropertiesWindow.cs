/*
 * Edits an existing Aircraft object in place through a tabbed dialog. The Load handler copies each
 * aircraft property into a control, converting fuel quantities through the selected
 * fuel-measurement item. It places fresh duplicates of cruise profiles, and the Clone results of
 * loading points and checklists, into the lists, so list edits reach the aircraft only when OK is
 * pressed. btnOK_Click writes the controls back between BeginBulkChanges and EndBulkChanges,
 * skipping values that fail to parse or are not positive. It can then add the aircraft to the
 * library, and it saves the aircraft's file through AircraftManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Media;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using System.Globalization;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	partial class AircraftPropertiesWindow : Form
	{
		/// <summary>
		/// Used by OK to add the aircraft to the library, find its file and save it, and passed on
		/// to the checklist editor.
		/// </summary>
		private AircraftManager aircraftManager;
		/// <summary>
		/// The object being edited: OK and the equipment editor assign its properties directly
		/// rather than returning a copy.
		/// </summary>
		private Aircraft aircraft;
		/// <summary>
		/// Set by adding, editing or removing a loading point; only when true does OK replace the
		/// aircraft's LoadingPoints with the rows' points.
		/// </summary>
		private bool loadingPointsChanged;
		/// <summary>
		/// When true, OK calls AddNewAircraft before saving; if that call throws, the error is
		/// shown and the dialog stays open.
		/// </summary>
		private bool addToLibraryOnCompletion;
		
		/// <summary>
		/// The symbol items are added in a fixed order, and Load selects one by matching the
		/// aircraft's AirframeType against these enum values.
		/// </summary>
		public AircraftPropertiesWindow(AircraftManager aircraftManager, Aircraft aircraft, bool addToLibraryOnCompletion) 
		{
			this.aircraftManager = aircraftManager;
			this.aircraft = aircraft;
			this.addToLibraryOnCompletion = addToLibraryOnCompletion;
			InitializeComponent();
			
			cmbSymbolType.Items.Add(AircraftSymbolType.FixedWing);
			cmbSymbolType.Items.Add(AircraftSymbolType.MultiEngine);
			cmbSymbolType.Items.Add(AircraftSymbolType.SingleEngine);
			cmbSymbolType.Items.Add(AircraftSymbolType.Helicopter);
			cmbSymbolType.Items.Add(AircraftSymbolType.BallisticRotor);
		}

		private void AircraftPropertiesWindow_Load(object sender, EventArgs e)
		{
			this.txtName.Text = this.aircraft.Name;
			// Assigning a value that is not among the items leaves SelectedItem null, which the
			// check below turns into FixedWing.
			cmbSymbolType.SelectedItem = this.aircraft.AirframeType;
			if (this.cmbSymbolType.SelectedItem == null)
			{
				cmbSymbolType.SelectedItem = AircraftSymbolType.FixedWing;
			}
			this.txtRegistration.Text = this.aircraft.Registration;
			
			// The FuelType enum value is used directly as the combo index, so the designer's item
			// order must match the enum order; the FuelType property below reverses this with a
			// byte cast.
			comboFuelType.SelectedIndex = (int)this.aircraft.FuelType;
			
			// These calls must come before any FormatFuel call below, because FormatFuel casts
			// comboFuelMeasurement.SelectedItem; each option selects itself when it matches the
			// aircraft, which also fires SetFuelUnits through SelectedIndexChanged.
			this.AddFuelMeasurementOption(FuelMeasurementType.Volume, LiquidVolumeType.Litre, MassType.Gram);
			this.AddFuelMeasurementOption(FuelMeasurementType.Volume, LiquidVolumeType.Gallon, MassType.Gram);
			this.AddFuelMeasurementOption(FuelMeasurementType.Volume, LiquidVolumeType.UsGallon, MassType.Gram);
			this.AddFuelMeasurementOption(FuelMeasurementType.Weight, LiquidVolumeType.Litre, MassType.Gram);
			this.AddFuelMeasurementOption(FuelMeasurementType.Weight, LiquidVolumeType.Litre, MassType.Kg);
			
			// The setter shifts the index by one because "None" is the first alternate-fuel item.
			this.AlternateFuelType = this.aircraft.AlternateFuelType;

			txtTaxiFuelBurn.Text = this.FormatFuel(aircraft.TaxiFuel);
			this.txtLandingFuelBurn.Text = this.FormatFuel(aircraft.LandingFuel);
			this.txtFinalReserveFuel.Value = aircraft.FinalReserveMinutes;
			this.txtHoldingTime.Value = aircraft.HoldingMinutes;
			// Formats the multiplier as a whole percentage, e.g. 0.1 becomes "10%" or "10 %" by
			// culture; OK strips the percent symbol and divides by 100 to reverse it.
			this.txtFuelContingency.Text = aircraft.FuelContingencyMultiplier.ToString("p0");
			this.SetFuelUnits();
			this.txtHourlyCost.Value = (decimal)aircraft.HourlyCost;
			this.chkHourlyCostIncludesFuel.Checked = aircraft.HourlyCostIncludesFuel;
			
			this.txtDefaultLevel.Text = this.aircraft.DefaultLevel.ToPlainString();
			this.txtHexCode.Text = this.aircraft.HexCode;
			this.chkBallisticRecoverySystem.Checked = this.aircraft.BallisticRecoverySystem;
			
			this.txtServiceCeiling.Value = aircraft.ServiceCeiling;
			this.txtClimbFpmSL.Value = aircraft.ClimbProfile.FpmSeaLevel;
			this.txtClimbFpmSS.Value = aircraft.ClimbProfile.FpmServiceCeiling;
			this.txtClimbIas.Speed = aircraft.ClimbProfile.IndicatedAirspeed;
			this.lblClimbIasUnits.Text = FormattingOptions.Default.GetSpeedUnits();
			this.txtClimbFuelBurnSL.Text = this.FormatFuel(aircraft.ClimbProfile.FuelBurnSeaLevel);
			this.txtClimbFuelBurnSS.Text = this.FormatFuel(aircraft.ClimbProfile.FuelBurnServiceCeiling);
			
			// The descent rate is stored as a negative number and shown as a positive one, e.g.
			// -500 shows as 500; OK negates it back.
			this.txtDescentFpm.Value = -aircraft.DescentProfile.Fpm;
			this.txtDescentIas.Speed = aircraft.DescentProfile.IndicatedAirspeed;
			this.lblDescentIasUnits.Text = FormattingOptions.Default.GetSpeedUnits();
			this.txtDescentFuelBurn.Text = this.FormatFuel(aircraft.DescentProfile.FuelBurn);

			this.lblGlideAirspeedUnits.Text = FormattingOptions.Default.GetSpeedUnits();
			
			// Each profile is duplicated, so editing, copying or deleting list entries leaves the
			// aircraft's own profiles untouched until OK swaps them in.
			List<CruiseProfile> profiles = new List<CruiseProfile>(aircraft.GetCruiseProfiles());
			foreach (CruiseProfile profile in profiles)
			{
				this.lstProfile.Items.Add(this.DuplicateCruiseProfile(profile));
			}
			// Selecting index 0 requires at least one profile in the list, and it fires
			// lstProfile_SelectedIndexChanged, which enables the profile buttons.
			this.lstProfile.SelectedIndex = 0;
			
			this.txtMinimumRunwayLength.Value = aircraft.MinimumRunwayLengthMetres;
			this.txtGlideAirspeed.Speed = aircraft.GlideAirspeed;
			this.nudGlideRatio.Value = (decimal)aircraft.GlideRatio;
			
			this.txtEmptyWeight.Text = FormattingOptions.Default.FormatMass(aircraft.EmptyWeight, false);
			this.lblEmptyWeightUnits.Text = FormattingOptions.Default.GetMassUnits();
			this.txtMaximumWeight.Text = FormattingOptions.Default.FormatMass(aircraft.MaximumWeight, false);
			this.lblMaximumWeightUnits.Text = FormattingOptions.Default.GetMassUnits();
			// The setter changes cmbWeightBalanceType's index, which fires
			// cmbWeightBalanceType_SelectedIndexChanged to show or hide the CoG, envelope and
			// simple-weight controls.
			this.WeightBalanceType = aircraft.WeightBalanceType;
			this.txtCoGLon.Value = aircraft.EmptyArmLon;
			this.txtCoGLat.Value = aircraft.EmptyArmLat;
			this.txtMinimumArmLat.Value = aircraft.MinimumArmLat;
			this.txtMaximumArmLat.Value = aircraft.MaximumArmLat;
			
			foreach (LoadingPointBase p in aircraft.LoadingPoints)
			{
				// The rows hold the results of p.Clone(), not the aircraft's own loading point
				// objects; OK copies them back only when loadingPointsChanged is set.
				LoadingPointGridRow r = new LoadingPointGridRow(p.Clone());
				this.lvwLoadingPoints.Items.Add(r);
			}
		
			// A space separates lever arm from weight when the culture's list separator equals its
			// decimal separator, so a number like "1,5" is not split; otherwise the list separator
			// is used, e.g. "1.50,600". Points are joined by two spaces, and OK splits on both
			// forms.
			string listSep = " ";
			if (CultureInfo.CurrentCulture.TextInfo.ListSeparator != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
			{
				listSep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
			}
			foreach (KeyValuePair<double, double> point in aircraft.WeightCogEnvelope)
			{
				if (this.txtCoGEnvelope.Text.Length != 0)
				{
					this.txtCoGEnvelope.Text += "  ";
				}
				// The weight is formatted without units so that OK can parse it back with
				// ConvertMassBack.
				this.txtCoGEnvelope.Text += point.Key.ToString("f2") + listSep + FormattingOptions.Default.FormatMass(point.Value, false);
			}
			
			// checklists
			ChecklistFlightPhase[] phases = new ChecklistFlightPhase[]
			{
				ChecklistFlightPhase.PreflightInspection,
				ChecklistFlightPhase.Start,
				ChecklistFlightPhase.Cruise,
				ChecklistFlightPhase.Arrival
			};
			// Groups are added in enum order because AddChecklist picks a group by indexing Groups
			// with (int)FlightPhase; group i must therefore be the phase whose value is i.
			foreach (ChecklistFlightPhase phase in phases)
			{
				lvwChecklists.Groups.Add(new ListViewGroup(Obstruction.GetFriendlyEnum(typeof(ChecklistFlightPhase), phase)) { Tag = phase });
			}
			foreach (Checklist checklist in aircraft.Checklists)
			{
				// Checklists are cloned into rows; OK clears the aircraft's checklists and refills
				// them from the rows.
				this.AddChecklist(checklist.Clone());
			}
			
			this.txtAircraftType.Text = this.aircraft.Type;
			this.txtColourMarkings.Text = this.aircraft.ColourMarkings;
			
		}
		
		/// <summary>
		/// Adds one option and selects it if it matches the aircraft. For Volume only the volume
		/// unit is compared and for Weight only the mass unit, so the other argument is ignored.
		/// Example: an aircraft using Weight with Kg matches none of the three Volume options,
		/// misses (Weight, Litre, Gram) on mass, and selects the fifth option at index 4.
		/// </summary>
		private void AddFuelMeasurementOption(FuelMeasurementType measurementType, LiquidVolumeType liquidVolumeType, MassType massType)
		{
			FuelMeasurementItem item = new FuelMeasurementItem(measurementType, liquidVolumeType, massType);
			this.comboFuelMeasurement.Items.Add(item);
			if (this.aircraft.FuelMeasurementType == measurementType)
			{
				if (this.aircraft.FuelMeasurementType == FuelMeasurementType.Volume && this.aircraft.FuelMeasurementVolumeType == liquidVolumeType)
				{
					this.comboFuelMeasurement.SelectedIndex = this.comboFuelMeasurement.Items.Count - 1;
				}
				else if (this.aircraft.FuelMeasurementType == FuelMeasurementType.Weight && this.aircraft.FuelMeasurementMassType == massType)
				{
					this.comboFuelMeasurement.SelectedIndex = this.comboFuelMeasurement.Items.Count - 1;
				}
			}
		}

		/// <summary>
		/// These four helpers delegate to the currently selected FuelMeasurementItem, and they are
		/// public because this window is passed to LoadingPointWindow and CruiseProfileEditor.
		/// Changing the selection only relabels the units; text already in the boxes is not
		/// reconverted, and OK parses it with whatever unit is selected at that moment.
		/// </summary>
		public double ConvertFuel(double fuel)
		{
			return ((FuelMeasurementItem)this.comboFuelMeasurement.SelectedItem).ConvertFuel(fuel);
		}
		public string FormatFuel(double fuel)
		{
			return ((FuelMeasurementItem)this.comboFuelMeasurement.SelectedItem).FormatFuel(fuel);
		}
		public double ConvertFuelBack(string fuel)
		{
			return ((FuelMeasurementItem)this.comboFuelMeasurement.SelectedItem).ConvertFuelBack(fuel);
		}
		public double ConvertFuelBack(double fuel)
		{
			return ((FuelMeasurementItem)this.comboFuelMeasurement.SelectedItem).ConvertFuelBack(fuel);
		}

		/// <summary>
		/// Volume measurement reports liquid-volume units; any other type reports mass units, both
		/// taken from the item's own formatting object.
		/// </summary>
		public string GetFuelUnits()
		{
			FuelMeasurementItem measurement = (FuelMeasurementItem)this.comboFuelMeasurement.SelectedItem;
			string units;
			if (measurement.MeasurementType == FuelMeasurementType.Volume)
			{
				units = measurement.CreateFuelFormatting().GetLiquidVolumeUnits();
			}
			else
			{
				units = measurement.CreateFuelFormatting().GetMassUnits();
			}
			return units;
		}

		/// <summary>
		/// Taxi and landing amounts get the plain unit, and the climb and descent burns get a
		/// per-hour rate, e.g. "ltr" and "ltr/hr"; the final-reserve label is left as minutes.
		/// </summary>
		private void SetFuelUnits()
		{
			string fuelUnits = this.GetFuelUnits();
			string fuelRate = fuelUnits + "/hr";
			this.lblFuelBurnTaxiUnits.Text = fuelUnits;
			this.lblFuelBurnClimbSLUnits.Text = fuelRate;
			this.lblFuelBurnClimbSSUnits.Text = fuelRate;
			this.lblLandingFuelBurnUnits.Text = fuelUnits;
			this.lblFuelBurnDescentUnits.Text = fuelRate;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string dir = StorageServices.Instance.AircraftPath;

			// Every write below happens before EndBulkChanges; the early returns on add or save
			// errors come after it, so the aircraft keeps the new values even when the dialog
			// stays open.
			this.aircraft.BeginBulkChanges();
			
			this.aircraft.Name = this.txtName.Text;
			this.aircraft.Registration = this.txtRegistration.Text;
			aircraft.AirframeType = (AircraftSymbolType)this.cmbSymbolType.SelectedItem;

			// decimal.MinValue is treated as "no value", and the stored hourly cost is then kept.
			if (this.txtHourlyCost.Value != decimal.MinValue)
			{
				aircraft.HourlyCost = (double)this.txtHourlyCost.Value;
			}
			aircraft.HourlyCostIncludesFuel = this.chkHourlyCostIncludesFuel.Checked;
			
			// DefaultLevel yields VerticalPosition.Invalid when the text does not parse; only a
			// positive level of a defined type replaces the stored one.
			if (this.DefaultLevel.Value > 0 && this.DefaultLevel.Type != VerticalPositionType.Undefined)
			{
				aircraft.DefaultLevel = this.DefaultLevel;
			}
			aircraft.HexCode = this.txtHexCode.Text;
			aircraft.BallisticRecoverySystem = this.chkBallisticRecoverySystem.Checked;
			
			// The climb profile is replaced only when all five inputs are positive; a NaN from
			// ConvertFuelBack also fails the > 0 test, so the old profile is kept.
			if (txtClimbFpmSL.Value > 0 && this.txtClimbFpmSS.Value > 0 && txtClimbIas.Speed > 0 && ConvertFuelBack(txtClimbFuelBurnSL.Text) > 0 && ConvertFuelBack(txtClimbFuelBurnSS.Text) > 0)
			{
				aircraft.ClimbProfile = new FlightPerformanceClimbProfile(string.Empty, txtClimbIas.Speed, txtClimbFpmSL.Value, txtClimbFpmSS.Value, ConvertFuelBack(txtClimbFuelBurnSL.Text), ConvertFuelBack(txtClimbFuelBurnSS.Text));
			}
			if (txtDescentFpm.Value > 0 && txtDescentIas.Speed > 0 && ConvertFuelBack(txtDescentFuelBurn.Text) > 0)
			{
				// The entered positive rate is negated back into the stored negative descent rate.
				aircraft.DescentProfile = new FlightPerformanceDescentProfile(string.Empty, txtDescentIas.Speed, ConvertFuelBack(txtDescentFuelBurn.Text), -txtDescentFpm.Value);
			}
			if (txtServiceCeiling.Value > 0)
			{
				aircraft.ServiceCeiling = txtServiceCeiling.Value;
			}
			
			// The placeholder profile is added before the old profiles are removed and taken away
			// only after the new ones are added, so the aircraft holds at least one cruise profile
			// at every step of the swap.
			List<CruiseProfile> oldProfiles = new List<CruiseProfile>(aircraft.GetCruiseProfiles());
			CruiseProfile temp = new CruiseProfile(string.Empty, AirspeedType.IndicatedAirspeed, new CruiseProfileEntry[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), 10, 10) });
			aircraft.AddPerformanceProfile(temp);
			foreach (CruiseProfile oldProfile in oldProfiles)
			{
				aircraft.RemovePerformanceProfile(oldProfile);
			}
			foreach (CruiseProfile newProfile in this.lstProfile.Items)
			{
				aircraft.AddPerformanceProfile(newProfile);
			}
			aircraft.RemovePerformanceProfile(temp);
			
			if (!double.IsNaN(this.txtMinimumRunwayLength.Value))
			{
				// The cast to int truncates, e.g. 450.7 metres is stored as 450.
				aircraft.MinimumRunwayLengthMetres = (float)(int)this.txtMinimumRunwayLength.Value;
			}
			
			aircraft.GlideAirspeed = this.txtGlideAirspeed.Speed;
			aircraft.GlideRatio = (float)this.nudGlideRatio.Value;
			
			aircraft.FuelType = this.FuelType;
			FuelMeasurementItem measurement = (FuelMeasurementItem)this.comboFuelMeasurement.SelectedItem;
			aircraft.FuelMeasurementType = measurement.MeasurementType;
			aircraft.FuelMeasurementVolumeType = measurement.LiquidVolumeType;
			aircraft.FuelMeasurementMassType = measurement.MassType;
			this.aircraft.AlternateFuelType = this.AlternateFuelType;
			double taxiFuel = this.ConvertFuelBack(this.txtTaxiFuelBurn.Text);
			if (!double.IsNaN(taxiFuel))
			{
				aircraft.TaxiFuel = taxiFuel;
			}
			double landingFuel = this.ConvertFuelBack(this.txtLandingFuelBurn.Text);
			if (!double.IsNaN(landingFuel))
			{
				aircraft.LandingFuel = landingFuel;
			}
			aircraft.HoldingMinutes = (int)this.txtHoldingTime.Value;
			aircraft.FinalReserveMinutes = (int)this.txtFinalReserveFuel.Value;
			double fuelContingency;
			// The percent symbol is removed before parsing, e.g. "10 %" becomes "10" and then
			// 0.10; if parsing fails, the multiplier is left unchanged.
			if (double.TryParse(this.txtFuelContingency.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, string.Empty).Trim(), out fuelContingency))
			{
				aircraft.FuelContingencyMultiplier = fuelContingency / 100.0;
			}

			this.aircraft.WeightBalanceType = this.WeightBalanceType;
			double emptyWeight = FormattingOptions.Default.ConvertMassBack(this.txtEmptyWeight.Text);
			if (!double.IsNaN(emptyWeight))
			{
				this.aircraft.EmptyWeight = emptyWeight;
			}
			double maximumWeight = FormattingOptions.Default.ConvertMassBack(this.txtMaximumWeight.Text);
			if (!double.IsNaN(maximumWeight))
			{
				this.aircraft.MaximumWeight = maximumWeight;
			}
			if (!double.IsNaN(this.txtCoGLon.Value))
			{
				this.aircraft.EmptyArmLon = this.txtCoGLon.Value;
			}
			if (!double.IsNaN(this.txtCoGLat.Value))
			{
				this.aircraft.EmptyArmLat = this.txtCoGLat.Value;
			}
			if (!double.IsNaN(this.txtMinimumArmLat.Value))
			{
				aircraft.MinimumArmLat = this.txtMinimumArmLat.Value;
			}
			if (!double.IsNaN(this.txtMaximumArmLat.Value))
			{
				aircraft.MaximumArmLat = this.txtMaximumArmLat.Value;
			}
			
			if (loadingPointsChanged)
			{
				this.aircraft.LoadingPoints.Clear();
				foreach (LoadingPointGridRow point in this.lvwLoadingPoints.Items)
				{
					this.aircraft.LoadingPoints.Add(point.LoadingPoint);
				}
			}
			string[] envelope;
			if (CultureInfo.CurrentCulture.TextInfo.ListSeparator != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
			{
				// With a distinct list separator, the text splits on both spaces and that
				// separator, so "1.50,600  1.80,650" gives four tokens: arm, weight, arm, weight.
				envelope = this.txtCoGEnvelope.Text.Split(new string[] { " ", CultureInfo.CurrentCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
			}
			else
			{
				envelope = this.txtCoGEnvelope.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			}
			// At least two complete pairs are needed, and an odd token count leaves the envelope
			// untouched. A pair that fails to parse is dropped on its own, so the stored list can
			// have fewer points than were typed.
			if (envelope.Length % 2 == 0 && envelope.Length >= 4)
			{
				List<KeyValuePair<double, double>> cogWeightEnvelope = new List<KeyValuePair<double, double>>();
				for (int i = 0; i < envelope.Length; i += 2)
				{
					double weight = FormattingOptions.Default.ConvertMassBack(envelope[i + 1].Trim());
					double cogLon;
					if (!double.IsNaN(weight) && double.TryParse(envelope[i].Trim(), out cogLon))
					{
						cogWeightEnvelope.Add(new KeyValuePair<double, double>(cogLon, weight));
					}
				}
				this.aircraft.WeightCogEnvelope = cogWeightEnvelope;
			}
			
			this.aircraft.Type = this.txtAircraftType.Text;
			this.aircraft.ColourMarkings = this.txtColourMarkings.Text;
			
			// The aircraft's checklists are rebuilt in list-view order from the rows' checklist
			// objects.
			this.aircraft.Checklists.Clear();
			foreach (ChecklistGridRow row in this.lvwChecklists.Items)
			{
				this.aircraft.Checklists.AddChecklist(row.Checklist);
			}

			this.aircraft.EndBulkChanges();
			
			if (this.addToLibraryOnCompletion)
			{
				try
				{
					aircraftManager.AddNewAircraft(this.aircraft);
				}
				catch (Exception ex)
				{
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					return;
				}
			}

			// An aircraft with no file is not saved here; a save failure shows the error and
			// returns without setting DialogResult.
			AircraftFile file = this.aircraftManager.FindFileForAircraft(this.aircraft);
			if (file != null)
			{
				try
				{
					aircraftManager.SaveChanges(file);
				}
				catch (Exception ex)
				{
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					return;
				}
			}
			// Setting DialogResult closes the modal dialog with OK.
			this.DialogResult = DialogResult.OK;			
		}

		/// <summary>
		/// Text starting with "FL" becomes a flight level from the digits after it, e.g. "FL065"
		/// gives FlightLevel(65); anything else is read as an altitude, e.g. "3500". Parsing uses
		/// the invariant culture, and any exception returns VerticalPosition.Invalid.
		/// </summary>
		private VerticalPosition DefaultLevel
		{
			get
			{
				try
				{
					if (this.txtDefaultLevel.Text.StartsWith("FL"))
					{
						return VerticalPosition.FlightLevel(int.Parse(this.txtDefaultLevel.Text.Substring(2), CultureInfo.InvariantCulture));
					}
					else
					{
						return VerticalPosition.Altitude(int.Parse(this.txtDefaultLevel.Text, CultureInfo.InvariantCulture));
					}
				}
				catch
				{
					return VerticalPosition.Invalid;
				}
			}
		}

		/// <summary>
		/// Reads SelectedItems[0]; the button is enabled only while exactly one row is selected.
		/// </summary>
		private void btnRemoveLoadingPoint_Click(object sender, EventArgs e)
		{
			this.lvwLoadingPoints.SelectedItems[0].Remove();
			this.loadingPointsChanged = true;
			this.lvwLoadingPoints.Focus();
		}

		/// <summary>
		/// LoadingPointWindow edits the row's loading point object directly; on cancel the row is
		/// neither refreshed nor flagged as changed.
		/// </summary>
		private void btnEditLoadingPoint_Click(object sender, EventArgs e)
		{
			LoadingPointGridRow row = (LoadingPointGridRow)this.lvwLoadingPoints.SelectedItems[0];
			using (LoadingPointWindow wnd = new LoadingPointWindow(this, row.LoadingPoint, this.WeightBalanceType))
			{
				if (wnd.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
			}
			row.Refresh();
			this.loadingPointsChanged = true;
		}

		/// <summary>
		/// Edit and Del are enabled only for exactly one selected row, which the handlers that read
		/// SelectedItems[0] rely on.
		/// </summary>
		private void sandGridLoadingPoints_SelectionChanged(object sender, EventArgs e)
		{
			this.btnRemoveLoadingPoint.Enabled = this.lvwLoadingPoints.SelectedItems.Count == 1;
			this.btnEditLoadingPoint.Enabled = this.lvwLoadingPoints.SelectedItems.Count == 1;
		}

		private void btnAddLoadingPoint_Click(object sender, EventArgs e)
		{
			// Drops the add menu just below the button's bottom-left corner so the user can pick a
			// loading point or a fuel tank.
			this.contextAddLoadingPoint.Show(this.btnAddLoadingPoint, new System.Drawing.Point(this.btnAddLoadingPoint.ClientRectangle.X, this.btnAddLoadingPoint.ClientRectangle.Bottom));
		}

		private void menuAddLoadingPoint_Click(object sender, EventArgs e)
		{
			// The new row is selected before PerformClick so the selection handler has enabled the
			// Edit button. The row stays in the list, flagged as changed, even if its editor is
			// cancelled.
			LoadingPointGridRow row = new LoadingPointGridRow(new WeightLoadingPoint("New Loading Point", 0.0, 0.0, 0.0));
			this.lvwLoadingPoints.Items.Add(row);
			row.Selected = true;
			this.loadingPointsChanged = true;
			this.btnEditLoadingPoint.PerformClick();
		}

		private void menuAddFuelTank_Click(object sender, EventArgs e)
		{
			LoadingPointGridRow row = new LoadingPointGridRow(new FuelLoadingPoint("New Fuel Tank", 0.0, 0.0, 120.0, 182.0, 0.0));
			this.lvwLoadingPoints.Items.Add(row);
			row.Selected = true;
			this.loadingPointsChanged = true;
			this.btnEditLoadingPoint.PerformClick();
		}

		/// <summary>
		/// The inverse of the index mapping used in Load: the combo index is cast to the FuelType
		/// enum.
		/// </summary>
		private FuelType FuelType
		{
			get
			{
				return (FuelType)(byte)this.comboFuelType.SelectedIndex;
			}
		}
		/// <summary>
		/// Index 0 is "None", and every other index is shifted down by one to line up with
		/// comboFuelType. Example: "Jet A" at index 2 maps to (FuelType)1, its index in
		/// comboFuelType.
		/// </summary>
		private FuelType AlternateFuelType
		{
			get
			{
				if (this.comboAlternateFuel.SelectedIndex == 0)
				{
					return FuelType.None;
				}
				else
				{
					return (FuelType)(byte)(this.comboAlternateFuel.SelectedIndex - 1);
				}
			}
			set
			{
				if (value == FuelType.None)
				{
					this.comboAlternateFuel.SelectedIndex = 0;
				}
				else
				{
					this.comboAlternateFuel.SelectedIndex = (int)value + 1;
				}
			}
		}

		/// <summary>
		/// The three returned values are written to the aircraft as soon as this editor returns OK,
		/// not through btnOK_Click, so cancelling the main dialog afterwards does not undo them.
		/// </summary>
		private void btnEquipmentEditor_Click(object sender, EventArgs e)
		{
			using (AircraftEquipmentEditorWindow wnd = new AircraftEquipmentEditorWindow(aircraft.EquipmentListCna, aircraft.EquipmentListSurv, aircraft.OtherCommsEquipment, aircraft.OtherNavEquipment, aircraft.PbnEquipment))
			{
				if (wnd.ShowDialog(this) == DialogResult.OK)
				{
					aircraft.OtherCommsEquipment = wnd.OtherComms;
					aircraft.OtherNavEquipment = wnd.OtherNav;
					aircraft.PbnEquipment = wnd.Pbn;
				}
			}
		}

		/// <summary>
		/// Delete needs a selection and at least two profiles, so the list can never be emptied.
		/// </summary>
		private void lstProfile_SelectedIndexChanged(object sender, EventArgs e)
		{
			CruiseProfile profile = (CruiseProfile)lstProfile.SelectedItem;
			this.btnCopyProfile.Enabled = profile != null;
			this.btnDeleteProfile.Enabled = profile != null && this.lstProfile.Items.Count >= 2;
			this.btnEditProfile.Enabled = profile != null;
		}

		/// <summary>
		/// Builds new entries and a new profile, so edits to the duplicate do not reach the source
		/// profile.
		/// </summary>
		private CruiseProfile DuplicateCruiseProfile(CruiseProfile profile)
		{
			List<CruiseProfileEntry> entries = new List<CruiseProfileEntry>();
			foreach (CruiseProfileEntry oldEntry in profile.Entries)
			{
				entries.Add(new CruiseProfileEntry(oldEntry.Level, oldEntry.Airspeed, oldEntry.FuelBurn));
			}
			return new CruiseProfile(profile.Text, profile.AirspeedType, entries.ToArray());
		}
		
		/// <summary>
		/// The copy is appended and selected, which refreshes the button states through
		/// SelectedIndexChanged.
		/// </summary>
		private void btnCopyProfile_Click(object sender, EventArgs e)
		{
			CruiseProfile profile = (CruiseProfile)lstProfile.Items[lstProfile.SelectedIndex];
			CruiseProfile profileCopy = this.DuplicateCruiseProfile(profile);
			this.lstProfile.Items.Add(profileCopy);
			this.lstProfile.SelectedIndex = this.lstProfile.Items.Count - 1;
		}

		/// <summary>
		/// After RemoveAt the list box has no selection, so the first profile is reselected to keep
		/// a selection and the buttons enabled.
		/// </summary>
		private void btnDeleteProfile_Click(object sender, EventArgs e)
		{
			if (this.lstProfile.Items.Count >= 2)
			{
				this.lstProfile.Items.RemoveAt(this.lstProfile.SelectedIndex);
				if (this.lstProfile.SelectedIndex == -1)
				{
					this.lstProfile.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Opens a fixed web page listing aircraft type designators through the shell's default
		/// handler.
		/// </summary>
		private void linkAircraftTypes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("https://www2023.icao.int/publications/DOC8643/Pages/Search.aspx");
		}

		private void comboFuelMeasurement_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.SetFuelUnits();
		}

		/// <summary>
		/// Double-click or Enter on a row is routed through the Edit button only while it is
		/// enabled, that is, with exactly one row selected.
		/// </summary>
		private void sandGridLoadingPoints_RowActivated(object sender, EventArgs e)
		{
			if (this.btnEditLoadingPoint.Enabled)
			{
				this.btnEditLoadingPoint.PerformClick();
			}
		}

		private void txtColourMarkings_TextChanged(object sender, EventArgs e)
		{
			// Text that MakeAftnFriendly changes, or that contains a slash, is rewritten. The
			// caret is restored but clamped to the shorter text, and a beep signals that
			// characters were removed.
			string colourMarkings = FlightPlan.MakeAftnFriendly(this.txtColourMarkings.Text);
			// Remove regular forward slashes too
			colourMarkings = colourMarkings.Replace("/", string.Empty);
			if (colourMarkings != this.txtColourMarkings.Text)
			{
				int selectionStart = this.txtColourMarkings.SelectionStart;
				this.txtColourMarkings.Text = colourMarkings;
				this.txtColourMarkings.SelectionStart = Math.Min(selectionStart, this.txtColourMarkings.Text.Length);
				SystemSounds.Beep.Play();
			}
		}

        /// <summary>
        /// The combo index is the enum value, so the designer items Simple, Standard and Helicopter
        /// must keep the enum order.
        /// </summary>
        private WeightBalanceType WeightBalanceType
        {
            get { return (WeightBalanceType)this.cmbWeightBalanceType.SelectedIndex; }
            set { this.cmbWeightBalanceType.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Simple shows only the maximum-weight group. Standard shows the longitudinal CoG, the
        /// envelope and the lever-arm column. Helicopter adds the lateral CoG and its minimum and
        /// maximum.
        /// </summary>
        private void cmbWeightBalanceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.lblCoGLon.Visible = this.WeightBalanceType == WeightBalanceType.Standard || this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.txtCoGLon.Visible = this.WeightBalanceType == WeightBalanceType.Standard || this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.lblCoGLat.Visible = this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.txtCoGLat.Visible = this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.gbEnvelope.Visible = this.WeightBalanceType == WeightBalanceType.Standard || this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.gbSimpleWB.Visible = this.WeightBalanceType == WeightBalanceType.Simple;
            bool weightEnvelope = this.WeightBalanceType == WeightBalanceType.Standard || this.WeightBalanceType == WeightBalanceType.Helicopter;
            // The Contains checks keep the lever-arm column present exactly once when an envelope
            // model is chosen and absent otherwise.
            if (weightEnvelope && !(this.lvwLoadingPoints.Columns.Contains(this.columnLeverArm)))
            {
            	this.lvwLoadingPoints.Columns.Add(this.columnLeverArm);
            }
            else if (!weightEnvelope && this.lvwLoadingPoints.Columns.Contains(this.columnLeverArm))
            {
            	this.lvwLoadingPoints.Columns.Remove(this.columnLeverArm);
            }
            this.lblMinimumArmLat.Visible = this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.txtMinimumArmLat.Visible = this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.lblMaximumArmLat.Visible = this.WeightBalanceType == WeightBalanceType.Helicopter;
            this.txtMaximumArmLat.Visible = this.WeightBalanceType == WeightBalanceType.Helicopter;
        }

        private void lstProfile_DoubleClick(object sender, EventArgs e)
        {
            if (this.btnEditProfile.Enabled)
            {
                this.btnEditProfile.PerformClick();
            }
        }

        /// <summary>
        /// CruiseProfileEditor edits the profile object in place whatever the dialog result.
        /// Removing and reinserting the same object makes the list box redraw its text, and the
        /// selection is then restored at the same index.
        /// </summary>
        private void btnEditProfile_Click(object sender, EventArgs e)
        {
            if (this.lstProfile.SelectedIndex != -1)
            {
                CruiseProfile profile = (CruiseProfile)lstProfile.SelectedItem;
                using (CruiseProfileEditor editor = new CruiseProfileEditor(this, profile))
                {
                    editor.ShowDialog(this);
                }
                // Refresh
                int index = this.lstProfile.SelectedIndex;
                this.lstProfile.Items.RemoveAt(index);
                this.lstProfile.Items.Insert(index, profile);
                this.lstProfile.SelectedIndex = index;
            }
        }

        private void lvwChecklists_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonDeleteChecklist.Enabled = lvwChecklists.SelectedItems.Count == 1;
            buttonEditChecklist.Enabled = lvwChecklists.SelectedItems.Count == 1;
        }

        private void buttonAddChecklist_Click(object sender, EventArgs e)
        {
            // The generic set is offered only when there are no checklists: yes adds the generic
            // checklists, no opens the editor on a new blank checklist.
            if (lvwChecklists.Items.Count == 0)
            {
                string question = "Would you like to populate this aircraft with some generic checklists that you can edit?";
                UserInterfaceServices.Instance.ShowYesNo(question, () => { PopulateGeneric(); }, () => { LaunchNewChecklistEditor(); });
                return;
            }

            LaunchNewChecklistEditor();
        }

        /// <summary>
        /// The five generic checklists are appended through AddChecklist, each placed in the group
        /// for its own flight phase.
        /// </summary>
        private void PopulateGeneric()
        {
            AddChecklist(Checklist.CreateGenericPreflightInspection());
            AddChecklist(Checklist.CreateGenericStart());
            AddChecklist(Checklist.CreateGenericCruise());
            AddChecklist(Checklist.CreateGenericArrival());
            AddChecklist(Checklist.CreateGenericEmergency());
        }

        /// <summary>
        /// The new checklist is added, made the sole selection and focused before the editor opens
        /// on it.
        /// </summary>
        private void LaunchNewChecklistEditor()
        {
            Checklist checklist = CreateNewChecklist();
            ChecklistGridRow row = AddChecklist(checklist);
            lvwChecklists.SelectedItems.Clear();
            lvwChecklists.SelectedIndices.Add(lvwChecklists.Items.IndexOf(row));
            lvwChecklists.FocusedItem = row;
            LaunchChecklistEditor(row);
        }

        /// <summary>
        /// The bundle holds every row's checklist so the editor sees the full set; after the modal
        /// screen closes, the rows are rebuilt from the bundle.
        /// </summary>
        private void LaunchChecklistEditor(ChecklistGridRow row)
        {
            ChecklistBundle bundle = new ChecklistBundle();

            foreach (ChecklistGridRow row1 in lvwChecklists.Items)
            {
                bundle.AddChecklist(row1.Checklist);
            }

            using (ChecklistItemsEditorScreen screen = new ChecklistItemsEditorScreen(row.Checklist, bundle, aircraftManager))
            {
                UserInterfaceHelpers.LaunchModally(screen, this, false);
                RefreshChecklists(bundle, row.Checklist);
            }
        }

        /// <summary>
        /// The rows are rebuilt only when the bundle's count still equals the row count; rebuilding
        /// places each checklist in the group for its possibly changed flight phase, then reselects
        /// the edited checklist.
        /// </summary>
        private void RefreshChecklists(ChecklistBundle bundle, Checklist selectChecklist)
        {
            if (lvwChecklists.Items.Count != bundle.Count)
            {
                return;
            }

            lvwChecklists.Items.Clear();

            foreach (Checklist checklist in bundle)
            {
                AddChecklist(checklist);
            }

            ChecklistGridRow row = FindGridRowForChecklist(selectChecklist);
            lvwChecklists.SelectedIndices.Add(lvwChecklists.Items.IndexOf(row));
        }

        /// <summary>
        /// Matches rows by the checklist reference they hold, not by name, and returns null when no
        /// row holds it.
        /// </summary>
        private ChecklistGridRow FindGridRowForChecklist(Checklist checklist)
        {
            foreach (ChecklistGridRow row in lvwChecklists.Items)
            {
                if (row.Checklist == checklist)
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// The new checklist belongs to the preflight inspection phase and has one section
        /// containing two placeholder check items.
        /// </summary>
        public static Checklist CreateNewChecklist()
        {
            Checklist checklist = new Checklist("New Checklist", ChecklistFlightPhase.PreflightInspection);
            ChecklistSection section = new ChecklistSection("New Section");
            checklist.AddSection(section);
            section.AddItem(new ChecklistCheckItem("First Item", "Checked"));
            section.AddItem(new ChecklistCheckItem("Second Item", "Checked"));
            return checklist;
        }

        private ChecklistGridRow AddChecklist(Checklist checklist)
        {
            ChecklistGridRow row = new ChecklistGridRow(checklist);
            // The group comes from indexing Groups by the phase's enum value, which relies on the
            // group order set up in Load.
            row.Group = lvwChecklists.Groups[(int) checklist.FlightPhase];
            lvwChecklists.Items.Add(row);
            return row;
        }

        private void buttonDeleteChecklist_Click(object sender, EventArgs e)
        {
            // The row is captured before asking, and it is removed only inside the yes callback.
            ChecklistGridRow row = (ChecklistGridRow) lvwChecklists.SelectedItems[0];
            Checklist checklist = row.Checklist;
            string question = "Are you sure you wish to delete the selected checklist?";
            UserInterfaceServices.Instance.ShowYesNo(question, () => lvwChecklists.Items.Remove(row));
        }

        private void buttonEditChecklist_Click(object sender, EventArgs e)
        {
            ChecklistGridRow row = (ChecklistGridRow) lvwChecklists.SelectedItems[0];
            LaunchChecklistEditor(row);
        }

        /// <summary>
        /// Activation opens the editor only while exactly one checklist is selected.
        /// </summary>
        private void lvwChecklists_ItemActivate(object sender, EventArgs e)
        {
            if (buttonEditChecklist.Enabled)
            {
            	buttonEditChecklist.PerformClick();
            }
        }
	}
}
