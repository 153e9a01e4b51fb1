/*
 * Steps a runway length stored as a double, where NaN in the property means no length is set.
 */
using System;

using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	class RunwayLengthStepper : TableViewBoundStepperItem
	{
		public RunwayLengthStepper(string text, object classInstance, string propertyName)
			: base(text, 0, 2000, 50, classInstance, propertyName)
		{
			Style = TableCellLayout.Subtitle;
		}

		protected override string FormatEditorValue(double editorValue)
		{
			// Zero in the editor matches NaN in the property and shows the not-set text; other
			// values are rounded, so 1250.4 shows "1250 m".
			if (editorValue == 0)
			{
				return Properties.LanguageStrings.DataNotSet;
			}

			return Convert.ToInt32(editorValue).ToString(System.Globalization.CultureInfo.CurrentCulture) + " m";
		}

		protected override double GetValueForEditor(object propertyValue)
		{
			var doubleValue = (double)propertyValue;

			if (double.IsNaN(doubleValue))
			{
				return 0;
			}

			return doubleValue;
		}

		protected override void PushValueFromEditor(double value)
		{
			// Values under 0.1 in magnitude are stored as NaN.
			if (Math.Abs(value) < 0.1)
			{
				CurrentValue = double.NaN;
			}
			else
			{
				CurrentValue = value;
			}
		}
	}
}
