/*
 * Shows a dialog where the user picks an install target for the mobile program and a folder on it.
 * The target is either a device reached through the OpenNETCF RAPI library or a local removable
 * drive. On load, a background thread builds the rows and hands them to the UI thread. At most one
 * device row comes first, then one row per removable drive. Choosing a row fills the folder box,
 * and Next is enabled only with one row selected and a path starting with a backslash. After
 * DialogResult becomes OK, the caller uses CreateManager to turn the selection and the normalized
 * folder into a factory.
 */
using Garvelix.SandGrid;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using OpenNETCF.Desktop.Communication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Navigation.Sync
{
    internal class MobileInstallationOptions : Form
    {
        private IContainer components;
        private Label label1;
        private Label label2;
        private Garvelix.SandGrid.SandGrid sandGrid;
        private GridColumn gridColumn1;
        private GridColumn gridColumn2;
        private Label label3;
        private TextBox txtLocation;
        private Button btnCancel;
        private Button btnOK;

        public MobileInstallationOptions()
        {
            InitializeComponent();
        }

        private void MobileInstallationOptions_Load(object sender, EventArgs e)
        {
            // Device and drive queries run on a separate thread so the dialog can appear first.
            // IsBackground keeps that thread from holding the process open after the last
            // foreground thread ends.
            Thread t = new Thread(PopulateGrid);
            t.IsBackground = true;
            t.Start();
        }

        private void PopulateGrid()
        {
            List<GridRow> rows = new List<GridRow>();

            try
            {
                // The empty catch swallows any RAPI failure, including a failed connect, so
                // removable drives are still listed.
                using (RAPI r = new RAPI())
                {
                    if (r.DevicePresent)
                    {
                        r.Connect();
                        try
                        {
                            // The row's constructor queries the device, so it has to run between
                            // Connect and the Disconnect in the finally block.
                            RapiGridRow row = new RapiGridRow(r);
                            rows.Add(row);
                        }
                        finally
                        {
                            r.Disconnect();
                        }
                    }
                }
            }
            catch
            {
            }

            // Only drives of type Removable are kept. They follow the device row in the order
            // GetDrives returns them.
            foreach (DriveInfo di in DriveInfo.GetDrives())
            {
                if (di.DriveType == DriveType.Removable)
                {
                    rows.Add(new DriveGridRow(di));
                }
            }

            // This skips Invoke once the form is disposed. The catch below covers a form that
            // closes between this check and the call.
            if (this.IsDisposed)
            {
                return;
            }

            try
            {
                // Invoke blocks until the delegate has run on the thread that owns the grid, which
                // is the only thread allowed to add rows to it.
                this.Invoke(new EventHandler(delegate (object o, EventArgs args)
                {
                    foreach (GridRow row in rows)
                    {
                        sandGrid.Rows.Add(row);
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                // The dialog closed after the check above, so the rows are dropped.
            }
        }

        private void sandGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AllowMultipleSelection is false, so the count is 0 or 1. A device row supplies its
            // probed folder, a drive row always gets "\PelroZo", and clearing the selection leaves
            // the text as it was.
            if (sandGrid.SelectedElements.Count == 1)
            {
                RapiGridRow rapiRow = sandGrid.SelectedElements[0] as RapiGridRow;
                if (rapiRow != null)
                {
                    txtLocation.Text = rapiRow.SuggestedLocation;
                }

                if (sandGrid.SelectedElements[0] is DriveGridRow)
                {
                    txtLocation.Text = "\\PelroZo";
                }
            }
            // This runs even when nothing is selected, so Next is disabled again.
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // For example, "\PelroZo" with one row selected enables Next, while "PelroZo" keeps it
            // disabled.
            btnOK.Enabled = sandGrid.SelectedElements.Count == 1 && txtLocation.Text.StartsWith("\\");
        }

        private void txtLocation_TextChanged(object sender, EventArgs e)
        {
            // Setting the text from the selection handler also raises this event, so both paths
            // end in the same check.
            UpdateStatus();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Next is enabled only with exactly one selected row, so index 0 exists here.
            RapiGridRow rapiRow = sandGrid.SelectedElements[0] as RapiGridRow;
            if (rapiRow != null)
            {
                if (rapiRow.AlreadyInstalled)
                {
                    // Returning before DialogResult is set keeps the dialog open, so any declined
                    // prompt cancels the step.
                    if (MessageBox.Show(this, Resources.NoticeRapiInstallAlreadyInstalled, ApplicationEnvironment.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        return;
                    }
                }

                // The flag is false when the registry probe found no matching value or failed.
                if (!rapiRow.DotNetFramework && MessageBox.Show(this, Resources.NoticeSyncCompactFramework, ApplicationEnvironment.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }

                // TotalMemory stays 0 when the memory query failed, and the > 0 test skips the
                // prompt in that case. For example, 64,000,000 asks the user, while 256,000,000
                // passes silently.
                if (rapiRow.TotalMemory > 0 && rapiRow.TotalMemory < 128000000 && MessageBox.Show(this, Resources.NoticeSyncMemory, ApplicationEnvironment.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
            }

            // Drive rows reach this line with no prompts.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Call this only after the dialog accepted, while a row is still selected. A drive row
        /// passes its two-character drive such as "E:" along with the folder, and any other row
        /// type throws NotSupportedException.
        /// </summary>
        public GenericManagerFactory CreateManager()
        {
            if (sandGrid.SelectedElements[0] is RapiGridRow)
            {
                return GenericManagerFactory.CreateRapi(InstallLocation);
            }

            DriveGridRow driveRow = sandGrid.SelectedElements[0] as DriveGridRow;
            if (driveRow != null)
            {
                return GenericManagerFactory.CreateWin32(driveRow.DriveLetter, InstallLocation);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Normalizes the typed path to start and end with one backslash. For example, " PelroZo "
        /// becomes "\PelroZo\" and an empty box becomes "\".
        /// </summary>
        private string InstallLocation
        {
            get
            {
                // Trimming first means " \PelroZo " still counts as starting with a backslash.
                string text = txtLocation.Text.Trim();
                if (!text.StartsWith("\\"))
                {
                    text = "\\" + text;
                }

                if (!text.EndsWith("\\"))
                {
                    text += "\\";
                }

                return text;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The designer's component container is released only on an explicit Dispose, not from
            // a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Next starts disabled and serves as the AcceptButton, so Enter does nothing until
        /// UpdateStatus enables it.
        /// </summary>
        private void InitializeComponent()
        {
            Garvelix.SandGrid.Rendering.WindowsXPRenderer windowsXPRenderer1 = new Garvelix.SandGrid.Rendering.WindowsXPRenderer();
            this.label1 = new Label();
            this.label2 = new Label();
            this.sandGrid = new Garvelix.SandGrid.SandGrid();
            this.gridColumn1 = new GridColumn();
            this.gridColumn2 = new GridColumn();
            this.label3 = new Label();
            this.txtLocation = new TextBox();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(379, 46);
            this.label1.TabIndex = 0;
            this.label1.Text = "PelroZo Mobile can be installed to a connected compatible Windows CE device via ActiveSync or to removable storage, such as an SD card, which can then be inserted in such a device.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(12, 59);
            this.label2.Margin = new Padding(3, 4, 3, 4);
            this.label2.Name = "label2";
            this.label2.Size = new Size(101, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = "Select Device";
            // 
            // sandGrid
            // 
            this.sandGrid.AllowMultipleSelection = false;
            this.sandGrid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.sandGrid.Columns.AddRange(new GridColumn[] {
            this.gridColumn1,
            this.gridColumn2});
            this.sandGrid.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.sandGrid.Location = new Point(12, 85);
            this.sandGrid.Name = "sandGrid";
            this.sandGrid.NullRepresentation = "";
            this.sandGrid.Renderer = windowsXPRenderer1;
            this.sandGrid.RowHighlightType = RowHighlightType.Full;
            this.sandGrid.ShowColumnHeaders = false;
            this.sandGrid.Size = new Size(379, 149);
            this.sandGrid.TabIndex = 7;
            this.sandGrid.SelectionChanged += new SelectionChangedEventHandler(this.sandGrid_SelectionChanged);
            // 
            // gridColumn1
            // 
            this.gridColumn1.AutoSize = ColumnAutoSizeMode.Spring;
            this.gridColumn1.HeaderText = "Name";
            // 
            // gridColumn2
            // 
            this.gridColumn2.AutoSize = ColumnAutoSizeMode.Spring;
            this.gridColumn2.HeaderText = "Status";
            this.gridColumn2.Width = 50;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(12, 241);
            this.label3.Margin = new Padding(3, 4, 3, 4);
            this.label3.Name = "label3";
            this.label3.Size = new Size(123, 19);
            this.label3.TabIndex = 1;
            this.label3.Text = "Specify Location";
            // 
            // txtLocation
            // 
            this.txtLocation.Location = new Point(12, 267);
            this.txtLocation.Name = "txtLocation";
            this.txtLocation.Size = new Size(379, 21);
            this.txtLocation.TabIndex = 8;
            this.txtLocation.TextChanged += new EventHandler(this.txtLocation_TextChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(316, 314);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new Point(235, 314);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 9;
            this.btnOK.Text = "&Next >";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // MobileInstallationOptions
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(403, 349);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtLocation);
            this.Controls.Add(this.sandGrid);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MobileInstallationOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Install PelroZo Mobile";
            this.Load += new EventHandler(this.MobileInstallationOptions_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region GridRows

        /// <summary>
        /// Reads every device fact once in the constructor while the connection is open. The
        /// properties afterwards return the stored values without touching the device.
        /// </summary>
        private class RapiGridRow : GridRow
        {
            private int totalMemory;
            private bool dotNetFramework;
            private bool alreadyInstalled;
            private string suggestedLocation;

            public RapiGridRow(RAPI rapi)
                : base()
            {
                this.Cells.Add(new GridCell("Connected Windows CE Device"));
                this.Cells.Add(new GridCell("Ready"));

                // If the memory query fails, totalMemory keeps its default of 0, which the Next
                // handler treats as unknown.
                try
                {
                    MEMORYSTATUS status;
                    rapi.GetDeviceMemoryStatus(out status);
                    this.totalMemory = status.dwTotalPhys;
                }
                catch
                {
                }

                try
                {
                    // If the key can't be opened, the outer catch leaves dotNetFramework false.
                    uint netCfHandle = rapi.OpenDeviceRegistryKey(RAPI.CeRegistryRoot.HKEY_LOCAL_MACHINE, "Software\\Microsoft\\.NETCompactFramework");
                    try
                    {
                        // Each listed value name is tried in turn. The first whose value is the
                        // integer 1 sets the flag and stops the loop, and missing or unreadable
                        // values are skipped.
                        foreach (string key in new string[] { "2.0.5238.00", "2.0.6129.0", "2.0.7045.00", "3.5.7283.00", "3.5.7338.00" })
                        {
                            try
                            {
                                object value = rapi.QueryRegistryKeyValue(netCfHandle, key);
                                if (value is int && (int)value == 1)
                                {
                                    this.dotNetFramework = true;
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        // The key handle is closed in finally even if the loop throws.
                        rapi.CloseDeviceRegistryKey(netCfHandle);
                    }
                }
                catch
                {
                }

                // The first folder in this order that exists on the device wins. "\PelroZo\" at
                // the root is the fallback.
                if (rapi.DeviceFileExists("\\Storage Card\\"))
                {
                    this.suggestedLocation = "\\Storage Card\\PelroZo\\";
                }
                else if (rapi.DeviceFileExists("\\SDMMC\\"))
                {
                    this.suggestedLocation = "\\SDMMC\\PelroZo\\";
                }
                else if (rapi.DeviceFileExists("\\ResidentFlash\\"))
                {
                    this.suggestedLocation = "\\ResidentFlash\\PelroZo\\";
                }
                else if (rapi.DeviceFileExists("\\NANDFlash\\"))
                {
                    this.suggestedLocation = "\\NANDFlash\\PelroZo\\";
                }
                else
                {
                    this.suggestedLocation = "\\PelroZo\\";
                }

                // Only the suggested folder is checked, not the folder the user may type
                // afterwards. For example, this checks "\Storage Card\PelroZo\pelrozo.exe".
                this.alreadyInstalled = rapi.DeviceFileExists(Path.Combine(this.suggestedLocation, "pelrozo.exe"));

                // A height of 34 leaves room for the 32-by-32 image placed in the first cell.
                this.Height = 34;

                try
                {
                    // The icon tied to the running assembly's file is resized to 32 by 32. The
                    // bitmap copy outlives both disposed icons, and any failure leaves the cell
                    // without an image.
                    using (Icon icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location))
                    using (Icon largeIcon = new Icon(icon, 32, 32))
                    {
                        this.Cells[0].Image = largeIcon.ToBitmap();
                    }
                }
                catch
                {
                }
            }

            public string SuggestedLocation { get { return this.suggestedLocation; } }

            public bool AlreadyInstalled { get { return this.alreadyInstalled; } }

            public int TotalMemory { get { return this.totalMemory; } }

            public bool DotNetFramework { get { return this.dotNetFramework; } }
        }

        /// <summary>
        /// One row per removable drive. It keeps only the drive letter, which CreateManager needs.
        /// </summary>
        private class DriveGridRow : GridRow
        {
            private string driveLetter;

            public DriveGridRow(DriveInfo di)
                : base()
            {
                // A root name such as "E:\" is cut to "E:".
                this.driveLetter = di.RootDirectory.Name;
                if (this.driveLetter.Length > 2)
                {
                    this.driveLetter = this.driveLetter.Substring(0, 2);
                }

                // The volume label is used only when the drive is ready and the label is not
                // empty. Otherwise the caption reads, for example, "Removable Disk (E:)".
                string caption = (di.IsReady && di.VolumeLabel.Length > 0 ? di.VolumeLabel : "Removable Disk") + " (" + this.driveLetter + ")";
                this.Cells.Add(new GridCell(caption));
                this.Cells.Add(new GridCell(di.IsReady ? "Ready" : "Not Ready"));

                this.Height = 34;

                try
                {
                    // Any failure to get or resize the drive icon leaves the first cell without an
                    // image.
                    using (Icon smallIcon = ShellServices.GetAssociatedIcon(di.RootDirectory.Name, true, true))
                    using (Icon largeIcon = new Icon(smallIcon, 32, 32))
                    {
                        this.Cells[0].Image = largeIcon.ToBitmap();
                    }
                }
                catch
                {
                }
            }

            public string DriveLetter { get { return this.driveLetter; } }
        }

        #endregion
    }
}
