/*
 * Shows the traffic instrument across a whole display view, with a Silence button that opens the
 * radar silencing options in a popup anchored to that button. The instrument host is built once in
 * the constructor, and it is disposed when the view disappears.
 */
using System;
using Android.Views;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Provides a large on-screen display of all available traffic data.
	/// </summary>
	class FullscreenTrafficRadar : DisplayViewGroup
	{
		ApplicationEnvironment environment;
		TrafficInstrument ti;
		InstrumentHostControl host;
		TableViewButton ignoreButton;

		/// <summary>
		/// Creates the radar, used for all fullscreen traffic radar displays.
		/// </summary>
		public FullscreenTrafficRadar(ApplicationEnvironment environment)
		{
			this.environment = environment;
			Title = "Traffic Radar";

			ti = new TrafficInstrument(environment.Trip, environment.Options.AircraftDisplayOptions,
				environment.Options.OtherAircraftDisplayOptions, environment.InFlightServices.NavigationData,
				environment.InFlightServices.OtherAircraftService, environment.InFlightServices.WarningService, true);
			host = new InstrumentHostControl(ti);
			ignoreButton = new TableViewButton("Silence", OnIgnoreClicked);

			Content = host;
			RightButton = ignoreButton;

			KeepScreenOn = true;
		}

		private void OnIgnoreClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.LaunchInPopup(new OtherAircraftRadarScreen(environment.Interface.MainScreen, environment.InFlightServices), ignoreButton, true);
		}

		public override void OnDisappeared()
		{
			// Content is detached before the host is disposed, so the view group no longer holds a
			// disposed control.
			Content = null;
			host.Dispose();
			base.OnDisappeared();
		}
	}
}
