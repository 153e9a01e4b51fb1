/*
 * Edits a double property through a text field laid out by a .NET format string. The format's
 * literal prefix and suffix are stripped from the typed text before parsing. Live edits only flag
 * an error when parsing fails, while pushed values also rewrite the field in the canonical format.
 * The optional FormatFunction and ParseFunction convert between the stored value and the shown one
 * through CurrentConvertedValue.
 */
using System;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// A TableViewBoundTextFieldItem that displays a floating-point value and adjusts the formatting of its text using a format string.
	/// </summary>
	class DoubleBoundTextField : UI.TableViewBoundTextFieldItem
	{
		#region Construction

		public DoubleBoundTextField(string header, object classInstance, string propertyName, string formatString)
			: base(header, classInstance, propertyName)
		{
			this.formatString = formatString;

			Style = UI.TableCellLayout.Value1;
            InputType = Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.ClassNumber;
        } 
		#endregion
		
		#region Live editing

		protected override void OnLiveEdit()
		{
			base.OnLiveEdit();

			// Only with LiveUpdate set does each live edit parse the text and write the value;
			// HasError is cleared first and set again if parsing throws.
			if (LiveUpdate)
			{
				HasError = false;

				// If the editor text is valid, push it into the linked value
				try
				{
					var newValue = double.Parse(ParseFormattedEditorValue(((Android.Widget.TextView)Control).Text));
					CurrentConvertedValue = newValue;
				}
				catch
				{
					HasError = true;
				}
			}
		}

        public ConvertDoubleFunction FormatFunction { get; set; }

        public ConvertDoubleFunction ParseFunction { get; set; }

        protected override void OnEditingCommitted()
		{
			base.OnEditingCommitted();
		} 
		#endregion

		#region Value editing

		/// <summary>
		/// Strips the literals around the placeholder: with "{0:F1} kg" the suffix " kg" is
		/// removed, so "12.5 kg" becomes "12.5". A prefix is stripped only if '{' is not the first
		/// character, and Replace removes every occurrence of each literal.
		/// </summary>
		protected string ParseFormattedEditorValue(string stringValue)
		{
			//  Remove the decorated part of the format
			if (formatString.IndexOf('{') > 0)
			{
				stringValue = stringValue.Replace(formatString.Substring(0, formatString.IndexOf('{')), string.Empty);
			}

			if (formatString.LastIndexOf('}') != -1 && formatString.LastIndexOf('}') < formatString.Length - 1)
			{
				stringValue = stringValue.Replace(formatString.Substring(formatString.LastIndexOf('}') + 1), string.Empty);
			}

			return stringValue;
		}

		protected override void PushEditorValue(string stringValue)
		{
			stringValue = ParseFormattedEditorValue(stringValue);

			var newValue = double.Parse(stringValue);

			CurrentConvertedValue = newValue;

			//  Only reformat the editor text if it differs from the formatted value
			if (((Android.Widget.TextView)Control).Text != string.Format(formatString, (double)CurrentConvertedValue))
			{
				NotifyBoundValueChanged();
			}
		} 
		#endregion

		#region Value push

		protected override void NotifyBoundValueChanged()
		{
			((Android.Widget.TextView)Control).Text = string.Format(formatString, (double)CurrentConvertedValue);
		}

		/// <summary>
		/// Reading applies FormatFunction to the stored value and writing applies ParseFunction
		/// before storing, so the pair should be inverses; if neither is set the value passes
		/// through unchanged.
		/// </summary>
		public double CurrentConvertedValue
		{
			get
			{
				var value = (double)this.CurrentValue;

				if (this.FormatFunction != null)
				{
					value = this.FormatFunction(value);
				}

				return value;
			}
			set
			{
				if (this.ParseFunction != null)
				{
					value = this.ParseFunction(value);
				}

				this.CurrentValue = value;
			}
		} 
		#endregion

		public delegate double ConvertDoubleFunction(double value);

		#region Member Variables

		private string formatString;
		public bool LiveUpdate; 
		#endregion
	}
}
