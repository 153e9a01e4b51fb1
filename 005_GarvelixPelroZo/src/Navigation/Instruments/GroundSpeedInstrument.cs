/*
 * Shows ground speed, converted to the user's speed units, under a fixed "GS" label. It
 * recalculates when the speed monitor or the formatting options report a change.
 */
using Garvelix.Aviation;
using System;

namespace Garvelix.PelroZo.Navigation.Instruments
{

	internal class GroundSpeedInstrument	:	SimpleInstrumentBase
    {

        #region Constants

        private const string GroundSpeedText = "GS";

        #endregion
        #region Fields

        private NavigationData navigationData;
        private InstrumentOptions options;

		#endregion
		#region Construction

		public GroundSpeedInstrument(NavigationData navigationData, InstrumentOptions options)
			:	base(options, GroundSpeedText, "999")
        {

            this.navigationData = navigationData;
            this.options = options;

            navigationData.GetSpeedMonitor(0.1F).ValueChanged += new EventHandler(OnDependentItemChanged);

            FormattingOptions.Default.OptionsChanged += new EventHandler(OnDependentItemChanged);

            CalculateFields();		

		}

		public override void Dispose()
		{

			navigationData.GetSpeedMonitor(0.1F).ValueChanged -= new EventHandler(OnDependentItemChanged);

            FormattingOptions.Default.OptionsChanged -= new EventHandler(OnDependentItemChanged);
		
			base.Dispose();

		}

		#endregion
		#region Event Handlers

		private void OnDependentItemChanged(object sender, EventArgs e)
		{

			CalculateFields();

		}

		private void CalculateFields()
		{

			HeadingText = GroundSpeedText;

			// An unknown speed leaves the reading blank.
			if (Single.IsNaN(navigationData.Speed))
			{

				ReadingText = String.Empty;
				return;

			}

			double displaySpeed = FormattingOptions.Default.ConvertSpeed(navigationData.Speed);

			// Speeds up to 9.9 keep one decimal, so 5.26 shows as "5.3". Anything above that is
			// rounded to a whole number, so 9.91 shows as "10". No culture is passed, so the
			// current culture's number format applies.
			if (displaySpeed <= 9.9)
			{

				ReadingText = displaySpeed.ToString("f1");

			}
			else
			{

				ReadingText = displaySpeed.ToString("f0");

			}

		}

		#endregion

	}

}
