using System;
using System.Collections.Generic;
using System.Globalization;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Handles the interactions of the user with the NOTAM output (i.e. when user clicks on a link).
	/// </summary>
	class NotamHtmlOutputInteraction
	{
		#region Creation and Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="NotamHtmlOutputInteraction"/> class.
		/// </summary>
		public NotamHtmlOutputInteraction()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NotamHtmlOutputInteraction"/> class.
		/// </summary>
		public NotamHtmlOutputInteraction(Aerodrome airfield)
		{
			this.airfield = airfield;
		}

		#endregion
		#region Events

		/// <summary>
		/// Occurs when the panel should refresh its browser.
		/// </summary>
		public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser;

		/// <summary>
		/// Raises the <see cref="ShouldRefreshBrowser"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
		{
			if (ShouldRefreshBrowser != null)
				ShouldRefreshBrowser(this, e);
		}

		#endregion
		#region Properties

		/// <summary>
		/// The page is in the hidden-NOTAM view exactly when a group is selected; null means the
		/// main list.
		/// </summary>
		bool ShowingHidden { get { return displayingHiddenGroup != null; } }
		#endregion
		#region Methods

		/// <summary>
		/// Wires up the object to the services we need.
		/// </summary>
		public void Hook(ApplicationEnvironment environment)
		{
			this.environment = environment;

			environment.PlanningServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;
			environment.DataManager.NotamManager.NotamsChanged += OnDependentItemChanged;
			environment.DataManager.NotamManager.NotamHidingChanged += OnDependentItemChanged;
			environment.Options.NotamBriefingOptions.OptionsChanged += OnDependentItemChanged;
			environment.PlanningServices.LocalFlightChanged += OnDependentItemChanged;

			// The timer is created here, so Unhook must only be called after Hook.
			updateTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
			updateTimer.Tick += OnUpdateTimerTick;
			updateTimer.Start();
		}

		/// <summary>
		/// Unhooks the object from the services we use.
		/// </summary>
		public void Unhook()
		{
			environment.PlanningServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;
			environment.DataManager.NotamManager.NotamsChanged -= OnDependentItemChanged;
			environment.DataManager.NotamManager.NotamHidingChanged -= OnDependentItemChanged;
			environment.Options.NotamBriefingOptions.OptionsChanged -= OnDependentItemChanged;
			environment.PlanningServices.LocalFlightChanged -= OnDependentItemChanged;

			// The handler is removed before stopping so no tick can reach this object after it is
			// unhooked.
			updateTimer.Tick -= OnUpdateTimerTick;
			updateTimer.Stop();
			updateTimer.Dispose();
			updateTimer = null;

			environment = null;
		}

		void OnUpdateTimerTick(object sender, EventArgs e)
		{
			// The timer ticks every 30 seconds, but the page is only rebuilt once the last output
			// is at least 5 minutes old, so NOTAMs that start or expire with the clock appear
			// without constant redraws.
			if (DateTime.UtcNow >= lastGeneratedTime.AddMinutes(5))
				RequestRefresh(!ShowingHidden);
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			// Scroll position is kept only for the main list; a change while a hidden group is
			// shown redraws that view from the top.
			RequestRefresh(!ShowingHidden);
		}

		/// <summary>
		/// Handles a command from the browser, such as one found in a link.
		/// </summary>
		/// <param name="command">The command.</param>
		/// <param name="parameters">The command parameters.</param>
		public void HandleBrowserCommand(string command, string parameters)
		{
			switch (command)
			{
				case "highlightPosition":

					// Parameters are "latitude,longitude" in invariant culture, for example
					// "51.5,-0.12"; a missing comma makes IndexOf return -1 and Substring throw.
					string latitudeString = parameters.Substring(0, parameters.IndexOf(",")).Trim();
					string longitudeString = parameters.Substring(parameters.IndexOf(',') + 1).Trim();

					double latitude = double.Parse(latitudeString, CultureInfo.InvariantCulture);
					double longitude = double.Parse(longitudeString, CultureInfo.InvariantCulture);
					environment.HighlightingService.RequestHighlight(null, new PositionGeometry(new EarthPosition(longitude, latitude)));
					break;

				case "viewOnMap":

					Notam notam = FindNotamFromParameters(parameters);
					if (notam != null)
						HighlightNotam(notam);

					break;

				case "hide":

					notam = FindNotamFromParameters(parameters);
					if (notam != null)
						environment.DataManager.NotamManager.HideNotam(notam);
					
					break;

				case "revealHidden":
					
					int groupIndex = int.Parse (parameters, CultureInfo.InvariantCulture);
					// The index refers to the groups produced by the last main-list generation, so
					// it is only meaningful until the page is rebuilt; an index out of range
					// throws.
					displayingHiddenGroup = hiddenGroups[groupIndex];
					pendingHiddenListDisplay = true;
					RequestRefresh (true);
					break;

				case "backToList":

					displayingHiddenGroup = null;
					pendingMainListDisplay = true;
					RequestRefresh (false);
					break;

				case "unhide":

					notam = FindNotamFromParameters(parameters);
					if (notam != null && displayingHiddenGroup != null)
					{
						// The NOTAM must belong to the group on screen; a stale link for a NOTAM
						// already unhidden does nothing.
						int i = Array.IndexOf(displayingHiddenGroup, notam);
						if (i > -1)
						{
							environment.DataManager.NotamManager.UnhideNotam(notam);
							List<Notam> updatedList = new List<Notam>(displayingHiddenGroup);
							updatedList.RemoveAt(i);
							// When the last NOTAM of the group is unhidden the view falls back to
							// the main list, because an empty group has nothing to show.
							if (updatedList.Count == 0)
								displayingHiddenGroup = null;
							else
								displayingHiddenGroup = updatedList.ToArray();
							RequestRefresh (false);
						}
					}
					break;

				case "findSup":

					// Only a set of exactly three values is passed on; any other count is ignored
					// without a message.
					string[] parameterSet = parameters.Split(',');
					if (parameterSet.Length == 3)
						environment.Interface.MainScreen.LaunchFeature(MajorFeature.FindSup, parameterSet);
					break;

				case "findAic":
					parameterSet = parameters.Split(',');
					// AIC lookups need exactly four values; other counts are ignored.
					if (parameterSet.Length == 4)
						environment.Interface.MainScreen.LaunchFeature(MajorFeature.FindAic, parameterSet);
					break;

				case "findAirspace":
					FindAirspace(parameters);
					break;

				case "website":

					if (!parameters.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
						parameters = "http://" + parameters;

					UserInterfaceServices.Instance.OpenUrl(parameters);
					break;
			}
		}

		private void FindAirspace(string identifier)
		{
			List<AreaGeometry> matches = new List<AreaGeometry>();
			
			foreach (AirspaceEntity ase in environment.DataManager.AirspaceManager)
			{
				if (ase.Identifier == identifier)
					matches.Add(ase.Geometry);
			}

			if (matches.Count == 0)
			{
				UserInterfaceServices.Instance.ShowMessage("Failed to find any airspace with the identifier " + identifier + ".");
				return;
			}

			// The first match is given as the primary item, and all matches, including it, are
			// highlighted together.
			environment.HighlightingService.RequestHighlight(matches[0], matches.ToArray());
		}

		/// <summary>
		/// Highlights the NOTAM.
		/// </summary>
		/// <param name="notam">The NOTAM.</param>
		void HighlightNotam(Notam notam)
		{
			// A radius of 999 is treated as covering the whole FIR, which is reported by message
			// instead of being drawn.
			if (notam.Radius == 999)
			{
				UserInterfaceServices.Instance.ShowMessage(string.Format(LanguageStrings.NoticeNOTAMTooBig, notam.Fir.Identifier));
			}
			else
				MapHighlightingUtilities.HighlightNotam(environment.HighlightingService, notam, environment.DataManager, true);
		}

		/// <summary>
		/// Finds the NOTAM from a string of parameters.
		/// </summary>
		/// <param name="url">The string containing the parameters.</param>
		/// <returns>The NOTAM identified by the parameters, or <see langword="null"/> if it wasn't found.</returns>
		public Notam FindNotamFromParameters(string url)
		{
			// parameters should be in the format "office,series,year,number"
			string[] parameterSet = url.Split(',');
			if (parameterSet.Length != 4)
			{
				return null;
			}

			IcaoEntity office = IcaoEntity.GetIcaoEntity(parameterSet[0]);
			// Only the first character of the series field is used; an empty field throws.
			char series = parameterSet[1][0];
			short year = short.Parse(parameterSet[2], CultureInfo.InvariantCulture);
			short number = short.Parse(parameterSet[3], CultureInfo.InvariantCulture);

			// match:
			foreach (Notam possibleMatch in environment.DataManager.NotamManager.AllNotams)
			{
				// NOTAMs with an empty identifier can never match a link and are skipped.
				if (!possibleMatch.Identifier.IsEmpty)
				{
					if (possibleMatch.Identifier.NotamOffice == office)
					{
						if (possibleMatch.Identifier.Series == series)
						{
							if (possibleMatch.Identifier.Year == year)
							{
								if (possibleMatch.Identifier.Number == number)
								{
									// The first NOTAM matching office, series, year and number is
									// returned; later duplicates are never reached.
									return possibleMatch;
								}
							}
						}
					}
				}
			}

			return null;
		}

		void RequestRefresh(bool shouldSaveScrollPosition)
		{
			// The second argument tells the panel whether the main list, rather than a hidden
			// group, is being shown.
			OnShouldRefreshBrowser(new HtmlRefreshEventArgs(shouldSaveScrollPosition, !ShowingHidden));
		}

		public string GenerateHtml()
		{
			// Stamped before generation so the periodic check measures from the start of this
			// build.
			lastGeneratedTime = DateTime.UtcNow;

			HtmlParts output;

			if (displayingHiddenGroup != null)
				output = NotamHtmlOutput2.GenerateHiddenNotamView(environment.PlanningServices, displayingHiddenGroup, pendingHiddenListDisplay);
			else
				output = NotamHtmlOutput2.GenerateHtmlOutput(
					airfield, environment.PlanningServices, environment.Options.NotamMappingOptions, environment.Options.NotamBriefingOptions,
					environment.NotamDownloadManager, environment.Trip.SelectedJourney, true, pendingMainListDisplay, out hiddenGroups);
			
			// The pending flags apply to one generation only and are cleared whichever view was
			// built.
			pendingMainListDisplay = false;
			pendingHiddenListDisplay = false;

			output.NoBorder = true;

			// Evaluation licences get a watermark only for journeys longer than 50 in the
			// journey's distance units; without a device login there is never a watermark.
			bool watermarked = environment.Licensing.DeviceLogin != null && environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation &&
				environment.Trip.SelectedJourney.TotalDistance > 50;
			return HtmlOutput.CreateHtmlDocument(output, false, watermarked);
		}
		#endregion
		#region Fields

		ApplicationEnvironment environment;
		Aerodrome airfield;
		
		/// <summary>
		/// If this NOTAM output is configured to display hidden NOTAMs, a list of all hidden NOTAM groups.
		/// </summary>
		List<Notam[]> hiddenGroups;

		Notam[] displayingHiddenGroup;

		/// <summary>
		/// The UTC time at which the current output was generated.
		/// It is necessary to know this because NOTAM validity times can be changed by clock updates.
		/// </summary>
		DateTime lastGeneratedTime;

		/// <summary>
		/// Periodically checks whether new output is required.
		/// </summary>
		IndependentTimer updateTimer;

		/// <summary>
		/// Set to <c>true</c> when the main NOTAM list should be displayed after the next refresh is completed.
		/// </summary>
		bool pendingMainListDisplay;

		/// <summary>
		/// Set to <c>true</c> when the 'hidden NOTAM' display should be shown after the next refresh is completed.
		/// </summary>
		bool pendingHiddenListDisplay;

		#endregion
	}
}
