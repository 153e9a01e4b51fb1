/*
 * Lets the user pick a handheld device type and its connection settings, editing a
 * ConnectivityOptions object in place. On Load the stored device picks a radio button, and the
 * port lists are filled and set from stored port numbers. Each radio change shows only the
 * matching device panel. OK copies the controls back into the options, undoing the Load index
 * mappings, and closes with DialogResult.OK. Cancel writes nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.IO;
using System.Collections.Generic;
using Garvelix.Aviation.Loaders;

namespace Garvelix.PelroZo.UI
{
	internal class ConnectivityOptionsWindow : Form
	{
		private ApplicationEnvironment environment;
		private ConnectivityOptions options;
		private IContainer components;
		private Button btnCancel;
		private Button btnOK;
		private Label label1;
		private GroupBox groupBox1;
		private RadioButton rdoGarmin;
		private RadioButton rdoSkyforce;
		private RadioButton rdoSkyDemon;
		private Panel pnlSkyDemonMobile;
		private Panel pnlGarmin;
		private Label label2;
		private TextBox txtInFlightSearchPath;
		private Label label13;
		private Panel pnlSkyforce;
		private Label label4;
		private Label label3;
		private Label label12;
		private ComboBox cmbGarminPort;
		private Label label5;
		private ComboBox cmbSkyforcePort;
		private CheckBox chkSyncRoutes;

		public ConnectivityOptionsWindow(ApplicationEnvironment environment, ConnectivityOptions options)
		{
			this.environment = environment;
			this.options = options;
			this.InitializeComponent();
		}
		/// <summary>
		/// This is the shared CheckedChanged handler for all three radio buttons. Setting a radio
		/// in Load also fires it, so the panels match the stored device when the window opens.
		/// </summary>
		private void OnRadioCheckedChanged(object sender, EventArgs e)
		{
			pnlGarmin.Visible = rdoGarmin.Checked;
			pnlSkyforce.Visible = rdoSkyforce.Checked;
			pnlSkyDemonMobile.Visible = rdoSkyDemon.Checked;
		}
		private void ConnectivityOptionsWindow_Load(object sender, EventArgs e)
		{
			// Set radio button
			if (options.Device == CompatibleHandheldDevice.None || options.Device == CompatibleHandheldDevice.SkyDemonMobile)
				rdoSkyDemon.Checked = true;
			else if (options.Device == CompatibleHandheldDevice.Skyforce)
				rdoSkyforce.Checked = true;
			else if (options.Device == CompatibleHandheldDevice.Garmin)
				rdoGarmin.Checked = true;
			else
				throw new NotSupportedException();

			// Skyforce Port
			for (int i=1; i <= 12; ++i)
				cmbSkyforcePort.Items.Add("COM" + i.ToString());
			// Ports are stored 1-based, so port n shows as COMn at index n-1. Math.Min caps larger
			// values at the last item; for example, port 20 selects COM12.
			cmbSkyforcePort.SelectedIndex = Math.Min(options.SkyforceDevicePort - 1, cmbSkyforcePort.Items.Count-1);

			// Garmin Port
			cmbGarminPort.Items.Add("Auto");
			cmbGarminPort.Items.Add("USB");
			for (int i=1; i <= 12; ++i)
				cmbGarminPort.Items.Add("COM" + i.ToString());
			// The list is offset by two entries. A stored -1 selects Auto at index 0, 0 selects
			// USB, and n selects COMn at index n+1.
			cmbGarminPort.SelectedIndex = Math.Min(options.GarminDevicePort + 1, cmbGarminPort.Items.Count-1);

			chkSyncRoutes.Checked = options.SyncRoutes;
			txtInFlightSearchPath.Text = options.PelroZoMobileSearchPath;
		}
		private void btnOK_Click(object sender, EventArgs e)
		{
			if (rdoGarmin.Checked)
				options.Device = CompatibleHandheldDevice.Garmin;
			else if (rdoSkyforce.Checked)
				options.Device = CompatibleHandheldDevice.Skyforce;
			else if (rdoSkyDemon.Checked)
				options.Device = CompatibleHandheldDevice.SkyDemonMobile;
			else
				throw new NotSupportedException();
			// These lines reverse the Load mappings so values round-trip. For example, Garmin
			// index 0 stores -1.
			options.SkyforceDevicePort = cmbSkyforcePort.SelectedIndex + 1;
			options.GarminDevicePort = cmbGarminPort.SelectedIndex - 1;
			options.SyncRoutes = chkSyncRoutes.Checked;
			options.PelroZoMobileSearchPath = txtInFlightSearchPath.Text;
			this.DialogResult = DialogResult.OK;
		}
		private List<ChartFile> SelectChartsToInstall(bool checkDevice)
		{
			return new List<ChartFile>(ChartFile.GetOnlyLatestCharts(StorageServices.Instance.ChartsPath));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The three device panels are docked to fill the same area of groupBox1, so only the
		/// visible one shows.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new Button();
			this.btnOK = new Button();
			this.label1 = new Label();
			this.groupBox1 = new GroupBox();
			this.pnlSkyDemonMobile = new Panel();
			this.chkSyncRoutes = new CheckBox();
			this.label2 = new Label();
			this.txtInFlightSearchPath = new TextBox();
			this.label13 = new Label();
			this.pnlGarmin = new Panel();
			this.cmbGarminPort = new ComboBox();
			this.label3 = new Label();
			this.label12 = new Label();
			this.pnlSkyforce = new Panel();
			this.label5 = new Label();
			this.cmbSkyforcePort = new ComboBox();
			this.label4 = new Label();
			this.rdoGarmin = new RadioButton();
			this.rdoSkyforce = new RadioButton();
			this.rdoSkyDemon = new RadioButton();
			this.groupBox1.SuspendLayout();
			this.pnlSkyDemonMobile.SuspendLayout();
			this.pnlGarmin.SuspendLayout();
			this.pnlSkyforce.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(288, 221);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.Location = new Point(207, 221);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// label1
			// 
			this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label1.Location = new Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new Size(351, 47);
			this.label1.TabIndex = 0;
			this.label1.Text = "SkyDemon can work with a number of handheld GPS units, enabling you to share your planned routes, flight logs and more between this computer and your device.";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox1.Controls.Add(this.pnlSkyDemonMobile);
			this.groupBox1.Controls.Add(this.pnlGarmin);
			this.groupBox1.Controls.Add(this.pnlSkyforce);
			this.groupBox1.Location = new Point(12, 145);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new Padding(6);
			this.groupBox1.Size = new Size(351, 78);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Device Options";
			this.groupBox1.Visible = false;
			// 
			// pnlSkyDemonMobile
			// 
			this.pnlSkyDemonMobile.Controls.Add(this.chkSyncRoutes);
			this.pnlSkyDemonMobile.Controls.Add(this.label2);
			this.pnlSkyDemonMobile.Controls.Add(this.txtInFlightSearchPath);
			this.pnlSkyDemonMobile.Controls.Add(this.label13);
			this.pnlSkyDemonMobile.Dock = DockStyle.Fill;
			this.pnlSkyDemonMobile.Location = new Point(6, 20);
			this.pnlSkyDemonMobile.Name = "pnlSkyDemonMobile";
			this.pnlSkyDemonMobile.Size = new Size(339, 52);
			this.pnlSkyDemonMobile.TabIndex = 0;
			this.pnlSkyDemonMobile.Visible = false;
			// 
			// chkSyncRoutes
			// 
			this.chkSyncRoutes.AutoSize = true;
			this.chkSyncRoutes.Location = new Point(6, 3);
			this.chkSyncRoutes.Name = "chkSyncRoutes";
			this.chkSyncRoutes.Size = new Size(100, 17);
			this.chkSyncRoutes.TabIndex = 5;
			this.chkSyncRoutes.Text = "Sync All Routes";
			this.chkSyncRoutes.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(213, 31);
			this.label2.Name = "label2";
			this.label2.Size = new Size(114, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "(advanced users only)";
			// 
			// txtInFlightSearchPath
			// 
			this.txtInFlightSearchPath.Location = new Point(75, 28);
			this.txtInFlightSearchPath.Name = "txtInFlightSearchPath";
			this.txtInFlightSearchPath.Size = new Size(132, 21);
			this.txtInFlightSearchPath.TabIndex = 3;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new Point(3, 31);
			this.label13.Name = "label13";
			this.label13.Size = new Size(69, 13);
			this.label13.TabIndex = 2;
			this.label13.Text = "Search Path:";
			// 
			// pnlGarmin
			// 
			this.pnlGarmin.Controls.Add(this.cmbGarminPort);
			this.pnlGarmin.Controls.Add(this.label3);
			this.pnlGarmin.Controls.Add(this.label12);
			this.pnlGarmin.Dock = DockStyle.Fill;
			this.pnlGarmin.Location = new Point(6, 20);
			this.pnlGarmin.Name = "pnlGarmin";
			this.pnlGarmin.Size = new Size(339, 52);
			this.pnlGarmin.TabIndex = 1;
			this.pnlGarmin.Visible = false;
			// 
			// cmbGarminPort
			// 
			this.cmbGarminPort.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbGarminPort.FormattingEnabled = true;
			this.cmbGarminPort.Location = new Point(60, 34);
			this.cmbGarminPort.Name = "cmbGarminPort";
			this.cmbGarminPort.Size = new Size(91, 21);
			this.cmbGarminPort.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label3.Location = new Point(3, 0);
			this.label3.Name = "label3";
			this.label3.Size = new Size(333, 31);
			this.label3.TabIndex = 4;
			this.label3.Text = "We need to know the port on this computer to which your device is connected. This is normally just a USB port.";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new Point(3, 37);
			this.label12.Name = "label12";
			this.label12.Size = new Size(31, 13);
			this.label12.TabIndex = 2;
			this.label12.Text = "Port:";
			// 
			// pnlSkyforce
			// 
			this.pnlSkyforce.Controls.Add(this.label5);
			this.pnlSkyforce.Controls.Add(this.cmbSkyforcePort);
			this.pnlSkyforce.Controls.Add(this.label4);
			this.pnlSkyforce.Dock = DockStyle.Fill;
			this.pnlSkyforce.Location = new Point(6, 20);
			this.pnlSkyforce.Name = "pnlSkyforce";
			this.pnlSkyforce.Size = new Size(339, 52);
			this.pnlSkyforce.TabIndex = 2;
			this.pnlSkyforce.Visible = false;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(3, 37);
			this.label5.Name = "label5";
			this.label5.Size = new Size(31, 13);
			this.label5.TabIndex = 5;
			this.label5.Text = "Port:";
			// 
			// cmbSkyforcePort
			// 
			this.cmbSkyforcePort.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbSkyforcePort.FormattingEnabled = true;
			this.cmbSkyforcePort.Location = new Point(60, 34);
			this.cmbSkyforcePort.Name = "cmbSkyforcePort";
			this.cmbSkyforcePort.Size = new Size(91, 21);
			this.cmbSkyforcePort.TabIndex = 4;
			// 
			// label4
			// 
			this.label4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label4.Location = new Point(3, 0);
			this.label4.Name = "label4";
			this.label4.Size = new Size(333, 31);
			this.label4.TabIndex = 0;
			this.label4.Text = "We need to know the port on this computer to which your device is connected. Skymap devices only support COM ports.";
			// 
			// rdoGarmin
			// 
			this.rdoGarmin.AutoSize = true;
			this.rdoGarmin.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.rdoGarmin.Location = new Point(15, 88);
			this.rdoGarmin.Margin = new Padding(3, 5, 3, 5);
			this.rdoGarmin.Name = "rdoGarmin";
			this.rdoGarmin.Size = new Size(210, 17);
			this.rdoGarmin.TabIndex = 2;
			this.rdoGarmin.TabStop = true;
			this.rdoGarmin.Text = "I have a Garmin handheld device";
			this.rdoGarmin.UseVisualStyleBackColor = true;
			this.rdoGarmin.CheckedChanged += new EventHandler(this.OnRadioCheckedChanged);
			// 
			// rdoSkyforce
			// 
			this.rdoSkyforce.AutoSize = true;
			this.rdoSkyforce.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.rdoSkyforce.Location = new Point(15, 115);
			this.rdoSkyforce.Margin = new Padding(3, 5, 3, 5);
			this.rdoSkyforce.Name = "rdoSkyforce";
			this.rdoSkyforce.Size = new Size(308, 17);
			this.rdoSkyforce.TabIndex = 3;
			this.rdoSkyforce.TabStop = true;
			this.rdoSkyforce.Text = "I have a Skyforce Skymap II/IIIc handheld device";
			this.rdoSkyforce.UseVisualStyleBackColor = true;
			this.rdoSkyforce.CheckedChanged += new EventHandler(this.OnRadioCheckedChanged);
			// 
			// rdoSkyDemon
			// 
			this.rdoSkyDemon.AutoSize = true;
			this.rdoSkyDemon.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.rdoSkyDemon.Location = new Point(15, 61);
			this.rdoSkyDemon.Margin = new Padding(3, 5, 3, 5);
			this.rdoSkyDemon.Name = "rdoSkyDemon";
			this.rdoSkyDemon.Size = new Size(215, 17);
			this.rdoSkyDemon.TabIndex = 1;
			this.rdoSkyDemon.TabStop = true;
			this.rdoSkyDemon.Text = "I have a SkyDemon Mobile device";
			this.rdoSkyDemon.UseVisualStyleBackColor = true;
			this.rdoSkyDemon.CheckedChanged += new EventHandler(this.OnRadioCheckedChanged);
			// 
			// ConnectivityOptionsWindow
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(375, 256);
			this.Controls.Add(this.rdoSkyforce);
			this.Controls.Add(this.rdoSkyDemon);
			this.Controls.Add(this.rdoGarmin);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConnectivityOptionsWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Device Connectivity Options";
			this.Load += new EventHandler(this.ConnectivityOptionsWindow_Load);
			this.groupBox1.ResumeLayout(false);
			this.pnlSkyDemonMobile.ResumeLayout(false);
			this.pnlSkyDemonMobile.PerformLayout();
			this.pnlGarmin.ResumeLayout(false);
			this.pnlGarmin.PerformLayout();
			this.pnlSkyforce.ResumeLayout(false);
			this.pnlSkyforce.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
