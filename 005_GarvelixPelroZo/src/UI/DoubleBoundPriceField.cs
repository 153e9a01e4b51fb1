/*
 * Edits a double property as a price: its display format puts the current culture's currency
 * symbol before a grouped number with that culture's count of currency decimal digits.
 */
using Android.Widget;

namespace Garvelix.PelroZo.UI
{
    internal class DoubleBoundPriceField : DoubleBoundTextField
    {
        public DoubleBoundPriceField( string header, object classInstance, string propertyName )
            : base( header, classInstance, propertyName, CreateFormatString() )
        {
            ClearsOnFocus = true;
        }

        private static string CreateFormatString()
        {
            // For a culture whose currency symbol is "£" with 2 decimal digits, this yields
            // "£{0:n2}".
            return
                System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol +
                "{0:n" +
                System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits +
                "}";
        }
    }
}
