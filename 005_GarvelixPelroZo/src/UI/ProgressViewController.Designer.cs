namespace Garvelix.PelroZo.UI.Primitives
{
	partial class ProgressViewController
	{
		private System.ComponentModel.IContainer components = null;
		private IndefiniteProgressControl progress;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.ProgressBar pbar;
		private System.Windows.Forms.Button btnCancel;

		private void InitializeComponent()
		{
			this.lblStatus = new System.Windows.Forms.Label();
			this.pbar = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.progress = new Garvelix.PelroZo.UI.IndefiniteProgressControl();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblStatus.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblStatus.Location = new System.Drawing.Point(12, 63);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(277, 133);
			this.lblStatus.TabIndex = 1;
			this.lblStatus.Text = "Please Wait...";
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pbar
			// 
			this.pbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pbar.Location = new System.Drawing.Point(12, 199);
			this.pbar.Name = "pbar";
			this.pbar.Size = new System.Drawing.Size(277, 16);
			this.pbar.TabIndex = 2;
			this.pbar.Visible = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(113, 233);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 9;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// progress
			// 
			this.progress.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.progress.Location = new System.Drawing.Point(126, 12);
			this.progress.Name = "progress";
			this.progress.Size = new System.Drawing.Size(48, 48);
			this.progress.State = Garvelix.PelroZo.UI.ProgressControlState.AnimatingLogo;
			this.progress.TabIndex = 0;
			this.progress.Text = "indefiniteProgressControl1";
			// 
			// ProgressViewController
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(301, 268);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.pbar);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.progress);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressViewController";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Window Title";
			this.ResumeLayout(false);
		}
	}
}
