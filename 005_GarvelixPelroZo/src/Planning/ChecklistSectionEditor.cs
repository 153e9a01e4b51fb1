/*
 * Shows a fixed-size modal dialog that edits a checklist section's name, header, footer and
 * auto-reset flag, or builds a new section. Only OK's click handler writes the trimmed texts and
 * the check box state into the section. For a new section it then adds the section to the
 * checklist, so Cancel adds nothing and changes nothing.
 */
using System;
using System.Windows.Forms;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Edits a checklist section's name, header and footer texts and whether it resets itself; made
	/// with a checklist, OK adds a new section at its end.
	/// </summary>
	internal class ChecklistSectionEditor : Form
	{
		/// <summary>
		/// Set only by the constructor for a new section; null when an existing section is edited,
		/// which is how OnOkClick tells the two cases apart.
		/// </summary>
		private Checklist checklist;
		private ChecklistSection section;
		private TextBox textName;
		private TextBox textHeader;
		private TextBox textFooter;
		private CheckBox checkAutoReset;

		/// <summary>
		/// The chained constructor runs first and builds the controls from an empty new section, so
		/// every box starts blank; the checklist is stored afterwards.
		/// </summary>
		public ChecklistSectionEditor(Checklist checklist)
			: this(new ChecklistSection(string.Empty))
		{
			this.checklist = checklist;
		}

		public ChecklistSectionEditor(ChecklistSection section)
		{
			this.section = section;

			Text = "Checklist Section";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new System.Drawing.Size(360, 170);

			Controls.Add(new Label { Text = "Name:", Left = 10, Top = 14, Width = 80 });
			textName = new TextBox { Left = 95, Top = 10, Width = 255, Text = section.Name };
			Controls.Add(textName);
			Controls.Add(new Label { Text = "Header:", Left = 10, Top = 44, Width = 80 });
			textHeader = new TextBox { Left = 95, Top = 40, Width = 255, Text = section.HeaderText };
			Controls.Add(textHeader);
			Controls.Add(new Label { Text = "Footer:", Left = 10, Top = 74, Width = 80 });
			textFooter = new TextBox { Left = 95, Top = 70, Width = 255, Text = section.FooterText };
			Controls.Add(textFooter);
			checkAutoReset = new CheckBox { Text = "Reset automatically", Left = 95, Top = 100, Width = 255, Checked = section.AutoReset };
			Controls.Add(checkAutoReset);

			Button ok = new Button { Text = "OK", Left = 190, Top = 135, DialogResult = DialogResult.OK };
			ok.Click += OnOkClick;
			Button cancel = new Button { Text = "Cancel", Left = 275, Top = 135, DialogResult = DialogResult.Cancel };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// Unlike the checklist dialog, a blank name is written as an empty name.
			section.Name = textName.Text.Trim();
			section.HeaderText = textHeader.Text.Trim();
			section.FooterText = textFooter.Text.Trim();
			section.AutoReset = checkAutoReset.Checked;

			// The section gets its values before it is added, so it joins the end of the checklist
			// already filled in.
			if (checklist != null)
				checklist.AddSection(section);
		}
	}
}
