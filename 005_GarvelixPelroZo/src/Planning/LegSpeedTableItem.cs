/*
 * Lets the user step through the aircraft's cruise profiles for one leg, with the stepper value
 * used as an index into a copy of the profile list taken at construction. When a value is pushed,
 * a single-leg journey gets the chosen profile on the journey itself. On a longer journey, the
 * leg's override is cleared when the choice matches the journey profile, and set otherwise.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
  internal class LegSpeedTableItem : TableViewStepperItem
  {
    private RhumbLineLeg leg;
    private List<CruiseProfile> profiles;

    public LegSpeedTableItem(RhumbLineLeg leg)
      : base(SettingsScreen.TrimColon(LanguageStrings.LabelPwrSpeed), 0, 0, 0, 1)
    {
      if (leg == null)
        throw new ArgumentNullException("leg");
      if (leg.Journey == null)
        throw new ArgumentNullException("leg.Journey");
      if (leg.Journey.Trip == null)
        throw new ArgumentNullException("leg.Journey.Trip");
      if (leg.Journey.Trip.Aircraft == null)
        throw new ArgumentNullException("leg.Journey.Trip.Aircraft");

      this.leg = leg;
      this.profiles = new List<CruiseProfile>(leg.Journey.Trip.Aircraft.GetCruiseProfiles());
        this.Style = TableCellLayout.Value1;
    }

    protected internal override void OnWillAppear()
    {
      base.OnWillAppear();

      this.Control.MaximumValue = this.profiles.Count - 1;
      // Shows the leg's effective profile; IndexOf gives -1 if that profile is not in the list.
      this.Control.Value = this.profiles.IndexOf(leg.EffectiveCruiseProfile);
      UpdateDetailLabel();
    }

    protected override void PushValueFromEditorWrapper(double value)
    {
      CruiseProfile profile = this.profiles[(int)value];

      // Special case: if there's only one leg, set the journey profile rather than the leg profile.
      // But, if we did already, then we set this back to "as-filed".
      if (leg.Journey.Legs.Count == 1 && ReferenceEquals(leg.Journey.Legs[0], leg))
      {
        this.leg.CruiseProfile = null;
        this.leg.Journey.CruiseProfile = profile;
      }
      else if(ReferenceEquals(profile, leg.Journey.CruiseProfile))
      {
        // For example, with profiles A, B and C and journey profile B, choosing index 1 clears the
        // leg override so the leg follows the journey.
        this.leg.CruiseProfile = null;
      }
      else
      {
        this.leg.CruiseProfile = profile;
      }
    }

    protected override string FormatEditorValue(double editorValue)
    {
      return this.profiles[(int)editorValue].ToString();
    }
  }
}
