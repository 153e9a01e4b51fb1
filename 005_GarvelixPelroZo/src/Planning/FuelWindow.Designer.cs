using System.Windows.Forms;
namespace Garvelix.PelroZo.Planning {
	partial class FuelWindow {
		System.ComponentModel.IContainer components = null;

		protected override void Dispose (bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent () {
			this.buttonCancel = new System.Windows.Forms.Button ();
			this.buttonOk = new System.Windows.Forms.Button ();
			this.listView1 = new System.Windows.Forms.ListView ();
			this.columnHeader1 = ( System.Windows.Forms.ColumnHeader ) ( new System.Windows.Forms.ColumnHeader () );
			this.columnHeader2 = ( System.Windows.Forms.ColumnHeader ) ( new System.Windows.Forms.ColumnHeader () );
			this.SuspendLayout ();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point (270, 308);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size (102, 28);
			this.buttonCancel.TabIndex = 10;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.buttonOk.Enabled = false;
			this.buttonOk.Location = new System.Drawing.Point (162, 308);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size (102, 28);
			this.buttonOk.TabIndex = 9;
			this.buttonOk.Text = "&Save";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler (this.buttonOk_Click);
			// 
			// listView1
			// 
			this.listView1.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
			 | System.Windows.Forms.AnchorStyles.Left )
			 | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.listView1.Columns.AddRange (new System.Windows.Forms.ColumnHeader [] { this.columnHeader1,
            this.columnHeader2} );
			this.listView1.FullRowSelect = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point (12, 12);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size (360, 290);
			this.listView1.TabIndex = 11;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.Click += new System.EventHandler (this.listView1_Click);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 150;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Width = 200;
			// 
			// FuelWindow
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size (384, 348);
			this.Controls.Add (this.listView1);
			this.Controls.Add (this.buttonCancel);
			this.Controls.Add (this.buttonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "FuelWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fuel Plan";
			this.Load += new System.EventHandler (this.FuelWindow_Load);
			this.ResumeLayout (false);

		}

		#endregion

		private Button buttonCancel;
		private Button buttonOk;
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
	}
}
