/*
 * Lets the user edit a manual wind override for one leg of a journey, or for every leg at once
 * when no leg is given, as a text field row in the enroute wind screen. The constructor labels the
 * row and fills its editable text from the current overrides. Committing the edit parses the text
 * and converts its speed back from display units. It then writes the result to the leg or legs and
 * posts a repopulate of the parent screen to the main looper.
 */
using System.Collections.Generic;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class ManualWindItem : TableViewTextFieldItem
	{
		public ManualWindItem (EnrouteWindConditionsScreen parent, Journey journey, RhumbLineLeg leg)
		: base (string.Empty)
		{
			this.parent = parent;
			this.journey = journey;
			this.leg = leg;

			Style = TableCellLayout.Value1;
			ClearsOnFocus = true;

			Text = (leg == null
				? LanguageStrings.HeadingAllLegs
				: parent.WaypointManager.GetPositionName (leg.Start) + " - " + parent.WaypointManager.GetPositionName (leg.Finish));

			SetText();
		}
		EnrouteWindConditionsScreen parent;
		Journey journey;
		RhumbLineLeg leg;

		/// <summary>
		/// With one leg, shows that leg's override. With no leg, shows Auto when no leg has an
		/// override, the shared value when all legs hold the same one, or empty text when they
		/// differ. For example, overrides Invalid and 220/25 clear both allAuto and allSame, so the
		/// text is empty. A journey with no legs leaves allAuto true, so it shows Auto.
		/// </summary>
		void SetText()
		{
			if (leg != null)
			{
				EditingText = FormatWindValue (leg.OverrideWind);
				return;
			}

			bool allAuto = true;
			bool allSame = true;
			Velocity v = Velocity.Invalid;

			List<RhumbLineLeg> legs = new List<RhumbLineLeg> (journey.AllLegs);
			for (int i = 0; i < legs.Count; i++)
			{
				RhumbLineLeg thisLeg = legs[i];

				if (thisLeg.OverrideWind != Velocity.Invalid)
					allAuto = false;

				if (i == 0)
					v = thisLeg.OverrideWind;
				
				else if (v != thisLeg.OverrideWind)
					allSame = false;
			}

			if (allAuto)
				EditingText = LanguageStrings.OptionAuto;

			else if (allSame)
				EditingText = FormatWindValue (v);

			else
				EditingText = string.Empty;
		}

		protected override void OnEditingCommitted()
		{
			base.OnEditingCommitted();

			// Text that Velocity.Parse rejects falls back to Invalid, which FormatWindValue later
			// shows as Auto, so the override is cleared.
			Velocity v;
			try
			{
				v = Velocity.Parse (EditingText);
				v.Speed = FormattingOptions.Default.ConvertSpeedBack (v.Speed);
			}
			catch
			{
				v = Velocity.Invalid;
			}

			if (leg != null)
				leg.OverrideWind = v;

			else
				foreach (RhumbLineLeg thisLeg in journey.AllLegs)
					thisLeg.OverrideWind = v;

			// The repopulate is posted to the main looper rather than called here, so the table is
			// rebuilt after this commit handler has returned.
			new Handler (parent.Context.MainLooper).Post (delegate { parent.Populate(); });
		}

		static string FormatWindValue (Velocity wind)
		{
			if (wind == Velocity.Invalid)
				return LanguageStrings.OptionAuto;

			// Speed is turned into display units before formatting, the reverse of the
			// ConvertSpeedBack step in OnEditingCommitted.
			wind.Speed = FormattingOptions.Default.ConvertSpeed (wind.Speed);
			return wind.ToString();
		}
	}
}
