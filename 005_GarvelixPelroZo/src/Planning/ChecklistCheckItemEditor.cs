using System;
using System.Windows.Forms;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Edits a check's challenge and response; made with a section and an index, OK inserts a new
	/// check there.
	/// </summary>
	internal class ChecklistCheckItemEditor : Form
	{
		private ChecklistSection section;
		private int index;
		private ChecklistCheckItem check;
		private TextBox textChallenge;
		private TextBox textResponse;

		public ChecklistCheckItemEditor(ChecklistSection section, int index)
			: this(new ChecklistCheckItem(string.Empty, string.Empty))
		{
			this.section = section;
			this.index = index;
		}

		public ChecklistCheckItemEditor(ChecklistCheckItem check)
		{
			this.check = check;

			Text = "Check";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new System.Drawing.Size(360, 110);

			Controls.Add(new Label { Text = "Challenge:", Left = 10, Top = 14, Width = 80 });
			textChallenge = new TextBox { Left = 95, Top = 10, Width = 255, Text = check.Challenge };
			Controls.Add(textChallenge);
			Controls.Add(new Label { Text = "Response:", Left = 10, Top = 44, Width = 80 });
			textResponse = new TextBox { Left = 95, Top = 40, Width = 255, Text = check.Response };
			Controls.Add(textResponse);

			Button ok = new Button { Text = "OK", Left = 190, Top = 75, DialogResult = DialogResult.OK };
			ok.Click += OnOkClick;
			Button cancel = new Button { Text = "Cancel", Left = 275, Top = 75, DialogResult = DialogResult.Cancel };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// A new check goes in at the index, or at the end when the index is past it.
		/// </summary>
		private void OnOkClick(object sender, EventArgs e)
		{
			check.Challenge = textChallenge.Text.Trim();
			check.Response = textResponse.Text.Trim();

			if (section != null)
			{
				if (index >= 0 && index < section.Count)
					section.AddItem(check, index);
				else
					section.AddItem(check);
			}
		}
	}
}
