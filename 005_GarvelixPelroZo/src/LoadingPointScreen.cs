using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Edits one loading point of an aircraft, as the desktop LoadingPointWindow does: its name,
	/// its lever arms as far as the aircraft's weight and balance type uses them, and its default
	/// value, with the capacity and unusable amount of a fuel tank. Edits apply as they are made.
	/// Fuel amounts show in the aircraft's fuel units and weights in the user's mass units.
	/// </summary>
	internal class LoadingPointScreen : SimpleTableViewController
	{
		Aircraft aircraft;
		LoadingPointBase loadingPoint;

		public LoadingPointScreen(Aircraft aircraft, LoadingPointBase loadingPoint)
		{
			this.aircraft = aircraft;
			this.loadingPoint = loadingPoint;

			Title = loadingPoint.Name;
		}

		/// <summary>
		/// Bound by name as "Capacity"; only a fuel tank has one.
		/// </summary>
		public double Capacity
		{
			get { return aircraft.ConvertFuel(((FuelLoadingPoint)loadingPoint).Capacity); }
			set
			{
				// A capacity must be above zero; anything else, such as unparseable input, leaves
				// it as it was.
				if (!double.IsNaN(value) && value > 0)
					((FuelLoadingPoint)loadingPoint).Capacity = aircraft.ConvertFuelBack(value);
			}
		}

		/// <summary>
		/// Bound by name as "DefaultValue": fuel in the aircraft's fuel units, at most the
		/// capacity, or a weight.
		/// </summary>
		public double DefaultValue
		{
			get
			{
				if (loadingPoint is FuelLoadingPoint)
					return aircraft.ConvertFuel(loadingPoint.DefaultValue);
				return FormattingOptions.Default.ConvertMass(loadingPoint.DefaultValue);
			}
			set
			{
				if (double.IsNaN(value))
					return;
				FuelLoadingPoint fuelLoadingPoint = loadingPoint as FuelLoadingPoint;
				if (fuelLoadingPoint != null)
					fuelLoadingPoint.DefaultValue = Math.Min(aircraft.ConvertFuelBack(value), fuelLoadingPoint.Capacity);
				else
					loadingPoint.DefaultValue = FormattingOptions.Default.ConvertMassBack(value);
			}
		}

		/// <summary>
		/// Bound by name as "Unusable", in the aircraft's fuel units, at most the capacity.
		/// </summary>
		public double Unusable
		{
			get { return aircraft.ConvertFuel(((FuelLoadingPoint)loadingPoint).Unusable); }
			set
			{
				FuelLoadingPoint fuelLoadingPoint = (FuelLoadingPoint)loadingPoint;
				if (!double.IsNaN(value) && value >= 0)
					fuelLoadingPoint.Unusable = Math.Min(aircraft.ConvertFuelBack(value), fuelLoadingPoint.Capacity);
			}
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();

			items.Add(new TableViewBoundTextViewItem(40, loadingPoint, "Name"));
			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelName), items));

			items = new List<TableViewItem>();
			// The longitudinal arm counts for standard and helicopter weight and balance, the
			// lateral arm for helicopters only.
			if (aircraft.WeightBalanceType == WeightBalanceType.Standard || aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
				items.Add(new DoubleBoundTextField("Lever Arm", loadingPoint, "LeverArmLon", "{0:f1}") { ClearsOnFocus = true });
			if (aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
				items.Add(new DoubleBoundTextField("Lateral Lever Arm", loadingPoint, "LeverArmLat", "{0:f1}") { ClearsOnFocus = true });

			if (loadingPoint is FuelLoadingPoint)
			{
				string fuelUnits = "{0:f0} " + aircraft.GetFuelUnits();
				items.Add(new DoubleBoundTextField(SettingsScreen.TrimColon(LanguageStrings.LabelCapacity), this, "Capacity", fuelUnits) { ClearsOnFocus = true });
				items.Add(new DoubleBoundTextField("Unusable", this, "Unusable", fuelUnits) { ClearsOnFocus = true });
				items.Add(new DoubleBoundTextField("Default Value (Tabs)", this, "DefaultValue", fuelUnits) { ClearsOnFocus = true });
			}
			else
			{
				items.Add(new DoubleBoundTextField("Default Value", this, "DefaultValue", "{0:f1} " + FormattingOptions.Default.GetMassUnits()) { ClearsOnFocus = true });
			}
			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}
	}
}
