/*
 * A numeric price field for the fuel-price report screen, bound to "Price". Each live edit
 * reparses the text into CurrentValue or flags an error, and the return key tells the screen that
 * input is finished.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Garvelix.PelroZo.Briefing
{
	internal class ReportFuelPriceTextField : DoubleBoundTextField
	{
		private ReportFuelPriceScreen screen;

		public ReportFuelPriceTextField(ReportFuelPriceScreen screen, string header, string formatString)
			: base(header, screen, "Price", formatString)
		{
			this.screen = screen;
			this.ClearsOnFocus = true;
		}

		protected override bool OnReturnKeyPressed(bool movingNext)
		{
			bool result = base.OnReturnKeyPressed(movingNext);
			this.screen.NotifyKeyboardDonePressed();
			return result;
		}

		protected override void OnLiveEdit()
		{
			base.OnLiveEdit();

			// Clearing first lets a valid edit remove an earlier error. A failed parse sets it
			// again and leaves CurrentValue unchanged.
			this.HasError = false;
			try
			{
				double val = double.Parse(ParseFormattedEditorValue(((TextView)this.Control).Text));
				this.CurrentValue = val;
			}
			catch
			{
				this.HasError = true;
			}
		}
	}
}
