/*
 * Renders an airfield's chart list as an HTML page for an in-app web view whose links use ios:
 * URLs. GeneratePlatesHtmlOutput fetches the airfield's plates from the download manager and drops
 * those the licence filtering rejects. It tags each remaining plate with its parsed document name,
 * then writes phase and runway selector strips followed by sections chosen by flight phase. Each
 * section pulls its plates out of one shared working list through ExtractDocuments, so a later
 * section never sees plates an earlier one took, and whatever is left ends under a catch-all
 * heading. AddPlateItem2 writes each entry, and the embedded script adds swipe or long-press
 * delete to entries marked allowdelete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
	internal static class PlateHtmlOutput
	{
		/// <summary>
		/// Writes one anchor styled as a button. Only the title is HTML-encoded; url goes straight
		/// into href, and style is appended after position: relative inside the single-quoted style
		/// attribute, so both must already be valid markup.
		/// </summary>
		private static void AddRunwayButton(StringBuilder html, string title, string subtitle, string url, string style)
		{
			html.AppendLine(@"<a class=""button"" href=""" + url + "\" style='position: relative;" + style + @"'>");
			html.AppendLine(HtmlOutput.HtmlEncode(title));
			html.AppendLine(@"</a>");
		}

		/// <summary>
		/// Returns the highlight style when the two identifiers are equal by string value,
		/// otherwise an empty string. Because null equals null, GetRunwayStyle(null, null)
		/// highlights, which is how the All button is lit when no runway is selected.
		/// </summary>
		private static string GetRunwayStyle(string runwayIdentifier, string selectedRunwayIdentifier)
		{
			if (runwayIdentifier == selectedRunwayIdentifier)
				return "border-color: #55c; background: #aaf;";
			return string.Empty;
		}

		public static HtmlParts GeneratePlatesHtmlOutput(Aerodrome airfield, FlightPhase phase, string selectedRunwayIdentifier, ApplicationEnvironment environment, out AirfieldPlate[] resultPlates)
		{
			StringBuilder html = new StringBuilder();

			// Without a device login no plates are listed at all. The page is empty and
			// resultPlates is an empty array rather than null, so callers can always enumerate it.
			if (environment.Licensing.DeviceLogin == null)
			{
				resultPlates = new AirfieldPlate[0];
				return HtmlParts.GenerateEmpty(string.Empty);
			}

			html.AppendLine(@"<div class=""sections"">");

			html.AppendLine(@"<div class=""horizontalbuttonstrip runwayscontainer"">");
			// The phase buttons compare fixed strings with the phase's numeric value. APP is lit
			// only when (int)phase is 1 and DEP only when it is 2; any other value lights neither.
			AddRunwayButton(html, "APP", string.Empty, @"ios:selectPhase(1)", GetRunwayStyle("1", ((int)phase).ToString()));
			AddRunwayButton(html, "DEP", string.Empty, @"ios:selectPhase(2)", GetRunwayStyle("2", ((int)phase).ToString()));
			html.AppendLine(@"</div>");

			// The runway strip appears only with two or more identifiers, since with one or none
			// there is nothing to choose between. The same identifiers also drive the per-runway
			// sections written below.
			string[] runwayIdentifiers = GetRunwayIdentifiers(environment.PlanningServices.PlateDownloadManager, airfield);
			if (runwayIdentifiers.Length > 1)
			{
				html.AppendLine(@"<div class=""horizontalbuttonstrip runwayscontainer"">");
				// All is lit when selectedRunwayIdentifier is null, which is also the value
				// AddDocumentsSegregatedByRunway treats as showing every runway.
				AddRunwayButton(html, "All", string.Empty, @"ios:selectRunway()", GetRunwayStyle(null, selectedRunwayIdentifier));
				// Each button is labelled R plus the identifier. For example, 27 gives R27 linking
				// to ios:selectRunway(27).
				foreach (string runwayIdentifier in runwayIdentifiers)
					AddRunwayButton(html, "R" + runwayIdentifier, string.Empty, @"ios:selectRunway(" + runwayIdentifier + ")", GetRunwayStyle(runwayIdentifier, selectedRunwayIdentifier));
				html.AppendLine(@"</div>");
			}

			// FindPlates is called a second time here. A null result yields an empty list, which
			// still produces the selector strips around an empty body.
			AirfieldPlateResults results = environment.PlanningServices.PlateDownloadManager.FindPlates(airfield);
			List<AirfieldPlate> plates = new List<AirfieldPlate>();
			if (results != null)
				plates.AddRange(results.Results);
			// Walks backwards so RemoveAt does not shift items not yet visited. Each plate that
			// passes gets its parsed AirfieldDocumentName in Tag, which
			// AddDocumentsSegregatedByRunway casts and AddPlateItem2 reads for the cleaned title.
			for (int i = plates.Count - 1; i >= 0; --i)
			{
				if (environment.Options.PlateFilteringOptions.DocumentPassesFiltering(plates[i], environment.Licensing.DeviceLogin) == false)
					plates.RemoveAt(i);
				else
					plates[i].Tag = AirfieldDocumentName.Parse(plates[i].Type, plates[i].Name);
			}

			// The plates that passed filtering, copied before the sections below take them out of
			// plates.
			List<AirfieldPlate> resultPlatesList = new List<AirfieldPlate>(plates);

			// Sections are written in the order listed, and each extraction removes what it
			// returns from plates, so reordering these calls changes both page order and which
			// section claims a plate. Phase values not listed write no typed sections and leave
			// every plate for the catch-all below.
			switch (phase)
			{
				case FlightPhase.Approach:
					// In the approach view departure procedure charts are dropped entirely, so
					// they do not even reach the catch-all section; they still appear in
					// resultPlates.
					for (int i = plates.Count - 1; i >= 0; --i)
					{
						if (plates[i].Type == AirfieldDocumentType.SidChart)
							plates.RemoveAt(i);
					}
					AddDocumentsSegregatedByRunway(html, ExtractDocuments(plates, new AirfieldDocumentType[] { AirfieldDocumentType.StarChart }), runwayIdentifiers, selectedRunwayIdentifier, environment.PlateFileManager, environment.Licensing.DeviceLogin, "Arrival Charts");
					AddDocumentsSegregatedByRunway(html, ExtractDocuments(plates, new AirfieldDocumentType[] { AirfieldDocumentType.InstrumentApproachChart, AirfieldDocumentType.VisualApproachChart }), runwayIdentifiers, selectedRunwayIdentifier, environment.PlateFileManager, environment.Licensing.DeviceLogin, "Approach Charts");
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.AerodromeChart }, "Airfield", environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.ParkingDockingChart }, "Parking", environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					// Other-type plates get a null heading, so they are listed without a section
					// title directly after the preceding section.
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.Other }, null, environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					break;
				case FlightPhase.Departure:
					// The departure view likewise drops instrument approach charts. Arrival
					// charts, visual approach charts and Unknown-type plates are not extracted in
					// this case and end under the catch-all heading.
					for (int i = plates.Count - 1; i >= 0; --i)
					{
						if (plates[i].Type == AirfieldDocumentType.InstrumentApproachChart)
							plates.RemoveAt(i);
					}
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.ParkingDockingChart }, "Parking", environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.AerodromeChart }, "Airfield", environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					AddDocumentsSegregatedByRunway(html, ExtractDocuments(plates, new AirfieldDocumentType[] { AirfieldDocumentType.SidChart }), runwayIdentifiers, selectedRunwayIdentifier, environment.PlateFileManager, environment.Licensing.DeviceLogin, "Departure Charts");
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.Other }, null, environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					break;
				case FlightPhase.Unspecified:
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.Other }, null, environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.ParkingDockingChart }, "Parking", environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.AerodromeChart }, "Airfield", environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					AddDocumentsSegregatedByRunway(html, ExtractDocuments(plates, new AirfieldDocumentType[] { AirfieldDocumentType.SidChart }), runwayIdentifiers, selectedRunwayIdentifier, environment.PlateFileManager, environment.Licensing.DeviceLogin, "Departure Charts");
					AddDocumentsSegregatedByRunway(html, ExtractDocuments(plates, new AirfieldDocumentType[] { AirfieldDocumentType.StarChart }), runwayIdentifiers, selectedRunwayIdentifier, environment.PlateFileManager, environment.Licensing.DeviceLogin, "Arrival Charts");
					AddDocumentsSegregatedByRunway(html, ExtractDocuments(plates, new AirfieldDocumentType[] { AirfieldDocumentType.InstrumentApproachChart, AirfieldDocumentType.VisualApproachChart }), runwayIdentifiers, selectedRunwayIdentifier, environment.PlateFileManager, environment.Licensing.DeviceLogin, "Approach Charts");
					// Only the unspecified view gives Unknown-type plates their own extraction; in
					// the other phases they fall through to the catch-all.
					AddDocuments2(html, plates, new AirfieldDocumentType[] { AirfieldDocumentType.Unknown }, LanguageStrings.HeadingOther, environment.PlateFileManager, environment.Licensing.DeviceLogin, false);
					break;
			}

			// Whatever no typed section took is listed under HeadingOther in its current list
			// order. The count check keeps an empty heading and strip from being written.
			if (plates.Count > 0)
				AddDocuments2(html, plates, LanguageStrings.HeadingOther, environment.PlateFileManager, environment.Licensing.DeviceLogin, false, true, false);

			html.AppendLine("</div>");

			// resultPlates is the snapshot taken right after licence filtering. It therefore
			// includes charts the phase switch kept off the page, such as departure charts in the
			// approach view.
			resultPlates = resultPlatesList.ToArray();

			// The plate CSS and delete script are passed as one string along with the page title
			// and body, and the general and button stylesheets are attached by name.
			HtmlParts parts = new HtmlParts("PelroZo Airfield Detail", PlatesCss2 + DeleteJavascript, html.ToString());
			parts.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
			return parts;
		}

		/// <summary>
		/// Writes one section per runway with matching plates, then the rest under the plain
		/// heading, and modifies the list passed in. Example: runways 09 and 27, selected 27, plate
		/// A for 09, B for 27, C for neither. A is hidden, B appears under Runway 27 Approach
		/// Charts and C under Other Approach Charts. A plate naming both runways is listed under
		/// each runway shown.
		/// </summary>
		private static void AddDocumentsSegregatedByRunway(StringBuilder html, List<AirfieldPlate> plates, string[] runwayIdentifiers, string selectedRunwayIdentifier, PlateFileManager plateFileManager, DeviceLogin deviceLogin, string heading)
		{
			HashSet<AirfieldPlate> platesUsedForSpecificRunways = new HashSet<AirfieldPlate>();
			bool displayedAnySpecificHeading = false;
			foreach (string runwayIdentifier in runwayIdentifiers)
			{
				List<AirfieldPlate> runwayPlates = new List<AirfieldPlate>();
				foreach (AirfieldPlate plate in plates)
				{
					// The cast depends on Tag having been set during filtering in
					// GeneratePlatesHtmlOutput.
					if (((AirfieldDocumentName)plate.Tag).AppliesToRunway(runwayIdentifier))
					{
						runwayPlates.Add(plate);
						platesUsedForSpecificRunways.Add(plate);
					}
				}
				// Matches are collected for every runway before this check, so unselected runways
				// still claim their plates and keep them out of the general section.
				if (selectedRunwayIdentifier == null || selectedRunwayIdentifier == runwayIdentifier)
				{
					if (runwayPlates.Count > 0)
					{
						displayedAnySpecificHeading = true;
						// Each runway list is built fresh, so sorting it leaves the caller's list
						// order untouched.
						AirfieldPlate.SortInstrumentApproachPlates(runwayPlates);
						AddDocuments2(html, runwayPlates, "Runway " + runwayIdentifier + " " + heading, plateFileManager, deviceLogin, false, true, false);
					}
				}
			}
			// Plates claimed by any runway, shown or hidden, are dropped here, leaving only plates
			// that name no known runway.
			plates.RemoveAll(p => platesUsedForSpecificRunways.Contains(p));
			if (plates.Count == 0)
				return;
			AirfieldPlate.SortInstrumentApproachPlates(plates);
			// The Other prefix is added only when a runway section was actually written. With a
			// selected runway that has no plates, the leftovers keep the bare heading.
			string applicableHeading = displayedAnySpecificHeading ? "Other " + heading : heading;
			AddDocuments2(html, plates, applicableHeading, plateFileManager, deviceLogin, false, true, false);
		}

		/// <summary>
		/// This is a helper method intended to enumerate runway idenitifiers found in a given set of plates.
		/// </summary>
		public static string[] GetRunwayIdentifiers(PlateDownloadManager plateContainer, Aerodrome airfield)
		{
			// Parses names itself instead of reading Tag, so it works before filtering and also
			// sees plates the licence filter would remove. Identifiers are de-duplicated with
			// case-sensitive string equality, and the array follows HashSet enumeration order,
			// which is not guaranteed to be sorted.
			AirfieldPlateResults plates = plateContainer.FindPlates(airfield);
			if (plates == null)
				return new string[0];

			HashSet<string> runwayIdentifiers = new HashSet<string>();
			foreach (AirfieldPlate plate in plates.Results)
			{
				AirfieldDocumentName name = AirfieldDocumentName.Parse(plate.Type, plate.Name);
				if (name.RunwayIdentifiers != null)
				{
					foreach (string runwayIdentifier in name.RunwayIdentifiers)
						runwayIdentifiers.Add(runwayIdentifier);
				}
			}
			return new List<string>(runwayIdentifiers).ToArray();
		}

		/// <summary>
		/// Moves the plates of the given types out of plates and writes them as one section;
		/// nothing at all is written when none match. A heading equal to
		/// LanguageStrings.HeadingGround also appends the shared plate from
		/// AirfieldsListHtmlOutput, so that section is never empty.
		/// </summary>
		public static void AddDocuments2(StringBuilder html, List<AirfieldPlate> plates, AirfieldDocumentType[] types, string heading, PlateFileManager plateFileManager, DeviceLogin deviceLogin, bool showImage)
		{
			List<AirfieldPlate> extractedPlates = ExtractDocuments(plates, types);
			if (heading == LanguageStrings.HeadingGround)
				extractedPlates.Add(AirfieldsListHtmlOutput.SkyDemonPlate);
			if (extractedPlates.Count > 0)
				AddDocuments2(html, extractedPlates, heading, plateFileManager, deviceLogin, showImage, true, false);
		}

		/// <summary>
		/// Writes an entry that looks like a plate but has no plate behind it, with no cache border
		/// class, no delete support and no georef link. Title and detail are HTML-encoded, while
		/// href is written as given.
		/// </summary>
		public static void AddFakeDocument(StringBuilder html, string href, string title, string detail)
		{
			html.Append(@"<div class=""verticalbuttonstrip"">");
			html.Append(@"<div class=""plateentry"">");
			html.Append(@"<a class=""button"" href=""" + href + @""">");
			html.Append(@"<div class=""textcontainer""><div class=""buttontitle"">" + HtmlOutput.HtmlEncode(title) + @"</div><div class=""buttonsubtitle"">" + HtmlOutput.HtmlEncode(detail) + @"</div></div>");
			html.Append(@"</a>");
			html.Append(@"</div>");
			html.AppendLine(@"</div>");
		}

		/// <summary>
		/// A null or empty heading omits the title, but the vertical strip is always written, even
		/// for an empty list.
		/// </summary>
		public static void AddDocuments2(StringBuilder html, List<AirfieldPlate> plates, string heading, PlateFileManager plateFileManager, DeviceLogin deviceLogin, bool showImage, bool showGeoref, bool showDateInsteadOfPublisher)
		{
			if (heading != null && heading.Length != 0)
				html.AppendLine(@"<div class=""sectiontitle"">" + HtmlOutput.HtmlEncode(heading) + @"</div>");
			html.AppendLine(@"<div class=""verticalbuttonstrip"">");
			foreach (AirfieldPlate plate in plates)
				AddPlateItem2(html, plate, plateFileManager, deviceLogin, showImage, showGeoref, showDateInsteadOfPublisher, null, null);
			html.AppendLine("</div>");
		}

		/// <summary>
		/// Builds one list entry. Its class reflects the cache state, its two text lines pass
		/// through several overrides, and it links to the plate with an optional extra
		/// georeferenced link.
		/// </summary>
		public static void AddPlateItem2(StringBuilder html, AirfieldPlate plate, PlateFileManager plateFileManager, DeviceLogin deviceLogin, bool showImage, bool showGeorefIfAvailable, bool showDateInsteadOfPublisher, string overrideText1, string overrideText2)
		{
			CachedPlateFile cachedFile;
			bool showGeoref = false;
			plateFileManager.GetPlateCacheStatus(plate, out cachedFile);
			bool isPelroZoPlate = object.ReferenceEquals(plate, AirfieldsListHtmlOutput.SkyDemonPlate);
			// For the shared plate, the manager's cache answer is replaced by a locally built
			// CachedPlateFile, so it is always styled as a cached entry rather than an uncached
			// one.
			if (isPelroZoPlate)
				cachedFile = new CachedPlateFile(plate, true, string.Empty, plate.EffectiveDate, new List<GeoReferencingInformation>());
			// The georef link needs both the caller's permission and georeferenced pages on either
			// the plate or its cached file.
			if (plate.HasGeoReferencedPages || (cachedFile != null && cachedFile.HasGeoReferencedPages))
				showGeoref = showGeorefIfAvailable;

			string text1, text2;
			// Precedence for the two lines is as follows. GetPlateText sets them first, the parsed
			// cleaned name replaces the title, and the formatted effective date replaces the
			// subtitle when asked. Explicit override texts are applied last and win over
			// everything.
			PlateFilteringOptions.GetPlateText(plate, deviceLogin, out text1, out text2);
			// A null Tag keeps the title from GetPlateText.
			AirfieldDocumentName documentName = (AirfieldDocumentName)plate.Tag;
			if (documentName != null)
				text1 = documentName.CleanedName;
			if (showDateInsteadOfPublisher)
				text2 = FormattingOptions.Default.FormatDate(plate.EffectiveDate, false);
			if (overrideText1 != null)
				text1 = overrideText1;
			if (overrideText2 != null)
				text2 = overrideText2;

			// Invariant culture keeps the ID text inside the ios: URLs independent of the device
			// locale.
			string plateId = plate.ID.ToString(CultureInfo.InvariantCulture);
			// The second argument is false for the main link and true for the georef link written
			// below.
			string launchUrl = "ios:launchPlate2(" + plateId + ",false)";
			if (isPelroZoPlate)
				launchUrl = "ios:pelroZoPlate()";
			// The shared plate lacks the allowdelete class, so the delete script never attaches
			// its swipe or long-press handlers to it.
			string allowDeleteClass = isPelroZoPlate ? string.Empty : " allowdelete";

			// Current cached, outdated cached and uncached plates get different classes, which
			// PlatesCss2 maps to different left-border colours. Uncached entries keep the default
			// border from div.plateentry.
			if (cachedFile != null && cachedFile.Current)
				html.Append(@"<div class=""splitbutton plateentry platecurrentcached" + allowDeleteClass + @"""");
			else if (cachedFile != null && !cachedFile.Current)
				html.Append(@"<div class=""splitbutton plateentry plateoldcached" + allowDeleteClass + @"""");
			else
				html.Append(@"<div class=""splitbutton plateentry""");
			// Every entry carries its delete URL, but the script reads it only from allowdelete
			// entries when revealing the Delete link, copying it into that link's href.
			html.Append(@" data-deleteurl=""ios:deletePlate(" + plateId + @")""");
			html.Append(">");
			html.Append(@"<a class=""button"" href=""" + launchUrl + @""">");
			html.Append(@"<div class=""textcontainer""><div class=""buttontitle"">" + HtmlOutput.HtmlEncode(text1) + @"</div><div class=""buttonsubtitle"">" + HtmlOutput.HtmlEncode(text2) + @"</div></div>");
			html.Append(@"</a>");
			if (showGeoref)
			{
				html.Append(@"<a class=""button georefbutton"" title=""Open Georeferenced"" href=""ios:launchPlate2(" + plateId + @",true)"">");
				html.Append(@"<i class=""georefbuttonContent""></i>");
				html.Append(@"</a>");
			}
			html.AppendLine("</div>");
		}

		/// <summary>
		/// Moves every plate whose type is in types into a new list and removes it from plates. The
		/// backward walk keeps indices valid but reverses the order: plates [A Star, B Approach, C
		/// Star] with types [Star] returns [C, A] and leaves [B].
		/// </summary>
		public static List<AirfieldPlate> ExtractDocuments(List<AirfieldPlate> plates, AirfieldDocumentType[] types)
		{
			List<AirfieldPlate> extractedPlates = new List<AirfieldPlate>();
			for (int i = plates.Count - 1; i >= 0; --i)
			{
				if (Array.IndexOf(types, plates[i].Type) != -1)
				{
					extractedPlates.Add(plates[i]);
					plates.RemoveAt(i);
				}
			}
			return extractedPlates;
		}

		/// <summary>
		/// A verbatim interpolated string, so doubled braces emit single CSS braces. The georef
		/// icon is embedded as an image source computed once when the class is initialised. The
		/// selectors match the classes written by AddPlateItem2: plateentry gives every entry a
		/// left border, and the two cached classes recolour it.
		/// </summary>
		public static readonly string PlatesCss2 = $@"<style>
.runwayscontainer a.button
{{
	flex-basis: 4em;
}}

div.plateentry
{{
    border-left: solid 0.33em #ddd;
}}

div.plateentry div.buttontitle
{{
    font-weight: bold;
    font-size: inherit;
}}

div.platecurrentcached
{{
    border-left-color: #87C920;
}}

div.plateoldcached
{{
    border-left-color: #F3C600;
}}

a.georefbutton
{{
	flex-shrink: 0; /* Otherwise it starts to shrink when the button text is lengthy */
    border-left: 1px solid #ccc;
    display: block;
    width: 3.25em;
	padding: 0.5em;
}}

i.georefbuttonContent
{{
	background: url({HtmlOutput.GenerateEmbeddedImageSource(PelroZoGraphicResources.GeorefButtonImage)});
	background-size: contain;
	background-position: center center;
	background-repeat: no-repeat;
	width: 100%;
	height: 100%;
	display: block;
}}
</style>";

		/// <summary>
		/// On page load, attaches handlers to every allowdelete element and creates a hidden
		/// full-page overlay holding a Delete link. Swiping left more than 20 pixels reveals the
		/// link, sized to the drag distance. Beyond 80 pixels the overshoot is damped: dragging to
		/// -120 gives overflow 40, log(3)*20 ≈ 22, so -102. Releasing at -80 or further keeps it
		/// open, otherwise it closes. A 500 ms mouse press opens it 80 pixels wide. A touch
		/// elsewhere closes it, and the overlay swallows touches so they do not click the entry
		/// beneath.
		/// </summary>
		public static string DeleteJavascript = $@"<script type='text/javascript'>
            var elementShowingDelete, potentialElement, deleteButtonContainer, deleteButton, oldElementBackground, deleteButtonWidth;
            var startX;

            function hideDelete()
            {{
                if (elementShowingDelete != null)
                {{
                    elementShowingDelete.style.transform = 'none';
                    deleteButton.style.display = 'none';
                    deleteButtonContainer.style.display = 'none';
                    elementShowingDelete.style.background = oldElementBackground;
                    elementShowingDelete = null;
                    document.removeEventListener('touchstart', documentTouchStart, true);
                }}
            }}

            function showDelete(element)
            {{
				var test = getElementOffset(element);
				deleteButton.style.top = test[1] + 'px';
				deleteButton.style.height = element.offsetHeight + 'px';
				deleteButton.style.lineHeight = element.offsetHeight + 'px'; // This centres the text vertically

                deleteButtonContainer.style.display = 'block';
                //deleteButtonContainer.style.background = 'pink';
                oldElementBackground = element.style.background;
                document.addEventListener('touchstart', documentTouchStart, true);
                var deleteUrl = element.getAttribute('data-deleteurl');
				deleteButton.href = deleteUrl;
                //deleteButton.innerHTML = deleteUrl;
            }}

            function deleteButtonContainerTouchStart(e)
            {{
                // Ignore a touch on the Delete button itself
                if (e.target == deleteButton)
                    return;

                // Immediately un-transform the element showing the Delete button
                elementShowingDelete.style.transform = 'none';
                deleteButton.style.display = 'none';

                // Prevent the event from reaching the element underneath as we don't want the touch to trigger the button click
                e.stopPropagation();
            }}

            function deleteButtonContainerTouchEnd(e)
            {{
                // Ignore a touch on the Delete button itself
                if (e.target == deleteButton)
                    return;

                // Now that the touching is finished we can fully hide our Delete interface
				e.stopPropagation();
                //hideDelete(); // Moved this after a timer to prevent the touch causing a click on the underlying element
				setTimeout(function () {{ hideDelete(); }}, 20);
            }}

			function deleteButtonContainerMouseDown(e)
			{{
				// Ignore a touch on the Delete button itself
				if (e.target == deleteButton)
					return;

				// Immediately un-transform the element showing the Delete button
				elementShowingDelete.style.transform = 'none';
				deleteButton.style.display = 'none';

				// Prevent the event from reaching the element underneath as we don't want the touch to trigger the button click
				e.stopPropagation();

				hideDelete();
			}}

			function mousedown(e)
			{{
				potentialElement = e.currentTarget;
				setTimeout(triggerLongPress, 500);
			}}

			function mouseup(e)
			{{
				potentialElement = null;
			}}

			function triggerLongPress()
			{{
				if (potentialElement != null)
				{{
					elementShowingDelete = potentialElement;
					potentialElement = null;
					showDelete(elementShowingDelete);
					elementShowingDelete.style.background = 'white';
					deleteButtonWidth = 80;
					setDeleteButtonPosition(-deleteButtonWidth);
					elementShowingDelete.style.transform = 'none';
				}}
			}}

            function touchstart(e)
            {{
                hideDelete();
                potentialElement = e.currentTarget;
                startX = e.changedTouches[0].clientX;
            }}

            function touchmove(e)
            {{
                if (potentialElement == null && elementShowingDelete == null)
                    return;
                if (potentialElement != null && e.currentTarget != potentialElement)
                    return;
                if (elementShowingDelete != null && e.currentTarget != elementShowingDelete)
                    return;

                var deltaX = e.changedTouches[0].clientX - startX;
                deltaX = Math.min(deltaX, 0);

                // If we are still in the phase of determining whether or not to expose the delete button, that's all we care about
                if (potentialElement != null)
                {{
                    if (deltaX > -20)
                        return;
                    else
                    {{
                        elementShowingDelete = potentialElement;
                        potentialElement = null;
                        showDelete(elementShowingDelete);
						elementShowingDelete.style.background = 'white';
                        deleteButtonWidth = 80; //deleteButton.offsetWidth;
                    }}
                }}

                if (deltaX < -deleteButtonWidth)
                {{
                    var overflow = -deleteButtonWidth - deltaX;
                    overflow = Math.log((overflow / 20) + 1) * 20;
                    deltaX = -(deleteButtonWidth + overflow);
                }}
                //deltaX = Math.max(deltaX, -deleteButton.offsetWidth);

				setDeleteButtonPosition(deltaX);
			}}

			function setDeleteButtonPosition(deltaX)
			{{
				elementShowingDelete.style.transform = 'translate(' + deltaX + 'px,0px)';
				var test = getElementOffset(elementShowingDelete);
				deleteButton.style.display = 'block';
				deleteButton.style.left = (test[0] + elementShowingDelete.offsetWidth + deltaX) + 'px';
				deleteButton.style.width = (-deltaX) + 'px';
				deleteButton.style.clip = 'rect(0px,' + (-deltaX) + 'px,200px,0px)';
			}}

            function touchend(e)
            {{
                potentialElement = null;
                if (e.currentTarget != elementShowingDelete)
                    return;
                var deltaX = e.changedTouches[0].clientX - startX;
                deltaX = Math.min(deltaX, 0);
                deltaX = Math.max(deltaX, -deleteButtonWidth);
                if (deltaX <= -deleteButtonWidth)
                {{
					// Keep the button open but reset the widths
					setDeleteButtonPosition(deltaX);
                }}
                else
                    hideDelete();
            }}

            function documentTouchStart(e)
			{{
				// Touching the invisible container over the element showing the delete button is allowed, as that handler has special behaviour
				if (e.target == deleteButtonContainer || e.target == deleteButton)
					return;

				hideDelete();
            }}

            window.addEventListener('load', registerDeleteEvents, false);

	function getElementOffset(el)
	{{
		var top = 0;
		var left = 0;
		var element = el;

		// Loop through the DOM tree
		// and add it's parent's offset to get page offset
		do {{
			top += element.offsetTop || 0;
			left += element.offsetLeft || 0;
			element = element.offsetParent;
		}} while (element);

		return [left, top]; // Do not use JSON here because IE10 throws a script error
	}}

            function registerDeleteEvents(e)
            {{
                var deleteElements = document.getElementsByClassName('allowdelete');
                if (deleteElements.length != 0)
                {{
                    for (var i = 0; i < deleteElements.length; i++)
                    {{
                        deleteElements[i].addEventListener('touchstart', touchstart);
                        deleteElements[i].addEventListener('touchmove', touchmove);
                        deleteElements[i].addEventListener('touchend', touchend);
						deleteElements[i].addEventListener('mousedown', mousedown); // Mouse events added for Mac usage
						deleteElements[i].addEventListener('mouseup', mouseup); // Mouse events added for Mac usage
                    }}

                    deleteButtonContainer = document.createElement('div');
					deleteButtonContainer.style.position = 'absolute';
					deleteButtonContainer.style.overflow = 'hidden';
					deleteButtonContainer.style.left = '0px';
					deleteButtonContainer.style.top = '0px';
					deleteButtonContainer.style.right = '0px';
					deleteButtonContainer.style.bottom = '0px';
					deleteButtonContainer.style.display = 'none';
                    deleteButtonContainer.addEventListener('touchstart', deleteButtonContainerTouchStart, true);
					deleteButtonContainer.addEventListener('mousedown', deleteButtonContainerMouseDown, true); // Mouse events added for Mac usage
                    deleteButtonContainer.addEventListener('touchend', deleteButtonContainerTouchEnd, true);
                    document.body.appendChild(deleteButtonContainer);

                    deleteButton = document.createElement('a');
                    deleteButton.className = 'delete';
                    deleteButton.innerHTML = 'Delete';
                    deleteButtonContainer.appendChild(deleteButton);
                }}
            }}
        </script>
";
	}
}
