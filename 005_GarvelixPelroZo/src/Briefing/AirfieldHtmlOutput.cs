/*
 * Builds the HTML detail page for one aerodrome, along with the images it embeds and a KML
 * document for a 3D view. GenerateDetailHtmlOutput writes into a single StringBuilder in a fixed
 * order: a header with the rendered airfield picture, an optional warning, button strips whose
 * links use an "ios:" scheme, weather and NOTAM buttons, plate documents grouped by type, user
 * PDFs found in the documents folder, and a popularity footer. Each helper appends one complete
 * element to that builder. The markup is returned in HtmlParts together with the page CSS and
 * delete script. Generate3DViewKml chooses a camera position and heading and formats a KML LookAt,
 * which LaunchTemporaryKmlFile writes to a temporary file and opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Supports the <see cref="AirfieldPrinter"/> class by generating HTML output.
    /// </summary>
    ///
    internal static class AirfieldHtmlOutput
    {

        /// <summary>
        /// Generates HTML output for an airfield.
        /// </summary>
        ///
        /// <param name="airfield">The waypoint to generate a report for.</param>
        /// <param name="environment">An ApplicationEnvironment that provides an environment for the printout.</param>
        /// <returns>An HtmlParts structure containing the generated output (or empty output if no report was generated).</returns>
        ///
        public static HtmlParts GenerateDetailHtmlOutput(Aerodrome airfield, ApplicationEnvironment environment)
        {
            // Every helper below appends to this one builder, so the order of the calls is the
            // order of the elements on the page.
            StringBuilder html = new StringBuilder();

            // With no device login, no report is built and empty parts are returned. The login is
            // also needed later for plate filtering and license checks.
            if (environment.Licensing.DeviceLogin == null)
                return HtmlParts.GenerateEmpty(string.Empty);

            // Live data is looked up by the airfield's position and may be null; the header and
            // the footer both handle a null value.
            AirfieldLiveData liveData = environment.AirfieldFeedbackManager.FindLiveData(airfield.Position);
            AppendAirfieldHeader(html, airfield, liveData);

			// When extendedData is null, the null-conditional comparison below evaluates to false
			// and no warning is shown.
			var extendedData = environment.AirfieldExtendedFeedbackManager.FindLiveData(airfield.Position);
			if (extendedData?.Warning.Length > 0)
			{
				PlanningWarning warning = new PlanningWarning(extendedData.Warning, SkyDemonColorTable.YellowWarningColors);
				warning.AddHtml(html, environment, null);
			}

			html.AppendLine(@"<div class=""sections"" style=""margin: 0.5em 0.33em"">");

			html.AppendLine(@"<div class=""verticalbuttonstrip""><div class=""splitbutton"">");
			html.AppendLine(@"<a class=""button"" href=""ios:aerialPhotography()"">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonAerialPhotography) + "</a>");
			html.AppendLine(@"<a class=""button button3d"" href=""ios:aerialPhotography3D()"">3D</a>");
			html.AppendLine(@"</div></div>");

			if (environment.InFlightServices.GpsServices.IsDeviceOpen == false)
				AppendSimpleContactMethods(html, airfield);

			if (environment.InFlightServices.GpsServices.IsDeviceOpen == false)
			{
				html.AppendLine(@"<div class=""horizontalbuttonstrip"">");
				AddFlexiButton(html, PelroZoGraphicResources.FeedbackIcon, "1.75em", LanguageStrings.ButtonSendFeedback, "ios:sendFeedback()");

				string notesCount = null;
				// notesCount stays null when there is no extended data or no unread notes, so the
				// button gets no number badge.
				if (extendedData?.UnreadNotes > 0)
					notesCount = ((int)extendedData.UnreadNotes).ToString();
				AddFlexiButton(html, PelroZoGraphicResources.NotesIcon, "1.75em", LanguageStrings.ButtonPilotNotes, "ios:pilotNotes()", notesCount);
				html.AppendLine(@"</div>");
			}

			if (environment.InFlightServices.GpsServices.IsDeviceOpen && airfield.RadioServices.Length > 0)
				AppendFrequencies(html, airfield, environment);

			html.AppendLine(@"<div class=""verticalbuttonstrip"">");
			AddVerticalButton(html, LanguageStrings.WindowApproachInformation, "ios:approachInformation()");
            AddVerticalButton(html, LanguageStrings.WindowAdminInformation, "ios:adminInformation()");
            AddVerticalButton(html, LanguageStrings.ButtonFeesFuelFacilities, "ios:feesFuelFacilities()");
			html.AppendLine(@"</div>");

			AppendTafMetarNotam(html, airfield, environment);

			// The plates are copied into a new list because the loop below removes entries; ap is
			// null when no plates are found.
			List<AirfieldPlate> documents = new List<AirfieldPlate>();
            AirfieldPlateResults ap = environment.PlanningServices.PlateDownloadManager.FindPlates(airfield);
            if (ap != null)
                documents.AddRange(ap.Results);

            bool haveInstPlates = false;

            // The loop runs backwards so that RemoveAt only shifts entries already visited. For
            // example, with three plates, removing index 2 leaves indices 0 and 1 in place.
            for (int i = documents.Count - 1; i >= 0; i--)
            {
                // Instrument plates are always dropped from the list, whether or not IFR is set.
                // Only the flag records that they exist, and they are reached through a separate
                // button.
                if (PlateFilteringOptions.IsInstrumentPlate(documents[i].Type))
                {
                    documents.RemoveAt(i);
                    haveInstPlates = true;
                    continue;
                }

                if (!environment.Options.PlateFilteringOptions.DocumentPassesFiltering(documents[i], environment.Licensing.DeviceLogin))
                {
                    documents.RemoveAt(i);
                    continue;
                }

                // Only plates that pass filtering reach this line, so only they get the parsed
                // document name stored in Tag.
                documents[i].Tag = AirfieldDocumentName.Parse(documents[i].Type, documents[i].Name);
            }

            // The button appears only when IFR planning is on and at least one instrument plate
            // was removed above.
            if (environment.Options.PlanningOptions.Ifr & haveInstPlates)
            {
                html.AppendLine(@"<div class=""verticalbuttonstrip"">");
                AddVerticalButton(html, LanguageStrings.WindowInstrumentPlates, "ios:showInstrumentPlates()");
                html.AppendLine(@"</div>");
            }

            PlateHtmlOutput.AddDocuments2(html, documents, new[] { AirfieldDocumentType.AerodromeChart }, string.Empty, environment.PlateFileManager, environment.Licensing.DeviceLogin, true);
    
			if (airfield.IcaoEntity != null)
			{
				// This applies only to identifiers starting with ED or ET, and only when the
				// device login holds a valid license for the given id. The identifier is passed as
				// the argument of the ios: call.
				if (airfield.IcaoEntity.Identifier.StartsWith("ED") || airfield.IcaoEntity.Identifier.StartsWith("ET"))
				{
					if (environment.Licensing.DeviceLogin?.FindValidLicense(new Guid("EBE980F7-FAC0-4ADA-889B-4115EF2D4394")) != null)
						AddTextualInformationForGermanAirfields(html, $"ios:findGermanTextualInformation('{airfield.IcaoEntity.Identifier}')");
				}
			}

			PlateHtmlOutput.AddDocuments2(html, documents, new[] { AirfieldDocumentType.GroundManoeuvring, AirfieldDocumentType.DataTable },
                                          LanguageStrings.HeadingGround, environment.PlateFileManager, environment.Licensing.DeviceLogin, true);

            PlateHtmlOutput.AddDocuments2(html, documents, new[] { AirfieldDocumentType.VisualApproachChart }, LanguageStrings.HeadingVisualApproach, environment.PlateFileManager, environment.Licensing.DeviceLogin, true);

			if (documents.Count != 0)
				PlateHtmlOutput.AddDocuments2(html, documents, LanguageStrings.HeadingOther, environment.PlateFileManager, environment.Licensing.DeviceLogin, true, true, false);

			List<string> removables = new List<string>();
            // The ICAO identifier is preferred, with the local identifier as fallback. User files
            // are matched by the pattern "<code>_*.pdf" in the documents folder.
            string opsCode = airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : airfield.LocalIdentifier;
            if (opsCode != null && opsCode.Length != 0)
                removables.AddRange(FileSystem.GetFiles(StorageServices.Instance.DocumentsPath, opsCode + "_" + "*.pdf"));
            
            if (removables.Count != 0)
            {
				html.AppendLine(@"<div class=""sectiontitle"">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingUserDocuments) + "</div>");
				html.AppendLine(@"<div class=""verticalbuttonstrip"">");
                foreach (string r in removables)
                {
                    string removable = Path.GetFileNameWithoutExtension(r);
                    // removables is filled only when opsCode is non-empty, so the prefix length is
                    // defined here. For example, "ABCD_Noise map.pdf" becomes "ABCD_Noise map"
                    // without the extension, and Substring(5) leaves "Noise map".
                    removable = removable.Substring(opsCode.Length + 1);

                    html.AppendLine(@"<a class=""button allowdelete"" href=""ios:showUserDocument(" + HttpUtility.UrlEncode(Path.GetFileName(r)) + @")"" data-deleteurl=""ios:deleteUserDocument(" + HttpUtility.UrlEncode(Path.GetFileName(r)) + @")"">");
                    html.AppendLine(HtmlOutput.HtmlEncode(removable));
                    html.AppendLine(@"</a>");
                }
				html.AppendLine(@"</div>");
			}

            html.AppendLine(@"</div>");

			// The footer appears only when live data exists and popularity is non-zero. The
			// rosette bitmap is disposed once it has been turned into an embedded image source
			// string.
			if (liveData != null && liveData.Popularity != 0)
			{
				html.AppendLine(@"<div class=""airfieldfooter"">");

				using (Bitmap rosette = CreateRosetteImage((int)liveData.Popularity))
				{
					html.AppendLine(@"<img src=""" + HtmlOutput.GenerateEmbeddedImageSource(rosette) + @""" />");
				}

				html.AppendLine(@"<div>Ranked based on most unique visitors</div>");
				html.AppendLine(@"</div>");
			}

            // Title, head content (plate CSS, airfield CSS and delete script) and body markup,
            // plus the names of the shared stylesheets to embed.
            return new HtmlParts("SkyDemon Airfield Detail",
            					PlateHtmlOutput.PlatesCss2 + AirfieldsCss + PlateHtmlOutput.DeleteJavascript,
                                html.ToString()) { EmbeddedStylesheets = new[] { "general.css", "buttons.css", "pilotlog.css", "airfields.css" }};
		}

		/// <summary>
		/// Styles for the classes used on this page. numberannotation places the badge at the
		/// top-right of its button, which AddFlexiButton makes position: relative. The weather
		/// buttons get a 0.5em top border whose colour comes from GetConditionsStyle.
		/// </summary>
		public static readonly string AirfieldsCss = "<style>\r\n" +
			"a.button3d\r\n" +
			"{\r\n" +
			"    font-weight: bold;\r\n" +
			"}\r\n" +
			"\r\n" +
			".tafmetarnotamcontainer a.button\r\n" +
			"{\r\n" +
			"\tborder-top-style: solid;\r\n" +
			"\tborder-top-width: 0.5em !important;\r\n" +
			"}\r\n" +
			"\r\n" +
			".tafmetarnotamcontainer a.button, .simplecontactmethodscontainer a.button\r\n" +
			"{\r\n" +
			"\tflex-basis: 5em;\r\n" +
			"}\r\n" +
			"\r\n" +
			".tafmetarnotamcontainer .buttontitle\r\n" +
			"{\r\n" +
			"    font-weight: bold;\r\n" +
			"    font-size: inherit;\r\n" +
			"}\r\n" +
			"\r\n" +
			"div.airfieldfooter\r\n" +
			"{\r\n" +
			"\tbackground: white;\r\n" +
			"\tborder-top: 1px solid #ddd;\r\n" +
			"\tpadding: 0.2em;\r\n" +
			"\tcolor: #666;\r\n" +
			"\tfont-size: 90%;\r\n" +
			"    display: flex;\r\n" +
			"    align-items: center;\r\n" +
			"}\r\n" +
			"\r\n" +
			"div.airfieldfooter img\r\n" +
			"{\r\n" +
			"    width: 2.5em;\r\n" +
			"}\r\n" +
			"\r\n" +
			".numberannotation\r\n" +
			"{\r\n" +
			"\tbox-shadow: rgba(0, 0, 0, 0.25) 0px 0.0625em 0.0625em, rgba(0, 0, 0, 0.25) 0px 0.125em 0.5em;\r\n" +
			"\tborder: 1px solid #AA0000;\r\n" +
			"\tborder-radius: 50%;\r\n" +
			"\tbackground: red;\r\n" +
			"\tcolor: white;\r\n" +
			"\tposition: absolute;\r\n" +
			"\tright: 0px;\r\n" +
			"\ttop: 0px;\r\n" +
			"\twidth: 1.5em;\r\n" +
			"\theight: 1.5em;\r\n" +
			"\tline-height: 1.3;\r\n" +
			"\tpadding: 0px;\r\n" +
			"\ttext-align: center;\r\n" +
			"\ttransform: translate(-25%, -25%);\r\n" +
			"}\r\n" +
			"</style>\r\n";

		/// <summary>
		/// Emits up to three buttons in one strip, each only when its data exists. The strip's div
		/// is written even when all three are missing.
		/// </summary>
		static void AppendTafMetarNotam(StringBuilder html, Aerodrome airfield, ApplicationEnvironment environment)
		{
			html.AppendLine(@"<div class=""horizontalbuttonstrip tafmetarnotamcontainer"">");

			// METAR
			Garvelix.Aviation.Weather.Metar metar = environment.TafMetarContainer.FindBestMetar(airfield, environment.DataManager.WaypointManager.AerodromeManager);
			if (metar != null)
			{
				// The result can be Unknown, which maps to the grey border.
				VfrConditionsType conditions = WeatherWarningOptions.GetVfrConditionsWithUnknown(metar, environment.Options.WeatherWarningOptions);

				// The subtitle is the time since observation. When the best METAR comes from a
				// different station than this airfield, that station's identifier is added on a
				// new line in brackets.
				string age = FormattingOptions.Default.FormatTimeSpan(DateTime.UtcNow - metar.Observed) +
				             (metar.Entity == airfield.IcaoEntity ? string.Empty : ApplicationEnvironment.NewLine + "(" + metar.Entity.Identifier + ")");

				// The button title is the bulletin type name, upper-cased.
				AddFlexiButton(html, metar.BulletinType.ToString().ToUpperInvariant(), age, "ios:metar()", GetConditionsStyle(conditions));
			}

			// TAF
			Garvelix.Aviation.Weather.Taf taf = environment.TafMetarContainer.FindBestTaf(airfield, environment.DataManager.WaypointManager.AerodromeManager);
			if (taf != null)
			{
				VfrConditionsType conditions = WeatherWarningOptions.GetVfrConditionsForMainTafPartWithUnknown(taf, environment.Options.WeatherWarningOptions);

				string age = FormattingOptions.Default.FormatTimeSpan(DateTime.UtcNow - taf.Forecast) +
				             (taf.Entity == airfield.IcaoEntity ? string.Empty : ApplicationEnvironment.NewLine + "(" + taf.Entity.Identifier + ")");

				AddFlexiButton(html, "TAF", age, "ios:taf()", GetConditionsStyle(conditions));
			}

			// NOTAM
			if (airfield.IcaoEntity != null)
			{
				// NOTAMs are counted only for airfields with an ICAO entity. The count is summed
				// over every category, and the button appears only when the total is above zero.
				NotamBriefing briefing = NotamBriefing.CreateAerodromeBriefing(environment.DataManager, environment.NotamDownloadManager, airfield);

				int notamCount = 0;
				foreach (NotamBriefingCategory category in briefing.Categories)
				{
					notamCount += category.Notams.Count;
				}

				if (notamCount > 0)
				{
					// A fixed magenta top border is used instead of a conditions colour.
					AddFlexiButton(html, "NOTAM", notamCount.ToString(), "ios:notam()", "border-top: 2mm solid #F770F7");
				}
			}

			html.AppendLine(@"</div>");
		}

		/// <summary>
		/// Sorts a copy so the airfield's own RadioServices array keeps its order. Each station is
		/// converted to a PlogFrequency and rendered by the pilot-log frequency group. Whether a
		/// frequency can be sent to the radio comes from the in-flight services.
		/// </summary>
		static void AppendFrequencies(StringBuilder html, Aerodrome airfield, ApplicationEnvironment environment)
		{
			html.AppendLine(@"<div class=""frequencygroup"">");

			RadioStation[] radios = airfield.RadioServices;
			List<RadioStation> orderedRadios = new List<RadioStation>(radios);
			orderedRadios.Sort(AirfieldPrinter.CompareFrequencies);

			List<PlogFrequency> frequencies = new List<PlogFrequency>();
			foreach (RadioStation rs in orderedRadios)
			{
				PlogFrequency frequency = PlogFrequency.FromRadioService(rs, true);
				frequencies.Add(frequency);
			}

			PilotLogHtmlOutput.AppendCommFrequencyGroup(html, frequencies, string.Empty, environment.InFlightServices.CanSendFrequencyToRadio);

			html.AppendLine(@"</div>");
		}

		/// <summary>
		/// Email, phone and web address each get a button only when parsing yields exactly one
		/// contact with an empty description. Lists with several entries, or with a described
		/// entry, produce no button. When none qualifies, no strip is written.
		/// </summary>
		static void AppendSimpleContactMethods(StringBuilder html, Aerodrome airfield)
		{
			List<AirfieldContact> contacts = new List<AirfieldContact>(AirfieldContact.ParseContactList(airfield.Email));
			// For example, a single undescribed address gives a button, while two addresses give
			// null.
			string email = contacts.Count == 1 && contacts[0].Description.Length == 0 ? contacts[0].Contact : null;

			List<AirfieldContact> phones = new List<AirfieldContact>(AirfieldContact.ParseContactList(airfield.Telephone));
            // The same single-contact rule applies to the Call button.
            string phone = phones.Count == 1 && phones[0].Description.Length == 0 ? phones[0].Contact : null;

			List<AirfieldContact> urls = new List<AirfieldContact>(AirfieldContact.ParseContactList(airfield.Url));
			string url = urls.Count == 1 && urls[0].Description.Length == 0 ? urls[0].Contact : null;

			if (email == null && phone == null && url == null)
				return;

			html.AppendLine(@"<div class=""horizontalbuttonstrip simplecontactmethodscontainer"">");

			if (email != null)
				AddFlexiButton(html, PelroZoGraphicResources.EmailIcon, "1.1em", "Email", "mailto:" + email);

			if (phone != null)
                AddFlexiButton(html, PelroZoGraphicResources.CallIcon, "1.1em", "Call", "tel:" + AirfieldContact.SanitizeTelephoneNumber(phone));

			// The web address must also pass IsWebAddress.
			if (url != null && IsWebAddress(url))
				AddFlexiButton(html, PelroZoGraphicResources.WebsiteIcon, "1.1em", "Website", url);

			html.AppendLine(@"</div>");
		}

		private static bool IsWebAddress(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
				return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
			return url.IndexOf(':') < 0;
		}

		/// <summary>
		/// The whole header is wrapped in one link to ios:showLocation().
		/// </summary>
		static void AppendAirfieldHeader(StringBuilder html, Aerodrome airfield, AirfieldLiveData liveData)
		{
			html.AppendLine(@"<a class=""noattributes"" href=""ios:showLocation()"">");
			html.AppendLine(@"<div class=""pageheader"">");

			Bitmap rosette = ProduceAirfieldImage(airfield, new Size(96, 96), liveData);
			html.AppendLine(@"<img src=""" + HtmlOutput.GenerateEmbeddedImageSource(rosette) + @""" />");
			html.AppendLine(@"<div class=""textcontainer"">");
			html.AppendLine(@"<div class=""title"">" + HtmlOutput.HtmlEncode(airfield.Name) + @"</div>");

			// Parts of the subtitle are joined with ", " only when something precedes them. For
			// example, an identifier plus elevation gives "ABCD, " followed by the formatted
			// elevation; with no identifier, it starts with the elevation.
			string sub = airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : airfield.LocalIdentifier;
			if (airfield.HasElevation)
			{
				if (sub.Length != 0)
					sub += ", ";
				sub += FormattingOptions.Default.FormatVerticalDistance(airfield.Elevation);
			}
			if (airfield.Availability == AirfieldAvailability.Closed || airfield.Availability == AirfieldAvailability.Military)
			{
				if (sub.Length != 0)
					sub += ", ";
				// Appends the enum name, which is Closed or Military here.
				sub += airfield.Availability;
			}

			html.AppendLine(@"<div class=""subtitle"">" + HtmlOutput.HtmlEncode(sub) + @"</div>");
			html.AppendLine(@"</div>");

			if (liveData != null)
			{
				// The knife-and-fork image is shown only when the StaffedByDeskPerson flag bit is
				// set.
				if ((liveData.Flags & AirfieldLiveDataFlags.StaffedByDeskPerson) == AirfieldLiveDataFlags.StaffedByDeskPerson)
				{
					html.AppendLine(@"<div class=""airfieldfacility""><img src='" +
					                HtmlOutput.GenerateEmbeddedImageSource(PelroZoGraphicResources.KnifeForkImage) +
					                @"' /></div>");
				}
			}

			html.AppendLine(@"</div>");
			html.AppendLine(@"</a>");
		}

		static void AddTextualInformationForGermanAirfields(StringBuilder html, string href)
		{
			PlateHtmlOutput.AddFakeDocument(html, href, "Textual Information", "VFR AIP Aerodromes Section");
		}

		/// <summary>
		/// Draws a square image 12 mm across at the current scale. The rosette is drawn at half the
		/// width and 35% of the height, with 60% of the size passed as its size. The caller owns
		/// the returned bitmap.
		/// </summary>
		public static Bitmap CreateRosetteImage(int popularity)
		{
			int size = (int)ScaledRendering.MM(12);
			return ExampleMapImages.CreateExampleImage(size, size, (context, bounds) =>
			{
				AirfieldFeedbackOverlay.DrawRosette(context, new PointF((float)(size / 2), (float)size * 0.35f), (float)size * 0.6f, popularity, 1f);
			});
		}

		/// <summary>
		/// The title is HTML-encoded, but the url is written as given, so callers pass ready-made
		/// hrefs.
		/// </summary>
		public static void AddVerticalButton(StringBuilder html, string title, string url)
		{
			html.AppendLine(@"<a class=""button"" href=""" + url + @""">");
			html.AppendLine(@"<div class=""textcontainer"">" + HtmlOutput.HtmlEncode(title) + @"</div>");
			html.AppendLine(@"<div class=""rightarrow"">&rsaquo;</div>");
			html.AppendLine(@"</a>");
		}

		static void AddFlexiButton(StringBuilder html, Bitmap icon, string imageSize, string text, string url)
		{
			AddFlexiButton(html, icon, imageSize, text, url, null);
		}

		/// <summary>
		/// The url is attribute-encoded, which covers the mailto:, tel: and web links built from
		/// airfield data. A non-null textTag adds the number badge.
		/// </summary>
		static void AddFlexiButton(StringBuilder html, Bitmap icon, string imageSize, string text, string url, string textTag)
		{
			html.AppendLine(@"<a class=""button"" href=""" + HttpUtility.HtmlAttributeEncode(url) + @""" style=""position: relative"">");
			html.AppendLine(@"<img src=""" + HtmlOutput.GenerateEmbeddedImageSource(icon) + @""" style='width: " + imageSize + @"' />");
			html.AppendLine(HtmlOutput.HtmlEncode(text));
			if (textTag != null)
				html.AppendLine(@"<div class=""numberannotation"">" + HtmlOutput.HtmlEncode(textTag) + "</div>");
			html.AppendLine(@"</a>");
		}

		/// <summary>
		/// The url and style are inserted as given; only the title and subtitle are encoded.
		/// </summary>
		static void AddFlexiButton(StringBuilder html, string title, string subtitle, string url, string style)
		{
			html.AppendLine(@"<a class=""button"" href=""" + url + @""" style=""" + style + @"""><div class=""textcontainer"">");
			html.AppendLine(@"<div class=""buttontitle"">" + HtmlOutput.HtmlEncode(title) + @"</div>");
			html.AppendLine(@"<div class=""buttonsubtitle"">" + HtmlOutput.HtmlEncode(subtitle) + @"</div>");
			html.AppendLine(@"</div></a>");
		}

		/// <summary>
		/// Returns the top-border colour for each VFR condition; any other value throws
		/// NotSupportedException.
		/// </summary>
		public static string GetConditionsStyle(VfrConditionsType conditions)
		{
			switch (conditions)
			{
			case VfrConditionsType.Bad:
				return "border-top-color: #DF0024;";
			case VfrConditionsType.Marginal:
				return "border-top-color: #F3C600;";
			case VfrConditionsType.Good:
				return "border-top-color: #87C920;";
			case VfrConditionsType.Unknown:
				return "border-top-color: #666666;";
			default:
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The rating is liveData.Rating divided by 10 and rounded with the default to-even rule,
		/// so 47 gives 5 and 25 gives 2. It is 0 with no live data. For a 96x96 image with stars,
		/// starHeight is 19, the symbol gets 95x76, and the stars start 24 pixels above the bottom.
		/// </summary>
		public static Bitmap ProduceAirfieldImage(Aerodrome airfield, Size size, AirfieldLiveData liveData)
		{
			return ExampleMapImages.CreateExampleImage(size.Width, size.Height, (context, bounds) =>
			{
                int rating = liveData != null ? (int) Math.Round(liveData.Rating / 10f) : 0;

				int starHeight = bounds.Width / 5;
				DrawSymbol(context, airfield, new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1 - (rating > 0 ? starHeight : 0)));

				if (rating > 0)
					AirfieldFeedbackOverlay.DrawStars(context, new Rectangle(bounds.X, bounds.Bottom - (int)(starHeight * 1.3), bounds.Width, starHeight), starHeight, rating);
			});
		}

		/// <summary>
		/// Uses the last AirfieldMainPerimeter found in MappedEntities. If there is one, the
		/// perimeter and runways are drawn through a projection fitted to its clipping region, and
		/// Save/Restore keeps the translation from affecting later drawing.
		/// </summary>
		static void DrawSymbol(DrawingContext context, Aerodrome airfield, Rectangle bounds)
		{
			AirfieldMainPerimeter mainPerimeter = null;
			foreach (Entity e in airfield.MappedEntities)
			{
				if (e is AirfieldMainPerimeter)
					mainPerimeter = (AirfieldMainPerimeter)e;
			}

			if (mainPerimeter != null)
			{
				context.Save();
				context.Translate(bounds.X, bounds.Y);

				MercatorProjection p = MercatorProjection.CreateProjectionFor(
					mainPerimeter.Geometry.ClippingRegion, 0,
					bounds.Size, ScaledRendering.DotsPerInch);

				AirfieldDetailRendering.DrawMainPerimeter(context, null, p, mainPerimeter, false);
				AirfieldDetailRendering.DrawRunways(context, p, airfield, airfield.Runways, true);

				context.Restore();
			}
			else
			{
				// Without a perimeter, the symbol is half the smaller side and centred. For 95x76,
				// the size is 38 at (28, 19).
				int symbolSize = (int)(Math.Min(bounds.Width, bounds.Height) * 0.5);
				bounds = new Rectangle(bounds.X + bounds.Width / 2 - symbolSize / 2, bounds.Y + bounds.Height / 2 - symbolSize / 2, symbolSize, symbolSize);

				AirfieldSymbolRendering.RenderAirfieldSymbol(context, airfield, ChartRenderer.Current, bounds, true, true, 0f);
			}
		}

		/// <summary>
		/// The camera starts at the airfield with heading 0. Elevation comes from the airfield, or
		/// from terrain when the airfield has none, and is converted from feet to metres.
		/// </summary>
		public static string Generate3DViewKml(Aerodrome airfield, DataManager dataManager)
		{
            Garvelix.Mapping.EarthPosition cameraPosition = airfield.Position;
			double heading = 0;
			double elevation = airfield.HasElevation ? airfield.Elevation * 0.3048 : dataManager.TerrainElevation.GetPreciseElevationFeet(airfield.Position) * 0.3048;

			foreach (Runway runway in airfield.Runways)
			{
				// The first runway with both thresholds valid moves the camera to its base
				// threshold, facing the far threshold; the break means later runways are ignored.
				if (Garvelix.Mapping.EarthPosition.IsValid(runway.BaseThresholdPosition) && Garvelix.Mapping.EarthPosition.IsValid(runway.FarThresholdPosition))
				{
					cameraPosition = runway.BaseThresholdPosition;
					heading = GreatCircle.CalculateHeading(runway.BaseThresholdPosition, runway.FarThresholdPosition);
					break;
				}
			}

			return Generate3DViewKml(cameraPosition, heading, elevation);
		}

		/// <summary>
		/// A 3D view of a mountain pass: the camera sits at the pass, at the terrain's elevation,
		/// looking north.
		/// </summary>
		public static string Generate3DViewKml(MountainPass pass, DataManager dataManager)
		{
			// 0.3048 converts feet to metres for the KML altitude.
			return Generate3DViewKml(pass.Position, 0, dataManager.TerrainElevation.GetPreciseElevationFeet(pass.Position) * 0.3048);
		}

		/// <summary>
		/// Invariant culture keeps the decimal separator a dot in any locale. Longitude and
		/// latitude use 4 decimals, altitude 1 and heading whole degrees; tilt, range and the
		/// absolute altitude mode are fixed.
		/// </summary>
		static string Generate3DViewKml(Garvelix.Mapping.EarthPosition cameraPosition, double heading, double elevation)
		{
			return
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
				"<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gx=\"http://www.google.com/kml/ext/2.2\">\r\n" +
				"<Document>\r\n" +
				"<LookAt>\r\n" +
				"<longitude>" + cameraPosition.LongitudeInDegrees.ToString("f4", CultureInfo.InvariantCulture) + "</longitude>\r\n" +
				"<latitude>" + cameraPosition.LatitudeInDegrees.ToString("f4", CultureInfo.InvariantCulture) + "</latitude>\r\n" +
				"<altitude>" + elevation.ToString("f1", CultureInfo.InvariantCulture) + "</altitude>\r\n" +
				"<heading>" + heading.ToString("f0", CultureInfo.InvariantCulture) + "</heading>\r\n" +
				"<tilt>80</tilt>\r\n" +
				"<range>1000</range>\r\n" +
				"<altitudeMode>absolute</altitudeMode>\r\n" +
				"</LookAt>\r\n" +
				"</Document>\r\n" +
				"</kml>";
		}

		/// <summary>
		/// Writes the KML as UTF-8 to one fixed name in the temp folder, replacing it on every
		/// call, and then passes the path to Process.Start. A failure at either step is shown as an
		/// error message, and a write failure stops before the launch.
		/// </summary>
		public static void LaunchTemporaryKmlFile(string kml, object view, PointF point)
		{
			string tempLocation = Path.Combine(Path.GetTempPath(), "temp.kml");

			try
			{
				File.WriteAllText(tempLocation, kml, Encoding.UTF8);
			}
			catch (Exception e)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(e.Message);
				return;
			}

			try
			{
				Process.Start(tempLocation);
			}
			catch (Exception e)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(e.Message);
			}
		}
    }

}
