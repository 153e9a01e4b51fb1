/*
 * Lets the user choose the journey's cruising level, either by typing into a text row bound to
 * LevelText or by tapping one altitude from a list built from the flight rules, up to the
 * aircraft's service ceiling. Both paths end in SelectNewLevel, which hides the keyboard, pops
 * this screen and sets the journey level. If any leg carries a level of its own, it then offers to
 * reset all legs once the pop has been processed.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using SD = Garvelix.PelroZo;
using Math = System.Math;

namespace Garvelix.PelroZo.Planning
{
	class RouteLevelScreen : SimpleTableViewController
	{
		private Journey journey;
		private TableViewTextViewItem textView;
		private string levelText;

		public RouteLevelScreen(Journey journey)
		{
			this.journey = journey;

			Title = FlightLogPrinter.TrimColon(LanguageStrings.LabelCruisingLevel);
		}

		public string LevelText
		{
			get
			{
				return levelText;
			}
			set
			{
				levelText = value;
			}
		}

		public override void OnAppeared()
		{
			base.OnAppeared();

			this.Post(delegate
			{
				textView.Control.RequestFocus();
				textView.Control.SelectAll();

				InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
				imm.ShowSoftInput(textView.Control, ShowFlags.Implicit);
			});
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			// The text row is created once; later repopulations reuse it and keep whatever
			// LevelText holds instead of reloading it from the journey.
			if (textView == null)
			{
				levelText = journey.Level.ToPlainString();
				textView = new TableViewBoundTextViewItem(ScaledRendering.MM(10), this, "LevelText");
				textView.ReturnKeyPressed += OnReturnKeyPressed;
			}

			List<TableViewItem> items = new List<TableViewItem>();
			items.Add(textView);
			categories.Add(new TableViewCategory(null, items));

			int altMin, altIncrement;
			string commentary;

			// Start and step depend on the rules: IFR is 1000 by 1000, mixed is 1000 by 500, and
			// anything else is 1500 by 1000.
			switch (journey.FlightRules)
			{
				case JourneyFlightRules.Ifr:
					altMin = 1000;
					altIncrement = 1000;
					commentary = string.Format(LanguageStrings.HeadingVfrIfrCruiseLevels, "IFR");
					break;
				case JourneyFlightRules.Mixed:
					altMin = 1000;
					altIncrement = 500;
					commentary = string.Format(LanguageStrings.HeadingVfrIfrCruiseLevels, "VFR/IFR");
					break;
				case JourneyFlightRules.Default:
				default:
					altMin = 1500;
					altIncrement = 1000;
					commentary = string.Format(LanguageStrings.HeadingVfrIfrCruiseLevels, "VFR");
					break;
			}

			items = new List<TableViewItem>();
			// The ceiling itself is excluded: VFR with a 5000 ceiling offers 1500, 2500, 3500 and
			// 4500.
			for (int alt = altMin; alt < journey.Trip.Aircraft.ServiceCeiling; alt += altIncrement)
			{
				// Only an altitude-type level can be ticked; a flight level matches no row.
				bool selected = (journey.Level.Type == VerticalPositionType.Altitude && journey.Level.Value == alt);

				items.Add(new TableViewItem(FormattingOptions.Default.FormatVerticalDistance(alt)) { Accessory = selected ? TableCellAccessory.Checkmark : TableCellAccessory.None, Tag = alt });
				items[items.Count - 1].Clicked += OnAltitudeItemClick;
			}

			categories.Add(new TableViewCategory(commentary, items));

			return new TableViewItemSource(categories);
		}

		private void OnReturnKeyPressed(Object sender, EventArgs e)
		{
			VerticalPosition level = FlightDetailsHtmlOutput.ParseLevel(LevelText);
			// Text that does not parse is ignored, leaving the screen and keyboard open.
			if (level != VerticalPosition.Invalid)
			{
				SelectNewLevel(level);
			}
		}

		private void HideKeyboard()
		{
			InputMethodManager imm = (InputMethodManager)this.Context.GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(this.WindowToken, 0);
		}

		private void OnAltitudeItemClick(Object sender, EventArgs e)
		{
			int alt = (int)((TableViewItem)sender).Tag;
			SelectNewLevel(VerticalPosition.Altitude(alt));
		}

		private void SelectNewLevel(VerticalPosition level)
		{
			HideKeyboard();
			UserInterfaceHelpers.PopFromStack();

			journey.SetLevel(level);

			// RouteLevelTableItem stores SeaLevel on a leg when the typed level equals the
			// journey's, so any other value marks a leg set to a different level.
			bool anyNonSeaLevel = false;
			foreach (RhumbLineLeg leg in journey.Legs)
			{
				if (leg.Level != VerticalPosition.SeaLevel)
				{
					anyNonSeaLevel = true;
				}
			}

			if (anyNonSeaLevel)
			{
				// Posted to the current synchronization context so the question is shown only
				// after the pop and the level change have been handled.
				System.Threading.SynchronizationContext.Current.Post(delegate(object a)
				{
					OfferToResetLegLevels();
				}, null);
			}
		}

		private void OfferToResetLegLevels()
		{
			UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeResetLegLevels, delegate
			{
				// The bulk-change calls wrap the loop so every leg in AllLegs is reset to SeaLevel
				// as one batch.
				journey.BeginBulkChanges();
				foreach (RhumbLineLeg leg in journey.AllLegs)
				{
					leg.Level = VerticalPosition.SeaLevel;
				}
				journey.EndBulkChanges();
			});
		}
	}
}
