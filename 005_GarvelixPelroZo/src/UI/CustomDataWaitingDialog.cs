/*
 * Runs the DataCreator.exe utility found beside this assembly while a modal wait dialog is shown,
 * then tells the data manager that custom data changed. LaunchDataCreator queues the process start
 * with BeginInvoke so it runs inside the dialog's message loop. A 500 ms timer then polls for exit
 * and closes the dialog, and FormClosing cancels any user close while the process is not yet
 * started or still running.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	class CustomDataWaitingDialog : Form
	{
		private ApplicationEnvironment environment;
		private Process process;
		private IContainer components;
		private Label label1;
		private Timer timer1;

		public CustomDataWaitingDialog(ApplicationEnvironment environment)
		{
			this.environment = environment;

			InitializeComponent();
		}

		private void CustomDataWaitingDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				if (process == null || process.HasExited == false)
					// Attempted to close when data creator still open
					e.Cancel = true;
			}
		}

		public void LaunchDataCreator()
		{
			string assemblyDir = Path.GetDirectoryName(typeof(CustomDataWaitingDialog).Assembly.Location);
			string dataCreator = Path.Combine(assemblyDir, "DataCreator.exe");

			if (File.Exists(dataCreator) == false)
			{
				environment.Interface.ShowWarningMessage("Data Creator utility not found.");
			}
			else
			{
				ProcessStartInfo pi = new ProcessStartInfo(dataCreator);

				// BeginInvoke needs a window handle, and ShowDialog has not created one yet.
				IntPtr h = Handle; // Force creation of handle

				this.BeginInvoke(new EventHandler((a, b) => {
					process = Process.Start(pi);
					process.WaitForInputIdle();

					timer1.Start();
				}));

				ShowDialog();

				// Reached only after the dialog has closed.
				environment.DataManager.NotifyCustomDataChanged();
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			if (process.HasExited)
				Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomDataWaitingDialog));
			this.label1 = new Label();
			this.timer1 = new Timer(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = DockStyle.Fill;
			this.label1.Location = new Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new Size(297, 83);
			this.label1.TabIndex = 0;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// timer1
			// 
			this.timer1.Interval = 500;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			// 
			// CustomDataWaitingDialog
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(321, 107);
			this.Controls.Add(this.label1);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomDataWaitingDialog";
			this.Padding = new Padding(12);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Edit Custom Data";
			this.FormClosing += new FormClosingEventHandler(this.CustomDataWaitingDialog_FormClosing);
			this.ResumeLayout(false);
		}
	}
}
