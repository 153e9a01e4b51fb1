/*
 * Shows a fixed-size modal dialog with a text box for one checklist's name and a drop-down of
 * flight phases. Nothing is written while the dialog is open: only OK's click handler copies the
 * trimmed name and the chosen phase into the checklist, so Cancel leaves it as it was.
 */
using System;
using System.Windows.Forms;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Edits a checklist's name and the phase of flight it belongs to; OK writes both back.
	/// </summary>
	internal class ChecklistEditor : Form
	{
		private Checklist checklist;
		private TextBox textName;
		private ComboBox comboPhase;

		public ChecklistEditor(Checklist checklist)
		{
			this.checklist = checklist;

			Text = "Checklist";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new System.Drawing.Size(320, 110);

			Controls.Add(new Label { Text = "Name:", Left = 10, Top = 14, Width = 80 });
			textName = new TextBox { Left = 95, Top = 10, Width = 215, Text = checklist.Name };
			Controls.Add(textName);

			Controls.Add(new Label { Text = "Phase:", Left = 10, Top = 44, Width = 80 });
			comboPhase = new ComboBox { Left = 95, Top = 40, Width = 215, DropDownStyle = ComboBoxStyle.DropDownList };
			// Enum.GetValues lists every named member, so two names with one value would give two
			// entries without the Contains check, which compares the boxed values.
			foreach (ChecklistFlightPhase phase in Enum.GetValues(typeof(ChecklistFlightPhase)))
			{
				// Aliases share a value and appear once.
				if (!comboPhase.Items.Contains(phase))
					comboPhase.Items.Add(phase);
			}
			// OK reads this selection back, so a dialog closed with OK and no change writes the
			// same phase again.
			comboPhase.SelectedItem = checklist.FlightPhase;
			Controls.Add(comboPhase);

			Button ok = new Button { Text = "OK", Left = 150, Top = 75, DialogResult = DialogResult.OK };
			ok.Click += OnOkClick;
			Button cancel = new Button { Text = "Cancel", Left = 235, Top = 75, DialogResult = DialogResult.Cancel };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// A blank name keeps the old one.
		/// </summary>
		private void OnOkClick(object sender, EventArgs e)
		{
			if (textName.Text.Trim().Length != 0)
				checklist.Name = textName.Text.Trim();
			// With no phase selected, the checklist keeps its phase.
			if (comboPhase.SelectedItem != null)
				checklist.FlightPhase = (ChecklistFlightPhase)comboPhase.SelectedItem;
		}
	}
}
