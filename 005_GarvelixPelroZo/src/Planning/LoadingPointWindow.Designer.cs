using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
    partial class LoadingPointWindow
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblLeverArmLon = new System.Windows.Forms.Label();
            this.lblLeverArmLat = new System.Windows.Forms.Label();
            this.lblCapacityHeading = new System.Windows.Forms.Label();
            this.lblCapacityUnits = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblDefaultUnits = new System.Windows.Forms.Label();
            this.txtCapacity = new Garvelix.PelroZo.UI.DoubleTextBox();
            this.txtDefault = new Garvelix.PelroZo.UI.DoubleTextBox();
            this.txtLeverArmLat = new Garvelix.PelroZo.UI.DoubleTextBox();
            this.txtLeverArmLon = new Garvelix.PelroZo.UI.DoubleTextBox();
            this.lblUnusableHeading = new System.Windows.Forms.Label();
            this.txtUnusable = new Garvelix.PelroZo.UI.DoubleTextBox();
            this.lblUnusableUnits = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(329, 158);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(248, 158);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name:";
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.Location = new System.Drawing.Point(106, 12);
            this.txtName.MaxLength = 32;
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(273, 21);
            this.txtName.TabIndex = 1;
            this.txtName.TextChanged += new System.EventHandler(this.OnTextFieldChanged);
            // 
            // lblLeverArmLon
            // 
            this.lblLeverArmLon.AutoSize = true;
            this.lblLeverArmLon.Location = new System.Drawing.Point(12, 42);
            this.lblLeverArmLon.Name = "lblLeverArmLon";
            this.lblLeverArmLon.Size = new System.Drawing.Size(88, 13);
            this.lblLeverArmLon.TabIndex = 2;
            this.lblLeverArmLon.Text = "Lever Arm (Lon):";
            // 
            // lblLeverArmLat
            // 
            this.lblLeverArmLat.AutoSize = true;
            this.lblLeverArmLat.Location = new System.Drawing.Point(211, 42);
            this.lblLeverArmLat.Name = "lblLeverArmLat";
            this.lblLeverArmLat.Size = new System.Drawing.Size(86, 13);
            this.lblLeverArmLat.TabIndex = 4;
            this.lblLeverArmLat.Text = "Lever Arm (Lat):";
            // 
            // lblCapacityHeading
            // 
            this.lblCapacityHeading.AutoSize = true;
            this.lblCapacityHeading.Location = new System.Drawing.Point(12, 115);
            this.lblCapacityHeading.Name = "lblCapacityHeading";
            this.lblCapacityHeading.Size = new System.Drawing.Size(53, 13);
            this.lblCapacityHeading.TabIndex = 8;
            this.lblCapacityHeading.Text = "Capacity:";
            // 
            // lblCapacityUnits
            // 
            this.lblCapacityUnits.AutoSize = true;
            this.lblCapacityUnits.Location = new System.Drawing.Point(169, 115);
            this.lblCapacityUnits.Name = "lblCapacityUnits";
            this.lblCapacityUnits.Size = new System.Drawing.Size(17, 13);
            this.lblCapacityUnits.TabIndex = 11;
            this.lblCapacityUnits.Text = "ltr";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(46, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Default:";
            // 
            // lblDefaultUnits
            // 
            this.lblDefaultUnits.AutoSize = true;
            this.lblDefaultUnits.Location = new System.Drawing.Point(169, 88);
            this.lblDefaultUnits.Name = "lblDefaultUnits";
            this.lblDefaultUnits.Size = new System.Drawing.Size(17, 13);
            this.lblDefaultUnits.TabIndex = 8;
            this.lblDefaultUnits.Text = "ltr";
            // 
            // txtCapacity
            // 
            this.txtCapacity.Formatter = "f2";
            this.txtCapacity.Location = new System.Drawing.Point(106, 112);
            this.txtCapacity.Name = "txtCapacity";
            this.txtCapacity.Size = new System.Drawing.Size(57, 21);
            this.txtCapacity.TabIndex = 9;
            this.txtCapacity.Value = double.NaN;
            this.txtCapacity.TextChanged += new System.EventHandler(this.OnTextFieldChanged);
            // 
            // txtDefault
            // 
            this.txtDefault.Formatter = "f2";
            this.txtDefault.Location = new System.Drawing.Point(106, 85);
            this.txtDefault.Name = "txtDefault";
            this.txtDefault.Size = new System.Drawing.Size(57, 21);
            this.txtDefault.TabIndex = 7;
            this.txtDefault.Value = double.NaN;
            this.txtDefault.TextChanged += new System.EventHandler(this.OnTextFieldChanged);
            // 
            // txtLeverArmLat
            // 
            this.txtLeverArmLat.Formatter = null;
            this.txtLeverArmLat.Location = new System.Drawing.Point(303, 39);
            this.txtLeverArmLat.Name = "txtLeverArmLat";
            this.txtLeverArmLat.Size = new System.Drawing.Size(76, 21);
            this.txtLeverArmLat.TabIndex = 5;
            this.txtLeverArmLat.Value = double.NaN;
            this.txtLeverArmLat.TextChanged += new System.EventHandler(this.OnTextFieldChanged);
            // 
            // txtLeverArmLon
            // 
            this.txtLeverArmLon.Formatter = null;
            this.txtLeverArmLon.Location = new System.Drawing.Point(106, 39);
            this.txtLeverArmLon.Name = "txtLeverArmLon";
            this.txtLeverArmLon.Size = new System.Drawing.Size(76, 21);
            this.txtLeverArmLon.TabIndex = 3;
            this.txtLeverArmLon.Value = double.NaN;
            this.txtLeverArmLon.TextChanged += new System.EventHandler(this.OnTextFieldChanged);
            // 
            // lblUnusableHeading
            // 
            this.lblUnusableHeading.AutoSize = true;
            this.lblUnusableHeading.Location = new System.Drawing.Point(209, 115);
            this.lblUnusableHeading.Name = "lblUnusableHeading";
            this.lblUnusableHeading.Size = new System.Drawing.Size(55, 13);
            this.lblUnusableHeading.TabIndex = 10;
            this.lblUnusableHeading.Text = "Unusable:";
            // 
            // txtUnusable
            // 
            this.txtUnusable.Formatter = "f2";
            this.txtUnusable.Location = new System.Drawing.Point(303, 112);
            this.txtUnusable.Name = "txtUnusable";
            this.txtUnusable.Size = new System.Drawing.Size(57, 21);
            this.txtUnusable.TabIndex = 11;
            this.txtUnusable.Value = double.NaN;
            this.txtUnusable.TextChanged += new System.EventHandler(this.OnTextFieldChanged);
            // 
            // lblUnusableUnits
            // 
            this.lblUnusableUnits.AutoSize = true;
            this.lblUnusableUnits.Location = new System.Drawing.Point(366, 115);
            this.lblUnusableUnits.Name = "lblUnusableUnits";
            this.lblUnusableUnits.Size = new System.Drawing.Size(17, 13);
            this.lblUnusableUnits.TabIndex = 11;
            this.lblUnusableUnits.Text = "ltr";
            // 
            // LoadingPointWindow
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(416, 193);
            this.Controls.Add(this.lblDefaultUnits);
            this.Controls.Add(this.lblUnusableUnits);
            this.Controls.Add(this.lblCapacityUnits);
            this.Controls.Add(this.txtUnusable);
            this.Controls.Add(this.txtCapacity);
            this.Controls.Add(this.txtDefault);
            this.Controls.Add(this.txtLeverArmLat);
            this.Controls.Add(this.txtLeverArmLon);
            this.Controls.Add(this.lblUnusableHeading);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblCapacityHeading);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblLeverArmLat);
            this.Controls.Add(this.lblLeverArmLon);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadingPointWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Loading Point";
            this.Load += new System.EventHandler(this.LoadingPointWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtName;
        private DoubleTextBox txtLeverArmLon;
        private System.Windows.Forms.Label lblLeverArmLon;
        private DoubleTextBox txtLeverArmLat;
        private System.Windows.Forms.Label lblLeverArmLat;
        private DoubleTextBox txtCapacity;
        private System.Windows.Forms.Label lblCapacityHeading;
        private System.Windows.Forms.Label lblCapacityUnits;
        private DoubleTextBox txtDefault;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblDefaultUnits;
        private System.Windows.Forms.Label lblUnusableHeading;
        private DoubleTextBox txtUnusable;
        private System.Windows.Forms.Label lblUnusableUnits;
    }
}
