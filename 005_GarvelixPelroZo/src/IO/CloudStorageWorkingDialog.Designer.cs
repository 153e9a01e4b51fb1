namespace Garvelix.PelroZo.IO
{
	partial class CloudStorageWorkingDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.indefiniteProgressControl1 = new Garvelix.PelroZo.UI.IndefiniteProgressControl();
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// indefiniteProgressControl1
			// 
			this.indefiniteProgressControl1.Location = new System.Drawing.Point(12, 12);
			this.indefiniteProgressControl1.Name = "indefiniteProgressControl1";
			this.indefiniteProgressControl1.Size = new System.Drawing.Size(48, 48);
			this.indefiniteProgressControl1.State = Garvelix.PelroZo.UI.ProgressControlState.AnimatingLogo;
			this.indefiniteProgressControl1.TabIndex = 0;
			this.indefiniteProgressControl1.Text = "indefiniteProgressControl1";
			// 
			// lblStatus
			// 
			this.lblStatus.AutoSize = true;
			this.lblStatus.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblStatus.Location = new System.Drawing.Point(78, 28);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(44, 13);
			this.lblStatus.TabIndex = 1;
			this.lblStatus.Text = "Status";
			// 
			// CloudStorageWorkingDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(237, 72);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.indefiniteProgressControl1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CloudStorageWorkingDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Cloud Storage";
			this.Load += new System.EventHandler(this.CloudStorageWorkingDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Garvelix.PelroZo.UI.IndefiniteProgressControl indefiniteProgressControl1;
		private System.Windows.Forms.Label lblStatus;
	}
}
