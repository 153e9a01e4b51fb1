/*
 * Edits the reminder text and warning minutes of one turningpoint on a table screen. The
 * constructor copies the turningpoint's values into the two bound properties, the table items edit
 * those properties, and the Save button writes them back. The turningpoint is not changed until a
 * save gets past its checks.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning {

	internal class ReminderAtTurningpointScreen : SimpleTableViewController {

		private Turningpoint turningpoint;

		public ReminderAtTurningpointScreen(Turningpoint turningpoint) {

			this.turningpoint = turningpoint;

			Title = Properties.LanguageStrings.ButtonReminderAtTurningPoint;
			// A null reminder is shown as empty text, so the bound text view starts from a string.
			UserReminder = turningpoint.UserReminder ?? string.Empty;
			UserReminderMinutes = turningpoint.UserReminderMinutes;
			RightButton = new TableViewButton(Properties.LanguageStrings.ButtonSave, OnSaveButtonClicked);
		}

		private void OnSaveButtonClicked(object sender, EventArgs e) {

			string userReminder = UserReminder;
			if (userReminder == null)
				throw new ArgumentNullException(nameof(UserReminder));

			if (turningpoint == null)
				throw new ArgumentNullException(nameof(this.turningpoint));

			string reminder = userReminder.Trim();
			// If the text still contains a carriage return, line feed, tab or null character after
			// trimming, nothing is saved. The handler returns, the screen stays open and the
			// turningpoint is left as it was. For example, "Call\nTower" is not saved.
			if (reminder.IndexOfAny(new char[] { '\r', '\n', '\t', '\0' }) != -1) {
				return;
			}
			// Blank or whitespace-only text clears the reminder by storing null, and the minutes
			// are still written.
			if (reminder.Length == 0) {
				reminder = null;
			}
			turningpoint.UserReminder = reminder;
			turningpoint.UserReminderMinutes = UserReminderMinutes;
			// Usage is counted only when a non-empty reminder is saved.
			if (reminder != null) {
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.AddedReminderAtTurningpoint);
			}
			UserInterfaceHelpers.DismissPopovers();
		}

		public override void OnAppeared() {
			base.OnAppeared();
			// Focus moves to the text item 100 ms after the screen appears, not inside OnAppeared
			// itself.
			PostDelayed(() => {
				FocusFirstItem();
			}, 100);
		}

		protected override Garvelix.PelroZo.UI.TableViewItemSource PopulateCore() {

			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<Garvelix.PelroZo.UI.TableViewItem> items;

			items = new List<Garvelix.PelroZo.UI.TableViewItem>();
			items.Add(new TableViewBoundTextViewItem(40, this, nameof(UserReminder)));
			categories.Add(new TableViewCategory(Properties.LanguageStrings.HeadingReminderText, items));

			items = new List<TableViewItem>();
			// The stepper limits the warning time to 0 to 10 minutes in steps of 1 and shows it
			// as, for example, "5 min".
			items.Add(new TableViewBoundStepperItem(Properties.LanguageStrings.LabelWarningTime, 0, 10, 1, this, nameof(UserReminderMinutes)) { FormatString = "{0} min" });
			categories.Add(new TableViewCategory(null, items));

			return new Garvelix.PelroZo.UI.TableViewItemSource(categories);
		}

		public string UserReminder { get; set; }
		public int UserReminderMinutes { get; set; }
	}
}
