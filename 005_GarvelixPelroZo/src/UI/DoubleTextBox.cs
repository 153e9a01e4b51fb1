using System;
using System.Drawing;
using System.Globalization;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A text box holding a floating-point number. Value is NaN while the text is not a number.
	/// </summary>
	internal class DoubleTextBox : InputTextBox
	{
		private string formatter;
		private bool required;

		/// <summary>
		/// The format string Value is shown with, for example "f2"; null shows the value as it stands.
		/// </summary>
		public string Formatter
		{
			get { return this.formatter; }
			set { this.formatter = value; }
		}

		/// <summary>
		/// A required box shows empty text as invalid; otherwise only text that is not a number is.
		/// </summary>
		public bool Required
		{
			get { return this.required; }
			set
			{
				this.required = value;
				this.ShowValidity();
			}
		}

		public double Value
		{
			get
			{
				double value;
				if (double.TryParse(this.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
				{
					return value;
				}
				return double.NaN;
			}
			set
			{
				if (double.IsNaN(value))
				{
					this.Text = string.Empty;
				}
				else
				{
					this.Text = this.formatter != null ? value.ToString(this.formatter, CultureInfo.CurrentCulture) : value.ToString(CultureInfo.CurrentCulture);
				}
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			this.ShowValidity();
			base.OnTextChanged(e);
		}

		private void ShowValidity()
		{
			bool valid = (this.Text.Trim().Length == 0 && !this.required) || !double.IsNaN(this.Value);
			this.BackColor = valid ? SystemColors.Window : Color.MistyRose;
		}
	}
}
