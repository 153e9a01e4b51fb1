namespace Garvelix.PelroZo.UI
{
	partial class WaypointFinder
	{
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaypointFinder));
			this.tmrSearch = new System.Windows.Forms.Timer(this.components);
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnPostcodes = new System.Windows.Forms.Button();
			this.lvwResults = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.ilWaypoints = new System.Windows.Forms.ImageList(this.components);
			this.lblHint = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// tmrSearch
			// 
			this.tmrSearch.Interval = 500;
			this.tmrSearch.Tick += new System.EventHandler(this.tmrSearch_Tick);
			// 
			// txtSearch
			// 
			this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtSearch.Location = new System.Drawing.Point(15, 25);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(473, 21);
			this.txtSearch.TabIndex = 1;
			this.txtSearch.TextChanged += new System.EventHandler(this.OnSearchBoxTextChanged);
			this.txtSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBoxKeyDown);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(61, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Search for:";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(413, 328);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(332, 328);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnPostcodes
			// 
			this.btnPostcodes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnPostcodes.Location = new System.Drawing.Point(15, 328);
			this.btnPostcodes.Name = "btnPostcodes";
			this.btnPostcodes.Size = new System.Drawing.Size(144, 23);
			this.btnPostcodes.TabIndex = 5;
			this.btnPostcodes.Text = "Install &Postcode File";
			this.btnPostcodes.UseVisualStyleBackColor = true;
			this.btnPostcodes.Visible = false;
			this.btnPostcodes.Click += new System.EventHandler(this.btnPostcodes_Click);
			// 
			// lvwResults
			// 
			this.lvwResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvwResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1,
				this.columnHeader3});
			this.lvwResults.FullRowSelect = true;
			this.lvwResults.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvwResults.HideSelection = false;
			this.lvwResults.Location = new System.Drawing.Point(15, 52);
			this.lvwResults.Name = "lvwResults";
			this.lvwResults.Size = new System.Drawing.Size(473, 270);
			this.lvwResults.SmallImageList = this.ilWaypoints;
			this.lvwResults.TabIndex = 2;
			this.lvwResults.UseCompatibleStateImageBehavior = false;
			this.lvwResults.View = System.Windows.Forms.View.Details;
			this.lvwResults.ItemActivate += new System.EventHandler(this.lvwResults_ItemActivate);
			this.lvwResults.SelectedIndexChanged += new System.EventHandler(this.lvwResults_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 265;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Location";
			this.columnHeader3.Width = 181;
			// 
			// ilWaypoints
			// 
			this.ilWaypoints.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.ilWaypoints.ImageSize = new System.Drawing.Size(16, 16);
			this.ilWaypoints.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lblHint
			// 
			this.lblHint.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblHint.BackColor = System.Drawing.SystemColors.Window;
			this.lblHint.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblHint.Location = new System.Drawing.Point(24, 83);
			this.lblHint.Name = "lblHint";
			this.lblHint.Size = new System.Drawing.Size(455, 226);
			this.lblHint.TabIndex = 17;
			this.lblHint.Text = "label1";
			this.lblHint.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblHint.Visible = false;
			// 
			// WaypointFinder
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(500, 363);
			this.Controls.Add(this.lblHint);
			this.Controls.Add(this.lvwResults);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnPostcodes);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtSearch);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ShowIcon = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(450, 309);
			this.Name = "WaypointFinder";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Find Waypoint";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WaypointFinder_FormClosing);
			this.Load += new System.EventHandler(this.WaypointFinder_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Timer tmrSearch;
		private System.Windows.Forms.TextBox txtSearch;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnPostcodes;
		private System.Windows.Forms.ListView lvwResults;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ImageList ilWaypoints;
		private System.Windows.Forms.Label lblHint;
	}
}
