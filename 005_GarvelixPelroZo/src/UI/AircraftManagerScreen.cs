/*
 * Shows a dialog where the user picks the aircraft for the trip from three groups. The groups are
 * the aircraft library, the trip's current aircraft when it is not in the library, and a built-in
 * default. From the toolbar the user can also create, edit, delete, duplicate, add to the library
 * or sync aircraft. Changes made through the aircraft manager raise AnyAircraftChanged, which
 * rebuilds the list and keeps the current selection. Each selection change recomputes which
 * toolbar buttons apply. On load, duplicate library entries are removed first and the trip's
 * aircraft is preselected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using System.IO;
using System.Xml;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.UI {
    /// <summary>
    /// A form to let the user choose the aircraft for use in the trip.
    /// </summary>
    internal class AircraftManagerScreen : Form {
        /// <summary>
        /// Supplies the aircraft manager, the trip and connectivity state used by every action on
        /// this screen.
        /// </summary>
        private ApplicationEnvironment environment;
        /// <summary>
        /// Set only by StartImmediateCreateTimer and cleared by its first tick, so it is null at
        /// other times.
        /// </summary>
        private IndependentTimer immediateCreateTimer;
        private IContainer components;
        private Button btnClose;
        private Button btnUseAircraft;
        private Panel panel1;
        private ToolStrip toolStrip1;
        private ToolStripButton buttonDelete;
        private ToolStripButton buttonEdit;
        private ToolStripButton buttonCreate;
        private ToolStripSeparator toolStripSeparator1;
        private ListView lvwAircraft;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ImageList ilAircraftSymbols;
        private ToolStripButton buttonSync;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton buttonDuplicate;
        private ToolStripButton buttonAddToLibrary;

        /// <summary>
        /// The manager subscription made here is removed again in Dispose.
        /// </summary>
        public AircraftManagerScreen(ApplicationEnvironment environment) {
            this.environment = environment;

            InitializeComponent();

            environment.AircraftManager.AnyAircraftChanged += OnAnyAircraftChanged;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                environment.AircraftManager.AnyAircraftChanged -= OnAnyAircraftChanged;
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// SelectedAircraft is read before PopulateAircraft clears the items, so the same aircraft
        /// is reselected after the rebuild.
        /// </summary>
        private void OnAnyAircraftChanged(object sender, EventArgs e) {
            PopulateAircraft(SelectedAircraft);
        }

        /// <summary>
        /// Duplicates are removed before the first fill so the list never shows them; the trip's
        /// aircraft is passed in so DeleteDuplicates can take it into account.
        /// </summary>
        private void AircraftManager_Load(object sender, EventArgs e) {
            // First fix up library 
            environment.AircraftManager.DeleteDuplicates(environment.Trip.Aircraft);

            PopulateAircraft(environment.Trip.Aircraft);

            UpdateButtonValidity();
        }

        /// <summary>
        /// Builds the image list and groups only on the first call, but clears and refills the
        /// items on every call. A null or unlisted selectAircraft leaves nothing selected.
        /// </summary>
        private void PopulateAircraft(Aircraft selectAircraft) {

            // One-time setup
            if (ilAircraftSymbols.Images.Count == 0) {
                // Fill the small image list
                int imageSize = (int)ScaledRendering.MM(8);
                ilAircraftSymbols.ImageSize = new Size(imageSize, imageSize);
                // Reflection finds the largest value among the enum's public static fields, and
                // one icon is drawn for each integer from 0 to that value. This keeps image index
                // i equal to symbol value i. For example, a largest value of 3 yields four images,
                // indices 0 to 3.
                FieldInfo[] fields = typeof(AircraftSymbolType).GetFields(BindingFlags.Static | BindingFlags.Public);
                int maximum = 0;
                foreach (FieldInfo field in fields) {
                    maximum = Math.Max(maximum, (int)field.GetValue(null));
                }
                for (int i = 0; i <= maximum; ++i) {
                    Bitmap icon = new Bitmap(imageSize, imageSize);
                    using (var gfx = Graphics.FromImage(icon)) {
                        gfx.SmoothingMode = SmoothingMode.AntiAlias;
                        using (DrawingContext context = new DrawingContext(gfx)) {
                            AircraftDisplayOptions display = new AircraftDisplayOptions();
                            // Converts the pixel size back to millimetres and keeps 90% of it as
                            // margin. At 96 DPI with a 30 px image: 30 / 96 × 25.4 × 0.9 ≈ 7.14
                            // mm.
                            display.SymbolSizeMM = ((float)imageSize) / ScaledRendering.DotsPerInch * 25.4f * 0.9f;
                            // The symbol is drawn at the centre of the bitmap.
                            AircraftRendering.DrawPlanAircraft(context, (AircraftSymbolType)i, display, new PointF(imageSize / 2, imageSize / 2), 0);
                        }
                    }
                    ilAircraftSymbols.Images.Add(icon);
                }
            }

            // Here is where we fill in all the aircraft in our library
            if (lvwAircraft.Groups.Count == 0) {
                lvwAircraft.Groups.Add(new ListViewGroup("Aircraft in my Library"));
                lvwAircraft.Groups.Add(new ListViewGroup("Current Route"));
                lvwAircraft.Groups.Add(new ListViewGroup(LanguageStrings.HeadingOther));
            }
            this.lvwAircraft.BeginUpdate();
            lvwAircraft.Items.Clear();
            // Works on a copy of ValidAircraft sorted by FriendlyNameAndRegistration using
            // string.CompareTo, so the manager's own list is left untouched.
            List<Aircraft> sortedList = new List<Aircraft>(environment.AircraftManager.ValidAircraft);
            sortedList.Sort(delegate (Aircraft s1, Aircraft s2) {
                return s1.FriendlyNameAndRegistration.CompareTo(s2.FriendlyNameAndRegistration);
            });
            foreach (Aircraft aircraft in sortedList) {
                AddAircraftToListview(lvwAircraft.Groups[0], aircraft);
            }
            // The trip's aircraft gets its own group only when it is real and absent from the
            // library, so it is never listed twice.
            if (!environment.Trip.Aircraft.IsPlaceholder && !environment.AircraftManager.Contains(environment.Trip.Aircraft)) {
                AddAircraftToListview(lvwAircraft.Groups[1], environment.Trip.Aircraft);
            }
            // The default aircraft is appended on every rebuild, so the list always has at least
            // one entry.
            AddAircraftToListview(lvwAircraft.Groups[2], Aircraft.Default);
            this.lvwAircraft.EndUpdate();

            // Find the selected aircraft
            SelectAircraft(selectAircraft);
        }

        /// <summary>
        /// Tag keeps the aircraft object itself; FindListViewItemForAircraft and SelectedAircraft
        /// read it back. ImageIndex is the airframe type's integer value, which matches the icon
        /// order built above.
        /// </summary>
        private void AddAircraftToListview(ListViewGroup group, Aircraft aircraft) {
            ListViewItem item = new ListViewItem(new string[] {
				aircraft.Name,
				(aircraft.Registration.Length != 0) ? aircraft.Registration : "No Registration"
			});
            item.Tag = aircraft;
            item.ImageIndex = (int)aircraft.AirframeType;
            item.Group = group;
            lvwAircraft.Items.Add(item);
        }

        /// <summary>
        /// Linear search using == on Aircraft; returns -1 when nothing matches, including for null.
        /// </summary>
        private int FindListViewItemForAircraft(Aircraft aircraft) {
            for (int i = 0; i < lvwAircraft.Items.Count; ++i) {
                if ((Aircraft)lvwAircraft.Items[i].Tag == aircraft)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The selection handler is called directly at the end, so button states are refreshed even
        /// when the aircraft was not found and nothing got selected.
        /// </summary>
        private void SelectAircraft(Aircraft aircraft) {
            int index = FindListViewItemForAircraft(aircraft);
            if (index != -1) {
                lvwAircraft.FocusedItem = lvwAircraft.Items[index];
                lvwAircraft.SelectedIndices.Add(index);
                lvwAircraft.EnsureVisible(index);
            }
            lvwAircraft_SelectedIndexChanged(lvwAircraft, EventArgs.Empty);
        }

        /// <summary>
        /// Setting DialogResult closes the modal form; btnClose instead returns Cancel and leaves
        /// the trip unchanged.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e) {
            Aircraft selectedAircraft = SelectedAircraft;
            environment.Trip.Aircraft = selectedAircraft;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Delete and Duplicate need a library member, and Edit needs any non-placeholder aircraft.
        /// Use needs only a selection. Add to Library appears only for a real aircraft outside the
        /// library, such as the Current Route entry.
        /// </summary>
        private void UpdateButtonValidity() {
            var selected = lvwAircraft.SelectedItems.Count == 1 ? (Aircraft)lvwAircraft.SelectedItems[0].Tag : null;
            this.buttonDelete.Enabled = selected != null && environment.AircraftManager.Contains(selected);
            this.buttonDuplicate.Enabled = selected != null && environment.AircraftManager.Contains(selected);
            this.buttonEdit.Enabled = selected != null && !selected.IsPlaceholder;
            this.btnUseAircraft.Enabled = selected != null;
            this.buttonAddToLibrary.Visible = selected != null && !selected.IsPlaceholder && !environment.AircraftManager.Contains(selected);
        }

        private void buttonEdit_Click(object sender, EventArgs e) {
            Aircraft aircraft = SelectedAircraft;
            using (AircraftPropertiesWindow properties = new AircraftPropertiesWindow(environment.AircraftManager, aircraft, false)) {
                properties.ShowDialog(this);
            }
        }

        /// <summary>
        /// Online, the notice is posted with BeginInvoke so it waits for the message loop instead
        /// of blocking before the cloud browser opens. Offline, a yes/no prompt runs
        /// ShowCreateFromScratch on yes.
        /// </summary>
        private void buttonCreate_Click(object sender, EventArgs e) {
            // If we are connected to the internet, offer the aircraft available online
            if (environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable) {
                BeginInvoke((EventHandler)delegate {
                    UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNewAircraftOnline);
                });

                ShowAircraftInPublicCloud();       
            } else {
                UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeNewAircraftOffline, ShowCreateFromScratch);
            }
        }

        /// <summary>
        /// Starts from a PA28 template; the new aircraft is selected only if the properties window
        /// returns OK.
        /// </summary>
        private void ShowCreateFromScratch() {
            Aircraft newAircraft = Aircraft.CreatePA28("New Aircraft");
            using (AircraftPropertiesWindow properties = new AircraftPropertiesWindow(environment.AircraftManager, newAircraft, true)) {
                if (properties.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            SelectAircraft(newAircraft);
        }

        private void ShowAircraftInPublicCloud() {
            // Reads the chosen file as XML and deserializes the first Aircraft element into a
            // fresh basic aircraft. A file without such an element is ignored silently. Add
            // failures are reported as an error message instead of being thrown.
            CloudStorageOpenDialog.OpenFileShell(environment.ConnectivityQueue, CloudStorageRoot.Public, ".aircraft", false, null, delegate (string filename, Stream stream, CloudStorageFile entry) {
                XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
                if (!reader.ReadToFollowing("Aircraft"))
                    return;
                Aircraft aircraft = Aircraft.CreateBasic("temp");
                AircraftSerializationServices.DeserializeAircraft(aircraft, reader);

                try {
                    environment.AircraftManager.AddNewAircraft(aircraft);
                    PopulateAircraft(aircraft);
                    UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNewAircraftConfigure);
                } catch (Exception ex) {
                    UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                }
            });
        }

        /// <summary>
        /// Delete is enabled only for library aircraft, so a matching file is expected. After
        /// deletion the list is rebuilt with no selection.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e) {
            AircraftFile file = environment.AircraftManager.FindFileForAircraft(SelectedAircraft);
            DialogResult result = MessageBox.Show(this, String.Format(LanguageStrings.NoticeConfirmDelete, file.Aircraft.FriendlyNameAndRegistration), Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes) {
                try {
                    environment.AircraftManager.DeleteFile(file);
                    PopulateAircraft(null);
                } catch (Exception ex) {
                    UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                }
            }
        }

        /// <summary>
        /// Null unless exactly one item is selected; the list does not allow multiple selection.
        /// </summary>
        private Aircraft SelectedAircraft {
            get { return lvwAircraft.SelectedItems.Count == 1 ? (Aircraft)lvwAircraft.SelectedItems[0].Tag : null; }
        }

        /// <summary>
        /// Schedules one simulated click on Add Aircraft 250 ms later.
        /// </summary>
        public void StartImmediateCreateTimer() {
            immediateCreateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(250));
            immediateCreateTimer.Tick += OnImmediateCreateTimerTick;
            immediateCreateTimer.Start();
        }

        /// <summary>
        /// The timer is unhooked and disposed on its first tick, so the click happens only once.
        /// </summary>
        private void OnImmediateCreateTimerTick(object sender, EventArgs e) {
            immediateCreateTimer.Tick -= OnImmediateCreateTimerTick;
            immediateCreateTimer.Dispose();
            immediateCreateTimer = null;
            buttonCreate.PerformClick();
        }

        private void lvwAircraft_SelectedIndexChanged(object sender, EventArgs e) {
            UpdateButtonValidity();
        }

        /// <summary>
        /// Double-click or Enter opens the editor through PerformClick.
        /// </summary>
        private void lvwAircraft_ItemActivate(object sender, EventArgs e) {
            if (lvwAircraft.SelectedItems.Count != 1)
                return;

            buttonEdit.PerformClick();
        }

        /// <summary>
        /// Sync needs an internet connection; without one the user only gets a notice.
        /// </summary>
        private void buttonSync_Click(object sender, EventArgs e) {
            if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable) {
                UserInterfaceServices.Instance.ShowMessage(Properties.LanguageStrings.NoticeNoInternetConnection);
                return;
            }

            LaunchSyncCore();
        }

        /// <summary>
        /// The sync screen calls OnNotifyChanges when it changes aircraft on disk.
        /// </summary>
        private void LaunchSyncCore() {
            using (AircraftSyncScreen uploadForm = new AircraftSyncScreen(environment, OnNotifyChanges)) {
                uploadForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Duplicates are removed before the library is reloaded from disk.
        /// </summary>
        private void OnNotifyChanges() {
            environment.AircraftManager.DeleteDuplicates(environment.Trip.Aircraft);
            environment.AircraftManager.RefreshFromDisk();
        }

        private void buttonDuplicate_Click(object sender, EventArgs e) {
            try {
                environment.AircraftManager.Duplicate(SelectedAircraft);
            } catch (Exception ex) {
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            }
        }

        private void buttonAddToLibrary_Click(object sender, EventArgs e) {
            try {
                environment.AircraftManager.AddNewAircraft(SelectedAircraft);
            } catch (Exception ex) {
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Designer layout. The list uses Tile view, and the 24×24 image size set here is replaced
        /// by the scaled size on the first PopulateAircraft call.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AircraftManagerScreen));
            this.btnClose = new Button();
            this.btnUseAircraft = new Button();
            this.panel1 = new Panel();
            this.toolStrip1 = new ToolStrip();
            this.buttonCreate = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.buttonSync = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.buttonDelete = new ToolStripButton();
            this.buttonEdit = new ToolStripButton();
            this.buttonDuplicate = new ToolStripButton();
            this.buttonAddToLibrary = new ToolStripButton();
            this.lvwAircraft = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.ilAircraftSymbols = new ImageList(this.components);
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(457, 13);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(102, 28);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // btnUseAircraft
            // 
            this.btnUseAircraft.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnUseAircraft.Location = new Point(349, 13);
            this.btnUseAircraft.Name = "btnUseAircraft";
            this.btnUseAircraft.Size = new Size(102, 28);
            this.btnUseAircraft.TabIndex = 0;
            this.btnUseAircraft.Text = "&Use Aircraft";
            this.btnUseAircraft.UseVisualStyleBackColor = true;
            this.btnUseAircraft.Click += btnOK_Click;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnUseAircraft);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 322);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(568, 53);
            this.panel1.TabIndex = 9;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.buttonCreate,
                this.toolStripSeparator1,
                this.buttonSync,
                this.toolStripSeparator3,
                this.buttonDelete,
                this.buttonEdit,
                this.buttonDuplicate,
                this.buttonAddToLibrary
            });
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(568, 25);
            this.toolStrip1.TabIndex = 10;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // buttonCreate
            // 
            this.buttonCreate.Image = (Image)resources.GetObject("buttonCreate.Image");
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Size = new Size(85, 22);
            this.buttonCreate.Text = "Add Aircraft";
            this.buttonCreate.Click += buttonCreate_Click;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // buttonSync
            // 
            this.buttonSync.Image = (Image)resources.GetObject("buttonSync.Image");
            this.buttonSync.ImageTransparentColor = Color.Magenta;
            this.buttonSync.Name = "buttonSync";
            this.buttonSync.Size = new Size(103, 22);
            this.buttonSync.Text = "Sync with Cloud";
            this.buttonSync.Click += buttonSync_Click;
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(6, 25);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Image = (Image)resources.GetObject("buttonDelete.Image");
            this.buttonDelete.ImageTransparentColor = Color.Magenta;
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(58, 22);
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.Click += buttonDelete_Click;
            // 
            // buttonEdit
            // 
            this.buttonEdit.Image = (Image)resources.GetObject("buttonEdit.Image");
            this.buttonEdit.ImageTransparentColor = Color.Magenta;
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new Size(45, 22);
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.Click += buttonEdit_Click;
            // 
            // buttonDuplicate
            // 
            this.buttonDuplicate.Name = "buttonDuplicate";
            this.buttonDuplicate.Size = new Size(55, 22);
            this.buttonDuplicate.Text = "Duplicate";
            this.buttonDuplicate.Click += buttonDuplicate_Click;
            // 
            // buttonAddToLibrary
            // 
            this.buttonAddToLibrary.Name = "buttonAddToLibrary";
            this.buttonAddToLibrary.Size = new Size(79, 22);
            this.buttonAddToLibrary.Text = "Add to Library";
            this.buttonAddToLibrary.Visible = false;
            this.buttonAddToLibrary.Click += buttonAddToLibrary_Click;
            // 
            // lvwAircraft
            // 
            this.lvwAircraft.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2
            });
            this.lvwAircraft.Dock = DockStyle.Fill;
            this.lvwAircraft.FullRowSelect = true;
            this.lvwAircraft.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvwAircraft.HideSelection = false;
            this.lvwAircraft.LargeImageList = this.ilAircraftSymbols;
            this.lvwAircraft.Location = new Point(0, 25);
            this.lvwAircraft.MultiSelect = false;
            this.lvwAircraft.Name = "lvwAircraft";
            this.lvwAircraft.Size = new Size(568, 297);
            this.lvwAircraft.SmallImageList = this.ilAircraftSymbols;
            this.lvwAircraft.TabIndex = 0;
            this.lvwAircraft.UseCompatibleStateImageBehavior = false;
            this.lvwAircraft.View = View.Tile;
            this.lvwAircraft.ItemActivate += lvwAircraft_ItemActivate;
            this.lvwAircraft.SelectedIndexChanged += lvwAircraft_SelectedIndexChanged;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 348;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Registration";
            this.columnHeader2.Width = 139;
            // 
            // ilAircraftSymbols
            // 
            this.ilAircraftSymbols.ColorDepth = ColorDepth.Depth32Bit;
            this.ilAircraftSymbols.ImageSize = new Size(24, 24);
            this.ilAircraftSymbols.TransparentColor = Color.Transparent;
            // 
            // AircraftManagerScreen
            // 
            this.AcceptButton = this.btnUseAircraft;
            this.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(568, 375);
            this.Controls.Add(this.lvwAircraft);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(480, 333);
            this.Name = "AircraftManagerScreen";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Aircraft Library";
            this.Load += AircraftManager_Load;
            this.panel1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
