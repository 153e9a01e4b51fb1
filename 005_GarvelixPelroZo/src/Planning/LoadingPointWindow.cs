/*
 * Edits one loading point in place. On Load, the form shows or hides fields based on the
 * weight-and-balance type and on whether the point is a fuel point, then fills them in display
 * units taken from the parent window or the formatting options. Every text change reruns
 * UpdateValidity, which enables OK only when all required values are valid. OK converts the values
 * back and writes them into the point.
 */
using System;
using System.Windows.Forms;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Planning
{
  partial class LoadingPointWindow : Form
  {
    private AircraftPropertiesWindow parent;
    /// <summary>
    /// Changed only in btnOK_Click, so closing with Cancel leaves the point untouched.
    /// </summary>
    LoadingPointBase loadingPoint;
    WeightBalanceType weightBalanceType;

    public LoadingPointWindow(AircraftPropertiesWindow parent, LoadingPointBase loadingPoint, WeightBalanceType weightBalanceType)
    {
      this.parent = parent;
      this.loadingPoint = loadingPoint;
      this.weightBalanceType = weightBalanceType;

      InitializeComponent();
    }

    private void LoadingPointWindow_Load(object sender, EventArgs e)
    {
      // Longitudinal arm shows for 2D and 3D, lateral only for 3D; hidden fields are still filled
      // below and still checked by UpdateValidity.
      lblLeverArmLon.Visible = txtLeverArmLon.Visible = (weightBalanceType == WeightBalanceType.TwoDimensions || weightBalanceType == WeightBalanceType.ThreeDimensions);
      lblLeverArmLat.Visible = txtLeverArmLat.Visible = (weightBalanceType == WeightBalanceType.ThreeDimensions);

      lblCapacityHeading.Visible = txtCapacity.Visible = lblCapacityUnits.Visible = (loadingPoint is FuelLoadingPoint);
      lblCapacityUnits.Text = parent.GetFuelUnits();
      lblDefaultUnits.Text = (loadingPoint is FuelLoadingPoint ? parent.GetFuelUnits() : FormattingOptions.Default.GetMassUnits());
      lblUnusableHeading.Visible = txtUnusable.Visible = lblUnusableUnits.Visible = (loadingPoint is FuelLoadingPoint);
      lblUnusableUnits.Text = parent.GetFuelUnits();

      txtName.Text = loadingPoint.Name;
      txtLeverArmLon.Value = loadingPoint.LeverArmLon;
      txtLeverArmLat.Value = loadingPoint.LeverArmLat;

      var fuelLoadingPoint = (loadingPoint as FuelLoadingPoint);
      if (fuelLoadingPoint != null)
      {
        // Fuel values are shown in the parent's fuel units, while a non-fuel default is shown in
        // mass units.
        txtDefault.Value = parent.ConvertFuel(fuelLoadingPoint.DefaultValue);
        txtCapacity.Value = parent.ConvertFuel(fuelLoadingPoint.Capacity);
        txtUnusable.Value = parent.ConvertFuel(fuelLoadingPoint.Unusable);
      }
      else
      {
        txtDefault.Value = FormattingOptions.Default.ConvertMass(loadingPoint.DefaultValue);
      }

      // Sets the OK state for the freshly loaded values.
      UpdateValidity();
    }
    private void UpdateValidity()
    {
      bool isValid = (txtName.Text.Trim().Length != 0) &&
                      !Double.IsNaN(txtLeverArmLat.Value) &&
                      !Double.IsNaN(txtLeverArmLon.Value) &&
                      !Double.IsNaN(txtDefault.Value);

      var fuelLoadingPoint = (loadingPoint as FuelLoadingPoint);
      if (fuelLoadingPoint != null)
      {
        // Capacity must be strictly positive, while unusable may be zero.
        isValid = isValid && !Double.IsNaN(txtCapacity.Value) && (txtCapacity.Value > 0);
        isValid = isValid && !Double.IsNaN(txtUnusable.Value) && (txtUnusable.Value >= 0);
      }

      btnOK.Enabled = isValid;
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      loadingPoint.Name = txtName.Text.Trim();
      loadingPoint.LeverArmLon = txtLeverArmLon.Value;
      loadingPoint.LeverArmLat = txtLeverArmLat.Value;

      var fuelLoadingPoint = (loadingPoint as FuelLoadingPoint);
      if (fuelLoadingPoint != null)
      {
        // Capacity is stored first because default and unusable are then capped at it, so a
        // default of 120 with a capacity of 100 is saved as 100.
        fuelLoadingPoint.Capacity = parent.ConvertFuelBack(txtCapacity.Value);
        fuelLoadingPoint.DefaultValue = Math.Min(parent.ConvertFuelBack(txtDefault.Value), fuelLoadingPoint.Capacity);
        fuelLoadingPoint.Unusable = Math.Min(parent.ConvertFuelBack(txtUnusable.Value), fuelLoadingPoint.Capacity);
      }
      else
      {
        loadingPoint.DefaultValue = FormattingOptions.Default.ConvertMassBack(txtDefault.Value);
      }

      // Setting DialogResult closes a dialog that was shown modally and reports OK to the caller.
      DialogResult = System.Windows.Forms.DialogResult.OK;
    }

    private void OnTextFieldChanged(object sender, EventArgs e)
    {
      UpdateValidity();
    }
  }
}
