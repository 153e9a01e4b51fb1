/*
 * Renames one turningpoint from a single text field. The constructor loads the current name into
 * the userName field, and the text field edits it through the UserName property. Either the Save
 * button or committing the field's edit writes the name back. An empty or whitespace-only name is
 * saved as null, which clears the user name.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning {

	internal class RenameTurningpointScreen : SimpleTableViewController {
			
		private Turningpoint turningpoint;
		private string userName;

		public RenameTurningpointScreen(Turningpoint turningpoint) {
			
			this.turningpoint = turningpoint;
			Title = Properties.LanguageStrings.ButtonRenameTurningPoint;
			// A null name is shown as an empty field.
			userName = turningpoint.UserName;
			if (userName == null) {
				userName = string.Empty;
			}
			RightButton = new TableViewButton(Properties.LanguageStrings.ButtonSave, OnSaveButtonClicked);
		}

		private void OnSaveButtonClicked(object sender, EventArgs e) {
			string userName = UserName;
			if (userName == null)
				throw new ArgumentNullException(nameof(UserName));

			if (turningpoint == null)
				throw new ArgumentNullException(nameof(this.turningpoint));

			string name = userName.Trim();
			if (name.Length == 0) {
				name = null;
			}
			// If the turningpoint's UserName setter throws, the exception is swallowed. The
			// handler then returns before counting usage or dismissing, so the screen stays open.
			try {
				turningpoint.UserName = name;
			}
			catch {
				return;
			}
			// Only a non-empty name counts as a rename for usage tracking, so clearing a name is
			// not counted.
			if (name != null) {
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.RenamedTurningpoint);
			}
			UserInterfaceHelpers.DismissPopovers();
		}

		public override void OnAppeared() {
			base.OnAppeared();
			PostDelayed(() => {
				FocusFirstItem();
			}, 100);
		}

		protected override Garvelix.PelroZo.UI.TableViewItemSource PopulateCore() {

			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<Garvelix.PelroZo.UI.TableViewItem> items;

			items = new List<Garvelix.PelroZo.UI.TableViewItem>();
			// The same save handler is also attached to the field's EditingCommitted event, so
			// committing the edit saves without tapping Save.
			items.Add(new TableViewBoundTextFieldItem(Analysis.FlightLogPrinter.TrimColon(Properties.LanguageStrings.LabelName), this, nameof(UserName)));
			((TableViewBoundTextFieldItem)items[items.Count - 1]).EditingCommitted += OnSaveButtonClicked;
			categories.Add(new TableViewCategory(null, items));

			return new Garvelix.PelroZo.UI.TableViewItemSource(categories);
		}

		public string UserName {
			get {
				return this.userName;
			}
			set {
				if (value != this.userName) {
					this.userName = value;
				}
			}
		}
	}
}
