/*
 * Keeps an interactive weather HTML page in step with application data and acts on commands that
 * the page sends back. Hook stores the environment, subscribes to data and option change events
 * and starts a 30-second timer; each of these raises ShouldRefreshBrowser. GenerateHtml builds the
 * page and stamps the time, which the timer compares against. The members read environment, so
 * they work only between Hook and Unhook, and Unhook must mirror every subscription Hook makes.
 */
using System;
using System.Linq;
using Garvelix.Aviation;
using System.IO;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.PelroZo.Briefing
{
	internal class WeatherHtmlOutputInteraction
	{
		/// <summary>
		/// Set by Hook and cleared by Unhook; null outside that window.
		/// </summary>
		ApplicationEnvironment environment;
		IndependentTimer updateTimer;
		/// <summary>
		/// Set by GenerateHtml. Until then it holds the default DateTime, so the first timer tick
		/// always requests a refresh.
		/// </summary>
		DateTime lastGeneratedTime;

		public WeatherHtmlOutputInteraction()
		{
		}

		/// <summary>
		/// Raised when the interactive HTML is about to change and needs to be refreshed
		/// by whatever it is rendering it.
		/// </summary>
		public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser;

		/// <summary>
		/// Raises the ShouldRefreshBrowser event.
		/// </summary>
		protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
		{
			if (ShouldRefreshBrowser != null)
			{
				ShouldRefreshBrowser(this, e);
			}
		}

		/// <summary>
		/// Enables generation and hooks everything needed for updating the browser when changes occur
		/// </summary>
		public void Hook(ApplicationEnvironment environment)
		{
			this.environment = environment;

			// Each subscription here has a matching removal in Unhook, and the two lists must be
			// kept in step.
			environment.BulletinDownloadManager.PermanentAirfieldsChanged += OnDependentItemChanged;
			environment.BulletinDownloadManager.PermanentFirsChanged += OnDependentItemChanged;
			environment.TafMetarContainer.MetarCacheChanged += OnDependentItemChanged;
			environment.TafMetarContainer.TafCacheChanged += OnDependentItemChanged;
			environment.SigmetContainer.SigmetsChanged += OnDependentItemChanged;
			environment.DataManager.WaypointManager.AerodromeManager.EntitiesChanged += OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;
			environment.Trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
			environment.Options.WeatherWarningOptions.OptionsChanged += OnDependentItemChanged;

			// Polled every 30 seconds, but a refresh happens only once a minute has passed since
			// generation. Example: generated at 10:00:10, the tick at 10:00:40 does nothing and
			// the tick at 10:01:10 refreshes.
			updateTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
			updateTimer.Tick += OnUpdateTimerTick;
			updateTimer.Start();
		}

		/// <summary>
		/// Disables generation and unhooks from everything to do with updating the browser
		/// </summary>
		public void Unhook()
		{
			environment.BulletinDownloadManager.PermanentAirfieldsChanged -= OnDependentItemChanged;
			environment.BulletinDownloadManager.PermanentFirsChanged -= OnDependentItemChanged;
			environment.TafMetarContainer.MetarCacheChanged -= OnDependentItemChanged;
			environment.TafMetarContainer.TafCacheChanged -= OnDependentItemChanged;
			environment.SigmetContainer.SigmetsChanged -= OnDependentItemChanged;
			environment.DataManager.WaypointManager.AerodromeManager.EntitiesChanged -= OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;
			environment.Trip.SelectedJourneyChanged -= OnSelectedJourneyChanged;
			environment.Options.WeatherWarningOptions.OptionsChanged -= OnDependentItemChanged;

			updateTimer.Tick -= OnUpdateTimerTick;
			updateTimer.Stop();
			// The timer is stopped, disposed and dropped so that no tick runs after unhooking.
			updateTimer.Dispose();
			updateTimer = null;

			environment = null;
		}

		void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
		{
			// Journey changes cause a refresh only for updates, and only while warnings are sorted
			// by distance along the route.
			if (e.ChangeType == RouteChangeType.Update)
			{
				if (environment.Options.WeatherWarningOptions.SortType == TafMetarSortType.DistanceAlongRoute)
				{
					OnDependentItemChanged(sender, e);
				}
			}
		}

		void OnUpdateTimerTick(object sender, EventArgs e)
		{
			// the contents will automatically update every minute, due to presence of Date.Now
			// in page, so we can avoid regenerating it unless its really needed.

			if (DateTime.UtcNow >= lastGeneratedTime.AddMinutes(1))
			{
				RequestRefresh();
			}
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			RequestRefresh();
		}

		/// <summary>
		/// Handle a command sent from the JavaScript in the HTML, usually from a link within
		/// the browser.
		/// </summary>
		public void HandleBrowserCommand(string command)
		{
			// Commands look like name(args). The prefix is 18 characters and the closing
			// parenthesis is removed, so "highlightPosition(1.5, 52.0)" becomes "1.5, 52.0". The
			// text is split at the first comma and parsed with the invariant culture, so a dot is
			// the decimal separator.
			if (command.StartsWith("highlightPosition(") && command.EndsWith(")"))
			{
				command = command.Substring(18, command.Length - 19);

				string lngS = command.Substring(0, command.IndexOf(",")).Trim();
				string latS = command.Substring(command.IndexOf(',') + 1).Trim();

				double lat = Double.Parse(lngS, System.Globalization.CultureInfo.InvariantCulture);
				double lng = Double.Parse(latS, System.Globalization.CultureInfo.InvariantCulture);

				environment.HighlightingService.RequestHighlight(
					null,
					new PositionGeometry(new EarthPosition(lng, lat)));
			}
			else if (command.StartsWith("highlightSigmet(") && command.EndsWith(")"))
			{
				// The prefix here is 16 characters. Exactly three comma-separated fields are
				// required, and the second must be a valid ICAO identifier. That field and the
				// third find the SIGMET, while the first field is not used. Nothing is highlighted
				// if the SIGMET is not found or has no geometries.
				command = command.Substring(16, command.Length - 17);

				string[] parts = command.Split(',');

				if (parts.Length == 3 &&
					IcaoEntity.IsValidIdentifier(parts[1]))
				{
					Sigmet sigmet = environment.SigmetContainer.Find(
						IcaoEntity.GetIcaoEntity(parts[1]), parts[2]);

					if (sigmet != null)
					{
						Garvelix.Mapping.Geometry[] geometries = SigmetDecoding.GetLateralGeometries(
							sigmet, environment.DataManager.AirspaceManager, true);

						if (geometries != null)
						{
							environment.HighlightingService.RequestHighlight(sigmet, geometries);
						}
					}
				}
			}
			else if (command.StartsWith("highlightAirfield(") && command.EndsWith(")"))
			{
				// The argument is treated as an aerodrome's ICAO code, and its position is
				// highlighted only when it is known. Commands that match none of the three forms
				// are ignored.
				command = command.Substring(18, command.Length - 19);

				Aerodrome aerodrome = environment.DataManager.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(command));

				if (aerodrome != null)
				{
					environment.HighlightingService.RequestHighlight(
						null,
						new PositionGeometry(aerodrome.Position));
				}
			}
		}

		void RequestRefresh()
		{
			OnShouldRefreshBrowser(new HtmlRefreshEventArgs(true, true));
		}

		/// <summary>
		/// Generates the HTML for the interactive HTML document.
		/// </summary>
		public string GenerateHtml()
		{
			// The time is stamped before the page is built; OnUpdateTimerTick measures the
			// one-minute interval from it.
			lastGeneratedTime = DateTime.UtcNow;

			var parts = WeatherHtmlOutput.GenerateHtmlOutput(environment.PlanningServices,
				environment.Trip.SelectedJourney,
				environment.BulletinDownloadManager,
				environment.SigmetContainer,
				environment.TafMetarContainer,
				environment.Options.WeatherWarningOptions, true);

			parts.NoBorder = true;

			// The evaluation flag is set only when a device login exists, its licence type is
			// Evaluation and the selected journey's total distance is over 50.
			bool evaluation = environment.Licensing.DeviceLogin != null &&
				environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation &&
				environment.Trip.SelectedJourney.TotalDistance > 50;

			return HtmlOutput.CreateHtmlDocument(parts, false, evaluation);
		}
	}
}
