/*
 * A text field that edits one level, either a leg's or a VerticalPosition property that reflection
 * finds by name on another object. On appearance and after each commit the text is rebuilt from
 * the stored value, so input that does not parse is replaced by the previous level. Typed text may
 * be a flight level, a value in metres or a plain number in the display unit.
 */
using System;
using System.Reflection;
using Android.Text;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using TableCell = Garvelix.PelroZo.UI.TableCell;

namespace Garvelix.PelroZo.Planning
{
	class RouteLevelTableItem : TableViewTextFieldItem
	{
		private RhumbLineLeg leg;
		private Object classInstance;
		private string propertyName;

		private RouteLevelTableItem(string header)
			: base(header)
		{
			Style = TableCellLayout.Value1;
			ClearsOnFocus = true;
		}

		public RouteLevelTableItem(RhumbLineLeg leg)
			: this(SettingsScreen.TrimColon(LanguageStrings.LabelLevel))
		{
			this.leg = leg;
		}

		public RouteLevelTableItem(string header, Object classInstance, string propertyName)
			: this(header)
		{
			this.classInstance = classInstance;
			this.propertyName = propertyName;
		}

		/// <summary>
		/// The property is looked up on every get and set; it must be a public instance property
		/// whose value casts to VerticalPosition.
		/// </summary>
		protected VerticalPosition BoundValue
		{
			get
			{
				return (VerticalPosition)classInstance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance).GetValue(classInstance, null);
			}
			set
			{
				classInstance.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance).SetValue(classInstance, value, null);
			}
		}

		private void SetEditingText()
		{
			if (classInstance != null)
			{
				EditingText = FormatVerticalPosition(BoundValue);
			}
			else if (leg != null)
			{
				EditingText = FormatVerticalPosition(leg.EffectiveLevel);
			}
		}

		private string FormatVerticalPosition(VerticalPosition level)
		{
			if (level.Type == VerticalPositionType.FlightLevel)
			{
				return level.ToString();
			}
			else if (level.Type == VerticalPositionType.Altitude)
			{
				return FormattingOptions.Default.FormatVerticalDistance(level.Value);
			}
			else if (level == VerticalPosition.Invalid)
			{
				return string.Empty;
			}
			else
			{
				throw new NotSupportedException(level.ToString());
			}
		}

		private VerticalPosition ParseVerticalPosition(string input)
		{
			int level;

			// "FL" followed by 1 to 999 is a flight level; anything else after "FL" is invalid
			// rather than tried as a plain number.
			if (input.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase))
			{
				if (Int32.TryParse(input.Substring(2), out level) && level > 0 && level <= 999)
				{
					return new VerticalPosition(VerticalPositionType.FlightLevel, level);
				}

				return VerticalPosition.Invalid;
			}

			if (input.EndsWith("m", StringComparison.InvariantCultureIgnoreCase))
			{
				input = input.Substring(0, input.Length - 1);

				if (Int32.TryParse(input, out level))
				{
					// Metres are converted to feet: "1000m" gives round(1000 / 0.3048) = 3281.
					level = (int)Math.Round(level / 0.3048);
					return VerticalPosition.Altitude(level);
				}
			}

			if (Int32.TryParse(input, out level))
			{
				// Bare multiples of 5 below 200 are flight levels, so "85" is FL85, while "83" and
				// "2500" fall through to altitudes in the display unit, converted back and
				// rounded.
				if (level > 0 && level < 200 && level % 5 == 0)
				{
					return new VerticalPosition(VerticalPositionType.FlightLevel, level);
				}

				if (level > 0 && level < 100000)
				{
					return VerticalPosition.Altitude((int)Math.Round(FormattingOptions.Default.ConvertVerticalDistanceBack(level)));
				}
			}

			return VerticalPosition.Invalid;
		}

		private void CommitValue(VerticalPosition vp)
		{
			if (classInstance != null)
			{
				BoundValue = vp;
			}
			else if (leg != null && vp != leg.EffectiveLevel)
			{
				// When this is the journey's only leg, the journey level moves with it.
				if (leg.Journey.Legs.Count == 1 && leg.Journey.Legs[0] == leg)
				{
					leg.SetNewLevel(vp);
					leg.Journey.Level = vp;
				}
				else
				{
					// On a multi-leg journey, typing the journey's own level stores SeaLevel on
					// the leg instead.
					if (vp == leg.Journey.Level)
					{
						vp = VerticalPosition.SeaLevel;
					}
					leg.SetNewLevel(vp);
				}
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ChangedLegLevelByTyping);
			}
		}

		protected override void OnEditingCommitted()
		{
			base.OnEditingCommitted();

			VerticalPosition vp = ParseVerticalPosition(EditingText);

			if (vp != VerticalPosition.Invalid)
			{
				CommitValue(vp);
			}

			// Runs even after a failed parse, restoring the text to the stored value in its
			// standard format.
			SetEditingText();
		}

		protected internal override void OnWillAppear()
		{
			SetEditingText();
			base.OnWillAppear();

			InputType = InputTypes.TextFlagCapCharacters | InputTypes.TextFlagNoSuggestions;
		}

		protected override void OnDidDisappear(TableCell oldCell)
		{
			base.OnDidDisappear(oldCell);
		}
	}
}
