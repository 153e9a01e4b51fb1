using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A text box holding a speed in the user's speed units. Speed is in knots, and 0 while the
	/// text is not a number.
	/// </summary>
	internal class SpeedTextBox : InputTextBox
	{
		public double Speed
		{
			get
			{
				double speed = FormattingOptions.Default.ConvertSpeedBack(this.Text.Trim());
				return double.IsNaN(speed) ? 0 : speed;
			}
			set { this.Text = FormattingOptions.Default.FormatSpeed(value, false); }
		}
	}
}
