/*
 * Builds the airfields tab: a screen that renders a list of countries, plan airfields and
 * favourites as HTML in a web view, and turns links clicked there back into navigation.
 * AirfieldsListHtmlOutput writes the markup. Through an out array it also returns the airfields
 * behind the numbered selectAirfield links, which the screen keeps in displayingAirfields so a
 * later click maps back to an Aerodrome. The screen re-renders when it appears and whenever
 * interested airfields, live airfield data or FIR penetration results change, and it listens only
 * while shown. A toolbar popup leads to plate downloads for the list, by licensed product or by
 * country AIP, and to clearing the plate cache. A separate web-view screen shows approach
 * information for one airfield and forwards its links to the highlighting service.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using ToolBarButton = Garvelix.PelroZo.UI.ToolBarButton;
using AirfieldPlate = Garvelix.Aviation.AirfieldPlate;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;
using Rectangle = System.Drawing.Rectangle;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The command names handled in OnWebViewCommand match the ios: links that
	/// AirfieldsListHtmlOutput writes into the page, so a rename on one side has to be made on the
	/// other.
	/// </summary>
	internal class AirfieldsListScreen : SimpleWebViewController
	{
		private ApplicationEnvironment environment;

		/// <summary>
		/// The navigation controller of the airfields tab, which the main screen sets.
		/// </summary>
		internal NavigationController navigationController;

		private ToolBarButton buttonFind;
		private ToolBarButton menuDownload;
		/// <summary>
		/// The popup entries are built once in the constructor and placed into a fresh list each
		/// time the popup opens, so their Clicked handlers are attached only once.
		/// </summary>
		private TableViewItem menuDownloadList;
		private TableViewItem menuDownloadProduct;
		private TableViewItem menuDownloadAip;
		private TableViewItem menuClearCache;

		// Must populate when rendering
		private Aerodrome[] displayingAirfields;

		public AirfieldsListScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;

			Title = LanguageStrings.HeadingAirfields;

			// The find button gets no handler here and its Click is wired on the next line, while
			// the download button takes its handler in its constructor.
			buttonFind = new ToolBarButton(LanguageStrings.ButtonFind, null);
			buttonFind.Click += new EventHandler(OnFindButtonActivate);

			menuDownload = new ToolBarButton("Download", OnDownloadButtonActivate) { Alignment = ToolBarButtonAlignment.Right };
			// The icon is read from a stream embedded in the assembly that holds the graphic
			// resources.
			menuDownload.Image = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.download.png"));

			ToolBar.AddButton(buttonFind);
			ToolBar.AddButton(menuDownload);

			menuDownloadList = new TableViewItem(LanguageStrings.ButtonDownloadAllInList);
			menuDownloadList.Clicked += OnDownloadList;

			menuDownloadProduct = new TableViewItem(LanguageStrings.ButtonDownloadProduct) { Accessory = TableCellAccessory.RightArrow };
			menuDownloadProduct.Clicked += menuDownloadProduct_DropDownOpening;

			menuDownloadAip = new TableViewItem("Download AIP") { Accessory = TableCellAccessory.RightArrow };
			menuDownloadAip.Clicked += menuDownloadAip_BeforePopup;

			menuClearCache = new TableViewItem(LanguageStrings.ButtonClearDocumentCache);
			menuClearCache.Clicked += (o, e) => ShowClearPlateCachePrompt();
		}

		/// <summary>
		/// The download list: the three downloads, then clearing the cache in a group of its own.
		/// </summary>
		private void OnDownloadButtonActivate(object sender, EventArgs e)
		{
			var categories = new List<TableViewCategory>();
			categories.Add(new TableViewCategory(null, new List<TableViewItem> { menuDownloadList, menuDownloadProduct, menuDownloadAip }));
			categories.Add(new TableViewCategory(null, new List<TableViewItem> { menuClearCache }));
			UserInterfaceHelpers.LaunchInPopup(new UI.PredefinedListScreen(categories), menuDownload, true);
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			// The overflown-countries strip writes the ISO code in quotes, as selectCountry('AB'),
			// so Substring(1, 2) skips the opening quote and keeps the two letters: 'AB' gives AB.
			if (command == "selectCountry")
			{
				string isoCode = parameters.Substring(1, 2);
				SelectCountry(isoCode);
			}
			else if (command == "addFavourite")
			{
				environment.Interface.MainScreen.LaunchFeature(MajorFeature.AddFavouriteAirfield);
			}
			else if (command == "selectAirfield")
			{
				// The number is the position AppendAirfield gave the airfield during the last
				// render, e.g. selectAirfield(2) is the third airfield appended; a non-numeric
				// argument throws FormatException.
				int index = int.Parse(parameters, CultureInfo.InvariantCulture);
				Aerodrome airfield = displayingAirfields[index];
				ShowAirfield(airfield);
			}
			else if (command == "createRoute")
			{
				environment.Interface.MainScreen.LaunchFeature(MajorFeature.CreateRoute);
			}
			else if (command == "selectCountries")
			{
				CountriesListScreen countriesScreen = new CountriesListScreen(environment);
				PushScreen(countriesScreen);
			}
		}

		/// <summary>
		/// Scans the country metadata of every loaded chart for the ISO code. The break ends only
		/// the scan of the current chart, so when several charts list the code, the match from the
		/// last of them is used; an unknown code pushes nothing.
		/// </summary>
		private void SelectCountry(string isoCode)
		{
			CountryMetadata metadata = null;

			// Find our metadata, as the command should return a valid iso code
			foreach (LoadedChartFile chart in environment.DataManager.ChartLoader.GetLoadedCharts())
			{
				foreach (CountryMetadata candidate in chart.CountryMetadata)
				{
					if (candidate.IsoCode == isoCode)
					{
						metadata = candidate;
						break;
					}
				}
			}

			// Should definitely have found something
			if (metadata == null) return;

			CountryScreen screen = new CountryScreen(environment, metadata);
			PushScreen(screen);
		}

		private void menuDownloadAip_BeforePopup(object sender, EventArgs e)
		{
			// Items are rebuilt each time the list opens so licensing and loaded charts are read
			// fresh.
			List<TableViewItem> items = new List<TableViewItem>();

			// Can only download for licensed countries
			if (environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation)
			{
				// Evaluation licences get one disabled notice and no country entries.
				var option = new TableViewItem("This feature is only available to subscribers.") { IsEnabled = false };
				items.Add(option);
				UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items));
				return;
			}

			// Gathers metadata from all loaded charts, so a country listed in several charts
			// appears here once per chart.
			List<CountryMetadata> metadataList = new List<CountryMetadata>();
			foreach (LoadedChartFile chart in environment.DataManager.ChartLoader.GetLoadedCharts())
			{
				metadataList.AddRange(chart.CountryMetadata);
			}

			// Sort by name alphabetically
			metadataList.Sort((s1, s2) => s1.Name.CompareTo(s2.Name));

			// The set keeps one entry per ICAO country, so metadata from several charts that
			// resolve to the same country yield a single item; metadata without publications or
			// without a known ICAO country is skipped.
			HashSet<IcaoCountry> icaoCountries = new HashSet<IcaoCountry>();
			foreach (var metadata in metadataList)
			{
				if (metadata.Publications.Length == 0) continue;
				IcaoCountry country = IcaoCountry.Find(metadata.IcaoCode);
				if (country == null) continue;

				icaoCountries.Add(country);
			}

			if (icaoCountries.Count == 0)
			{
				TableViewItem option = new TableViewItem("None found") { IsEnabled = false };
				items.Add(option);
				UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items));
				return;
			}

			foreach (var icaoCountry in icaoCountries)
			{
				// Each item carries its IcaoCountry in Tag, which OnDownloadAipCountryClick reads
				// back when the item is clicked.
				var option = new TableViewItem(icaoCountry.Name) { Tag = icaoCountry };
				option.Clicked += OnDownloadAipCountryClick;
				items.Add(option);
			}
			UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items));
		}

		private void OnDownloadAipCountryClick(object sender, EventArgs e)
		{
			// Connectivity is checked at click time rather than when the list was built.
			if (environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable == false)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			// Get from tag
			TableViewItem option = (TableViewItem)sender;
			IcaoCountry[] selectedCountries = null;
			// Tag may hold a list of countries or a single one, and the items built in
			// menuDownloadAip_BeforePopup set a single IcaoCountry. Any other Tag leaves
			// selectedCountries null when it is handed to CreateForAip.
			if (option.Tag is List<IcaoCountry>)
			{
				selectedCountries = ((List<IcaoCountry>)option.Tag).ToArray();
			}
			else if (option.Tag is IcaoCountry)
			{
				selectedCountries = new IcaoCountry[] { (IcaoCountry)option.Tag };
			}

			PlateDownloadAllScreen screen = PlateDownloadAllScreen.CreateForAip(
				environment.PlanningServices.PlateDownloadManager,
				environment.PlateFileManager,
				environment.InternetConnectivity, selectedCountries, false,
				environment.Options.PlateFilteringOptions);
			UserInterfaceHelpers.PushOnStack(screen);
		}

		private void OnDownloadList(object sender, EventArgs e)
		{
			if (environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable == false)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			// PlateDownloadAllScreen picks the plates from the download manager, the plate
			// filtering options and the licensing; this method only passes the result to a new
			// download screen.
			IEnumerable<AirfieldPlate> plates = PlateDownloadAllScreen.GetLicensedPlatesInList(environment.PlanningServices.PlateDownloadManager,
				environment.Options.PlateFilteringOptions, environment.Licensing);

			PlateDownloadAllScreen screen = new PlateDownloadAllScreen(environment.PlanningServices.PlateDownloadManager,
				environment.PlateFileManager, environment.InternetConnectivity, plates);
			UserInterfaceHelpers.PushOnStack(screen);
		}

		private void menuDownloadProduct_DropDownOpening(object sender, EventArgs e)
		{
			// The list is rebuilt from the current licences on every opening; an empty list gets a
			// disabled notice so the list never opens blank.
			List<TableViewItem> items = new List<TableViewItem>();

			// Adds one item per current plate product licence, built from the licence's id and
			// name, with the PlateProduct kept in Tag for OnPlateProductItemActivate.
			foreach (ProductLicense license in environment.Licensing.DeviceLogin.CurrentPlateProducts)
			{
				var product = new PlateProduct(license.ProductGuid, license.ProductName, 0);
				TableViewItem item = new TableViewItem(product.Name) { Tag = product };
				item.Clicked += OnPlateProductItemActivate;
				items.Add(item);
			}

			if (items.Count == 0)
			{
				TableViewItem item = new TableViewItem("No products found.");
				item.IsEnabled = false;
				items.Add(item);
			}
			UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items));
		}

		private void OnPlateProductItemActivate(object sender, EventArgs e)
		{
			// The cast relies on the sender being one of the product items, whose Tag is set to a
			// PlateProduct when they are created.
			PlateProduct product = (PlateProduct)((TableViewItem)sender).Tag;
			PlateDownloadAllScreen screen = new PlateDownloadAllScreen(environment.PlanningServices.PlateDownloadManager, environment.PlateFileManager, environment.InternetConnectivity, product);
			UserInterfaceHelpers.PushOnStack(screen);
		}

		private void OnFindButtonActivate(object sender, EventArgs e)
		{
			// The using block disposes the finder after ShowDialog returns. A selected position is
			// mapped back to an aerodrome, and a position with no aerodrome is ignored.
			using (WaypointFinder finder = new WaypointFinder(environment.DataManager, null))
			{
				finder.EnableAirfieldMode();
				finder.WaypointSelected += (sender2, e2) =>
				{
					Aerodrome airfield = environment.DataManager.WaypointManager.AerodromeManager.FindAt(e2.Position);
					if (airfield == null) return;
					ShowAirfield(airfield);
				};
				finder.ShowDialog();
			}
		}

		/// <summary>
		/// Opens an airfields-tab feature the main screen hands on: an airfield's page (parameters
		/// is the Aerodrome), an AIP section (parameters holds the ICAO code, publisher id and
		/// section, as CountriesHtmlOutput writes them), the checklists, or the Find a Destination
		/// window.
		/// </summary>
		public void LaunchFeature(MajorFeature feature, object parameters)
		{
			switch (feature)
			{
				case MajorFeature.ShowAirfieldPage:
					ShowAirfield((Aerodrome)parameters);
					break;

				case MajorFeature.ShowAipSection:
					string[] parts = (string[])parameters;
					EnsureDisplayingThisScreen();
					// The publisher id in parts[1] is parsed with the invariant culture, so a
					// non-numeric value throws FormatException before any screen is pushed.
					PushScreen(new AipSectionScreen(environment, IcaoCountry.Find(parts[0]), int.Parse(parts[1], CultureInfo.InvariantCulture), parts[2]));
					break;

				case MajorFeature.Checklists:
					EnsureDisplayingThisScreen();
					PushScreen(new ChecklistListScreen(environment));
					break;

				case MajorFeature.FindDestination:
					// One window at a time; it clears Instance when it closes.
					if (FindDestinationScreen.Instance == null)
					{
						FindDestinationScreen.Instance = new FindDestinationScreen(environment);
						FindDestinationScreen.Instance.Show();
					}
					break;
			}
		}

		/// <summary>
		/// Pops the stack back to this list when another screen is on top, so the next pushed
		/// screen sits directly above the list and not above an airfield page or section already
		/// open.
		/// </summary>
		private void EnsureDisplayingThisScreen()
		{
			if (DisplayingViewInNavigationController != this)
			{
				PopToScreen(this, false);
			}
		}

		private void ShowClearPlateCachePrompt()
		{
			// Popovers are dismissed first so the download popup holding this entry closes before
			// any message. Clearing is refused under the automatic download strategy; otherwise
			// ClearPlateCache is given to the yes/no prompt as its callback.
			UserInterfaceHelpers.DismissPopovers();

			if (environment.Options.PlateDownloaderOptions.DownloadStrategy == PlateDownloadStrategy.Automatic)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("This cannot be used while automatic plate downloading is enabled.");
				return;
			}

			string prompt = "Are you sure you wish to delete all plates stored locally on this device?";
			UserInterfaceServices.Instance.ShowYesNo(prompt, ClearPlateCache);
		}

		private void ClearPlateCache()
		{
			// The wait cursor is shown while the cache is cleared on the calling thread, then set
			// back to the default.
			Cursor.Current = Cursors.WaitCursor;
			environment.PlateFileManager.ClearCache();
			Cursor.Current = Cursors.Default;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// *Must* be after base call or browser is null
			environment.PlanningServices.InterestedAirfieldsChanged += OnDependentItemChanged;
			environment.AirfieldExtendedFeedbackManager.DataChanged += OnDependentItemChanged;
			environment.PlanningServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;
			// Renders fresh on each appearance without carrying over the previous scroll position.
			RefreshBrowser(false, false);
		}

		/// <summary>
		/// Detaches the same three handlers that OnAppearing attaches, so changes made while the
		/// screen is hidden trigger no render and each new appearance starts with a single
		/// subscription.
		/// </summary>
		public override void OnDisappeared()
		{
			// Remove listeners
			environment.PlanningServices.InterestedAirfieldsChanged -= OnDependentItemChanged;
			environment.AirfieldExtendedFeedbackManager.DataChanged -= OnDependentItemChanged;
			environment.PlanningServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;

			base.OnDisappeared();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			// All three events re-render with the scroll position saved and restored, so the list
			// keeps its place while data changes under it.
			RefreshBrowser(true, true);
		}

		public void ShowAirfield(Aerodrome airfield)
		{
			// Null throws. If the top screen is already an AirfieldScreen for this same aerodrome,
			// nothing is pushed; otherwise the stack returns to this list and a new airfield page
			// goes on top.
			if (airfield == null) throw new ArgumentNullException("airfield");

			// Already displaying?
			if (DisplayingViewInNavigationController as AirfieldScreen is AirfieldScreen airfieldScreen && airfieldScreen.Airfield == airfield)
			{
				return;
			}

			EnsureDisplayingThisScreen();

			AirfieldScreen screen = new AirfieldScreen(environment, airfield);
			PushScreen(screen);
		}

		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			// The out argument replaces displayingAirfields on every render, keeping the
			// selectAirfield indices in step with the page just loaded.
			string htmlString = HtmlOutput.CreateHtmlDocument(AirfieldsListHtmlOutput.GenerateListHtmlOutput(
				environment.PlanningServices, environment.InFlightServices,
				environment.TafMetarContainer, environment.AirfieldExtendedFeedbackManager, out this.displayingAirfields), false);

			LoadHtmlString(htmlString, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}

	/// <summary>
	/// Produces the list page as HtmlParts: body markup plus the weather icon, airfield and list
	/// CSS, with the general and button stylesheets embedded.
	/// </summary>
	internal static class AirfieldsListHtmlOutput
	{
		/// <summary>
		/// A fixed plate entry with zero numeric ids whose validity spans the whole DateTime range,
		/// from MinValue to MaxValue.
		/// </summary>
		public static readonly AirfieldPlate SkyDemonPlate = new AirfieldPlate(0, new AirfieldPlatePublisher(0, LanguageStrings.HelpSkyDemonPlate), null, 0, "SkyDemon Plate", string.Empty, string.Empty, 0, Guid.Empty, DateTime.MinValue, DateTime.MaxValue, AirfieldDocumentType.Approach, false);

		/// <summary>
		/// Layout rules for the list page; the warning icon is embedded into the CSS as an image
		/// source when this static field is initialised.
		/// </summary>
		private static readonly string AirfieldsListCss = @"
<style>
div.weathercontainer
{
	flex-shrink: 0; /* Otherwise it gets shrunk when there is a long airfield name */
	display: flex;
	flex-direction: column;
	align-items: center;
	gap: 0.1em; /* When there is a distance annotation */
}

div.weathercontainer .distance
{
	font-size: 80%;
}

div.airfieldbuttonstrip .buttontitle
{
	font-weight: bold;
}

div.airfieldimagecontainer
{
	width: 3em !important;
}

div.verticalbuttonstrip .tray
{
	background: #fcfcfc;
	padding: 0.75em;
	display: flex;
	flex-direction: column;
	align-items: center;
}

div.verticalbuttonstrip .emptytext2
{
	color: #666;
	text-align: center;
	padding: 1em;
}

i.warning
{
	background: url(" + HtmlOutput.GenerateEmbeddedImageSource(PelroZoGraphicResources.WarningImage) + @");
	background-size: contain;
	display: block;
	width: 1em;
	height: 1em;
}

div.flagstrip
{
	justify-content: center;
}

div.flagstrip .button
{
	flex-grow: 0;
	flex-basis: content;
}

img.flaginbutton
{
	margin: 0em 0.25em;
	width: 2.5em;
}
</style>
";

		/// <summary>
		/// Sections are written in order: an all-countries button, the overflown-countries strip,
		/// the current plan and the favourites. airfieldsList receives each airfield as
		/// AppendAirfield writes it, and that order fixes each link's index.
		/// </summary>
		public static HtmlParts GenerateListHtmlOutput(PlanningServices planningServices, NavigationServices navigationServices, TafMetarContainer tafMetarContainer, AirfieldLiveExtendedDataManager feedbackManager, out Aerodrome[] displayingAirfields)
		{
			StringBuilder html = new StringBuilder();
			List<Aerodrome> airfieldsList = new List<Aerodrome>();

			html.AppendLine("<div class=\"sections\">");

			html.Append("<div class=\"horizontalbuttonstrip\">");
			html.Append("<a class=\"button\" href=\"ios:selectCountries()\"><img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(PelroZoGraphicResources.AipsImage) + "\" style='width: 7mm' />" + LanguageStrings.HeadingAllCountries + "</a>");
			html.AppendLine("</div>");

			// Generate overflown FIRs group
			HashSet<CountryMetadata> overflown = GetOverflownCountries(planningServices.DataManager,
				planningServices.PenetrationCalculation.PenetratedFirs,
				(PlannedRouteParameters)planningServices.PenetrationCalculation.Results?.Parameters);

			// The strip appears only for two or more overflown countries, and null means no FIR
			// was penetrated. Example: one country gives no strip, three give three flag buttons.
			if (overflown != null && overflown.Count >= 2)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingOverflownCountries) + "</div>");
				html.AppendLine("<div class=\"horizontalbuttonstrip flagstrip\">");
				foreach (CountryMetadata country in overflown)
				{
					// The quoted ISO code is stripped by Substring(1, 2) in OnWebViewCommand.
					// Flags are inlined as base64 PNG data, and a country without a flag gets an
					// empty button.
					html.AppendLine("<a class=\"button\" href=\"ios:selectCountry('" + country.IsoCode + "')\">");
					if (country.FlagImage != null)
					{
						html.Append("<img class=\"flaginbutton\" src=\"data:image/png;base64," + Convert.ToBase64String(country.FlagImage) + "\" />");
					}
					html.AppendLine("</a>");
				}
				html.AppendLine("</div>");
			}

			// Airfields arrive in three groups, FromRoute, OtherRoute and GeneralFavourites, each
			// rendered through AppendAirfield in its own block.
			InterestedAirfieldsList airfields = planningServices.GetInterestedAirfieldsDetailed(true);

			html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingCurrentPlan) + "</div>");
			html.AppendLine("<div class=\"verticalbuttonstrip airfieldbuttonstrip\">");

			if (airfields.FromRoute.Count > 0)
			{
				foreach (Aerodrome airfield in airfields.FromRoute)
				{
					AppendAirfield(html, airfield, planningServices, tafMetarContainer, feedbackManager, airfieldsList);
				}
			}

			// When both plan groups have entries, the strip is closed and reopened so they show as
			// two separate blocks.
			if (airfields.FromRoute.Count > 0 && airfields.OtherRoute.Count > 0)
			{
				html.AppendLine("</div>");
				html.AppendLine("<div class=\"verticalbuttonstrip airfieldbuttonstrip\">");
			}

			if (airfields.OtherRoute.Count > 0)
			{
				foreach (Aerodrome airfield in airfields.OtherRoute)
				{
					AppendAirfield(html, airfield, planningServices, tafMetarContainer, feedbackManager, airfieldsList);
				}
			}

			// Empty message
			if (airfields.FromRoute.Count == 0 && airfields.OtherRoute.Count == 0)
			{
				// With both plan groups empty, a notice and a createRoute button take the place of
				// airfield rows.
				html.AppendLine("<div class=\"emptytext2\">" + (LanguageStrings.NoticeAirfieldsListEmpty) + "</div>");
				html.AppendLine("<div class=\"tray\"><div class=\"inlinebuttons\"><a class=\"inlinebutton\" href=\"ios:createRoute()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonCreateRoute) + "</a></div></div>");
			}

			html.AppendLine("</div>");

			html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingFavourites) + "</div>");
			html.AppendLine("<div class=\"verticalbuttonstrip airfieldbuttonstrip\">");

			if (airfields.GeneralFavourites.Count > 0)
			{
				foreach (Aerodrome airfield in airfields.GeneralFavourites)
				{
					AppendAirfield(html, airfield, planningServices, tafMetarContainer, feedbackManager, airfieldsList);
				}
			}
			else
			{
				html.AppendLine("<div class=\"emptytext2\">" + HtmlOutput.HtmlEncode(LanguageStrings.HelpFavouriteAirfields) + "</div>");
			}
			// The addFavourite tray is written whether or not favourites exist.
			html.AppendLine("<div class=\"tray\"><div class=\"inlinebuttons\"><a class=\"inlinebutton\" href=\"ios:addFavourite()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonAddFavourite) + "</a></div></div>");
			html.AppendLine("</div>");

			airfieldsList.AddRange(airfields.FromRoute);
			airfieldsList.AddRange(airfields.OtherRoute);
			airfieldsList.AddRange(airfields.GeneralFavourites);
			displayingAirfields = airfieldsList.ToArray();

			html.AppendLine("</div>");

			var parts = new HtmlParts("SkyDemon Airfields", WeatherHtmlOutput.IconsCss + AirfieldHtmlOutput.AirfieldsCss + AirfieldsListCss, html.ToString());
			parts.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
			return parts;
		}

		/// <summary>
		/// A country counts as overflown when it is marked worth showing and some penetrated FIR
		/// identifier starts with its ICAO code. If it has an inclusion geometry, a leg of the
		/// route must also end inside it. Example: code AB matches FIR ABCD. Returns null, not an
		/// empty set, when no FIR is penetrated.
		/// </summary>
		private static HashSet<CountryMetadata> GetOverflownCountries(DataManager dataManager, HashSet<IcaoEntity> penetratedFirs, PlannedRouteParameters parameters)
		{
			// No point in showing if nothing special
			if (penetratedFirs.Count == 0) return null;

			HashSet<CountryMetadata> result = new HashSet<CountryMetadata>();
			foreach (LoadedChartFile chart in dataManager.ChartLoader.GetLoadedCharts())
			{
				foreach (CountryMetadata metadata in chart.CountryMetadata)
				{
					if (metadata.WorthShowing == false) continue;

					bool penetrated = IsAnyFirPenetrated(metadata.IcaoCode, penetratedFirs);
					if (metadata.InclusionGeometry != null)
					{
						// Determined by clipped geometry
						penetrated = penetrated && IsGeometryPenetrated(metadata.InclusionGeometry, parameters);
					}

					if (penetrated)
					{
						result.Add(metadata);
					}
				}
			}
			return result;
		}

		private static bool IsGeometryPenetrated(AreaGeometry inclusionGeometry, PlannedRouteParameters parameters)
		{
			// Tests the finish of every leg except the last. Example: with three legs, the
			// finishes of legs 0 and 1 are tested; with one leg or none, the result is false.
			for (int i = 0; i < parameters.Legs.Length - 1; i++)
			{
				if (inclusionGeometry.ContainsPosition(parameters.Legs[i].Finish))
				{
					return true;
				}
			}

			return false;
		}

		private static bool IsAnyFirPenetrated(string icaoCode, HashSet<IcaoEntity> penetratedFirs)
		{
			foreach (IcaoEntity entity in penetratedFirs)
			{
				// A prefix match: any FIR whose identifier begins with the code counts.
				if (entity.Identifier.StartsWith(icaoCode)) return true;
			}
			return false;
		}

		/// <summary>
		/// Writes one airfield as a link button containing its icon with an optional warning badge,
		/// its name and identifier, a weather badge and a right arrow.
		/// </summary>
		private static void AppendAirfield(StringBuilder html, Aerodrome airfield, PlanningServices planningServices, TafMetarContainer tafMetarContainer, AirfieldLiveExtendedDataManager feedbackManager, List<Aerodrome> airfieldsList)
		{
			// Add to brief list
			airfieldsList.Add(airfield);
			// The index is the airfield's position in airfieldsList right after adding it: the
			// first airfield gets 0, the third gets 2.
			int index = airfieldsList.Count - 1;

			html.AppendLine("<a class=\"button\" href='ios:selectAirfield(" + index.ToString(CultureInfo.InvariantCulture) + ")'>");

			// Add image
			html.Append("<div class=\"imagecontainer airfieldimagecontainer\">");
			// The icon is drawn at 64 by 64 pixels and inlined into the page as an embedded image.
			Bitmap image = AirfieldHtmlOutput.ProduceAirfieldImage(airfield, new Size(64, 64), null);
			html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(image) + "\" />");

			// Add overlay image numbers etc. here
			AirfieldLiveExtendedData feedback = feedbackManager.FindLiveData(airfield.Position);
			// The badge is pinned to the image container's lower right corner when live data at
			// the airfield's position carries warning text.
			if (feedback != null && feedback.Warning.Length > 0)
			{
				html.AppendLine("<i class=\"warning\" style=\"position: absolute; bottom: 0em; right: 0em; margin-right: -0.5mm\"></i>");
			}

			// Prepare to add weather
			Metar metar = tafMetarContainer.FindBestMetar(airfield, planningServices.DataManager.WaypointManager.AerodromeManager);
			html.AppendLine("</div>");

			// Add name
			html.AppendLine("<div class=\"textcontainer\">");
			html.AppendLine("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(airfield.Name) + "</div>");
			// The ICAO identifier is preferred, and airfields without one fall back to their local
			// identifier; an empty subtitle is left out.
			string airfieldSubtitle = (airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : airfield.LocalIdentifier);
			if (airfieldSubtitle.Length > 0)
			{
				html.AppendLine("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(airfieldSubtitle) + "</div>");
			}
			html.AppendLine("</div>");

			// Add weather
			if (metar != null)
			{
				html.Append("<div class=\"weathercontainer\">");

				// Distance shown when the weather comes from another airfield
				double distanceNm = double.NaN;
				// A METAR reported by another entity gets a smaller 1.25em icon, followed by the
				// distance to the reporting airfield, or its identifier when that airfield cannot
				// be found. The airfield's own METAR gets a 1.75em icon alone.
				if (metar.Entity != airfield.IcaoEntity)
				{
					html.Append("<i class=\"conditions" + WeatherWarningOptions.GetVfrConditionsWithUnknown(metar, planningServices.Options.WeatherWarningOptions) + "\" style=\"width: 1.25em; height: 1.25em; display: block\"></i>");
					var targetAirfield = planningServices.DataManager.WaypointManager.AerodromeManager.FindByIcao(metar.Entity);
					if (targetAirfield == null)
					{
						// The reporting airfield cannot be looked up, so just give the ICAO code at least.
						html.Append(metar.Entity.Identifier);
					}
					else
					{
						// The great-circle distance is converted to the display unit and formatted
						// with n0, so it has no decimals: 12.6 shows as 13 followed by the unit
						// name.
						distanceNm = GreatCircle.CalculateDistance(airfield.Position, targetAirfield.Position);
						distanceNm = FormattingOptions.Default.ConvertDistance(distanceNm);
						html.Append("<span class=\"distance\">" + distanceNm.ToString("n0") + "&nbsp;" + FormattingOptions.Default.GetDistanceUnits() + "</span>");
					}
				}
				else
				{
					html.Append("<i class=\"conditions" + WeatherWarningOptions.GetVfrConditionsWithUnknown(metar, planningServices.Options.WeatherWarningOptions) + "\" style=\"width: 1.75em; height: 1.75em; display: block\"></i>");
				}

				html.AppendLine("</div>"); // weathercontainer
			}

			// Add right arrow
			html.AppendLine("<div class=\"rightarrow\">&rsaquo;</div>");

			// Done
			html.AppendLine("</a>");
		}
	}

	/// <summary>
	/// Carries an Aerodrome with an event; the value is set once in the constructor and only read
	/// afterwards.
	/// </summary>
	internal class AirfieldEventArgs : EventArgs
	{
		private Aerodrome airfield;

		public AirfieldEventArgs(Aerodrome airfield)
		{
			this.airfield = airfield;
		}

		public Aerodrome Airfield
		{
			get { return airfield; }
		}
	}

	/// <summary>
	/// Shows approach information for one airfield in a web view and turns its links into highlight
	/// requests for the airfield, a radio service or a position.
	/// </summary>
	internal class ApproachInformationScreen : SimpleWebViewController
	{
		private ApplicationEnvironment environment;
		private Aerodrome airfield;

		public ApproachInformationScreen(ApplicationEnvironment environment, Aerodrome airfield)
		{
			this.environment = environment;
			this.airfield = airfield;

			Title = LanguageStrings.WindowApproachInformation;
		}

		public override void OnAppearing()
		{
			// The page is generated again each time the screen appears.
			RefreshBrowser(false, false);
		}

		/// <summary>
		/// OnAppearing attaches nothing, so there is nothing to detach here.
		/// </summary>
		public override void OnDisappeared()
		{
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			if (command == "showLocation")
			{
				environment.HighlightingService.RequestHighlight(new Garvelix.PelroZo.Mapping.HighlightRequestedEventArgs(airfield, new PositionGeometry(airfield.Position)));
			}
			else if (command == "sendFrequency")
			{
				RadioService service = PilotLogHtmlOutput.ParseRadioServiceFromParameters(parameters, out string serviceTitle);
				// A radio service is highlighted only when the parameters parse to one.
				if (service != null)
				{
					environment.HighlightingService.RequestHighlight(service);
				}
			}
			else if (command == "highlightPosition")
			{
				// Expects two numbers separated by a comma, which go to EarthPosition in reverse
				// order: "1.5, 50.25" gives EarthPosition(50.25, 1.5). Without a comma, IndexOf
				// returns -1 and the first Substring throws.
				string first = parameters.Substring(0, parameters.IndexOf(",")).Trim();
				string second = parameters.Substring(parameters.IndexOf(',') + 1).Trim();
				double firstValue = double.Parse(first, CultureInfo.InvariantCulture);
				double secondValue = double.Parse(second, CultureInfo.InvariantCulture);
				environment.HighlightingService.RequestHighlight(null, new PositionGeometry(new EarthPosition(secondValue, firstValue)));
			}
		}

		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			// The page is rebuilt from the environment and the airfield on every call, so it
			// reflects current data each time the screen appears.
			string htmlString = HtmlOutput.CreateHtmlDocument(ApproachInformationHtmlOutput.GenerateApproachInformation(environment, airfield), false, false);

			LoadHtmlString(htmlString, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}
}
