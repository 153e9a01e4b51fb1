/*
 * Stores one choice of how fuel is measured, by volume or by mass, together with a volume unit and
 * a mass unit, and formats and converts fuel amounts using them. Each operation builds new
 * FormattingOptions from the stored units through CreateFuelFormatting. It then calls either the
 * mass method or the liquid-volume method, depending on MeasurementType. ToString turns the same
 * choice into a display label. The three fields are set only in the constructor, so an instance
 * never changes its units.
 */
using System;
using Garvelix.Aviation;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Planning.Loading
{
    internal class FuelMeasurementItem
    {
        #region Fields
        private FuelMeasurementType measurementType;
        private LiquidVolumeType liquidVolumeType;
        private MassType massType;
        #endregion

        #region Constructors


        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public FuelMeasurementItem(FuelMeasurementType measurementType, LiquidVolumeType liquidVolumeType, MassType massType)
        {
            this.measurementType = measurementType;
            this.liquidVolumeType = liquidVolumeType;
            this.massType = massType;
        }

        /// <summary>
        /// Weight uses the mass formatter; every other measurement type, including ones ToString
        /// rejects, falls through to liquid volume. The false argument is passed to
        /// FormattingOptions unchanged.
        /// </summary>
        public string FormatFuel(double fuel)
        {
            FormattingOptions options = CreateFuelFormatting();
            if (MeasurementType == FuelMeasurementType.Weight)
                return options.FormatMass(fuel, false);
            return options.FormatLiquidVolume(fuel, false);
        }

        /// <summary>
        /// Makes the same Weight-or-volume choice as FormatFuel, then hands the amount to the
        /// matching FormattingOptions conversion.
        /// </summary>
        public double ConvertFuel(double fuel)
        {
            FormattingOptions options = CreateFuelFormatting();
            if (MeasurementType == FuelMeasurementType.Weight)
                return options.ConvertMass(fuel);
            return options.ConvertLiquidVolume(fuel);

        }

        /// <summary>
        /// Reverse conversion from text; the double overload below makes the same choice of mass or
        /// volume.
        /// </summary>
        public double ConvertFuelBack(string fuel)
        {
            FormattingOptions options = CreateFuelFormatting();
            if (MeasurementType == FuelMeasurementType.Weight)
                return options.ConvertMassBack(fuel);
            return options.ConvertLiquidVolumeBack(fuel);
        }
        public double ConvertFuelBack(double fuel)
        {
            FormattingOptions options = CreateFuelFormatting();
            if (MeasurementType == FuelMeasurementType.Weight)
                return options.ConvertMassBack(fuel);
            return options.ConvertLiquidVolumeBack(fuel);
        }

        #endregion

        #region Public Properties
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
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns a new object on each call, so a caller that changes it affects neither this item
        /// nor later conversions.
        /// </summary>
        public FormattingOptions CreateFuelFormatting()
        {
            FormattingOptions options = new FormattingOptions();
            options.LiquidVolumeType = this.liquidVolumeType;
            options.MassType = this.massType;
            return options;
        }

        /// <summary>
        /// Builds labels such as "By Volume (US Gallons)" or "By Mass (Pounds)". It throws
        /// NotSupportedException when the measurement type is neither Volume nor Weight, or when
        /// its unit is not one of those listed. Only the unit matching the measurement type is
        /// checked, so a Weight item with any volume unit still gets a label.
        /// </summary>
        public override string ToString()
        {
            if (measurementType == FuelMeasurementType.Volume)
            {
                string name = "By Volume";
                if (liquidVolumeType == LiquidVolumeType.Litres) name += " (Litres)";
                else if (liquidVolumeType == LiquidVolumeType.ImperialGallons) name += " (Imperial Gallons)";
                else if (liquidVolumeType == LiquidVolumeType.USGallons) name += " (US Gallons)";
                else throw new NotSupportedException();
                return name;
            }
            else if (measurementType == FuelMeasurementType.Weight)
            {
                string name = "By Mass";
                if (massType == MassType.Kilograms) name += " (Kilograms)";
                else if (massType == MassType.Pounds) name += " (Pounds)";
                else throw new NotSupportedException();
                return name;
            }
            else
                throw new NotSupportedException();
        }
        #endregion
    }
}
