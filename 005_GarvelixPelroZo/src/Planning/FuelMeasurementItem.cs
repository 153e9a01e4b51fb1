using Garvelix.Aviation;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// One choice of fuel units in the aircraft properties: converts and formats fuel as an
	/// aircraft with these units does, by mass for Weight and by volume otherwise.
	/// </summary>
	internal class FuelMeasurementItem
	{
		private FuelMeasurementType measurementType;
		private LiquidVolumeType liquidVolumeType;
		private MassType massType;

		public FuelMeasurementItem(FuelMeasurementType measurementType, LiquidVolumeType liquidVolumeType, MassType massType)
		{
			this.measurementType = measurementType;
			this.liquidVolumeType = liquidVolumeType;
			this.massType = massType;
		}

		public FuelMeasurementType MeasurementType
		{
			get { return measurementType; }
		}

		public LiquidVolumeType LiquidVolumeType
		{
			get { return liquidVolumeType; }
		}

		public MassType MassType
		{
			get { return massType; }
		}

		/// <summary>
		/// A new instance on each call, holding these volume and mass units.
		/// </summary>
		public FormattingOptions CreateFuelFormatting()
		{
			FormattingOptions f = new FormattingOptions();
			f.LiquidVolumeType = liquidVolumeType;
			f.MassType = massType;
			return f;
		}

		public string FormatFuel(double fuel)
		{
			FormattingOptions f = CreateFuelFormatting();
			return (measurementType == FuelMeasurementType.Weight) ? f.FormatMass(fuel, true) : f.FormatLiquidVolume(fuel, true);
		}

		public double ConvertFuel(double fuel)
		{
			FormattingOptions f = CreateFuelFormatting();
			return (measurementType == FuelMeasurementType.Weight) ? f.ConvertMass(fuel) : f.ConvertLiquidVolume(fuel);
		}

		public double ConvertFuelBack(string fuel)
		{
			FormattingOptions f = CreateFuelFormatting();
			return (measurementType == FuelMeasurementType.Weight) ? f.ConvertMassBack(fuel) : f.ConvertLiquidVolumeBack(fuel);
		}

		public double ConvertFuelBack(double fuel)
		{
			FormattingOptions f = CreateFuelFormatting();
			return (measurementType == FuelMeasurementType.Weight) ? f.ConvertMassBack(fuel) : f.ConvertLiquidVolumeBack(fuel);
		}

		/// <summary>
		/// The text the choice is listed under, e.g. "Volume (ltr)".
		/// </summary>
		public override string ToString()
		{
			FormattingOptions f = CreateFuelFormatting();
			return (measurementType == FuelMeasurementType.Weight) ? "Weight (" + f.GetMassUnits() + ")" : "Volume (" + f.GetLiquidVolumeUnits() + ")";
		}
	}
}
