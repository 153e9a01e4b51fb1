/*
 * Builds HTML pages for checklists: one checklist shown as an interactive viewer or as an editor,
 * and a list of an aircraft's checklists grouped by flight phase. Both entry points write markup
 * into a StringBuilder and wrap it in an HtmlParts along with a script and stylesheet names.
 * Interactive actions are links or script navigations to "ios:" URLs that carry comma-separated
 * index paths for the hosting view to handle. The phase helpers filter a bundle by flight phase in
 * a fixed order, and the list page uses them to form its button groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo.Checklists;
using System.Globalization;

namespace Garvelix.PelroZo.Briefing
{
	internal static class ChecklistHtmlOutput
	{
		/// <summary>
		/// The checklist name and all editing links are emitted only in Editor mode. The
		/// checklist's own position is not known here, so the caller passes moveUpAvailable and
		/// moveDownAvailable to say whether those links appear.
		/// </summary>
		public static HtmlParts GenerateChecklistHtmlOutput(Checklist checklist, ChecklistDisplayMode displayMode, bool moveUpAvailable, bool moveDownAvailable)
		{
			var html = new StringBuilder();

			if (displayMode == ChecklistDisplayMode.Editor)
			{
				html.AppendLine("<div class=\"checklistname\">" + HtmlOutput.HtmlEncode(checklist.Name) + "</div>");
				html.Append("<div class=\"insertitem inlinebuttons\">");
				html.Append("<a class=\"inlinebutton\" href=\"ios:editProperties()\">Edit Properties</a>");
				html.Append("<a class=\"inlinebutton\" href=\"ios:copyToAircraft()\">Copy to Aircraft</a>");
				if (moveUpAvailable)
					html.Append("<a class=\"inlinebutton\" href=\"ios:moveChecklistUp()\">&#11014;</a>");
				if (moveDownAvailable)
					html.Append("<a class=\"inlinebutton\" href=\"ios:moveChecklistDown()\">&#11015;</a>");
				html.AppendLine("</div>");
			}

			// sectionIndex is used three ways: as the header's data-path, in the section's element
			// id "section<n>", and as the argument of each section callback. These must agree,
			// because the script finds a section by joining "section" with the header's data-path.
			int sectionIndex = 0;
			foreach (var section in checklist.Sections)
			{
				// The class depends only on the checklist's phase, so either every section header
				// of an Emergency checklist gets "emergency" or none does.
				string phaseCssClass = (checklist.FlightPhase == ChecklistFlightPhase.Emergency) ? "emergency" : string.Empty;
				html.AppendLine("<div class=\"sectionheader " + phaseCssClass + "\" data-path=\"" + sectionIndex.ToString(CultureInfo.InvariantCulture) + "\">");
				html.AppendLine("<div>" + HtmlOutput.HtmlEncode(section.Name) + "</div>");
				if (displayMode == ChecklistDisplayMode.Editor)
				{
					html.Append("<div class=\"inlinebuttons\">");
					// The first section has no move-up link and the last has no move-down link.
					// With a SectionCount of 3, index 0 shows only down and index 2 shows only up.
					if (sectionIndex > 0)
						html.Append("<a class=\"inlinebutton\" href=\"ios:moveSectionUp(" + sectionIndex.ToString(CultureInfo.InvariantCulture) + ")\">&#11014;</a>");
					if (sectionIndex < checklist.SectionCount - 1)
						html.Append("<a class=\"inlinebutton\" href=\"ios:moveSectionDown(" + sectionIndex.ToString(CultureInfo.InvariantCulture) + ")\">&#11015;</a>");
					html.Append("<a class=\"inlinebutton\" href=\"ios:editSection(" + sectionIndex.ToString(CultureInfo.InvariantCulture) + ")\">Edit</a>");
					html.Append("<a class=\"inlinebutton\" href=\"ios:deleteSection(" + sectionIndex.ToString(CultureInfo.InvariantCulture) + ")\">&#128465;</a>");
					html.AppendLine("</div>");
				}
				html.AppendLine("</div>");
				// AutoReset is written with bool.ToString, which gives "True" or "False". The
				// script compares data-autoreset against the exact string "True", so the
				// capitalisation must stay.
				html.AppendLine("<div class=\"section \" id=\"section" + sectionIndex.ToString(CultureInfo.InvariantCulture) + "\" data-autoreset=\"" + section.AutoReset.ToString() + "\">");

				if (!string.IsNullOrEmpty(section.HeaderText))
				{
					html.AppendLine("<div class=\"headertext\">" + HtmlOutput.HtmlEncode(section.HeaderText) + "</div>");
				}

				// itemIndex counts every entry in section.Items, including ones that are not
				// ChecklistCheckItem and render nothing. A path's second number is therefore the
				// position in Items, not the visible row number.
				int itemIndex = 0;
				foreach (var item in section.Items)
				{
					var checkItem = item as ChecklistCheckItem;
					if (checkItem != null)
					{
						// For example, the third item of the second section gets the path "1,2".
						// The script sends it on as ios:itemChecked(1,2).
						var path = sectionIndex.ToString(CultureInfo.InvariantCulture) + "," + itemIndex.ToString(CultureInfo.InvariantCulture);
						html.AppendLine("<div class=\"checkitem " + (checkItem.Checked ? "checked" : string.Empty) + "\" data-path=\"" + path + "\">");
						html.AppendLine("<div class=\"challenge\">" + HtmlOutput.HtmlEncode(checkItem.Challenge) + "</div>");
						html.AppendLine("<div class=\"separator\"></div>");
						html.AppendLine("<div class=\"response\">" + HtmlOutput.HtmlEncode(checkItem.Response) + "</div>");
						if (displayMode == ChecklistDisplayMode.Editor)
						{
							html.Append("<div class=\"inlinebuttons\">");
							if (itemIndex > 0)
								html.Append("<a class=\"inlinebutton\" href=\"ios:moveItemUp(" + path + ")\">&#11014;</a>");
							// The last-item test uses section.Count rather than the number of
							// rendered check items.
							if (itemIndex < section.Count - 1)
								html.Append("<a class=\"inlinebutton\" href=\"ios:moveItemDown(" + path + ")\">&#11015;</a>");
							html.Append("<a class=\"inlinebutton\" href=\"ios:editItem(" + path + ")\">Edit</a>");
							html.Append("<a class=\"inlinebutton\" href=\"ios:deleteItem(" + path + ")\">&#128465;</a>");
							html.AppendLine("</div>");
						}
						html.AppendLine("</div>");
					}
					itemIndex++;
				}

				if (displayMode == ChecklistDisplayMode.Editor)
				{
					// After the loop itemIndex equals the number of items, so Add Item targets the
					// end of the section. A section of four items gives insertItem(0,4).
					html.AppendLine("<div class=\"insertitem inlinebuttons\"><a class=\"inlinebutton\" href=\"ios:insertItem(" + sectionIndex.ToString(CultureInfo.InvariantCulture) + "," + itemIndex.ToString(CultureInfo.InvariantCulture) + ")\">Add Item</a></div>");
				}
				if (!string.IsNullOrEmpty(section.FooterText))
				{
					html.AppendLine("<div class=\"footertext\">" + HtmlOutput.HtmlEncode(section.FooterText) + "</div>");
				}
				html.AppendLine("</div>");

				sectionIndex++;
			}

			if (displayMode == ChecklistDisplayMode.Editor)
			{
				html.AppendLine("<div class=\"insertitem inlinebuttons\"><a class=\"inlinebutton\" href=\"ios:addSection()\">Add Section</a></div>");
			}

			// In the viewer, Reset All appears only when there is more than one section; a single
			// section is reset by clicking its header.
			if (displayMode == ChecklistDisplayMode.Viewer && checklist.SectionCount > 1)
			{
				html.AppendLine("<div class=\"insertitem inlinebuttons\"><a class=\"inlinebutton\" href=\"ios:resetAll()\">Reset All</a></div>");
			}

			bool editorMode = (displayMode == ChecklistDisplayMode.Editor);
			// bool.ToString gives "True" or "False". Lowercasing it produces a valid JavaScript
			// literal for the script's editorMode variable.
			string script = checklistScript.Replace("{editorMode}", editorMode.ToString().ToLowerInvariant());
			return new HtmlParts("SkyDemon Checklist", script, html.ToString()) { EmbeddedStylesheets = new string[] {"general.css", "checklists.css"}, NoBorder = (displayMode == ChecklistDisplayMode.Viewer) };
		}

		/// <summary>
		/// In viewer mode the script hooks clicks on check items and section headers, and after 300
		/// ms marks the first unchecked item as current. An item click toggles "checked", records
		/// the item as last checked and notifies the host. If the section auto-resets and is now
		/// fully checked, it is cleared and no item is marked current. Otherwise setCurrent marks
		/// the first unchecked item after the last checked one, skips collapsed sections, and
		/// scrolls that item to the centre of the view. A header click unchecks its section's items
		/// and notifies the host.
		/// </summary>
		private static string checklistScript = @"<script>
	window.addEventListener('load', setupInitial);

	var lastCheckedItem = null;
	var editorMode = {editorMode};

    function setupInitial() {
		if (!editorMode)
		{
			// Hook up the click events of all check items
			var checkitems = document.getElementsByClassName(""checkitem"");
			for (let i = 0; i < checkitems.length; i++) {
				checkitems[i].addEventListener('click', checkitemClick);
			}

			// Hook up the click events of all section headers
			var sectionHeaders = document.getElementsByClassName(""sectionheader"");
			for (let i = 0; i < sectionHeaders.length; i++) {
				sectionHeaders[i].addEventListener('click', sectionHeaderClick);
			}
		}

		if (!editorMode)
		{
			// This delay is necessary so that the owning window is fully laid out before we try to animate
			setTimeout(setCurrent, 300);
		}
	}

	function sectionHeaderClick(e) {
		var sectionHeader = e.currentTarget;
		var path = sectionHeader.dataset.path;
		var section = document.getElementById(""section"" + path);
		resetSection(section);
		window.location.href = 'ios:sectionHeaderClicked(' + path + ')';

		/*var indicator = sectionHeader.children[1];
		if (section.classList.contains(""collapsed"")) {
			section.classList.remove(""collapsed"");
			indicator.innerText = ""-"";
		}
		else {
			section.classList.add(""collapsed"");
			indicator.innerText = ""+"";
		}*/
	}

	function checkitemClick(e) {
		var checkitem = e.currentTarget;
		var path = checkitem.dataset.path;

		if (editorMode)
			return;

		if (checkitem.classList.contains(""checked"")) {
			// Uncheck the item
			checkitem.classList.remove(""checked"");
			lastCheckedItem = null;
			window.location.href = 'ios:itemUnchecked(' + path + ')';
		}
		else {
			// Check the item
			checkitem.classList.add(""checked"");
			lastCheckedItem = checkitem;
			window.location.href = 'ios:itemChecked(' + path + ')';
			var section = checkitem.parentElement;
			if (section.dataset.autoreset == ""True"" && isSectionCompleted(section)) {
				resetSection(section);
				clearCurrent();
				return; // Purposefully not setting the next item
			}
		}
		setCurrent();
	}

	function isSectionCompleted(section) {
		var checkitems = section.getElementsByClassName(""checkitem"");
		for (let i = 0; i < checkitems.length; i++) {
			if (!checkitems[i].classList.contains(""checked""))
				return false;
		}
		return true;
	}

	function resetSection(section) {
		var checkitems = section.getElementsByClassName(""checkitem"");
		for (let i = 0; i < checkitems.length; i++) {
			checkitems[i].classList.remove(""checked"");
		}
	}

	function clearCurrent() {
		var checkitems = document.getElementsByClassName(""checkitem"");
		for (let i = 0; i < checkitems.length; i++) {
			checkitems[i].classList.remove(""current"");
		}
	}

	function setCurrent()
	{
		clearCurrent();

		var checkitems = document.getElementsByClassName(""checkitem"");
		var afterLastCheckedItem = false;
		var currentItem = null;
		for (let i = 0; i < checkitems.length; i++)
		{
			var section = checkitems[i].parentElement;
			if (section.classList.contains(""collapsed""))
				continue;
			if (lastCheckedItem == null) {
				if (!checkitems[i].classList.contains(""checked"") && !afterLastCheckedItem) {
					checkitems[i].classList.add(""current"");
					currentItem = checkitems[i]; // 2025-03-21 This behaves badly on Android when the screen is initially loading
					afterLastCheckedItem = true;
				}
			}
			else {
				if (checkitems[i] == lastCheckedItem)
					afterLastCheckedItem = true;
				else if (afterLastCheckedItem && !checkitems[i].classList.contains(""checked"")) {
					checkitems[i].classList.add(""current"");
					currentItem = checkitems[i];
					afterLastCheckedItem = false;
				}
			}
		}

		if (currentItem) {
            currentItem.scrollIntoView({
                behavior: 'smooth',
                block: 'center',
                inline: 'center'
            });
		}
	}
</script>";

		public static HtmlParts GenerateListHtmlOutput(Aircraft aircraft)
		{
			var html = new StringBuilder();
			html.AppendLine("<div class=\"sections\">");

			// A null or empty checklist collection returns a placeholder page instead of an empty
			// list.
			if (aircraft.Checklists != null && aircraft.Checklists.Count > 0)
			{
				AppendChecklists(html, aircraft.Checklists, "aircraft", aircraft.Name);
			}
			else
			{
				return HtmlParts.GenerateEmpty("There are no checklists associated with " + aircraft.Name + ". To create a checklist, use the aircraft editor.");
			}

			html.AppendLine("</div>");
			var parts = new HtmlParts("SkyDemon Checklists", string.Empty, html.ToString()) { EmbeddedStylesheets = new string[] {"general.css", "buttons.css", "checklists.css"} };
			return parts;
		}

		private static void AppendChecklists(StringBuilder html, ChecklistBundle bundle, string checklistPath, string heading)
		{
			html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(heading) + "</div>");
			foreach (var group in GetChecklistGroups(bundle))
			{
				// group[0] always exists because GetChecklistGroups yields only non-empty arrays.
				// Every checklist in a group shares one phase, so the first checklist decides the
				// emergency styling.
				html.AppendLine("<div class=\"verticalbuttonstrip " + ((group[0].FlightPhase == ChecklistFlightPhase.Emergency) ? "emergencybuttongroup" : string.Empty) + "\">");
				foreach (var checklist in group)
				{
					// IndexOf gives the checklist's position in the bundle, not its place in the
					// phase-sorted display. A checklist fifth in the bundle yields "aircraft,4"
					// wherever it is drawn.
					var path = checklistPath + "," + bundle.IndexOf(checklist).ToString(CultureInfo.InvariantCulture);
					html.Append("<a class=\"button\" href='ios:selectChecklist(" + path + ")'>");
					html.Append("<div class=\"imagecontainer\"><img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(PelroZoGraphicResources.ChecklistImage) + "\" /></div>");
					html.Append("<div class=\"textcontainer\">");
					html.Append("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(checklist.Name) + "</div>");
					html.Append("</div>");
					html.Append("<div class=\"rightarrow\">&rsaquo;</div>");
					html.AppendLine("</a>");
				}
				html.AppendLine("</div>");
			}
		}

		/// <summary>
		/// Yields checklists in phase order Preflight, Takeoff, Enroute, Landing, Emergency, keeping
		/// bundle order within a phase.
		/// </summary>
		public static IEnumerable<Checklist> GetAllSortedChecklists(ChecklistBundle bundle)
		{
			// The bundle is scanned once for each of the five phases. A checklist whose phase is
			// not in this array is never yielded.
			foreach (ChecklistFlightPhase phase in new ChecklistFlightPhase[] { ChecklistFlightPhase.Preflight, ChecklistFlightPhase.Takeoff, ChecklistFlightPhase.Enroute, ChecklistFlightPhase.Landing, ChecklistFlightPhase.Emergency })
			{
				var list = GetChecklistsInPhase(bundle, phase);
				if (list != null)
				{
					foreach (var item in list)
					{
						yield return item;
					}
				}
			}
		}

		/// <summary>
		/// Yields one array for each phase that has checklists and skips empty phases, so the
		/// groups keep this phase order.
		/// </summary>
		public static IEnumerable<Checklist[]> GetChecklistGroups(ChecklistBundle bundle)
		{
			foreach (ChecklistFlightPhase phase in new ChecklistFlightPhase[] { ChecklistFlightPhase.Preflight, ChecklistFlightPhase.Takeoff, ChecklistFlightPhase.Enroute, ChecklistFlightPhase.Landing, ChecklistFlightPhase.Emergency })
			{
				var list = GetChecklistsInPhase(bundle, phase);
				if (list != null)
				{
					yield return list;
				}
			}
		}

		public static Checklist[] GetChecklistsInPhase(ChecklistBundle bundle, ChecklistFlightPhase phase)
		{
			var list = new List<Checklist>();
			foreach (var checklist in bundle)
			{
				if (checklist.FlightPhase == phase)
				{
					list.Add(checklist);
				}
			}
			// No match returns null rather than an empty array, so both callers above check for
			// null before using the result.
			if (list.Count == 0)
				return null;
			return list.ToArray();
		}
	}
}
