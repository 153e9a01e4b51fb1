/*
 * Shows a scrollable list of instrument and approach-tool settings and writes them back to two
 * option objects when Save is activated. The constructor keeps the InstrumentOptions and
 * ExtendedCentrelineOptions it is given and adds the list and the Save button. OnLoad later builds
 * the check boxes, radio group and numeric controls from the current option values.
 * OnOkButtonActivate reads those controls back, so it relies on OnLoad having run first. The
 * glideslope is held in its numeric control in tenths of a degree and converted on load, display
 * and save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using HeaderItem = Garvelix.PelroZo.Briefing.WeatherBriefing.HeaderItem;

namespace Garvelix.PelroZo.UI
{
	internal class InstrumentOptionsWindow : ScaledUIControl
	{
		/// <summary>
		/// Saving writes straight into the instances passed to the constructor, and nothing is
		/// written until Save is activated.
		/// </summary>
		private InstrumentOptions instrumentOptions;
		private ExtendedCentrelineOptions extendedCentrelineOptions;

		/// <summary>
		/// Hosts every setting control; it is docked here and filled with items in OnLoad.
		/// </summary>
		private SimpleList list;
		private SkdButtonBase saveButton;
		/// <summary>
		/// These controls are created in OnLoad and read back by OnOkButtonActivate, so they must
		/// exist before Save can run.
		/// </summary>
		private SimpleCheckBox chkShowGroundspeed;
		private SimpleCheckBox chkShowDistance;
		private SimpleCheckBox chkShowTime;
		private SimpleCheckBox chkShowAltitude;
		private SimpleCheckBox chkShowTrack;
		private SimpleCheckBox chkShowWind;
		private SimpleCheckBox chkShowVirtualRadar;
		private SimpleCheckBox chkShowDirectionIndicator;
		private SimpleCheckBox chkIlsVerticalGuidance;
		private SimpleRadioButtonGroup rdoTrackConversion;
		private SimpleCheckBox chkEnableExtendedCentrelines;
		private SimpleNumericUpDown nudGlideslopeAngle;
		private SimpleNumericUpDown nudApproachToolsDistance;
		private System.ComponentModel.IContainer components;

		public InstrumentOptionsWindow(InstrumentOptions instrumentOptions, ExtendedCentrelineOptions extendedCentrelineOptions)
		{
			this.instrumentOptions = instrumentOptions;
			this.extendedCentrelineOptions = extendedCentrelineOptions;

			InitializeComponent();

			list = new SimpleList();
			list.Dock = DockStyle.Fill;
			Controls.Add(list);

			// Save is the only button this window adds, and its Activate event drives the whole
			// save path.
			saveButton = Primitives.SkdColorButton.CreateGreen("Save");
			saveButton.Activate += OnOkButtonActivate;
			Buttons.AddRange(new SkdButtonBase[] { saveButton });
		}

		private void OnOkButtonActivate(object sender, EventArgs e)
		{
			// The warning appears only when vertical guidance goes from off to on; if it was
			// already on, or stays off, saving goes ahead without asking.
			if (!instrumentOptions.EnableVerticalIls && chkIlsVerticalGuidance.IsChecked)
			{
				// No (Button2) is the default, so anything other than an explicit Yes abandons the
				// save and leaves both option objects and the window untouched.
				if (MessageBox.Show("Pseudo-ILS Vertical Guidance is for training only and since your GPS altitude will not necessarily align with your actual altitude, any reported altitude or deviation should not be relied upon.\r\n\r\nDo you agree?", ApplicationEnvironment.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
				{
					return;
				}
			}

			// Both objects open a batch before any property is set and close it in reverse order
			// at the end, so every assignment must stay between the paired calls.
			instrumentOptions.BeginChanges();
			extendedCentrelineOptions.BeginChanges();

			instrumentOptions.ShowGroundspeed = chkShowGroundspeed.IsChecked;
			instrumentOptions.ShowDistanceNext = chkShowDistance.IsChecked;
			instrumentOptions.ShowTimeNext = chkShowTime.IsChecked;
			instrumentOptions.ShowAltitude = chkShowAltitude.IsChecked;
			instrumentOptions.ShowTrack = chkShowTrack.IsChecked;
			instrumentOptions.ShowWind = chkShowWind.IsChecked;
			instrumentOptions.ShowEnrouteFeatures = chkShowVirtualRadar.IsChecked;
			instrumentOptions.ShowDirectionIndicator = chkShowDirectionIndicator.IsChecked;

			// Options[0] is the Degrees True entry created first in OnLoad; any other selection
			// maps to magnetic.
			if (rdoTrackConversion.SelectedOption == rdoTrackConversion.Options[0])
			{
				instrumentOptions.TrackDisplayType = TrackDisplayType.DegreesTrue;
			}
			else
			{
				instrumentOptions.TrackDisplayType = TrackDisplayType.DegreesMagnetic;
			}

			extendedCentrelineOptions.EnableExtendedCentrelines = chkEnableExtendedCentrelines.IsChecked;
			instrumentOptions.EnableVerticalIls = chkIlsVerticalGuidance.IsChecked;
			// Both numeric controls hold integers, and the distance is stored unchanged in nm
			// within the 5 to 40 range set in OnLoad.
			extendedCentrelineOptions.ApproachToolsDistance = nudApproachToolsDistance.Value;
			// The control counts tenths of a degree, so 30 is stored as 3.0, and the range 25 to
			// 40 gives 2.5 to 4.0 degrees.
			extendedCentrelineOptions.Glideslope = (double)nudGlideslopeAngle.Value / 10d;

			extendedCentrelineOptions.EndChanges();
			instrumentOptions.EndChanges();

			// The result is set only after both batches are closed; declining the warning returns
			// before this point.
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Builds the controls each time the window loads, seeding each one from the current option
		/// values, so pressing Save without edits writes back the same settings apart from
		/// rounding.
		/// </summary>
		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			List<SimpleListItem> items = new List<SimpleListItem>();

			items.Add(new HeaderItem("General Instrument Visibility"));

			chkShowGroundspeed = new SimpleCheckBox("Show Groundspeed", instrumentOptions.ShowGroundspeed);
			items.Add(chkShowGroundspeed);

			chkShowDistance = new SimpleCheckBox("Show Distance to Next/End", instrumentOptions.ShowDistanceNext);
			items.Add(chkShowDistance);

			chkShowTime = new SimpleCheckBox("Show Time to Next/End", instrumentOptions.ShowTimeNext);
			items.Add(chkShowTime);

			chkShowAltitude = new SimpleCheckBox("Show Altitude", instrumentOptions.ShowAltitude);
			items.Add(chkShowAltitude);

			chkShowTrack = new SimpleCheckBox("Show Track", instrumentOptions.ShowTrack);
			items.Add(chkShowTrack);

			chkShowWind = new SimpleCheckBox("Show Wind", instrumentOptions.ShowWind);
			items.Add(chkShowWind);

			// This small gray note is not a setting and is not read on Save.
			items.Add(new TextListItem("There may not be enough room to display all instruments at once.", FontSizing.GetNormalFontSize(SdFontSize.Small), Color.Gray));

			chkShowVirtualRadar = new SimpleCheckBox("Show Virtual Radar", instrumentOptions.ShowEnrouteFeatures);
			items.Add(chkShowVirtualRadar);

			chkShowDirectionIndicator = new SimpleCheckBox("Show Direction Indicator", instrumentOptions.ShowDirectionIndicator);
			items.Add(chkShowDirectionIndicator);

			items.Add(new HeaderItem("Track Presentation"));

			// Option order matters, because OnOkButtonActivate treats index 0 as true and anything
			// else as magnetic.
			rdoTrackConversion = new SimpleRadioButtonGroup(
				new List<SimpleRadioOption>(new SimpleRadioOption[] { new SimpleRadioOption("Show in Degrees True"), new SimpleRadioOption("Show in Degrees Magnetic") }));
			// Any TrackDisplayType other than DegreesTrue preselects the magnetic option.
			rdoTrackConversion.SelectedOption = instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesTrue ? rdoTrackConversion.Options[0] : rdoTrackConversion.Options[1];
			items.Add(rdoTrackConversion);

			items.Add(new HeaderItem("Pseudo ILS"));

			chkEnableExtendedCentrelines = new SimpleCheckBox("Enable Approach Tools", extendedCentrelineOptions.EnableExtendedCentrelines);
			items.Add(chkEnableExtendedCentrelines);

			chkIlsVerticalGuidance = new SimpleCheckBox("Enable Vertical Guidance", instrumentOptions.EnableVerticalIls);
			items.Add(chkIlsVerticalGuidance);

			// Convert.ToInt32 rounds the stored distance to a whole nm, and the control keeps it
			// within 5 to 40.
			nudApproachToolsDistance = new SimpleNumericUpDown("Approach Tools Distance:", "nm", Convert.ToInt32(extendedCentrelineOptions.ApproachToolsDistance), 5, 40);
			items.Add(nudApproachToolsDistance);

			// The angle is scaled to tenths and rounded: a stored 3.0 becomes 30, while 3.14
			// becomes 31 and is saved back as 3.1.
			nudGlideslopeAngle = new SimpleNumericUpDown("Glideslope Angle:", "°", Convert.ToInt32(extendedCentrelineOptions.Glideslope * 10d), 25, 40);
			// The handler controls how the stored tenths appear as text in degrees.
			nudGlideslopeAngle.FormatValue += new EventHandler<NumericUpDownFormatEventArgs>(OnFormatGlideslopeAngle);
			items.Add(nudGlideslopeAngle);

			// All items are handed to the list in one call once the list of items is complete.
			list.SetItems(items);
		}

		private void OnFormatGlideslopeAngle(object sender, NumericUpDownFormatEventArgs e)
		{
			// Turns tenths back into degrees with one decimal in the user's culture, so 35 shows
			// as 3.5, or 3,5 where a comma is the decimal separator.
			double value = (double)e.Value / 10d;
			e.Text = value.ToString("f1", CultureInfo.CurrentCulture);
		}

		private void chkVerticalIls_Click(object s, EventArgs e)
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is never assigned in this class, so the null check matters; base.Dispose
			// runs either way.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer image

		/// <summary>
		/// Sets the fixed designer size, the title and DPI scaling, and AutoScroll lets the window
		/// scroll when its content is taller than it.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// InstrumentOptionsWindow
			// 
			AutoScaleDimensions = new SizeF(96f, 96f);
			AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.Name = "InstrumentOptionsWindow";
			this.Size = new System.Drawing.Size(222, 294);
			this.Title = "Instrument Options";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
