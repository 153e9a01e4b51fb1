using System.Globalization;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A text box holding a whole number. Value is 0 while the text is not a whole number.
	/// </summary>
	internal class Int32TextBox : InputTextBox
	{
		public int Value
		{
			get
			{
				int value;
				if (int.TryParse(this.Text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
				{
					return value;
				}
				return 0;
			}
			set { this.Text = value.ToString(CultureInfo.CurrentCulture); }
		}
	}
}
