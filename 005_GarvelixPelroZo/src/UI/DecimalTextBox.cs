using System.Globalization;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A text box holding a decimal amount. Value is decimal.MinValue while the text is not a number.
	/// </summary>
	internal class DecimalTextBox : InputTextBox
	{
		public decimal Value
		{
			get
			{
				decimal value;
				if (decimal.TryParse(this.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
				{
					return value;
				}
				return decimal.MinValue;
			}
			set { this.Text = value == decimal.MinValue ? string.Empty : value.ToString(CultureInfo.CurrentCulture); }
		}
	}
}
