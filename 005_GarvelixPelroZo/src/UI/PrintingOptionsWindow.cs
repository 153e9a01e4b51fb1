/*
 * Presents a modal dialog for editing briefing-pack printing settings. The constructor keeps the
 * three option objects it is given. The Load handler copies their values into check boxes and spin
 * boxes. The OK handler writes the controls back into those objects and then sets DialogResult.OK.
 * Cancel is wired only through its designer DialogResult, so closing that way writes nothing back.
 */
#region Using Directives

using System;
using System.Windows.Forms;

using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;

#endregion

namespace Garvelix.PelroZo.UI
{
	
	
	internal class PrintingOptionsWindow : System.Windows.Forms.Form
	{
		#region Private Fields
		
		BriefingPackOptions printingOptions;
		PlogGenerationOptions plogOptions;
		/// <summary>
		/// Taken once in the constructor, so Load and OK both work on this same column object even
		/// if PlanningColumns is later assigned another.
		/// </summary>
		PlogColumnOptions columns;
		EnrouteChartPrintingOptions enrouteChartOptions;
		
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// plogOptions must not be null, because its PlanningColumns is read here. The other two
		/// arguments are first dereferenced in the Load handler.
		/// </summary>
		public PrintingOptionsWindow( 
			BriefingPackOptions printingOptions, 
			PlogGenerationOptions plogOptions, 
			EnrouteChartPrintingOptions enrouteChartOptions )
		{
			this.printingOptions = printingOptions;
			this.plogOptions = plogOptions;
			this.columns = plogOptions.PlanningColumns;
			this.enrouteChartOptions = enrouteChartOptions;
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		#endregion
		
		#region On Load
		
		/// <summary>
		/// Runs on the form's Load event, after InitializeComponent has set every spin box's
		/// Minimum and Maximum. Assigning NumericUpDown.Value outside that range throws
		/// ArgumentOutOfRangeException, so the stored options must already lie within the designer
		/// ranges. For example, a FontSizeMM of 2.5 fails against the 3 to 7 range.
		/// </summary>
		private void PrintingOptionsWindow_Load(object sender, System.EventArgs e)
		{
			nudFontHeight.Value = (decimal)printingOptions.FontSizeMM;
			chkRichColors.Checked = printingOptions.UseRichColors;

			chkShowAirspaceAbove.Checked = columns.ShowAirspaceAbove;
			chkShowPlannedCruiseLevel.Checked = columns.ShowPlannedCruiseLevel;
			// The speed check box is bound to ShowPlannedCruisePower.
			chkShowIasTas.Checked = columns.ShowPlannedCruisePower;
			chkShowTrueTrack.Checked = columns.ShowTrueTrack;
			chkShowMagneticTrack.Checked = columns.ShowMagTrack;
			chkShowWind.Checked = columns.ShowWind;
			chkShowMagneticHeading.Checked = columns.ShowMagHeading;
			chkShowGroundspeed.Checked = columns.ShowGroundSpeed;
			chkCumulativeDistance.Checked = columns.ShowCumulativeDistance;
			chkShowTime.Checked = columns.ShowTime;
			chkShowRNav.Checked = columns.ShowRNav;
			chkShowPosition.Checked = columns.ShowPosition;
			// Wind calculation output is a plog-level option rather than a column flag, though its
			// check box sits on the same tab.
			chkShowWindCalculations.Checked = plogOptions.ShowWindCalculations;

			chkShowEtaAta.Checked = columns.ShowEtaAta;
            chkShowFuelRemaining.Checked = columns.ShowFuelRemaining;
			chkShowMinimumFuel.Checked = columns.ShowMinimumFuel;
			chkCumulativeTime.Checked = columns.ShowCumulativeTime;

			chkPopulateEta.Checked = plogOptions.PopulateEta;
	
			chkShowCommFrequencies.Checked = plogOptions.ShowCommunicationFrequencies;
			chkShowNavFrequencies.Checked = plogOptions.ShowNavigationAidFrequencies;
			chkStartFrequenciesOnNewPage.Checked = plogOptions.FrequenciesOnNewPage;

			// Chart scale must be 100,000 to 1,500,000 and the index trigger 2 to 99. The virtual
			// radar horizontal scale must be 50,000 to 1,500,000, the vertical scale 10,000 to
			// 100,000, and both margins 1,000 to 10,000, or the assignment throws.
			nudEnrouteChartScale.Value = enrouteChartOptions.Scale;
			nudIndexPageTrigger.Value = enrouteChartOptions.MinimumIndexTrigger;
			nudVRHScale.Value = enrouteChartOptions.VirtualRadarScale;
			nudVRVScale.Value = enrouteChartOptions.VirtualRadarVerticalScale;
			nudShowFeetBelowRoute.Value = enrouteChartOptions.ShowBelow;
			nudShowFeetAboveRoute.Value = enrouteChartOptions.ShowAbove;
		}
		
		#endregion
		
		#region OK Handler
		
		/// <summary>
		/// Nothing is validated here because each spin box already limits its value to its range.
		/// Setting DialogResult closes the dialog once this handler returns when it was shown with
		/// ShowDialog.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The font spin box keeps two decimal places and steps by 0.25, so a value such as
			// 4.75 survives the conversion to float.
			printingOptions.FontSizeMM = (float)nudFontHeight.Value;
			printingOptions.UseRichColors = chkRichColors.Checked;

			columns.ShowAirspaceAbove = chkShowAirspaceAbove.Checked;
			columns.ShowPlannedCruiseLevel = chkShowPlannedCruiseLevel.Checked;
			columns.ShowPlannedCruisePower = chkShowIasTas.Checked;
			columns.ShowTrueTrack = chkShowTrueTrack.Checked;
			columns.ShowMagTrack = chkShowMagneticTrack.Checked;
			columns.ShowWind = chkShowWind.Checked;
			columns.ShowMagHeading = chkShowMagneticHeading.Checked;
			columns.ShowGroundSpeed = chkShowGroundspeed.Checked;
			columns.ShowCumulativeDistance = chkCumulativeDistance.Checked;
			columns.ShowTime = chkShowTime.Checked;
			columns.ShowRNav = chkShowRNav.Checked;
			columns.ShowPosition = chkShowPosition.Checked;
			plogOptions.ShowWindCalculations = chkShowWindCalculations.Checked;

			columns.ShowEtaAta = chkShowEtaAta.Checked;
            columns.ShowFuelRemaining = chkShowFuelRemaining.Checked;
			columns.ShowMinimumFuel = chkShowMinimumFuel.Checked;
			columns.ShowCumulativeTime = chkCumulativeTime.Checked;

			plogOptions.PopulateEta = chkPopulateEta.Checked;
	
			plogOptions.ShowCommunicationFrequencies = chkShowCommFrequencies.Checked;
			plogOptions.ShowNavigationAidFrequencies = chkShowNavFrequencies.Checked;
			plogOptions.FrequenciesOnNewPage = chkStartFrequenciesOnNewPage.Checked;

			// These spin boxes show no decimal places, so the int casts keep their values; a chart
			// scale of 250,000 is stored as 250000.
			enrouteChartOptions.Scale = (int)nudEnrouteChartScale.Value;
			enrouteChartOptions.MinimumIndexTrigger = (int)nudIndexPageTrigger.Value;
			enrouteChartOptions.VirtualRadarScale = (int)nudVRHScale.Value;
			enrouteChartOptions.VirtualRadarVerticalScale = (int)nudVRVScale.Value;
			enrouteChartOptions.ShowBelow = (int)nudShowFeetBelowRoute.Value;
			enrouteChartOptions.ShowAbove = (int)nudShowFeetAboveRoute.Value;

			this.DialogResult = DialogResult.OK;
		}
		
		#endregion

		/// <summary>
		/// Disposes the designer component container when called with disposing true; the base Form
		/// disposes the child controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage pageEnrouteCharts;
		private System.Windows.Forms.NumericUpDown nudIndexPageTrigger;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TabPage pagePilotsLog;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox chkShowCommFrequencies;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkShowFuelRemaining;
		private System.Windows.Forms.CheckBox chkPopulateEta;
		private System.Windows.Forms.CheckBox chkShowEtaAta;
		private System.Windows.Forms.CheckBox chkShowWindCalculations;
		private System.Windows.Forms.CheckBox chkShowMagneticTrack;
		private System.Windows.Forms.CheckBox chkShowRNav;
		private System.Windows.Forms.CheckBox chkShowPosition;
		private System.Windows.Forms.CheckBox chkShowIasTas;
		private System.Windows.Forms.CheckBox chkCumulativeTime;
		private System.Windows.Forms.CheckBox chkCumulativeDistance;
		private System.Windows.Forms.CheckBox chkRichColors;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.NumericUpDown nudVRHScale;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.NumericUpDown nudEnrouteChartScale;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.NumericUpDown nudVRVScale;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.NumericUpDown nudShowFeetAboveRoute;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.NumericUpDown nudShowFeetBelowRoute;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown nudFontHeight;
		private System.Windows.Forms.CheckBox chkShowPlannedCruiseLevel;
		private System.Windows.Forms.CheckBox chkShowTrueTrack;
		private System.Windows.Forms.CheckBox chkShowWind;
		private System.Windows.Forms.CheckBox chkShowMagneticHeading;
		private System.Windows.Forms.CheckBox chkShowGroundspeed;
		private System.Windows.Forms.CheckBox chkShowTime;
		private System.Windows.Forms.CheckBox chkShowNavFrequencies;
		private System.Windows.Forms.CheckBox chkStartFrequenciesOnNewPage;
		private System.Windows.Forms.CheckBox chkShowAirspaceAbove;
		private System.Windows.Forms.CheckBox chkShowMinimumFuel;
		
		/// <summary>
		/// Builds two tabs and the controls above them. The Pilot Log tab holds the column flags
		/// and frequency options, the Charts tab holds the enroute chart and virtual radar
		/// settings, and the text size and colour controls sit above the tabs. Each spin box is
		/// bracketed by BeginInit and EndInit so that its range and value are applied together. In
		/// the font box, the Increment decimal is 0.25 and the initial Value is 4.5. AcceptButton
		/// and CancelButton map Enter to OK and Escape to Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.pagePilotsLog = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.chkShowRNav = new System.Windows.Forms.CheckBox();
			this.chkShowPosition = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkShowTime = new System.Windows.Forms.CheckBox();
			this.chkCumulativeTime = new System.Windows.Forms.CheckBox();
			this.chkCumulativeDistance = new System.Windows.Forms.CheckBox();
			this.chkShowPlannedCruiseLevel = new System.Windows.Forms.CheckBox();
			this.chkShowIasTas = new System.Windows.Forms.CheckBox();
			this.chkShowFuelRemaining = new System.Windows.Forms.CheckBox();
			this.chkShowEtaAta = new System.Windows.Forms.CheckBox();
			this.chkShowTrueTrack = new System.Windows.Forms.CheckBox();
			this.chkShowGroundspeed = new System.Windows.Forms.CheckBox();
			this.chkShowMagneticHeading = new System.Windows.Forms.CheckBox();
			this.chkShowWind = new System.Windows.Forms.CheckBox();
			this.chkShowMagneticTrack = new System.Windows.Forms.CheckBox();
			this.chkShowWindCalculations = new System.Windows.Forms.CheckBox();
			this.chkPopulateEta = new System.Windows.Forms.CheckBox();
			this.chkShowNavFrequencies = new System.Windows.Forms.CheckBox();
			this.chkStartFrequenciesOnNewPage = new System.Windows.Forms.CheckBox();
			this.chkShowCommFrequencies = new System.Windows.Forms.CheckBox();
			this.pageEnrouteCharts = new System.Windows.Forms.TabPage();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.nudShowFeetAboveRoute = new System.Windows.Forms.NumericUpDown();
			this.label12 = new System.Windows.Forms.Label();
			this.nudShowFeetBelowRoute = new System.Windows.Forms.NumericUpDown();
			this.label11 = new System.Windows.Forms.Label();
			this.nudVRVScale = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.nudVRHScale = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.nudEnrouteChartScale = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.nudIndexPageTrigger = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.chkRichColors = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.nudFontHeight = new System.Windows.Forms.NumericUpDown();
			this.chkShowAirspaceAbove = new System.Windows.Forms.CheckBox();
			this.chkShowMinimumFuel = new System.Windows.Forms.CheckBox();
			this.tabControl1.SuspendLayout();
			this.pagePilotsLog.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.pageEnrouteCharts.SuspendLayout();
			this.groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudShowFeetAboveRoute)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudShowFeetBelowRoute)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudVRVScale)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudVRHScale)).BeginInit();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudEnrouteChartScale)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudIndexPageTrigger)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudFontHeight)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(283, 394);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(202, 394);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.pagePilotsLog);
			this.tabControl1.Controls.Add(this.pageEnrouteCharts);
			this.tabControl1.Location = new System.Drawing.Point(12, 45);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(346, 344);
			this.tabControl1.TabIndex = 4;
			// 
			// pagePilotsLog
			// 
			this.pagePilotsLog.Controls.Add(this.groupBox2);
			this.pagePilotsLog.Controls.Add(this.groupBox1);
			this.pagePilotsLog.Controls.Add(this.chkShowWindCalculations);
			this.pagePilotsLog.Controls.Add(this.chkPopulateEta);
			this.pagePilotsLog.Controls.Add(this.chkShowNavFrequencies);
			this.pagePilotsLog.Controls.Add(this.chkStartFrequenciesOnNewPage);
			this.pagePilotsLog.Controls.Add(this.chkShowCommFrequencies);
			this.pagePilotsLog.Location = new System.Drawing.Point(4, 22);
			this.pagePilotsLog.Name = "pagePilotsLog";
			this.pagePilotsLog.Padding = new System.Windows.Forms.Padding(8, 12, 8, 6);
			this.pagePilotsLog.Size = new System.Drawing.Size(338, 318);
			this.pagePilotsLog.TabIndex = 1;
			this.pagePilotsLog.Text = "Pilot Log";
			this.pagePilotsLog.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.chkShowRNav);
			this.groupBox2.Controls.Add(this.chkShowPosition);
			this.groupBox2.Location = new System.Drawing.Point(11, 192);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new System.Windows.Forms.Padding(3, 6, 3, 3);
			this.groupBox2.Size = new System.Drawing.Size(316, 51);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Extra Turningpoint Information";
			// 
			// chkShowRNav
			// 
			this.chkShowRNav.AutoSize = true;
			this.chkShowRNav.Location = new System.Drawing.Point(22, 23);
			this.chkShowRNav.Name = "chkShowRNav";
			this.chkShowRNav.Size = new System.Drawing.Size(91, 17);
			this.chkShowRNav.TabIndex = 0;
			this.chkShowRNav.Text = "RNav Vectors";
			this.chkShowRNav.UseVisualStyleBackColor = true;
			// 
			// chkShowPosition
			// 
			this.chkShowPosition.AutoSize = true;
			this.chkShowPosition.Location = new System.Drawing.Point(174, 23);
			this.chkShowPosition.Name = "chkShowPosition";
			this.chkShowPosition.Size = new System.Drawing.Size(63, 17);
			this.chkShowPosition.TabIndex = 1;
			this.chkShowPosition.Text = "Position";
			this.chkShowPosition.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.chkShowTime);
			this.groupBox1.Controls.Add(this.chkCumulativeTime);
			this.groupBox1.Controls.Add(this.chkCumulativeDistance);
			this.groupBox1.Controls.Add(this.chkShowAirspaceAbove);
			this.groupBox1.Controls.Add(this.chkShowPlannedCruiseLevel);
			this.groupBox1.Controls.Add(this.chkShowIasTas);
			this.groupBox1.Controls.Add(this.chkShowMinimumFuel);
			this.groupBox1.Controls.Add(this.chkShowFuelRemaining);
			this.groupBox1.Controls.Add(this.chkShowEtaAta);
			this.groupBox1.Controls.Add(this.chkShowTrueTrack);
			this.groupBox1.Controls.Add(this.chkShowGroundspeed);
			this.groupBox1.Controls.Add(this.chkShowMagneticHeading);
			this.groupBox1.Controls.Add(this.chkShowWind);
			this.groupBox1.Controls.Add(this.chkShowMagneticTrack);
			this.groupBox1.Location = new System.Drawing.Point(11, 38);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 6, 3, 3);
			this.groupBox1.Size = new System.Drawing.Size(316, 148);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Columns";
			// 
			// chkShowTime
			// 
			this.chkShowTime.AutoSize = true;
			this.chkShowTime.Location = new System.Drawing.Point(174, 54);
			this.chkShowTime.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowTime.Name = "chkShowTime";
			this.chkShowTime.Size = new System.Drawing.Size(48, 17);
			this.chkShowTime.TabIndex = 9;
			this.chkShowTime.Text = "Time";
			this.chkShowTime.UseVisualStyleBackColor = true;
			// 
			// chkCumulativeTime
			// 
			this.chkCumulativeTime.AutoSize = true;
			this.chkCumulativeTime.Location = new System.Drawing.Point(174, 71);
			this.chkCumulativeTime.Margin = new System.Windows.Forms.Padding(0);
			this.chkCumulativeTime.Name = "chkCumulativeTime";
			this.chkCumulativeTime.Size = new System.Drawing.Size(104, 17);
			this.chkCumulativeTime.TabIndex = 10;
			this.chkCumulativeTime.Text = "Cumulative Time";
			this.chkCumulativeTime.UseVisualStyleBackColor = true;
			// 
			// chkCumulativeDistance
			// 
			this.chkCumulativeDistance.AutoSize = true;
			this.chkCumulativeDistance.Location = new System.Drawing.Point(174, 37);
			this.chkCumulativeDistance.Margin = new System.Windows.Forms.Padding(0);
			this.chkCumulativeDistance.Name = "chkCumulativeDistance";
			this.chkCumulativeDistance.Size = new System.Drawing.Size(123, 17);
			this.chkCumulativeDistance.TabIndex = 8;
			this.chkCumulativeDistance.Text = "Cumulative Distance";
			this.chkCumulativeDistance.UseVisualStyleBackColor = true;
			// 
			// chkShowPlannedCruiseLevel
			// 
			this.chkShowPlannedCruiseLevel.AutoSize = true;
			this.chkShowPlannedCruiseLevel.Location = new System.Drawing.Point(22, 37);
			this.chkShowPlannedCruiseLevel.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowPlannedCruiseLevel.Name = "chkShowPlannedCruiseLevel";
			this.chkShowPlannedCruiseLevel.Size = new System.Drawing.Size(125, 17);
			this.chkShowPlannedCruiseLevel.TabIndex = 1;
			this.chkShowPlannedCruiseLevel.Text = "Planned Cruise Level";
			this.chkShowPlannedCruiseLevel.UseVisualStyleBackColor = true;
			// 
			// chkShowIasTas
			// 
			this.chkShowIasTas.AutoSize = true;
			this.chkShowIasTas.Location = new System.Drawing.Point(22, 54);
			this.chkShowIasTas.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowIasTas.Name = "chkShowIasTas";
			this.chkShowIasTas.Size = new System.Drawing.Size(130, 17);
			this.chkShowIasTas.TabIndex = 2;
			this.chkShowIasTas.Text = "Planned Cruise Speed";
			this.chkShowIasTas.UseVisualStyleBackColor = true;
			// 
			// chkShowFuelRemaining
			// 
			this.chkShowFuelRemaining.AutoSize = true;
			this.chkShowFuelRemaining.Location = new System.Drawing.Point(174, 88);
			this.chkShowFuelRemaining.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowFuelRemaining.Name = "chkShowFuelRemaining";
			this.chkShowFuelRemaining.Size = new System.Drawing.Size(98, 17);
			this.chkShowFuelRemaining.TabIndex = 11;
			this.chkShowFuelRemaining.Text = "Fuel Remaining";
			this.chkShowFuelRemaining.UseVisualStyleBackColor = true;
			// 
			// chkShowEtaAta
			// 
			this.chkShowEtaAta.AutoSize = true;
			this.chkShowEtaAta.Location = new System.Drawing.Point(174, 122);
			this.chkShowEtaAta.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowEtaAta.Name = "chkShowEtaAta";
			this.chkShowEtaAta.Size = new System.Drawing.Size(89, 17);
			this.chkShowEtaAta.TabIndex = 13;
			this.chkShowEtaAta.Text = "ETA and ATA";
			this.chkShowEtaAta.UseVisualStyleBackColor = true;
			// 
			// chkShowTrueTrack
			// 
			this.chkShowTrueTrack.AutoSize = true;
			this.chkShowTrueTrack.Location = new System.Drawing.Point(22, 71);
			this.chkShowTrueTrack.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowTrueTrack.Name = "chkShowTrueTrack";
			this.chkShowTrueTrack.Size = new System.Drawing.Size(77, 17);
			this.chkShowTrueTrack.TabIndex = 3;
			this.chkShowTrueTrack.Text = "True Track";
			this.chkShowTrueTrack.UseVisualStyleBackColor = true;
			// 
			// chkShowGroundspeed
			// 
			this.chkShowGroundspeed.AutoSize = true;
			this.chkShowGroundspeed.Location = new System.Drawing.Point(174, 20);
			this.chkShowGroundspeed.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowGroundspeed.Name = "chkShowGroundspeed";
			this.chkShowGroundspeed.Size = new System.Drawing.Size(94, 17);
			this.chkShowGroundspeed.TabIndex = 7;
			this.chkShowGroundspeed.Text = "Ground Speed";
			this.chkShowGroundspeed.UseVisualStyleBackColor = true;
			// 
			// chkShowMagneticHeading
			// 
			this.chkShowMagneticHeading.AutoSize = true;
			this.chkShowMagneticHeading.Location = new System.Drawing.Point(22, 122);
			this.chkShowMagneticHeading.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowMagneticHeading.Name = "chkShowMagneticHeading";
			this.chkShowMagneticHeading.Size = new System.Drawing.Size(111, 17);
			this.chkShowMagneticHeading.TabIndex = 6;
			this.chkShowMagneticHeading.Text = "Magnetic Heading";
			this.chkShowMagneticHeading.UseVisualStyleBackColor = true;
			// 
			// chkShowWind
			// 
			this.chkShowWind.AutoSize = true;
			this.chkShowWind.Location = new System.Drawing.Point(22, 105);
			this.chkShowWind.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowWind.Name = "chkShowWind";
			this.chkShowWind.Size = new System.Drawing.Size(50, 17);
			this.chkShowWind.TabIndex = 5;
			this.chkShowWind.Text = "Wind";
			this.chkShowWind.UseVisualStyleBackColor = true;
			// 
			// chkShowMagneticTrack
			// 
			this.chkShowMagneticTrack.AutoSize = true;
			this.chkShowMagneticTrack.Location = new System.Drawing.Point(22, 88);
			this.chkShowMagneticTrack.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowMagneticTrack.Name = "chkShowMagneticTrack";
			this.chkShowMagneticTrack.Size = new System.Drawing.Size(98, 17);
			this.chkShowMagneticTrack.TabIndex = 4;
			this.chkShowMagneticTrack.Text = "Magnetic Track";
			this.chkShowMagneticTrack.UseVisualStyleBackColor = true;
			// 
			// chkShowWindCalculations
			// 
			this.chkShowWindCalculations.AutoSize = true;
			this.chkShowWindCalculations.Location = new System.Drawing.Point(11, 15);
			this.chkShowWindCalculations.Name = "chkShowWindCalculations";
			this.chkShowWindCalculations.Size = new System.Drawing.Size(171, 17);
			this.chkShowWindCalculations.TabIndex = 0;
			this.chkShowWindCalculations.Text = "Show Wind Calculation Output";
			this.chkShowWindCalculations.UseVisualStyleBackColor = true;
			// 
			// chkPopulateEta
			// 
			this.chkPopulateEta.AutoSize = true;
			this.chkPopulateEta.Location = new System.Drawing.Point(188, 15);
			this.chkPopulateEta.Name = "chkPopulateEta";
			this.chkPopulateEta.Size = new System.Drawing.Size(90, 17);
			this.chkPopulateEta.TabIndex = 1;
			this.chkPopulateEta.Text = "Populate ETA";
			this.chkPopulateEta.UseVisualStyleBackColor = true;
			// 
			// chkShowNavFrequencies
			// 
			this.chkShowNavFrequencies.AutoSize = true;
			this.chkShowNavFrequencies.Location = new System.Drawing.Point(176, 249);
			this.chkShowNavFrequencies.Name = "chkShowNavFrequencies";
			this.chkShowNavFrequencies.Size = new System.Drawing.Size(120, 17);
			this.chkShowNavFrequencies.TabIndex = 5;
			this.chkShowNavFrequencies.Text = "Navaid Frequencies";
			this.chkShowNavFrequencies.UseVisualStyleBackColor = true;
			// 
			// chkStartFrequenciesOnNewPage
			// 
			this.chkStartFrequenciesOnNewPage.AutoSize = true;
			this.chkStartFrequenciesOnNewPage.Location = new System.Drawing.Point(11, 271);
			this.chkStartFrequenciesOnNewPage.Name = "chkStartFrequenciesOnNewPage";
			this.chkStartFrequenciesOnNewPage.Size = new System.Drawing.Size(177, 17);
			this.chkStartFrequenciesOnNewPage.TabIndex = 6;
			this.chkStartFrequenciesOnNewPage.Text = "Start Frequencies on New Page";
			this.chkStartFrequenciesOnNewPage.UseVisualStyleBackColor = true;
			// 
			// chkShowCommFrequencies
			// 
			this.chkShowCommFrequencies.AutoSize = true;
			this.chkShowCommFrequencies.Location = new System.Drawing.Point(11, 249);
			this.chkShowCommFrequencies.Name = "chkShowCommFrequencies";
			this.chkShowCommFrequencies.Size = new System.Drawing.Size(159, 17);
			this.chkShowCommFrequencies.TabIndex = 4;
			this.chkShowCommFrequencies.Text = "Communication Frequencies";
			this.chkShowCommFrequencies.UseVisualStyleBackColor = true;
			// 
			// pageEnrouteCharts
			// 
			this.pageEnrouteCharts.Controls.Add(this.groupBox4);
			this.pageEnrouteCharts.Controls.Add(this.groupBox3);
			this.pageEnrouteCharts.Location = new System.Drawing.Point(4, 22);
			this.pageEnrouteCharts.Name = "pageEnrouteCharts";
			this.pageEnrouteCharts.Padding = new System.Windows.Forms.Padding(8, 12, 8, 6);
			this.pageEnrouteCharts.Size = new System.Drawing.Size(338, 318);
			this.pageEnrouteCharts.TabIndex = 0;
			this.pageEnrouteCharts.Text = "Charts";
			this.pageEnrouteCharts.UseVisualStyleBackColor = true;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this.label10);
			this.groupBox4.Controls.Add(this.nudShowFeetAboveRoute);
			this.groupBox4.Controls.Add(this.label12);
			this.groupBox4.Controls.Add(this.nudShowFeetBelowRoute);
			this.groupBox4.Controls.Add(this.label11);
			this.groupBox4.Controls.Add(this.nudVRVScale);
			this.groupBox4.Controls.Add(this.label2);
			this.groupBox4.Controls.Add(this.nudVRHScale);
			this.groupBox4.Controls.Add(this.label1);
			this.groupBox4.Location = new System.Drawing.Point(10, 110);
			this.groupBox4.Margin = new System.Windows.Forms.Padding(2);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Padding = new System.Windows.Forms.Padding(7);
			this.groupBox4.Size = new System.Drawing.Size(318, 140);
			this.groupBox4.TabIndex = 1;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Virtual Radar";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(186, 108);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(27, 13);
			this.label13.TabIndex = 9;
			this.label13.Text = "feet";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(186, 82);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(27, 13);
			this.label10.TabIndex = 6;
			this.label10.Text = "feet";
			// 
			// nudShowFeetAboveRoute
			// 
			this.nudShowFeetAboveRoute.Increment = new decimal(new int[] {
			500,
			0,
			0,
			0});
			this.nudShowFeetAboveRoute.Location = new System.Drawing.Point(113, 106);
			this.nudShowFeetAboveRoute.Maximum = new decimal(new int[] {
			10000,
			0,
			0,
			0});
			this.nudShowFeetAboveRoute.Minimum = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.nudShowFeetAboveRoute.Name = "nudShowFeetAboveRoute";
			this.nudShowFeetAboveRoute.Size = new System.Drawing.Size(67, 21);
			this.nudShowFeetAboveRoute.TabIndex = 8;
			this.nudShowFeetAboveRoute.Value = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(15, 108);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(73, 13);
			this.label12.TabIndex = 7;
			this.label12.Text = "Margin Above";
			// 
			// nudShowFeetBelowRoute
			// 
			this.nudShowFeetBelowRoute.Increment = new decimal(new int[] {
			500,
			0,
			0,
			0});
			this.nudShowFeetBelowRoute.Location = new System.Drawing.Point(113, 81);
			this.nudShowFeetBelowRoute.Maximum = new decimal(new int[] {
			10000,
			0,
			0,
			0});
			this.nudShowFeetBelowRoute.Minimum = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.nudShowFeetBelowRoute.Name = "nudShowFeetBelowRoute";
			this.nudShowFeetBelowRoute.Size = new System.Drawing.Size(67, 21);
			this.nudShowFeetBelowRoute.TabIndex = 5;
			this.nudShowFeetBelowRoute.Value = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(15, 82);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(70, 13);
			this.label11.TabIndex = 4;
			this.label11.Text = "Margin Below";
			// 
			// nudVRVScale
			// 
			this.nudVRVScale.Increment = new decimal(new int[] {
			5000,
			0,
			0,
			0});
			this.nudVRVScale.Location = new System.Drawing.Point(113, 47);
			this.nudVRVScale.Margin = new System.Windows.Forms.Padding(2);
			this.nudVRVScale.Maximum = new decimal(new int[] {
			100000,
			0,
			0,
			0});
			this.nudVRVScale.Minimum = new decimal(new int[] {
			10000,
			0,
			0,
			0});
			this.nudVRVScale.Name = "nudVRVScale";
			this.nudVRVScale.Size = new System.Drawing.Size(96, 21);
			this.nudVRVScale.TabIndex = 3;
			this.nudVRVScale.ThousandsSeparator = true;
			this.nudVRVScale.Value = new decimal(new int[] {
			50000,
			0,
			0,
			0});
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 49);
			this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(70, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Vertical Scale";
			// 
			// nudVRHScale
			// 
			this.nudVRHScale.Increment = new decimal(new int[] {
			50000,
			0,
			0,
			0});
			this.nudVRHScale.Location = new System.Drawing.Point(113, 23);
			this.nudVRHScale.Margin = new System.Windows.Forms.Padding(2);
			this.nudVRHScale.Maximum = new decimal(new int[] {
			1500000,
			0,
			0,
			0});
			this.nudVRHScale.Minimum = new decimal(new int[] {
			50000,
			0,
			0,
			0});
			this.nudVRHScale.Name = "nudVRHScale";
			this.nudVRHScale.Size = new System.Drawing.Size(96, 21);
			this.nudVRHScale.TabIndex = 1;
			this.nudVRHScale.ThousandsSeparator = true;
			this.nudVRHScale.Value = new decimal(new int[] {
			50000,
			0,
			0,
			0});
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 25);
			this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(83, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Horizontal Scale";
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox3.Controls.Add(this.nudEnrouteChartScale);
			this.groupBox3.Controls.Add(this.label6);
			this.groupBox3.Controls.Add(this.label14);
			this.groupBox3.Controls.Add(this.nudIndexPageTrigger);
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Location = new System.Drawing.Point(10, 14);
			this.groupBox3.Margin = new System.Windows.Forms.Padding(2);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Padding = new System.Windows.Forms.Padding(7);
			this.groupBox3.Size = new System.Drawing.Size(318, 91);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Enroute Charts";
			// 
			// nudEnrouteChartScale
			// 
			this.nudEnrouteChartScale.Increment = new decimal(new int[] {
			100000,
			0,
			0,
			0});
			this.nudEnrouteChartScale.Location = new System.Drawing.Point(113, 23);
			this.nudEnrouteChartScale.Margin = new System.Windows.Forms.Padding(2);
			this.nudEnrouteChartScale.Maximum = new decimal(new int[] {
			1500000,
			0,
			0,
			0});
			this.nudEnrouteChartScale.Minimum = new decimal(new int[] {
			100000,
			0,
			0,
			0});
			this.nudEnrouteChartScale.Name = "nudEnrouteChartScale";
			this.nudEnrouteChartScale.Size = new System.Drawing.Size(96, 21);
			this.nudEnrouteChartScale.TabIndex = 1;
			this.nudEnrouteChartScale.ThousandsSeparator = true;
			this.nudEnrouteChartScale.Value = new decimal(new int[] {
			100000,
			0,
			0,
			0});
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(174, 57);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(36, 13);
			this.label6.TabIndex = 4;
			this.label6.Text = "pages";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(15, 25);
			this.label14.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(32, 13);
			this.label14.TabIndex = 0;
			this.label14.Text = "Scale";
			// 
			// nudIndexPageTrigger
			// 
			this.nudIndexPageTrigger.Location = new System.Drawing.Point(113, 55);
			this.nudIndexPageTrigger.Maximum = new decimal(new int[] {
			99,
			0,
			0,
			0});
			this.nudIndexPageTrigger.Minimum = new decimal(new int[] {
			2,
			0,
			0,
			0});
			this.nudIndexPageTrigger.Name = "nudIndexPageTrigger";
			this.nudIndexPageTrigger.Size = new System.Drawing.Size(56, 21);
			this.nudIndexPageTrigger.TabIndex = 3;
			this.nudIndexPageTrigger.Value = new decimal(new int[] {
			4,
			0,
			0,
			0});
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(15, 57);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(90, 13);
			this.label5.TabIndex = 2;
			this.label5.Text = "Index Page After";
			// 
			// chkRichColors
			// 
			this.chkRichColors.AutoSize = true;
			this.chkRichColors.Location = new System.Drawing.Point(202, 12);
			this.chkRichColors.Margin = new System.Windows.Forms.Padding(2);
			this.chkRichColors.Name = "chkRichColors";
			this.chkRichColors.Size = new System.Drawing.Size(101, 17);
			this.chkRichColors.TabIndex = 3;
			this.chkRichColors.Text = "Use rich colours";
			this.chkRichColors.UseVisualStyleBackColor = true;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(146, 13);
			this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(23, 13);
			this.label8.TabIndex = 2;
			this.label8.Text = "mm";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(9, 13);
			this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(51, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Text Size";
			// 
			// nudFontHeight
			// 
			this.nudFontHeight.DecimalPlaces = 2;
			this.nudFontHeight.Increment = new decimal(new int[] {
			25,
			0,
			0,
			131072});
			this.nudFontHeight.Location = new System.Drawing.Point(78, 10);
			this.nudFontHeight.Margin = new System.Windows.Forms.Padding(2);
			this.nudFontHeight.Maximum = new decimal(new int[] {
			7,
			0,
			0,
			0});
			this.nudFontHeight.Minimum = new decimal(new int[] {
			3,
			0,
			0,
			0});
			this.nudFontHeight.Name = "nudFontHeight";
			this.nudFontHeight.Size = new System.Drawing.Size(64, 21);
			this.nudFontHeight.TabIndex = 1;
			this.nudFontHeight.Value = new decimal(new int[] {
			45,
			0,
			0,
			65536});
			// 
			// chkShowAirspaceAbove
			// 
			this.chkShowAirspaceAbove.AutoSize = true;
			this.chkShowAirspaceAbove.Location = new System.Drawing.Point(22, 20);
			this.chkShowAirspaceAbove.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowAirspaceAbove.Name = "chkShowAirspaceAbove";
			this.chkShowAirspaceAbove.Size = new System.Drawing.Size(101, 17);
			this.chkShowAirspaceAbove.TabIndex = 0;
			this.chkShowAirspaceAbove.Text = "Airspace Above";
			this.chkShowAirspaceAbove.UseVisualStyleBackColor = true;
			// 
			// chkShowMinimumFuel
			// 
			this.chkShowMinimumFuel.AutoSize = true;
			this.chkShowMinimumFuel.Location = new System.Drawing.Point(174, 105);
			this.chkShowMinimumFuel.Margin = new System.Windows.Forms.Padding(0);
			this.chkShowMinimumFuel.Name = "chkShowMinimumFuel";
			this.chkShowMinimumFuel.Size = new System.Drawing.Size(89, 17);
			this.chkShowMinimumFuel.TabIndex = 12;
			this.chkShowMinimumFuel.Text = "Minimum Fuel";
			this.chkShowMinimumFuel.UseVisualStyleBackColor = true;
			// 
			// PrintingOptionsWindow
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(370, 429);
			this.Controls.Add(this.chkRichColors);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.nudFontHeight);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrintingOptionsWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Printing Options";
			this.Load += new System.EventHandler(this.PrintingOptionsWindow_Load);
			this.tabControl1.ResumeLayout(false);
			this.pagePilotsLog.ResumeLayout(false);
			this.pagePilotsLog.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.pageEnrouteCharts.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudShowFeetAboveRoute)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudShowFeetBelowRoute)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudVRVScale)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudVRHScale)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudEnrouteChartScale)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudIndexPageTrigger)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudFontHeight)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		#endregion
		
	}
}
