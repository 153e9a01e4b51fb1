/*
 * A modal editor for two aircraft equipment lists. The constructors take the caller's lists,
 * PopulateInitial fills one checked list box per list from the catalogues on
 * AircraftEquipmentList, and only btnOK_Click writes the check states back into those same list
 * objects. The five-argument constructor also switches on the free-text boxes. After that, the
 * check state of the "Z" entry governs the two other-equipment boxes and the "R" entry governs the
 * PBN box. UpdateValidity alone decides whether those boxes and the OK button are enabled, and it
 * runs again on every check change in listCna and every text change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Handles the Aircraft Equipment dialog box.
	/// </summary>
	internal class AircraftEquipmentEditorWindow : Form
	{
		#region Fields

		private System.Windows.Forms.CheckedListBox listCna;
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckedListBox listSurv;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private TextBox txtOtherComms;
        private Label label3;
        private TextBox txtOtherNav;
        private Label label4;
        private Label label5;
        private TextBox txtPbn;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// These are the caller's objects. They are read to set the initial checks and overwritten
		/// entry by entry only when OK is clicked, so Cancel leaves them as they were.
		/// </summary>
		private AircraftEquipmentList equipmentListCna;
		private AircraftEquipmentList equipmentListSurv;
		/// <summary>
		/// True only when the five-argument constructor built the form; while false, the text boxes
		/// stay disabled and never block OK.
		/// </summary>
		private bool enableOtherFields;
		/// <summary>
		/// Set while PopulateListBox adds items, so listCna_ItemCheck does nothing while the list
		/// is being filled.
		/// </summary>
		private bool ignoreCheckEvents = false;

		#endregion

		#region Constructors

		public AircraftEquipmentEditorWindow(AircraftEquipmentList equipmentListCna, AircraftEquipmentList equipmentListSurv)
		{
			this.equipmentListCna = equipmentListCna;
			this.equipmentListSurv= equipmentListSurv;
			this.enableOtherFields = false;

			InitializeComponent();

			// Hide other options
			txtOtherComms.Enabled = false;
			txtOtherNav.Enabled = false;
			txtPbn.Enabled = false;

			// Populate
			PopulateInitial();
		}

		public AircraftEquipmentEditorWindow(AircraftEquipmentList equipmentListCna, AircraftEquipmentList equipmentListSurv, string otherComms, string otherNav, string pbn)
		{
			this.equipmentListCna = equipmentListCna;
			this.equipmentListSurv = equipmentListSurv;
			this.enableOtherFields = true;

			InitializeComponent();

			// Show other options appropriately
			txtOtherComms.Enabled = otherComms != null;
			txtOtherNav.Enabled = otherNav != null;
			txtPbn.Enabled = pbn != null;

			// Add strings
			if (otherComms != null)
			{
				// These setters raise TextChanged before the lists are filled, so
				// txtOther_TextChanged returns early because listCna is still empty.
				this.OtherComms = otherComms;
			}
			if (otherNav != null)
			{
				this.OtherNav = otherNav;
			}
			if (pbn != null)
			{
				this.Pbn = pbn;
			}

			// Populate
		    PopulateInitial();
		}

		#endregion

		#region Operations

		private void PopulateInitial()
		{
			PopulateListBox(listCna, AircraftEquipmentList.CommunicationNavigationApproach, equipmentListCna);
			PopulateListBox(listSurv, AircraftEquipmentList.Surveillance, equipmentListSurv);

			// Items were added in catalogue order, so an entry's index in the catalogue is also
			// its index in listCna.
			bool otherChecked = listCna.GetItemChecked(FindEquipmentIndex(AircraftEquipmentList.CommunicationNavigationApproach, "Z"));
			bool pbnChecked = listCna.GetItemChecked(FindEquipmentIndex(AircraftEquipmentList.CommunicationNavigationApproach, "R"));

			UpdateValidity(otherChecked, pbnChecked);
		}

	    /// <summary>
	    /// Linear search by Designator; returns -1 when no entry matches.
	    /// </summary>
	    private int FindEquipmentIndex(IList<AircraftEquipment> equipment, string key)
	    {
	        for (int i = 0; i < equipment.Count; i++)
	        {
	            if (equipment[i].Designator == key)
	            {
	                return i;
	            }
	        }
	        return -1;
		}

		private void PopulateListBox(CheckedListBox listBox, IList<AircraftEquipment> list, AircraftEquipmentList equipmentList)
		{
			ignoreCheckEvents = true;
			foreach (AircraftEquipment entry in list)
				listBox.Items.Add(entry, equipmentList.GetEquipment(entry));
			ignoreCheckEvents = false;
		}

		#endregion

		#region Event Sinks

		private void btnOK_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < listCna.Items.Count; i++)
			{
				AircraftEquipment entry = (AircraftEquipment)listCna.Items[i];
				equipmentListCna.SetEquipment(entry, listCna.GetItemChecked(i));
			}
			for (int i = 0; i < listSurv.Items.Count; i++)
			{
				AircraftEquipment entry = (AircraftEquipment)listSurv.Items[i];
				equipmentListSurv.SetEquipment(entry, listSurv.GetItemChecked(i));
			}

			// Setting DialogResult closes the modal form. The Cancel button has no handler and
			// relies on its designer DialogResult, so nothing is written back.
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Gets or sets the other comms text.
		/// </summary>
		/// <value>Other comms text.</value>
		public string OtherComms
		{
			get
			{
				// Trimmed, so text of only spaces reads as empty and does not satisfy the
				// other-equipment check in UpdateValidity.
				return txtOtherComms.Text.Trim();
			}
			set
			{
				txtOtherComms.Text = value;
			}
		}

		/// <summary>
		/// Gets or sets the other nav text.
		/// </summary>
		/// <value>Other nav text.</value>
		public string OtherNav
		{
			get
			{
				return txtOtherNav.Text.Trim();
			}
			set
			{
				txtOtherNav.Text = value;
			}
		}

		/// <summary>
		/// Gets or sets the PBN text.
		/// </summary>
		/// <value>PBN text.</value>
		public string Pbn
		{
			get
			{
				return txtPbn.Text.Trim();
			}
			set
			{
				txtPbn.Text = value;
			}
		}

		private void listCna_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (ignoreCheckEvents)
				return;

            int index = FindEquipmentIndex(AircraftEquipmentList.CommunicationNavigationApproach, "Z");

            // ItemCheck is raised before the new state is stored, so GetItemChecked still reports
            // the old value; for the item being toggled, e.NewValue is used instead. Example:
            // ticking "R" gives pbnChecked true here while the list still reports it unchecked.
            bool otherChecked = listCna.GetItemChecked(index);
            if (e.Index == index)
            {
                otherChecked = e.NewValue == CheckState.Checked;
            }

            index = FindEquipmentIndex(AircraftEquipmentList.CommunicationNavigationApproach, "R");

            bool pbnChecked = listCna.GetItemChecked(index);
            if (e.Index == index)
            {
                pbnChecked = e.NewValue == CheckState.Checked;
            }

			UpdateValidity(otherChecked, pbnChecked);
		}

		private void UpdateValidity(bool otherChecked, bool pbnChecked)
		{
			// Display for "other" input
			txtOtherComms.Enabled = enableOtherFields && otherChecked;
			txtOtherNav.Enabled = enableOtherFields && otherChecked;

			// Display for "PBN" input
			txtPbn.Enabled = enableOtherFields && pbnChecked;

			// Check if other and value
			bool otherCheck = !enableOtherFields || !otherChecked || (OtherComms.Length > 0 || OtherNav.Length > 0);

			// Check if PBN and value
			bool pbnCheck = !enableOtherFields || !pbnChecked || FlightPlan.IsValidPbn(Pbn);

			// Update ok button
			btnOK.Enabled = otherCheck && pbnCheck;
        }

		private void txtOther_TextChanged(object sender, EventArgs e)
		{
			// Skips the TextChanged calls made by the constructor's property setters, which run
			// before PopulateInitial has filled the list.
			if (listCna.Items.Count == 0)
				return;

		    UpdateValidity(
                listCna.GetItemChecked(FindEquipmentIndex(AircraftEquipmentList.CommunicationNavigationApproach, "Z")),
                listCna.GetItemChecked(FindEquipmentIndex(AircraftEquipmentList.CommunicationNavigationApproach, "R")));
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Designer Generated Code

		/// <summary>
		/// Besides the layout, this wires ItemCheck on listCna only, so surveillance checks never
		/// trigger UpdateValidity. It also wires all three text boxes to txtOther_TextChanged.
		/// </summary>
		private void InitializeComponent()
		{
            this.listCna = new System.Windows.Forms.CheckedListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.listSurv = new System.Windows.Forms.CheckedListBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtOtherComms = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtOtherNav = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txtPbn = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // listCna
            // 
            this.listCna.FormattingEnabled = true;
            this.listCna.IntegralHeight = false;
            this.listCna.Location = new System.Drawing.Point(15, 39);
            this.listCna.Margin = new System.Windows.Forms.Padding(4);
            this.listCna.Name = "listCna";
            this.listCna.Size = new System.Drawing.Size(248, 179);
            this.listCna.TabIndex = 1;
            this.listCna.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listCna_ItemCheck);
            this.listCna.CheckOnClick = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 11);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(189, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Comm/Nav/Apch Equipment:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(268, 11);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 8, 4, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(154, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Surveillance Equipment:";
            // 
            // listSurv
            // 
            this.listSurv.FormattingEnabled = true;
            this.listSurv.IntegralHeight = false;
            this.listSurv.Location = new System.Drawing.Point(271, 40);
            this.listSurv.Margin = new System.Windows.Forms.Padding(4);
            this.listSurv.Name = "listSurv";
            this.listSurv.Size = new System.Drawing.Size(396, 179);
            this.listSurv.TabIndex = 3;
            this.listSurv.CheckOnClick = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(574, 347);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 29);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(473, 347);
            this.btnOK.Margin = new System.Windows.Forms.Padding(4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 29);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtOtherComms
            // 
            this.txtOtherComms.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOtherComms.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtOtherComms.Enabled = false;
            this.txtOtherComms.Location = new System.Drawing.Point(188, 238);
            this.txtOtherComms.Margin = new System.Windows.Forms.Padding(4);
            this.txtOtherComms.MaxLength = 20;
            this.txtOtherComms.Name = "txtOtherComms";
            this.txtOtherComms.Size = new System.Drawing.Size(479, 24);
            this.txtOtherComms.TabIndex = 5;
            this.txtOtherComms.TextChanged += new System.EventHandler(this.txtOther_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 241);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(169, 17);
            this.label3.TabIndex = 4;
            this.label3.Text = "Other Comms Equipment:";
            // 
            // txtOtherNav
            // 
            this.txtOtherNav.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOtherNav.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtOtherNav.Enabled = false;
            this.txtOtherNav.Location = new System.Drawing.Point(188, 270);
            this.txtOtherNav.Margin = new System.Windows.Forms.Padding(4);
            this.txtOtherNav.MaxLength = 20;
            this.txtOtherNav.Name = "txtOtherNav";
            this.txtOtherNav.Size = new System.Drawing.Size(480, 24);
            this.txtOtherNav.TabIndex = 7;
            this.txtOtherNav.TextChanged += new System.EventHandler(this.txtOther_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 273);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(146, 17);
            this.label4.TabIndex = 6;
            this.label4.Text = "Other Nav Equipment:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(11, 305);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 8);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(108, 17);
            this.label5.TabIndex = 8;
            this.label5.Text = "PBN Equipment:";
            // 
            // txtPbn
            // 
            this.txtPbn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPbn.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtPbn.Enabled = false;
            this.txtPbn.Location = new System.Drawing.Point(188, 302);
            this.txtPbn.Margin = new System.Windows.Forms.Padding(4);
            this.txtPbn.MaxLength = 20;
            this.txtPbn.Name = "txtPbn";
            this.txtPbn.Size = new System.Drawing.Size(480, 24);
            this.txtPbn.TabIndex = 9;
            this.txtPbn.TextChanged += new System.EventHandler(this.txtOther_TextChanged);
            // 
            // AircraftEquipmentEditorWindow
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(685, 391);
            this.Controls.Add(this.txtPbn);
            this.Controls.Add(this.txtOtherNav);
            this.Controls.Add(this.txtOtherComms);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listSurv);
            this.Controls.Add(this.listCna);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AircraftEquipmentEditorWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Aircraft Equipment Editor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
