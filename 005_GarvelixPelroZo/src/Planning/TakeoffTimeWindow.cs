/*
 * A small tool window where the user sets when the selected journey takes off. The choices are an
 * unplanned window (today, or today or tomorrow) or a specific date and time. The constructor
 * reads the current choice from PlanningServices, and Save writes it back through SetTakeoffTime.
 * That method also moves the weather service to the same time, or back to now. A TakeoffTime of
 * DateTime.MinValue means no specific time is set. The window closes on Save and also whenever it
 * loses focus; closing on lost focus saves nothing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
    class TakeoffTimeWindow : Form
    {
        #region Fields
        private PlanningServices planningServices;
        private WeatherTimeService weatherTimeService;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.RadioButton radioToday;
        private System.Windows.Forms.RadioButton radioTodayTomorrow;
        private System.Windows.Forms.RadioButton radioDateTime;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        #endregion

        #region Constructors

        public TakeoffTimeWindow(PlanningServices planningServices, WeatherTimeService weatherTimeService)
		{
            this.planningServices = planningServices;
            this.weatherTimeService = weatherTimeService;

			InitializeComponent();

            if (planningServices.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue)
            {
                dateTimePicker2.Value = planningServices.Trip.SelectedJourney.TakeoffTime;
            }
            else
            {
                // Default to 90 minutes ahead, truncated to the whole hour
                // as anything more precise won't translate to text well.

                DateTime t = DateTime.UtcNow.AddHours(1.5);
                // Subtracting the minutes, seconds and milliseconds truncates the time to the
                // hour, so 14:47:30.250 becomes 14:00.
                t = t - new TimeSpan(0, 0, t.Minute, t.Second, t.Millisecond);
                dateTimePicker2.Value = t;
            }

            // A set time takes priority over the stored window. If the stored window matches
            // neither value, no radio is changed here, so the designer default, Specific
            // Date/Time, stays checked.
            if (planningServices.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue)
                radioDateTime.Checked = true;
            else if (planningServices.TakeoffTimeWindow == UnplannedTakeoffTimeWindow.Today)
                radioToday.Checked = true;
            else if (planningServices.TakeoffTimeWindow == UnplannedTakeoffTimeWindow.TodayOrTomorrow)
                radioTodayTomorrow.Checked = true;
        }

        #endregion
        #region Event Handlers
        /// <summary>
        /// The unplanned options store the window and clear the specific time with MinValue. Saving
        /// a specific time leaves the stored window as it was, which is harmless because the
        /// constructor gives a set time priority.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (radioToday.Checked)
            {
                planningServices.TakeoffTimeWindow = UnplannedTakeoffTimeWindow.Today;
                SetTakeoffTime(DateTime.MinValue);
            }
            else if (radioTodayTomorrow.Checked)
            {
                planningServices.TakeoffTimeWindow = UnplannedTakeoffTimeWindow.TodayOrTomorrow;
                SetTakeoffTime(DateTime.MinValue);
            }
            else
            {
                // If we have a given date and time, we update the
                // weather to this. We always specify the timezone,
                // regardless of the settings hence specifying a
                // DateTimeKind.Local caused issues, when we shouldn't
                // have been.

                DateTime inspectionTime = dateTimePicker2.Value;
                // SpecifyKind only relabels the value as UTC and does not shift it, so 14:00
                // entered in the picker is kept as 14:00 UTC.
                inspectionTime = DateTime.SpecifyKind(inspectionTime, DateTimeKind.Utc);
                SetTakeoffTime(inspectionTime);
            }

            this.Close();
		}

        /// <summary>
        /// Keeps the journey's takeoff time and the weather service's time in step. MinValue clears
        /// the specific time and sends the weather service back to now.
        /// </summary>
        private void SetTakeoffTime(DateTime value)
        {
            planningServices.Trip.SelectedJourney.TakeoffTime = value;

            if (value != DateTime.MinValue)
                weatherTimeService.SetInspectionTime(value);
            else
                weatherTimeService.SetNow();
        }

        /// <summary>
        /// Clicking elsewhere dismisses the window like a popup, without saving.
        /// </summary>
        private void TakeoffTimeWindow_Deactivate(object sender, EventArgs e)
        {
			this.Close();
        }
        #endregion

        /// <summary>
        /// Shared by all three radios, so the picker can be edited only while Specific Date/Time is
        /// checked.
        /// </summary>
        private void OnRadioButtonsCheckedChanged(object sender, EventArgs e)
        {
            dateTimePicker2.Enabled = radioDateTime.Checked;
        }

        /// <summary>
        /// BeginInvoke queues the Focus call until after Load returns, because a control cannot
        /// take focus before the form is visible.
        /// </summary>
        private void TakeoffTimeWindow_Load(object sender, EventArgs e)
        {
            if (planningServices.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue)
            {
                BeginInvoke(new EventHandler((a, b) =>
                {
                    dateTimePicker2.Focus();
                }));
            }
        }

        /// <summary>
        /// Disposes the designer's component container if one exists, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Save is the AcceptButton, so pressing Enter saves. StartPosition is Manual, which leaves
        /// placement to the code that opens the window. Specific Date/Time is checked before its
        /// CheckedChanged handler is attached, so the picker starts enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOk = new System.Windows.Forms.Button();
            this.radioToday = new System.Windows.Forms.RadioButton();
            this.radioTodayTomorrow = new System.Windows.Forms.RadioButton();
            this.radioDateTime = new System.Windows.Forms.RadioButton();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.SuspendLayout();

            this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonOk.Location = new System.Drawing.Point(111, 113);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(102, 28);
            this.buttonOk.TabIndex = 4;
            this.buttonOk.Text = "&Save";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);

            this.radioToday.AutoSize = true;
            this.radioToday.Location = new System.Drawing.Point(12, 12);
            this.radioToday.Name = "radioToday";
            this.radioToday.Size = new System.Drawing.Size(55, 17);
            this.radioToday.TabIndex = 0;
            this.radioToday.Text = "Today";
            this.radioToday.UseVisualStyleBackColor = true;
            this.radioToday.CheckedChanged += new System.EventHandler(this.OnRadioButtonsCheckedChanged);

            this.radioTodayTomorrow.AutoSize = true;
            this.radioTodayTomorrow.Location = new System.Drawing.Point(94, 12);
            this.radioTodayTomorrow.Name = "radioTodayTomorrow";
            this.radioTodayTomorrow.Size = new System.Drawing.Size(119, 17);
            this.radioTodayTomorrow.TabIndex = 1;
            this.radioTodayTomorrow.Text = "Today or Tomorrow";
            this.radioTodayTomorrow.UseVisualStyleBackColor = true;
            this.radioTodayTomorrow.CheckedChanged += new System.EventHandler(this.OnRadioButtonsCheckedChanged);

            this.radioDateTime.AutoSize = true;
            this.radioDateTime.Checked = true;
            this.radioDateTime.Location = new System.Drawing.Point(12, 48);
            this.radioDateTime.Name = "radioDateTime";
            this.radioDateTime.Size = new System.Drawing.Size(113, 17);
            this.radioDateTime.TabIndex = 2;
            this.radioDateTime.TabStop = true;
            this.radioDateTime.Text = "Specific Date/Time";
            this.radioDateTime.UseVisualStyleBackColor = true;
            this.radioDateTime.CheckedChanged += new System.EventHandler(this.OnRadioButtonsCheckedChanged);

            this.dateTimePicker2.CustomFormat = "dd MMMM yyyy HH:mm";
            this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker2.Location = new System.Drawing.Point(94, 71);
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.dateTimePicker2.Size = new System.Drawing.Size(226, 21);
            this.dateTimePicker2.TabIndex = 3;

            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 153);
            this.Controls.Add(this.dateTimePicker2);
            this.Controls.Add(this.radioDateTime);
            this.Controls.Add(this.radioTodayTomorrow);
            this.Controls.Add(this.radioToday);
            this.Controls.Add(this.buttonOk);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "TakeoffTimeWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Takeoff Time";
            this.Deactivate += new System.EventHandler(this.TakeoffTimeWindow_Deactivate);
            this.Load += new System.EventHandler(this.TakeoffTimeWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
