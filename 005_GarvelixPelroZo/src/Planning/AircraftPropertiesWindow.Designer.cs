namespace Garvelix.PelroZo.Planning
{
    partial class AircraftPropertiesWindow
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
        	this.components = new System.ComponentModel.Container();
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AircraftPropertiesWindow));
        	this.btnCancel = new System.Windows.Forms.Button();
        	this.label5 = new System.Windows.Forms.Label();
        	this.tabPage1 = new System.Windows.Forms.TabPage();
        	this.label20 = new System.Windows.Forms.Label();
        	this.cmbSymbolType = new System.Windows.Forms.ComboBox();
        	this.chkHourlyCostIncludesFuel = new System.Windows.Forms.CheckBox();
        	this.txtHourlyCost = new Garvelix.PelroZo.UI.DecimalTextBox();
        	this.groupBox5 = new System.Windows.Forms.GroupBox();
        	this.chkBallisticRecoverySystem = new System.Windows.Forms.CheckBox();
        	this.txtHexCode = new System.Windows.Forms.TextBox();
        	this.linkAircraftTypes = new System.Windows.Forms.LinkLabel();
        	this.btnEquipmentEditor = new System.Windows.Forms.Button();
        	this.txtAircraftType = new System.Windows.Forms.TextBox();
        	this.label3 = new System.Windows.Forms.Label();
        	this.label6 = new System.Windows.Forms.Label();
        	this.txtColourMarkings = new System.Windows.Forms.TextBox();
        	this.label8 = new System.Windows.Forms.Label();
        	this.groupBox2 = new System.Windows.Forms.GroupBox();
        	this.comboAlternateFuel = new System.Windows.Forms.ComboBox();
        	this.label39 = new System.Windows.Forms.Label();
        	this.comboFuelMeasurement = new System.Windows.Forms.ComboBox();
        	this.txtHoldingTime = new System.Windows.Forms.NumericUpDown();
        	this.txtFuelContingency = new System.Windows.Forms.TextBox();
        	this.label27 = new System.Windows.Forms.Label();
        	this.label31 = new System.Windows.Forms.Label();
        	this.label32 = new System.Windows.Forms.Label();
        	this.label29 = new System.Windows.Forms.Label();
        	this.label1 = new System.Windows.Forms.Label();
        	this.txtTaxiFuelBurn = new System.Windows.Forms.TextBox();
        	this.label19 = new System.Windows.Forms.Label();
        	this.comboFuelType = new System.Windows.Forms.ComboBox();
        	this.txtFinalReserveFuel = new System.Windows.Forms.NumericUpDown();
        	this.txtLandingFuelBurn = new System.Windows.Forms.TextBox();
        	this.lblReserveFuelBurnUnits = new System.Windows.Forms.Label();
        	this.lblFuelBurnTaxiUnits = new System.Windows.Forms.Label();
        	this.lblLandingFuelBurnUnits = new System.Windows.Forms.Label();
        	this.txtRegistration = new System.Windows.Forms.TextBox();
        	this.pictureBox1 = new System.Windows.Forms.PictureBox();
        	this.label33 = new System.Windows.Forms.Label();
        	this.label18 = new System.Windows.Forms.Label();
        	this.txtName = new System.Windows.Forms.TextBox();
        	this.label2 = new System.Windows.Forms.Label();
        	this.label37 = new System.Windows.Forms.Label();
        	this.txtDefaultLevel = new System.Windows.Forms.TextBox();
        	this.label12 = new System.Windows.Forms.Label();
        	this.label11 = new System.Windows.Forms.Label();
        	this.tabControl1 = new System.Windows.Forms.TabControl();
        	this.tabPage3 = new System.Windows.Forms.TabPage();
        	this.groupBox4 = new System.Windows.Forms.GroupBox();
        	this.lblFuelBurnDescentUnits = new System.Windows.Forms.Label();
        	this.txtDescentFpm = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.label7 = new System.Windows.Forms.Label();
        	this.label21 = new System.Windows.Forms.Label();
        	this.txtDescentFuelBurn = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.lblDescentIasUnits = new System.Windows.Forms.Label();
        	this.label23 = new System.Windows.Forms.Label();
        	this.txtDescentIas = new Garvelix.PelroZo.UI.SpeedTextBox();
        	this.label28 = new System.Windows.Forms.Label();
        	this.groupBox3 = new System.Windows.Forms.GroupBox();
        	this.lblFuelBurnClimbSLUnits = new System.Windows.Forms.Label();
        	this.txtClimbFpmSL = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.lblFuelBurnClimbSSUnits = new System.Windows.Forms.Label();
        	this.label10 = new System.Windows.Forms.Label();
        	this.txtClimbFuelBurnSS = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.lblClimbIasUnits = new System.Windows.Forms.Label();
        	this.txtClimbFuelBurnSL = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.label4 = new System.Windows.Forms.Label();
        	this.txtClimbIas = new Garvelix.PelroZo.UI.SpeedTextBox();
        	this.label13 = new System.Windows.Forms.Label();
        	this.txtClimbFpmSS = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.label14 = new System.Windows.Forms.Label();
        	this.label15 = new System.Windows.Forms.Label();
        	this.label26 = new System.Windows.Forms.Label();
        	this.label25 = new System.Windows.Forms.Label();
        	this.txtServiceCeiling = new Garvelix.PelroZo.UI.Int32TextBox();
        	this.tabPage5 = new System.Windows.Forms.TabPage();
        	this.txtMinimumRunwayLength = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.label42 = new System.Windows.Forms.Label();
        	this.label41 = new System.Windows.Forms.Label();
        	this.groupBox6 = new System.Windows.Forms.GroupBox();
        	this.nudGlideRatio = new System.Windows.Forms.NumericUpDown();
        	this.txtGlideAirspeed = new Garvelix.PelroZo.UI.SpeedTextBox();
        	this.label36 = new System.Windows.Forms.Label();
        	this.label34 = new System.Windows.Forms.Label();
        	this.label35 = new System.Windows.Forms.Label();
        	this.lblGlideAirspeedUnits = new System.Windows.Forms.Label();
        	this.label9 = new System.Windows.Forms.Label();
        	this.btnEditProfile = new System.Windows.Forms.Button();
        	this.btnDeleteProfile = new System.Windows.Forms.Button();
        	this.btnCopyProfile = new System.Windows.Forms.Button();
        	this.lstProfile = new System.Windows.Forms.ListBox();
        	this.tabPage2 = new System.Windows.Forms.TabPage();
        	this.lvwLoadingPoints = new System.Windows.Forms.ListView();
        	this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
        	this.columnLeverArm = new System.Windows.Forms.ColumnHeader();
        	this.gbSimpleWB = new System.Windows.Forms.GroupBox();
        	this.txtMaximumWeight = new System.Windows.Forms.TextBox();
        	this.label38 = new System.Windows.Forms.Label();
        	this.lblMaximumWeightUnits = new System.Windows.Forms.Label();
        	this.cmbWeightBalanceType = new System.Windows.Forms.ComboBox();
        	this.btnEditLoadingPoint = new System.Windows.Forms.Button();
        	this.btnRemoveLoadingPoint = new System.Windows.Forms.Button();
        	this.btnAddLoadingPoint = new System.Windows.Forms.Button();
        	this.gbEnvelope = new System.Windows.Forms.GroupBox();
        	this.txtCoGEnvelope = new System.Windows.Forms.TextBox();
        	this.label24 = new System.Windows.Forms.Label();
        	this.label22 = new System.Windows.Forms.Label();
        	this.lblMaximumArmLat = new System.Windows.Forms.Label();
        	this.lblMinimumArmLat = new System.Windows.Forms.Label();
        	this.lblCoGLat = new System.Windows.Forms.Label();
        	this.lblCoGLon = new System.Windows.Forms.Label();
        	this.lblEmptyWeightUnits = new System.Windows.Forms.Label();
        	this.label40 = new System.Windows.Forms.Label();
        	this.label17 = new System.Windows.Forms.Label();
        	this.txtEmptyWeight = new System.Windows.Forms.TextBox();
        	this.txtMaximumArmLat = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.txtMinimumArmLat = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.txtCoGLat = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.txtCoGLon = new Garvelix.PelroZo.UI.DoubleTextBox();
        	this.tabPage4 = new System.Windows.Forms.TabPage();
        	this.lvwChecklists = new System.Windows.Forms.ListView();
        	this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
        	this.buttonEditChecklist = new System.Windows.Forms.Button();
        	this.buttonDeleteChecklist = new System.Windows.Forms.Button();
        	this.buttonAddChecklist = new System.Windows.Forms.Button();
        	this.btnOK = new System.Windows.Forms.Button();
        	this.contextAddLoadingPoint = new System.Windows.Forms.ContextMenuStrip(this.components);
        	this.menuAddLoadingPoint = new System.Windows.Forms.ToolStripMenuItem();
        	this.menuAddFuelTank = new System.Windows.Forms.ToolStripMenuItem();
        	this.tabPage1.SuspendLayout();
        	this.groupBox5.SuspendLayout();
        	this.groupBox2.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.txtHoldingTime)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.txtFinalReserveFuel)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
        	this.tabControl1.SuspendLayout();
        	this.tabPage3.SuspendLayout();
        	this.groupBox4.SuspendLayout();
        	this.groupBox3.SuspendLayout();
        	this.tabPage5.SuspendLayout();
        	this.groupBox6.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.nudGlideRatio)).BeginInit();
        	this.tabPage2.SuspendLayout();
        	this.gbSimpleWB.SuspendLayout();
        	this.gbEnvelope.SuspendLayout();
        	this.tabPage4.SuspendLayout();
        	this.contextAddLoadingPoint.SuspendLayout();
        	this.SuspendLayout();
        	// 
        	// btnCancel
        	// 
        	this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
        	this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        	this.btnCancel.Location = new System.Drawing.Point(282, 419);
        	this.btnCancel.Name = "btnCancel";
        	this.btnCancel.Size = new System.Drawing.Size(75, 23);
        	this.btnCancel.TabIndex = 2;
        	this.btnCancel.Text = "&Cancel";
        	this.btnCancel.UseVisualStyleBackColor = true;
        	// 
        	// label5
        	// 
        	this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.label5.BackColor = System.Drawing.SystemColors.ControlDark;
        	this.label5.Location = new System.Drawing.Point(9, 48);
        	this.label5.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
        	this.label5.Name = "label5";
        	this.label5.Size = new System.Drawing.Size(325, 1);
        	this.label5.TabIndex = 12;
        	// 
        	// tabPage1
        	// 
        	this.tabPage1.Controls.Add(this.label20);
        	this.tabPage1.Controls.Add(this.cmbSymbolType);
        	this.tabPage1.Controls.Add(this.chkHourlyCostIncludesFuel);
        	this.tabPage1.Controls.Add(this.txtHourlyCost);
        	this.tabPage1.Controls.Add(this.groupBox5);
        	this.tabPage1.Controls.Add(this.groupBox2);
        	this.tabPage1.Controls.Add(this.txtRegistration);
        	this.tabPage1.Controls.Add(this.pictureBox1);
        	this.tabPage1.Controls.Add(this.label33);
        	this.tabPage1.Controls.Add(this.label18);
        	this.tabPage1.Controls.Add(this.txtName);
        	this.tabPage1.Controls.Add(this.label5);
        	this.tabPage1.Location = new System.Drawing.Point(4, 22);
        	this.tabPage1.Name = "tabPage1";
        	this.tabPage1.Padding = new System.Windows.Forms.Padding(6);
        	this.tabPage1.Size = new System.Drawing.Size(343, 378);
        	this.tabPage1.TabIndex = 0;
        	this.tabPage1.Text = "General";
        	this.tabPage1.UseVisualStyleBackColor = true;
        	// 
        	// label20
        	// 
        	this.label20.AutoSize = true;
        	this.label20.Location = new System.Drawing.Point(186, 61);
        	this.label20.Name = "label20";
        	this.label20.Size = new System.Drawing.Size(45, 13);
        	this.label20.TabIndex = 3;
        	this.label20.Text = "Symbol:";
        	// 
        	// cmbSymbolType
        	// 
        	this.cmbSymbolType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.cmbSymbolType.FormattingEnabled = true;
        	this.cmbSymbolType.Location = new System.Drawing.Point(239, 58);
        	this.cmbSymbolType.Name = "cmbSymbolType";
        	this.cmbSymbolType.Size = new System.Drawing.Size(94, 21);
        	this.cmbSymbolType.TabIndex = 4;
        	// 
        	// chkHourlyCostIncludesFuel
        	// 
        	this.chkHourlyCostIncludesFuel.AutoSize = true;
        	this.chkHourlyCostIncludesFuel.Location = new System.Drawing.Point(153, 87);
        	this.chkHourlyCostIncludesFuel.Name = "chkHourlyCostIncludesFuel";
        	this.chkHourlyCostIncludesFuel.Size = new System.Drawing.Size(85, 17);
        	this.chkHourlyCostIncludesFuel.TabIndex = 7;
        	this.chkHourlyCostIncludesFuel.Text = "includes fuel";
        	this.chkHourlyCostIncludesFuel.UseVisualStyleBackColor = true;
        	// 
        	// txtHourlyCost
        	// 
        	this.txtHourlyCost.Location = new System.Drawing.Point(105, 85);
        	this.txtHourlyCost.Name = "txtHourlyCost";
        	this.txtHourlyCost.Size = new System.Drawing.Size(42, 21);
        	this.txtHourlyCost.TabIndex = 6;
        	// 
        	// groupBox5
        	// 
        	this.groupBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.groupBox5.Controls.Add(this.chkBallisticRecoverySystem);
        	this.groupBox5.Controls.Add(this.txtHexCode);
        	this.groupBox5.Controls.Add(this.linkAircraftTypes);
        	this.groupBox5.Controls.Add(this.btnEquipmentEditor);
        	this.groupBox5.Controls.Add(this.txtAircraftType);
        	this.groupBox5.Controls.Add(this.label3);
        	this.groupBox5.Controls.Add(this.label6);
        	this.groupBox5.Controls.Add(this.txtColourMarkings);
        	this.groupBox5.Controls.Add(this.label8);
        	this.groupBox5.Location = new System.Drawing.Point(9, 253);
        	this.groupBox5.Name = "groupBox5";
        	this.groupBox5.Size = new System.Drawing.Size(325, 116);
        	this.groupBox5.TabIndex = 12;
        	this.groupBox5.TabStop = false;
        	this.groupBox5.Text = "ICAO Data";
        	// 
        	// chkBallisticRecoverySystem
        	// 
        	this.chkBallisticRecoverySystem.AutoSize = true;
        	this.chkBallisticRecoverySystem.Location = new System.Drawing.Point(230, 88);
        	this.chkBallisticRecoverySystem.Name = "chkBallisticRecoverySystem";
        	this.chkBallisticRecoverySystem.Size = new System.Drawing.Size(76, 17);
        	this.chkBallisticRecoverySystem.TabIndex = 8;
        	this.chkBallisticRecoverySystem.Text = "BRS Fitted";
        	this.chkBallisticRecoverySystem.UseVisualStyleBackColor = true;
        	// 
        	// txtHexCode
        	// 
        	this.txtHexCode.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
        	this.txtHexCode.Location = new System.Drawing.Point(100, 86);
        	this.txtHexCode.MaxLength = 6;
        	this.txtHexCode.Name = "txtHexCode";
        	this.txtHexCode.Size = new System.Drawing.Size(100, 21);
        	this.txtHexCode.TabIndex = 7;
        	// 
        	// linkAircraftTypes
        	// 
        	this.linkAircraftTypes.AutoSize = true;
        	this.linkAircraftTypes.Location = new System.Drawing.Point(154, 23);
        	this.linkAircraftTypes.Name = "linkAircraftTypes";
        	this.linkAircraftTypes.Size = new System.Drawing.Size(59, 13);
        	this.linkAircraftTypes.TabIndex = 2;
        	this.linkAircraftTypes.TabStop = true;
        	this.linkAircraftTypes.Text = "Valid types";
        	this.linkAircraftTypes.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAircraftTypes_LinkClicked);
        	// 
        	// btnEquipmentEditor
        	// 
        	this.btnEquipmentEditor.Location = new System.Drawing.Point(230, 20);
        	this.btnEquipmentEditor.Name = "btnEquipmentEditor";
        	this.btnEquipmentEditor.Size = new System.Drawing.Size(89, 27);
        	this.btnEquipmentEditor.TabIndex = 3;
        	this.btnEquipmentEditor.Text = "Equipment...";
        	this.btnEquipmentEditor.UseVisualStyleBackColor = true;
        	this.btnEquipmentEditor.Click += new System.EventHandler(this.btnEquipmentEditor_Click);
        	// 
        	// txtAircraftType
        	// 
        	this.txtAircraftType.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
        	this.txtAircraftType.Location = new System.Drawing.Point(100, 20);
        	this.txtAircraftType.MaxLength = 4;
        	this.txtAircraftType.Name = "txtAircraftType";
        	this.txtAircraftType.Size = new System.Drawing.Size(48, 21);
        	this.txtAircraftType.TabIndex = 1;
        	// 
        	// label3
        	// 
        	this.label3.AutoSize = true;
        	this.label3.Location = new System.Drawing.Point(6, 89);
        	this.label3.Name = "label3";
        	this.label3.Size = new System.Drawing.Size(58, 13);
        	this.label3.TabIndex = 6;
        	this.label3.Text = "Hex Code:";
        	// 
        	// label6
        	// 
        	this.label6.AutoSize = true;
        	this.label6.Location = new System.Drawing.Point(6, 56);
        	this.label6.Name = "label6";
        	this.label6.Size = new System.Drawing.Size(88, 13);
        	this.label6.TabIndex = 4;
        	this.label6.Text = "Colour/Markings:";
        	// 
        	// txtColourMarkings
        	// 
        	this.txtColourMarkings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.txtColourMarkings.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
        	this.txtColourMarkings.Location = new System.Drawing.Point(100, 53);
        	this.txtColourMarkings.MaxLength = 60;
        	this.txtColourMarkings.Name = "txtColourMarkings";
        	this.txtColourMarkings.Size = new System.Drawing.Size(219, 21);
        	this.txtColourMarkings.TabIndex = 5;
        	this.txtColourMarkings.TextChanged += new System.EventHandler(this.txtColourMarkings_TextChanged);
        	// 
        	// label8
        	// 
        	this.label8.AutoSize = true;
        	this.label8.Location = new System.Drawing.Point(6, 23);
        	this.label8.Name = "label8";
        	this.label8.Size = new System.Drawing.Size(74, 13);
        	this.label8.TabIndex = 0;
        	this.label8.Text = "Aircraft Type:";
        	// 
        	// groupBox2
        	// 
        	this.groupBox2.Controls.Add(this.comboAlternateFuel);
        	this.groupBox2.Controls.Add(this.label39);
        	this.groupBox2.Controls.Add(this.comboFuelMeasurement);
        	this.groupBox2.Controls.Add(this.txtHoldingTime);
        	this.groupBox2.Controls.Add(this.txtFuelContingency);
        	this.groupBox2.Controls.Add(this.label27);
        	this.groupBox2.Controls.Add(this.label31);
        	this.groupBox2.Controls.Add(this.label32);
        	this.groupBox2.Controls.Add(this.label29);
        	this.groupBox2.Controls.Add(this.label1);
        	this.groupBox2.Controls.Add(this.txtTaxiFuelBurn);
        	this.groupBox2.Controls.Add(this.label19);
        	this.groupBox2.Controls.Add(this.comboFuelType);
        	this.groupBox2.Controls.Add(this.txtFinalReserveFuel);
        	this.groupBox2.Controls.Add(this.txtLandingFuelBurn);
        	this.groupBox2.Controls.Add(this.lblReserveFuelBurnUnits);
        	this.groupBox2.Controls.Add(this.lblFuelBurnTaxiUnits);
        	this.groupBox2.Controls.Add(this.lblLandingFuelBurnUnits);
        	this.groupBox2.Location = new System.Drawing.Point(9, 112);
        	this.groupBox2.Name = "groupBox2";
        	this.groupBox2.Size = new System.Drawing.Size(325, 135);
        	this.groupBox2.TabIndex = 11;
        	this.groupBox2.TabStop = false;
        	this.groupBox2.Text = "Fuel";
        	// 
        	// comboAlternateFuel
        	// 
        	this.comboAlternateFuel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.comboAlternateFuel.FormattingEnabled = true;
        	this.comboAlternateFuel.Items.AddRange(new object[] {
									"None",
									"AvGas 100LL",
									"Jet A",
									"MoGas",
									"AvGas UL91",
									"Diesel"});
        	this.comboAlternateFuel.Location = new System.Drawing.Point(230, 47);
        	this.comboAlternateFuel.Name = "comboAlternateFuel";
        	this.comboAlternateFuel.Size = new System.Drawing.Size(89, 21);
        	this.comboAlternateFuel.TabIndex = 12;
        	// 
        	// label39
        	// 
        	this.label39.AutoSize = true;
        	this.label39.Location = new System.Drawing.Point(169, 50);
        	this.label39.Name = "label39";
        	this.label39.Size = new System.Drawing.Size(51, 13);
        	this.label39.TabIndex = 11;
        	this.label39.Text = "Alt. Fuel:";
        	// 
        	// comboFuelMeasurement
        	// 
        	this.comboFuelMeasurement.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.comboFuelMeasurement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.comboFuelMeasurement.FormattingEnabled = true;
        	this.comboFuelMeasurement.Location = new System.Drawing.Point(123, 20);
        	this.comboFuelMeasurement.Name = "comboFuelMeasurement";
        	this.comboFuelMeasurement.Size = new System.Drawing.Size(196, 21);
        	this.comboFuelMeasurement.TabIndex = 1;
        	this.comboFuelMeasurement.SelectedIndexChanged += new System.EventHandler(this.comboFuelMeasurement_SelectedIndexChanged);
        	// 
        	// txtHoldingTime
        	// 
        	this.txtHoldingTime.Increment = new decimal(new int[] {
									5,
									0,
									0,
									0});
        	this.txtHoldingTime.Location = new System.Drawing.Point(248, 76);
        	this.txtHoldingTime.Maximum = new decimal(new int[] {
									60,
									0,
									0,
									0});
        	this.txtHoldingTime.Name = "txtHoldingTime";
        	this.txtHoldingTime.Size = new System.Drawing.Size(42, 21);
        	this.txtHoldingTime.TabIndex = 14;
        	// 
        	// txtFuelContingency
        	// 
        	this.txtFuelContingency.Location = new System.Drawing.Point(248, 103);
        	this.txtFuelContingency.Name = "txtFuelContingency";
        	this.txtFuelContingency.Size = new System.Drawing.Size(42, 21);
        	this.txtFuelContingency.TabIndex = 17;
        	// 
        	// label27
        	// 
        	this.label27.AutoSize = true;
        	this.label27.Location = new System.Drawing.Point(296, 79);
        	this.label27.Name = "label27";
        	this.label27.Size = new System.Drawing.Size(23, 13);
        	this.label27.TabIndex = 15;
        	this.label27.Text = "min";
        	// 
        	// label31
        	// 
        	this.label31.AutoSize = true;
        	this.label31.Location = new System.Drawing.Point(169, 79);
        	this.label31.Name = "label31";
        	this.label31.Size = new System.Drawing.Size(71, 13);
        	this.label31.TabIndex = 13;
        	this.label31.Text = "Holding Time:";
        	// 
        	// label32
        	// 
        	this.label32.AutoSize = true;
        	this.label32.Location = new System.Drawing.Point(169, 106);
        	this.label32.Name = "label32";
        	this.label32.Size = new System.Drawing.Size(71, 13);
        	this.label32.TabIndex = 16;
        	this.label32.Text = "Contingency:";
        	// 
        	// label29
        	// 
        	this.label29.AutoSize = true;
        	this.label29.Location = new System.Drawing.Point(6, 106);
        	this.label29.Name = "label29";
        	this.label29.Size = new System.Drawing.Size(76, 13);
        	this.label29.TabIndex = 8;
        	this.label29.Text = "Final Reserve:";
        	// 
        	// label1
        	// 
        	this.label1.AutoSize = true;
        	this.label1.Location = new System.Drawing.Point(6, 79);
        	this.label1.Name = "label1";
        	this.label1.Size = new System.Drawing.Size(48, 13);
        	this.label1.TabIndex = 5;
        	this.label1.Text = "Landing:";
        	// 
        	// txtTaxiFuelBurn
        	// 
        	this.txtTaxiFuelBurn.Location = new System.Drawing.Point(90, 47);
        	this.txtTaxiFuelBurn.Name = "txtTaxiFuelBurn";
        	this.txtTaxiFuelBurn.Size = new System.Drawing.Size(43, 21);
        	this.txtTaxiFuelBurn.TabIndex = 3;
        	// 
        	// label19
        	// 
        	this.label19.AutoSize = true;
        	this.label19.Location = new System.Drawing.Point(6, 50);
        	this.label19.Name = "label19";
        	this.label19.Size = new System.Drawing.Size(72, 13);
        	this.label19.TabIndex = 2;
        	this.label19.Text = "Taxi/Takeoff:";
        	// 
        	// comboFuelType
        	// 
        	this.comboFuelType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.comboFuelType.FormattingEnabled = true;
        	this.comboFuelType.Items.AddRange(new object[] {
									"AvGas 100LL",
									"Jet A",
									"MoGas",
									"AvGas UL91",
									"Diesel"});
        	this.comboFuelType.Location = new System.Drawing.Point(9, 20);
        	this.comboFuelType.Name = "comboFuelType";
        	this.comboFuelType.Size = new System.Drawing.Size(108, 21);
        	this.comboFuelType.TabIndex = 0;
        	// 
        	// txtFinalReserveFuel
        	// 
        	this.txtFinalReserveFuel.Increment = new decimal(new int[] {
									5,
									0,
									0,
									0});
        	this.txtFinalReserveFuel.Location = new System.Drawing.Point(90, 103);
        	this.txtFinalReserveFuel.Maximum = new decimal(new int[] {
									60,
									0,
									0,
									0});
        	this.txtFinalReserveFuel.Name = "txtFinalReserveFuel";
        	this.txtFinalReserveFuel.Size = new System.Drawing.Size(43, 21);
        	this.txtFinalReserveFuel.TabIndex = 9;
        	// 
        	// txtLandingFuelBurn
        	// 
        	this.txtLandingFuelBurn.Location = new System.Drawing.Point(90, 76);
        	this.txtLandingFuelBurn.Name = "txtLandingFuelBurn";
        	this.txtLandingFuelBurn.Size = new System.Drawing.Size(43, 21);
        	this.txtLandingFuelBurn.TabIndex = 6;
        	// 
        	// lblReserveFuelBurnUnits
        	// 
        	this.lblReserveFuelBurnUnits.AutoSize = true;
        	this.lblReserveFuelBurnUnits.Location = new System.Drawing.Point(139, 106);
        	this.lblReserveFuelBurnUnits.Name = "lblReserveFuelBurnUnits";
        	this.lblReserveFuelBurnUnits.Size = new System.Drawing.Size(23, 13);
        	this.lblReserveFuelBurnUnits.TabIndex = 10;
        	this.lblReserveFuelBurnUnits.Text = "min";
        	// 
        	// lblFuelBurnTaxiUnits
        	// 
        	this.lblFuelBurnTaxiUnits.AutoSize = true;
        	this.lblFuelBurnTaxiUnits.Location = new System.Drawing.Point(139, 50);
        	this.lblFuelBurnTaxiUnits.Name = "lblFuelBurnTaxiUnits";
        	this.lblFuelBurnTaxiUnits.Size = new System.Drawing.Size(17, 13);
        	this.lblFuelBurnTaxiUnits.TabIndex = 4;
        	this.lblFuelBurnTaxiUnits.Text = "ltr";
        	// 
        	// lblLandingFuelBurnUnits
        	// 
        	this.lblLandingFuelBurnUnits.AutoSize = true;
        	this.lblLandingFuelBurnUnits.Location = new System.Drawing.Point(139, 79);
        	this.lblLandingFuelBurnUnits.Name = "lblLandingFuelBurnUnits";
        	this.lblLandingFuelBurnUnits.Size = new System.Drawing.Size(17, 13);
        	this.lblLandingFuelBurnUnits.TabIndex = 7;
        	this.lblLandingFuelBurnUnits.Text = "ltr";
        	// 
        	// txtRegistration
        	// 
        	this.txtRegistration.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
        	this.txtRegistration.Location = new System.Drawing.Point(105, 58);
        	this.txtRegistration.Name = "txtRegistration";
        	this.txtRegistration.Size = new System.Drawing.Size(61, 21);
        	this.txtRegistration.TabIndex = 2;
        	// 
        	// pictureBox1
        	// 
        	this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
        	this.pictureBox1.Location = new System.Drawing.Point(12, 9);
        	this.pictureBox1.Name = "pictureBox1";
        	this.pictureBox1.Size = new System.Drawing.Size(32, 32);
        	this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        	this.pictureBox1.TabIndex = 17;
        	this.pictureBox1.TabStop = false;
        	// 
        	// label33
        	// 
        	this.label33.AutoSize = true;
        	this.label33.Location = new System.Drawing.Point(9, 88);
        	this.label33.Name = "label33";
        	this.label33.Size = new System.Drawing.Size(67, 13);
        	this.label33.TabIndex = 5;
        	this.label33.Text = "Hourly Cost:";
        	// 
        	// label18
        	// 
        	this.label18.AutoSize = true;
        	this.label18.Location = new System.Drawing.Point(9, 61);
        	this.label18.Name = "label18";
        	this.label18.Size = new System.Drawing.Size(69, 13);
        	this.label18.TabIndex = 1;
        	this.label18.Text = "Registration:";
        	// 
        	// txtName
        	// 
        	this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.txtName.Location = new System.Drawing.Point(105, 18);
        	this.txtName.Name = "txtName";
        	this.txtName.Size = new System.Drawing.Size(229, 21);
        	this.txtName.TabIndex = 0;
        	// 
        	// label2
        	// 
        	this.label2.AutoSize = true;
        	this.label2.Location = new System.Drawing.Point(242, 14);
        	this.label2.Name = "label2";
        	this.label2.Size = new System.Drawing.Size(15, 13);
        	this.label2.TabIndex = 2;
        	this.label2.Text = "ft";
        	// 
        	// label37
        	// 
        	this.label37.AutoSize = true;
        	this.label37.Location = new System.Drawing.Point(17, 14);
        	this.label37.Name = "label37";
        	this.label37.Size = new System.Drawing.Size(74, 13);
        	this.label37.TabIndex = 0;
        	this.label37.Text = "Default Level:";
        	// 
        	// txtDefaultLevel
        	// 
        	this.txtDefaultLevel.Location = new System.Drawing.Point(175, 11);
        	this.txtDefaultLevel.Name = "txtDefaultLevel";
        	this.txtDefaultLevel.Size = new System.Drawing.Size(61, 21);
        	this.txtDefaultLevel.TabIndex = 1;
        	// 
        	// label12
        	// 
        	this.label12.AutoSize = true;
        	this.label12.Location = new System.Drawing.Point(242, 41);
        	this.label12.Name = "label12";
        	this.label12.Size = new System.Drawing.Size(15, 13);
        	this.label12.TabIndex = 5;
        	this.label12.Text = "ft";
        	// 
        	// label11
        	// 
        	this.label11.AutoSize = true;
        	this.label11.Location = new System.Drawing.Point(15, 41);
        	this.label11.Name = "label11";
        	this.label11.Size = new System.Drawing.Size(80, 13);
        	this.label11.TabIndex = 3;
        	this.label11.Text = "Service Ceiling:";
        	// 
        	// tabControl1
        	// 
        	this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
									| System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.tabControl1.Controls.Add(this.tabPage1);
        	this.tabControl1.Controls.Add(this.tabPage3);
        	this.tabControl1.Controls.Add(this.tabPage5);
        	this.tabControl1.Controls.Add(this.tabPage2);
        	this.tabControl1.Controls.Add(this.tabPage4);
        	this.tabControl1.Location = new System.Drawing.Point(9, 9);
        	this.tabControl1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
        	this.tabControl1.Name = "tabControl1";
        	this.tabControl1.SelectedIndex = 0;
        	this.tabControl1.Size = new System.Drawing.Size(351, 404);
        	this.tabControl1.TabIndex = 0;
        	// 
        	// tabPage3
        	// 
        	this.tabPage3.Controls.Add(this.groupBox4);
        	this.tabPage3.Controls.Add(this.groupBox3);
        	this.tabPage3.Controls.Add(this.label2);
        	this.tabPage3.Controls.Add(this.label12);
        	this.tabPage3.Controls.Add(this.label11);
        	this.tabPage3.Controls.Add(this.label37);
        	this.tabPage3.Controls.Add(this.txtDefaultLevel);
        	this.tabPage3.Controls.Add(this.txtServiceCeiling);
        	this.tabPage3.Location = new System.Drawing.Point(4, 22);
        	this.tabPage3.Name = "tabPage3";
        	this.tabPage3.Padding = new System.Windows.Forms.Padding(6);
        	this.tabPage3.Size = new System.Drawing.Size(343, 378);
        	this.tabPage3.TabIndex = 5;
        	this.tabPage3.Text = "Climb & Descent";
        	this.tabPage3.UseVisualStyleBackColor = true;
        	// 
        	// groupBox4
        	// 
        	this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.groupBox4.Controls.Add(this.lblFuelBurnDescentUnits);
        	this.groupBox4.Controls.Add(this.txtDescentFpm);
        	this.groupBox4.Controls.Add(this.label7);
        	this.groupBox4.Controls.Add(this.label21);
        	this.groupBox4.Controls.Add(this.txtDescentFuelBurn);
        	this.groupBox4.Controls.Add(this.lblDescentIasUnits);
        	this.groupBox4.Controls.Add(this.label23);
        	this.groupBox4.Controls.Add(this.txtDescentIas);
        	this.groupBox4.Controls.Add(this.label28);
        	this.groupBox4.Location = new System.Drawing.Point(9, 234);
        	this.groupBox4.Name = "groupBox4";
        	this.groupBox4.Size = new System.Drawing.Size(325, 109);
        	this.groupBox4.TabIndex = 7;
        	this.groupBox4.TabStop = false;
        	this.groupBox4.Text = "Descent";
        	// 
        	// lblFuelBurnDescentUnits
        	// 
        	this.lblFuelBurnDescentUnits.AutoSize = true;
        	this.lblFuelBurnDescentUnits.Location = new System.Drawing.Point(233, 77);
        	this.lblFuelBurnDescentUnits.Name = "lblFuelBurnDescentUnits";
        	this.lblFuelBurnDescentUnits.Size = new System.Drawing.Size(17, 13);
        	this.lblFuelBurnDescentUnits.TabIndex = 8;
        	this.lblFuelBurnDescentUnits.Text = "ltr";
        	// 
        	// txtDescentFpm
        	// 
        	this.txtDescentFpm.Location = new System.Drawing.Point(166, 20);
        	this.txtDescentFpm.Name = "txtDescentFpm";
        	this.txtDescentFpm.Size = new System.Drawing.Size(61, 21);
        	this.txtDescentFpm.TabIndex = 1;
        	// 
        	// label7
        	// 
        	this.label7.AutoSize = true;
        	this.label7.Location = new System.Drawing.Point(6, 23);
        	this.label7.Name = "label7";
        	this.label7.Size = new System.Drawing.Size(76, 13);
        	this.label7.TabIndex = 0;
        	this.label7.Text = "Descent Rate:";
        	// 
        	// label21
        	// 
        	this.label21.AutoSize = true;
        	this.label21.Location = new System.Drawing.Point(233, 23);
        	this.label21.Name = "label21";
        	this.label21.Size = new System.Drawing.Size(35, 13);
        	this.label21.TabIndex = 2;
        	this.label21.Text = "ft/min";
        	// 
        	// txtDescentFuelBurn
        	// 
        	this.txtDescentFuelBurn.Location = new System.Drawing.Point(166, 74);
        	this.txtDescentFuelBurn.Name = "txtDescentFuelBurn";
        	this.txtDescentFuelBurn.Size = new System.Drawing.Size(61, 21);
        	this.txtDescentFuelBurn.TabIndex = 7;
        	// 
        	// lblDescentIasUnits
        	// 
        	this.lblDescentIasUnits.AutoSize = true;
        	this.lblDescentIasUnits.Location = new System.Drawing.Point(233, 50);
        	this.lblDescentIasUnits.Name = "lblDescentIasUnits";
        	this.lblDescentIasUnits.Size = new System.Drawing.Size(16, 13);
        	this.lblDescentIasUnits.TabIndex = 5;
        	this.lblDescentIasUnits.Text = "kt";
        	// 
        	// label23
        	// 
        	this.label23.AutoSize = true;
        	this.label23.Location = new System.Drawing.Point(6, 77);
        	this.label23.Name = "label23";
        	this.label23.Size = new System.Drawing.Size(56, 13);
        	this.label23.TabIndex = 6;
        	this.label23.Text = "Fuel Burn:";
        	// 
        	// txtDescentIas
        	// 
        	this.txtDescentIas.Location = new System.Drawing.Point(166, 47);
        	this.txtDescentIas.MaxLength = 3;
        	this.txtDescentIas.Name = "txtDescentIas";
        	this.txtDescentIas.Size = new System.Drawing.Size(61, 21);
        	this.txtDescentIas.TabIndex = 4;
        	// 
        	// label28
        	// 
        	this.label28.AutoSize = true;
        	this.label28.Location = new System.Drawing.Point(6, 50);
        	this.label28.Name = "label28";
        	this.label28.Size = new System.Drawing.Size(101, 13);
        	this.label28.TabIndex = 3;
        	this.label28.Text = "Indicated Airspeed:";
        	// 
        	// groupBox3
        	// 
        	this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.groupBox3.Controls.Add(this.lblFuelBurnClimbSLUnits);
        	this.groupBox3.Controls.Add(this.txtClimbFpmSL);
        	this.groupBox3.Controls.Add(this.lblFuelBurnClimbSSUnits);
        	this.groupBox3.Controls.Add(this.label10);
        	this.groupBox3.Controls.Add(this.txtClimbFuelBurnSS);
        	this.groupBox3.Controls.Add(this.lblClimbIasUnits);
        	this.groupBox3.Controls.Add(this.txtClimbFuelBurnSL);
        	this.groupBox3.Controls.Add(this.label4);
        	this.groupBox3.Controls.Add(this.txtClimbIas);
        	this.groupBox3.Controls.Add(this.label13);
        	this.groupBox3.Controls.Add(this.txtClimbFpmSS);
        	this.groupBox3.Controls.Add(this.label14);
        	this.groupBox3.Controls.Add(this.label15);
        	this.groupBox3.Controls.Add(this.label26);
        	this.groupBox3.Controls.Add(this.label25);
        	this.groupBox3.Location = new System.Drawing.Point(9, 65);
        	this.groupBox3.Name = "groupBox3";
        	this.groupBox3.Size = new System.Drawing.Size(325, 163);
        	this.groupBox3.TabIndex = 6;
        	this.groupBox3.TabStop = false;
        	this.groupBox3.Text = "Climb";
        	// 
        	// lblFuelBurnClimbSLUnits
        	// 
        	this.lblFuelBurnClimbSLUnits.AutoSize = true;
        	this.lblFuelBurnClimbSLUnits.Location = new System.Drawing.Point(233, 104);
        	this.lblFuelBurnClimbSLUnits.Name = "lblFuelBurnClimbSLUnits";
        	this.lblFuelBurnClimbSLUnits.Size = new System.Drawing.Size(17, 13);
        	this.lblFuelBurnClimbSLUnits.TabIndex = 11;
        	this.lblFuelBurnClimbSLUnits.Text = "ltr";
        	// 
        	// txtClimbFpmSL
        	// 
        	this.txtClimbFpmSL.Location = new System.Drawing.Point(166, 20);
        	this.txtClimbFpmSL.Name = "txtClimbFpmSL";
        	this.txtClimbFpmSL.Size = new System.Drawing.Size(61, 21);
        	this.txtClimbFpmSL.TabIndex = 1;
        	// 
        	// lblFuelBurnClimbSSUnits
        	// 
        	this.lblFuelBurnClimbSSUnits.AutoSize = true;
        	this.lblFuelBurnClimbSSUnits.Location = new System.Drawing.Point(233, 131);
        	this.lblFuelBurnClimbSSUnits.Name = "lblFuelBurnClimbSSUnits";
        	this.lblFuelBurnClimbSSUnits.Size = new System.Drawing.Size(17, 13);
        	this.lblFuelBurnClimbSSUnits.TabIndex = 14;
        	this.lblFuelBurnClimbSSUnits.Text = "ltr";
        	// 
        	// label10
        	// 
        	this.label10.AutoSize = true;
        	this.label10.Location = new System.Drawing.Point(233, 23);
        	this.label10.Name = "label10";
        	this.label10.Size = new System.Drawing.Size(35, 13);
        	this.label10.TabIndex = 2;
        	this.label10.Text = "ft/min";
        	// 
        	// txtClimbFuelBurnSS
        	// 
        	this.txtClimbFuelBurnSS.Location = new System.Drawing.Point(166, 128);
        	this.txtClimbFuelBurnSS.Name = "txtClimbFuelBurnSS";
        	this.txtClimbFuelBurnSS.Size = new System.Drawing.Size(61, 21);
        	this.txtClimbFuelBurnSS.TabIndex = 13;
        	// 
        	// lblClimbIasUnits
        	// 
        	this.lblClimbIasUnits.AutoSize = true;
        	this.lblClimbIasUnits.Location = new System.Drawing.Point(233, 77);
        	this.lblClimbIasUnits.Name = "lblClimbIasUnits";
        	this.lblClimbIasUnits.Size = new System.Drawing.Size(16, 13);
        	this.lblClimbIasUnits.TabIndex = 8;
        	this.lblClimbIasUnits.Text = "kt";
        	// 
        	// txtClimbFuelBurnSL
        	// 
        	this.txtClimbFuelBurnSL.Location = new System.Drawing.Point(166, 101);
        	this.txtClimbFuelBurnSL.Name = "txtClimbFuelBurnSL";
        	this.txtClimbFuelBurnSL.Size = new System.Drawing.Size(61, 21);
        	this.txtClimbFuelBurnSL.TabIndex = 10;
        	// 
        	// label4
        	// 
        	this.label4.AutoSize = true;
        	this.label4.Location = new System.Drawing.Point(6, 23);
        	this.label4.Name = "label4";
        	this.label4.Size = new System.Drawing.Size(124, 13);
        	this.label4.TabIndex = 0;
        	this.label4.Text = "Climb Rate at Sea Level:";
        	// 
        	// txtClimbIas
        	// 
        	this.txtClimbIas.Location = new System.Drawing.Point(166, 74);
        	this.txtClimbIas.MaxLength = 3;
        	this.txtClimbIas.Name = "txtClimbIas";
        	this.txtClimbIas.Size = new System.Drawing.Size(61, 21);
        	this.txtClimbIas.TabIndex = 7;
        	// 
        	// label13
        	// 
        	this.label13.AutoSize = true;
        	this.label13.Location = new System.Drawing.Point(233, 50);
        	this.label13.Name = "label13";
        	this.label13.Size = new System.Drawing.Size(35, 13);
        	this.label13.TabIndex = 5;
        	this.label13.Text = "ft/min";
        	// 
        	// txtClimbFpmSS
        	// 
        	this.txtClimbFpmSS.Location = new System.Drawing.Point(166, 47);
        	this.txtClimbFpmSS.Name = "txtClimbFpmSS";
        	this.txtClimbFpmSS.Size = new System.Drawing.Size(61, 21);
        	this.txtClimbFpmSS.TabIndex = 4;
        	// 
        	// label14
        	// 
        	this.label14.AutoSize = true;
        	this.label14.Location = new System.Drawing.Point(6, 50);
        	this.label14.Name = "label14";
        	this.label14.Size = new System.Drawing.Size(147, 13);
        	this.label14.TabIndex = 3;
        	this.label14.Text = "Climb Rate at Service Ceiling:";
        	// 
        	// label15
        	// 
        	this.label15.AutoSize = true;
        	this.label15.Location = new System.Drawing.Point(6, 77);
        	this.label15.Name = "label15";
        	this.label15.Size = new System.Drawing.Size(101, 13);
        	this.label15.TabIndex = 6;
        	this.label15.Text = "Indicated Airspeed:";
        	// 
        	// label26
        	// 
        	this.label26.AutoSize = true;
        	this.label26.Location = new System.Drawing.Point(6, 131);
        	this.label26.Name = "label26";
        	this.label26.Size = new System.Drawing.Size(141, 13);
        	this.label26.TabIndex = 12;
        	this.label26.Text = "Fuel Burn at Service Ceiling:";
        	// 
        	// label25
        	// 
        	this.label25.AutoSize = true;
        	this.label25.Location = new System.Drawing.Point(6, 104);
        	this.label25.Name = "label25";
        	this.label25.Size = new System.Drawing.Size(118, 13);
        	this.label25.TabIndex = 9;
        	this.label25.Text = "Fuel Burn at Sea Level:";
        	// 
        	// txtServiceCeiling
        	// 
        	this.txtServiceCeiling.Location = new System.Drawing.Point(175, 38);
        	this.txtServiceCeiling.Name = "txtServiceCeiling";
        	this.txtServiceCeiling.Size = new System.Drawing.Size(61, 21);
        	this.txtServiceCeiling.TabIndex = 4;
        	// 
        	// tabPage5
        	// 
        	this.tabPage5.Controls.Add(this.txtMinimumRunwayLength);
        	this.tabPage5.Controls.Add(this.label42);
        	this.tabPage5.Controls.Add(this.label41);
        	this.tabPage5.Controls.Add(this.groupBox6);
        	this.tabPage5.Controls.Add(this.label9);
        	this.tabPage5.Controls.Add(this.btnEditProfile);
        	this.tabPage5.Controls.Add(this.btnDeleteProfile);
        	this.tabPage5.Controls.Add(this.btnCopyProfile);
        	this.tabPage5.Controls.Add(this.lstProfile);
        	this.tabPage5.Location = new System.Drawing.Point(4, 22);
        	this.tabPage5.Name = "tabPage5";
        	this.tabPage5.Padding = new System.Windows.Forms.Padding(6);
        	this.tabPage5.Size = new System.Drawing.Size(343, 378);
        	this.tabPage5.TabIndex = 4;
        	this.tabPage5.Text = "Power Settings";
        	this.tabPage5.UseVisualStyleBackColor = true;
        	// 
        	// txtMinimumRunwayLength
        	// 
        	this.txtMinimumRunwayLength.Location = new System.Drawing.Point(173, 246);
        	this.txtMinimumRunwayLength.Name = "txtMinimumRunwayLength";
        	this.txtMinimumRunwayLength.Size = new System.Drawing.Size(61, 21);
        	this.txtMinimumRunwayLength.TabIndex = 15;
        	// 
        	// label42
        	// 
        	this.label42.AutoSize = true;
        	this.label42.Location = new System.Drawing.Point(239, 249);
        	this.label42.Name = "label42";
        	this.label42.Size = new System.Drawing.Size(40, 13);
        	this.label42.TabIndex = 0;
        	this.label42.Text = "metres";
        	// 
        	// label41
        	// 
        	this.label41.AutoSize = true;
        	this.label41.Location = new System.Drawing.Point(16, 249);
        	this.label41.Name = "label41";
        	this.label41.Size = new System.Drawing.Size(129, 13);
        	this.label41.TabIndex = 0;
        	this.label41.Text = "Minimum Runway Length:";
        	// 
        	// groupBox6
        	// 
        	this.groupBox6.Controls.Add(this.nudGlideRatio);
        	this.groupBox6.Controls.Add(this.txtGlideAirspeed);
        	this.groupBox6.Controls.Add(this.label36);
        	this.groupBox6.Controls.Add(this.label34);
        	this.groupBox6.Controls.Add(this.label35);
        	this.groupBox6.Controls.Add(this.lblGlideAirspeedUnits);
        	this.groupBox6.Location = new System.Drawing.Point(10, 149);
        	this.groupBox6.Name = "groupBox6";
        	this.groupBox6.Size = new System.Drawing.Size(326, 82);
        	this.groupBox6.TabIndex = 13;
        	this.groupBox6.TabStop = false;
        	this.groupBox6.Text = "Gliding";
        	// 
        	// nudGlideRatio
        	// 
        	this.nudGlideRatio.Location = new System.Drawing.Point(163, 47);
        	this.nudGlideRatio.Minimum = new decimal(new int[] {
									1,
									0,
									0,
									0});
        	this.nudGlideRatio.Name = "nudGlideRatio";
        	this.nudGlideRatio.Size = new System.Drawing.Size(61, 21);
        	this.nudGlideRatio.TabIndex = 4;
        	this.nudGlideRatio.Value = new decimal(new int[] {
									12,
									0,
									0,
									0});
        	// 
        	// txtGlideAirspeed
        	// 
        	this.txtGlideAirspeed.Location = new System.Drawing.Point(163, 20);
        	this.txtGlideAirspeed.MaxLength = 3;
        	this.txtGlideAirspeed.Name = "txtGlideAirspeed";
        	this.txtGlideAirspeed.Size = new System.Drawing.Size(61, 21);
        	this.txtGlideAirspeed.TabIndex = 1;
        	// 
        	// label36
        	// 
        	this.label36.AutoSize = true;
        	this.label36.Location = new System.Drawing.Point(6, 49);
        	this.label36.Name = "label36";
        	this.label36.Size = new System.Drawing.Size(62, 13);
        	this.label36.TabIndex = 3;
        	this.label36.Text = "Glide Ratio:";
        	// 
        	// label34
        	// 
        	this.label34.AutoSize = true;
        	this.label34.Location = new System.Drawing.Point(6, 23);
        	this.label34.Name = "label34";
        	this.label34.Size = new System.Drawing.Size(151, 13);
        	this.label34.TabIndex = 0;
        	this.label34.Text = "Best Glide Indicated Airspeed:";
        	// 
        	// label35
        	// 
        	this.label35.AutoSize = true;
        	this.label35.Location = new System.Drawing.Point(230, 49);
        	this.label35.Name = "label35";
        	this.label35.Size = new System.Drawing.Size(17, 13);
        	this.label35.TabIndex = 5;
        	this.label35.Text = ":1";
        	// 
        	// lblGlideAirspeedUnits
        	// 
        	this.lblGlideAirspeedUnits.AutoSize = true;
        	this.lblGlideAirspeedUnits.Location = new System.Drawing.Point(230, 23);
        	this.lblGlideAirspeedUnits.Name = "lblGlideAirspeedUnits";
        	this.lblGlideAirspeedUnits.Size = new System.Drawing.Size(16, 13);
        	this.lblGlideAirspeedUnits.TabIndex = 2;
        	this.lblGlideAirspeedUnits.Text = "kt";
        	// 
        	// label9
        	// 
        	this.label9.AutoSize = true;
        	this.label9.Location = new System.Drawing.Point(9, 14);
        	this.label9.Name = "label9";
        	this.label9.Size = new System.Drawing.Size(46, 13);
        	this.label9.TabIndex = 0;
        	this.label9.Text = "Profiles:";
        	// 
        	// btnEditProfile
        	// 
        	this.btnEditProfile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.btnEditProfile.Location = new System.Drawing.Point(286, 68);
        	this.btnEditProfile.Name = "btnEditProfile";
        	this.btnEditProfile.Size = new System.Drawing.Size(48, 23);
        	this.btnEditProfile.TabIndex = 3;
        	this.btnEditProfile.Text = "Edit";
        	this.btnEditProfile.UseVisualStyleBackColor = true;
        	this.btnEditProfile.Click += new System.EventHandler(this.btnEditProfile_Click);
        	// 
        	// btnDeleteProfile
        	// 
        	this.btnDeleteProfile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.btnDeleteProfile.Location = new System.Drawing.Point(286, 38);
        	this.btnDeleteProfile.Name = "btnDeleteProfile";
        	this.btnDeleteProfile.Size = new System.Drawing.Size(48, 23);
        	this.btnDeleteProfile.TabIndex = 3;
        	this.btnDeleteProfile.Text = "Del";
        	this.btnDeleteProfile.UseVisualStyleBackColor = true;
        	this.btnDeleteProfile.Click += new System.EventHandler(this.btnDeleteProfile_Click);
        	// 
        	// btnCopyProfile
        	// 
        	this.btnCopyProfile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.btnCopyProfile.Location = new System.Drawing.Point(286, 9);
        	this.btnCopyProfile.Name = "btnCopyProfile";
        	this.btnCopyProfile.Size = new System.Drawing.Size(48, 23);
        	this.btnCopyProfile.TabIndex = 2;
        	this.btnCopyProfile.Text = "Copy";
        	this.btnCopyProfile.UseVisualStyleBackColor = true;
        	this.btnCopyProfile.Click += new System.EventHandler(this.btnCopyProfile_Click);
        	// 
        	// lstProfile
        	// 
        	this.lstProfile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.lstProfile.FormattingEnabled = true;
        	this.lstProfile.IntegralHeight = false;
        	this.lstProfile.Location = new System.Drawing.Point(72, 9);
        	this.lstProfile.Name = "lstProfile";
        	this.lstProfile.Size = new System.Drawing.Size(208, 106);
        	this.lstProfile.TabIndex = 1;
        	this.lstProfile.SelectedIndexChanged += new System.EventHandler(this.lstProfile_SelectedIndexChanged);
        	this.lstProfile.DoubleClick += new System.EventHandler(this.lstProfile_DoubleClick);
        	// 
        	// tabPage2
        	// 
        	this.tabPage2.Controls.Add(this.lvwLoadingPoints);
        	this.tabPage2.Controls.Add(this.gbSimpleWB);
        	this.tabPage2.Controls.Add(this.cmbWeightBalanceType);
        	this.tabPage2.Controls.Add(this.btnEditLoadingPoint);
        	this.tabPage2.Controls.Add(this.btnRemoveLoadingPoint);
        	this.tabPage2.Controls.Add(this.btnAddLoadingPoint);
        	this.tabPage2.Controls.Add(this.gbEnvelope);
        	this.tabPage2.Controls.Add(this.label22);
        	this.tabPage2.Controls.Add(this.lblMaximumArmLat);
        	this.tabPage2.Controls.Add(this.lblMinimumArmLat);
        	this.tabPage2.Controls.Add(this.lblCoGLat);
        	this.tabPage2.Controls.Add(this.lblCoGLon);
        	this.tabPage2.Controls.Add(this.lblEmptyWeightUnits);
        	this.tabPage2.Controls.Add(this.label40);
        	this.tabPage2.Controls.Add(this.label17);
        	this.tabPage2.Controls.Add(this.txtEmptyWeight);
        	this.tabPage2.Controls.Add(this.txtMaximumArmLat);
        	this.tabPage2.Controls.Add(this.txtMinimumArmLat);
        	this.tabPage2.Controls.Add(this.txtCoGLat);
        	this.tabPage2.Controls.Add(this.txtCoGLon);
        	this.tabPage2.Location = new System.Drawing.Point(4, 22);
        	this.tabPage2.Name = "tabPage2";
        	this.tabPage2.Padding = new System.Windows.Forms.Padding(6);
        	this.tabPage2.Size = new System.Drawing.Size(343, 378);
        	this.tabPage2.TabIndex = 1;
        	this.tabPage2.Text = "W && B";
        	this.tabPage2.UseVisualStyleBackColor = true;
        	// 
        	// lvwLoadingPoints
        	// 
        	this.lvwLoadingPoints.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
									| System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.lvwLoadingPoints.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									this.columnHeader1,
									this.columnLeverArm});
        	this.lvwLoadingPoints.FullRowSelect = true;
        	this.lvwLoadingPoints.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        	this.lvwLoadingPoints.HideSelection = false;
        	this.lvwLoadingPoints.Location = new System.Drawing.Point(12, 111);
        	this.lvwLoadingPoints.MultiSelect = false;
        	this.lvwLoadingPoints.Name = "lvwLoadingPoints";
        	this.lvwLoadingPoints.Size = new System.Drawing.Size(268, 136);
        	this.lvwLoadingPoints.TabIndex = 14;
        	this.lvwLoadingPoints.UseCompatibleStateImageBehavior = false;
        	this.lvwLoadingPoints.View = System.Windows.Forms.View.Details;
        	this.lvwLoadingPoints.ItemActivate += new System.EventHandler(this.sandGridLoadingPoints_RowActivated);
        	this.lvwLoadingPoints.SelectedIndexChanged += new System.EventHandler(this.sandGridLoadingPoints_SelectionChanged);
        	// 
        	// columnHeader1
        	// 
        	this.columnHeader1.Text = "Name";
        	this.columnHeader1.Width = 170;
        	// 
        	// columnLeverArm
        	// 
        	this.columnLeverArm.Text = "Lever Arm";
        	this.columnLeverArm.Width = 80;
        	// 
        	// gbSimpleWB
        	// 
        	this.gbSimpleWB.Controls.Add(this.txtMaximumWeight);
        	this.gbSimpleWB.Controls.Add(this.label38);
        	this.gbSimpleWB.Controls.Add(this.lblMaximumWeightUnits);
        	this.gbSimpleWB.Location = new System.Drawing.Point(12, 257);
        	this.gbSimpleWB.Margin = new System.Windows.Forms.Padding(2);
        	this.gbSimpleWB.Name = "gbSimpleWB";
        	this.gbSimpleWB.Padding = new System.Windows.Forms.Padding(2);
        	this.gbSimpleWB.Size = new System.Drawing.Size(318, 109);
        	this.gbSimpleWB.TabIndex = 18;
        	this.gbSimpleWB.TabStop = false;
        	this.gbSimpleWB.Visible = false;
        	// 
        	// txtMaximumWeight
        	// 
        	this.txtMaximumWeight.Location = new System.Drawing.Point(142, 17);
        	this.txtMaximumWeight.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
        	this.txtMaximumWeight.Name = "txtMaximumWeight";
        	this.txtMaximumWeight.Size = new System.Drawing.Size(52, 21);
        	this.txtMaximumWeight.TabIndex = 1;
        	// 
        	// label38
        	// 
        	this.label38.AutoSize = true;
        	this.label38.Location = new System.Drawing.Point(6, 20);
        	this.label38.Name = "label38";
        	this.label38.Size = new System.Drawing.Size(92, 13);
        	this.label38.TabIndex = 0;
        	this.label38.Text = "Maximum Weight:";
        	// 
        	// lblMaximumWeightUnits
        	// 
        	this.lblMaximumWeightUnits.AutoSize = true;
        	this.lblMaximumWeightUnits.Location = new System.Drawing.Point(200, 20);
        	this.lblMaximumWeightUnits.Name = "lblMaximumWeightUnits";
        	this.lblMaximumWeightUnits.Size = new System.Drawing.Size(18, 13);
        	this.lblMaximumWeightUnits.TabIndex = 2;
        	this.lblMaximumWeightUnits.Text = "kg";
        	// 
        	// cmbWeightBalanceType
        	// 
        	this.cmbWeightBalanceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.cmbWeightBalanceType.FormattingEnabled = true;
        	this.cmbWeightBalanceType.Items.AddRange(new object[] {
									"Simple",
									"Standard",
									"Helicopter"});
        	this.cmbWeightBalanceType.Location = new System.Drawing.Point(93, 8);
        	this.cmbWeightBalanceType.Margin = new System.Windows.Forms.Padding(2);
        	this.cmbWeightBalanceType.Name = "cmbWeightBalanceType";
        	this.cmbWeightBalanceType.Size = new System.Drawing.Size(87, 21);
        	this.cmbWeightBalanceType.TabIndex = 1;
        	this.cmbWeightBalanceType.SelectedIndexChanged += new System.EventHandler(this.cmbWeightBalanceType_SelectedIndexChanged);
        	// 
        	// btnEditLoadingPoint
        	// 
        	this.btnEditLoadingPoint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.btnEditLoadingPoint.Enabled = false;
        	this.btnEditLoadingPoint.Location = new System.Drawing.Point(286, 169);
        	this.btnEditLoadingPoint.Name = "btnEditLoadingPoint";
        	this.btnEditLoadingPoint.Size = new System.Drawing.Size(48, 23);
        	this.btnEditLoadingPoint.TabIndex = 17;
        	this.btnEditLoadingPoint.Text = "Edit";
        	this.btnEditLoadingPoint.UseVisualStyleBackColor = true;
        	this.btnEditLoadingPoint.Click += new System.EventHandler(this.btnEditLoadingPoint_Click);
        	// 
        	// btnRemoveLoadingPoint
        	// 
        	this.btnRemoveLoadingPoint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.btnRemoveLoadingPoint.Enabled = false;
        	this.btnRemoveLoadingPoint.Location = new System.Drawing.Point(286, 139);
        	this.btnRemoveLoadingPoint.Name = "btnRemoveLoadingPoint";
        	this.btnRemoveLoadingPoint.Size = new System.Drawing.Size(48, 23);
        	this.btnRemoveLoadingPoint.TabIndex = 16;
        	this.btnRemoveLoadingPoint.Text = "Del";
        	this.btnRemoveLoadingPoint.UseVisualStyleBackColor = true;
        	this.btnRemoveLoadingPoint.Click += new System.EventHandler(this.btnRemoveLoadingPoint_Click);
        	// 
        	// btnAddLoadingPoint
        	// 
        	this.btnAddLoadingPoint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.btnAddLoadingPoint.Location = new System.Drawing.Point(286, 111);
        	this.btnAddLoadingPoint.Name = "btnAddLoadingPoint";
        	this.btnAddLoadingPoint.Size = new System.Drawing.Size(48, 23);
        	this.btnAddLoadingPoint.TabIndex = 15;
        	this.btnAddLoadingPoint.Text = "Add";
        	this.btnAddLoadingPoint.UseVisualStyleBackColor = true;
        	this.btnAddLoadingPoint.Click += new System.EventHandler(this.btnAddLoadingPoint_Click);
        	// 
        	// gbEnvelope
        	// 
        	this.gbEnvelope.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.gbEnvelope.Controls.Add(this.txtCoGEnvelope);
        	this.gbEnvelope.Controls.Add(this.label24);
        	this.gbEnvelope.Location = new System.Drawing.Point(12, 257);
        	this.gbEnvelope.Margin = new System.Windows.Forms.Padding(8);
        	this.gbEnvelope.Name = "gbEnvelope";
        	this.gbEnvelope.Size = new System.Drawing.Size(318, 109);
        	this.gbEnvelope.TabIndex = 9;
        	this.gbEnvelope.TabStop = false;
        	this.gbEnvelope.Text = "Envelope";
        	// 
        	// txtCoGEnvelope
        	// 
        	this.txtCoGEnvelope.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.txtCoGEnvelope.Location = new System.Drawing.Point(6, 78);
        	this.txtCoGEnvelope.Name = "txtCoGEnvelope";
        	this.txtCoGEnvelope.Size = new System.Drawing.Size(303, 21);
        	this.txtCoGEnvelope.TabIndex = 1;
        	// 
        	// label24
        	// 
        	this.label24.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.label24.Location = new System.Drawing.Point(6, 17);
        	this.label24.Name = "label24";
        	this.label24.Size = new System.Drawing.Size(306, 58);
        	this.label24.TabIndex = 0;
        	this.label24.Text = "Enter a series of values describing a polygon representing the acceptable loading" +
	                    " envelope in the box below. Use the following format:\r\nLeverArm1,Weight1, Lever" +
	                    "Arm2,Weight2, ...";
        	// 
        	// label22
        	// 
        	this.label22.AutoSize = true;
        	this.label22.Location = new System.Drawing.Point(9, 95);
        	this.label22.Name = "label22";
        	this.label22.Size = new System.Drawing.Size(182, 13);
        	this.label22.TabIndex = 13;
        	this.label22.Text = "Loading Points (including fuel tanks):";
        	// 
        	// lblMaximumArmLat
        	// 
        	this.lblMaximumArmLat.AutoSize = true;
        	this.lblMaximumArmLat.Location = new System.Drawing.Point(199, 64);
        	this.lblMaximumArmLat.Name = "lblMaximumArmLat";
        	this.lblMaximumArmLat.Size = new System.Drawing.Size(77, 13);
        	this.lblMaximumArmLat.TabIndex = 11;
        	this.lblMaximumArmLat.Text = "Max CoG (lat):";
        	// 
        	// lblMinimumArmLat
        	// 
        	this.lblMinimumArmLat.AutoSize = true;
        	this.lblMinimumArmLat.Location = new System.Drawing.Point(199, 37);
        	this.lblMinimumArmLat.Name = "lblMinimumArmLat";
        	this.lblMinimumArmLat.Size = new System.Drawing.Size(73, 13);
        	this.lblMinimumArmLat.TabIndex = 9;
        	this.lblMinimumArmLat.Text = "Min CoG (lat):";
        	// 
        	// lblCoGLat
        	// 
        	this.lblCoGLat.AutoSize = true;
        	this.lblCoGLat.Location = new System.Drawing.Point(199, 11);
        	this.lblCoGLat.Name = "lblCoGLat";
        	this.lblCoGLat.Size = new System.Drawing.Size(54, 13);
        	this.lblCoGLat.TabIndex = 7;
        	this.lblCoGLat.Text = "CoG (lat):";
        	// 
        	// lblCoGLon
        	// 
        	this.lblCoGLon.AutoSize = true;
        	this.lblCoGLon.Location = new System.Drawing.Point(9, 64);
        	this.lblCoGLon.Name = "lblCoGLon";
        	this.lblCoGLon.Size = new System.Drawing.Size(56, 13);
        	this.lblCoGLon.TabIndex = 5;
        	this.lblCoGLon.Text = "CoG (lon):";
        	// 
        	// lblEmptyWeightUnits
        	// 
        	this.lblEmptyWeightUnits.AutoSize = true;
        	this.lblEmptyWeightUnits.Location = new System.Drawing.Point(151, 37);
        	this.lblEmptyWeightUnits.Name = "lblEmptyWeightUnits";
        	this.lblEmptyWeightUnits.Size = new System.Drawing.Size(18, 13);
        	this.lblEmptyWeightUnits.TabIndex = 4;
        	this.lblEmptyWeightUnits.Text = "kg";
        	// 
        	// label40
        	// 
        	this.label40.AutoSize = true;
        	this.label40.Location = new System.Drawing.Point(9, 11);
        	this.label40.Name = "label40";
        	this.label40.Size = new System.Drawing.Size(39, 13);
        	this.label40.TabIndex = 0;
        	this.label40.Text = "Model:";
        	// 
        	// label17
        	// 
        	this.label17.AutoSize = true;
        	this.label17.Location = new System.Drawing.Point(9, 37);
        	this.label17.Name = "label17";
        	this.label17.Size = new System.Drawing.Size(78, 13);
        	this.label17.TabIndex = 2;
        	this.label17.Text = "Empty Weight:";
        	// 
        	// txtEmptyWeight
        	// 
        	this.txtEmptyWeight.Location = new System.Drawing.Point(93, 34);
        	this.txtEmptyWeight.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
        	this.txtEmptyWeight.Name = "txtEmptyWeight";
        	this.txtEmptyWeight.Size = new System.Drawing.Size(52, 21);
        	this.txtEmptyWeight.TabIndex = 3;
        	// 
        	// txtMaximumArmLat
        	// 
        	this.txtMaximumArmLat.Location = new System.Drawing.Point(282, 61);
        	this.txtMaximumArmLat.Name = "txtMaximumArmLat";
        	this.txtMaximumArmLat.Required = true;
        	this.txtMaximumArmLat.Size = new System.Drawing.Size(52, 21);
        	this.txtMaximumArmLat.TabIndex = 12;
        	// 
        	// txtMinimumArmLat
        	// 
        	this.txtMinimumArmLat.Location = new System.Drawing.Point(282, 34);
        	this.txtMinimumArmLat.Name = "txtMinimumArmLat";
        	this.txtMinimumArmLat.Required = true;
        	this.txtMinimumArmLat.Size = new System.Drawing.Size(52, 21);
        	this.txtMinimumArmLat.TabIndex = 10;
        	// 
        	// txtCoGLat
        	// 
        	this.txtCoGLat.Location = new System.Drawing.Point(282, 8);
        	this.txtCoGLat.Name = "txtCoGLat";
        	this.txtCoGLat.Required = true;
        	this.txtCoGLat.Size = new System.Drawing.Size(52, 21);
        	this.txtCoGLat.TabIndex = 8;
        	// 
        	// txtCoGLon
        	// 
        	this.txtCoGLon.Location = new System.Drawing.Point(93, 61);
        	this.txtCoGLon.Name = "txtCoGLon";
        	this.txtCoGLon.Required = true;
        	this.txtCoGLon.Size = new System.Drawing.Size(52, 21);
        	this.txtCoGLon.TabIndex = 6;
        	// 
        	// tabPage4
        	// 
        	this.tabPage4.Controls.Add(this.lvwChecklists);
        	this.tabPage4.Controls.Add(this.buttonEditChecklist);
        	this.tabPage4.Controls.Add(this.buttonDeleteChecklist);
        	this.tabPage4.Controls.Add(this.buttonAddChecklist);
        	this.tabPage4.Location = new System.Drawing.Point(4, 22);
        	this.tabPage4.Name = "tabPage4";
        	this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
        	this.tabPage4.Size = new System.Drawing.Size(343, 378);
        	this.tabPage4.TabIndex = 6;
        	this.tabPage4.Text = "Checklists";
        	this.tabPage4.UseVisualStyleBackColor = true;
        	// 
        	// lvwChecklists
        	// 
        	this.lvwChecklists.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
									| System.Windows.Forms.AnchorStyles.Left) 
									| System.Windows.Forms.AnchorStyles.Right)));
        	this.lvwChecklists.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									this.columnHeader2});
        	this.lvwChecklists.FullRowSelect = true;
        	this.lvwChecklists.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        	this.lvwChecklists.HideSelection = false;
        	this.lvwChecklists.Location = new System.Drawing.Point(12, 6);
        	this.lvwChecklists.MultiSelect = false;
        	this.lvwChecklists.Name = "lvwChecklists";
        	this.lvwChecklists.Size = new System.Drawing.Size(268, 200);
        	this.lvwChecklists.TabIndex = 18;
        	this.lvwChecklists.UseCompatibleStateImageBehavior = false;
        	this.lvwChecklists.View = System.Windows.Forms.View.Details;
        	this.lvwChecklists.ItemActivate += new System.EventHandler(this.lvwChecklists_ItemActivate);
        	this.lvwChecklists.SelectedIndexChanged += new System.EventHandler(this.lvwChecklists_SelectedIndexChanged);
        	// 
        	// columnHeader2
        	// 
        	this.columnHeader2.Text = "Name";
        	this.columnHeader2.Width = 230;
        	// 
        	// buttonEditChecklist
        	// 
        	this.buttonEditChecklist.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.buttonEditChecklist.Enabled = false;
        	this.buttonEditChecklist.Location = new System.Drawing.Point(286, 64);
        	this.buttonEditChecklist.Name = "buttonEditChecklist";
        	this.buttonEditChecklist.Size = new System.Drawing.Size(48, 23);
        	this.buttonEditChecklist.TabIndex = 21;
        	this.buttonEditChecklist.Text = "Edit";
        	this.buttonEditChecklist.UseVisualStyleBackColor = true;
        	this.buttonEditChecklist.Click += new System.EventHandler(this.buttonEditChecklist_Click);
        	// 
        	// buttonDeleteChecklist
        	// 
        	this.buttonDeleteChecklist.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.buttonDeleteChecklist.Enabled = false;
        	this.buttonDeleteChecklist.Location = new System.Drawing.Point(286, 34);
        	this.buttonDeleteChecklist.Name = "buttonDeleteChecklist";
        	this.buttonDeleteChecklist.Size = new System.Drawing.Size(48, 23);
        	this.buttonDeleteChecklist.TabIndex = 20;
        	this.buttonDeleteChecklist.Text = "Del";
        	this.buttonDeleteChecklist.UseVisualStyleBackColor = true;
        	this.buttonDeleteChecklist.Click += new System.EventHandler(this.buttonDeleteChecklist_Click);
        	// 
        	// buttonAddChecklist
        	// 
        	this.buttonAddChecklist.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        	this.buttonAddChecklist.Location = new System.Drawing.Point(286, 6);
        	this.buttonAddChecklist.Name = "buttonAddChecklist";
        	this.buttonAddChecklist.Size = new System.Drawing.Size(48, 23);
        	this.buttonAddChecklist.TabIndex = 19;
        	this.buttonAddChecklist.Text = "Add";
        	this.buttonAddChecklist.UseVisualStyleBackColor = true;
        	this.buttonAddChecklist.Click += new System.EventHandler(this.buttonAddChecklist_Click);
        	// 
        	// btnOK
        	// 
        	this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        	this.btnOK.Location = new System.Drawing.Point(201, 419);
        	this.btnOK.Name = "btnOK";
        	this.btnOK.Size = new System.Drawing.Size(75, 23);
        	this.btnOK.TabIndex = 1;
        	this.btnOK.Text = "&OK";
        	this.btnOK.UseVisualStyleBackColor = true;
        	this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        	// 
        	// contextAddLoadingPoint
        	// 
        	this.contextAddLoadingPoint.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.menuAddLoadingPoint,
									this.menuAddFuelTank});
        	this.contextAddLoadingPoint.Name = "contextAddLoadingPoint";
        	this.contextAddLoadingPoint.Size = new System.Drawing.Size(149, 48);
        	// 
        	// menuAddLoadingPoint
        	// 
        	this.menuAddLoadingPoint.Name = "menuAddLoadingPoint";
        	this.menuAddLoadingPoint.Size = new System.Drawing.Size(148, 22);
        	this.menuAddLoadingPoint.Text = "Loading Point";
        	this.menuAddLoadingPoint.Click += new System.EventHandler(this.menuAddLoadingPoint_Click);
        	// 
        	// menuAddFuelTank
        	// 
        	this.menuAddFuelTank.Name = "menuAddFuelTank";
        	this.menuAddFuelTank.Size = new System.Drawing.Size(148, 22);
        	this.menuAddFuelTank.Text = "Fuel Tank";
        	this.menuAddFuelTank.Click += new System.EventHandler(this.menuAddFuelTank_Click);
        	// 
        	// AircraftPropertiesWindow
        	// 
        	this.AcceptButton = this.btnOK;
        	this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        	this.CancelButton = this.btnCancel;
        	this.ClientSize = new System.Drawing.Size(369, 454);
        	this.Controls.Add(this.btnCancel);
        	this.Controls.Add(this.tabControl1);
        	this.Controls.Add(this.btnOK);
        	this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        	this.MaximizeBox = false;
        	this.MinimizeBox = false;
        	this.Name = "AircraftPropertiesWindow";
        	this.ShowInTaskbar = false;
        	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        	this.Text = "Aircraft Properties";
        	this.Load += new System.EventHandler(this.AircraftPropertiesWindow_Load);
        	this.tabPage1.ResumeLayout(false);
        	this.tabPage1.PerformLayout();
        	this.groupBox5.ResumeLayout(false);
        	this.groupBox5.PerformLayout();
        	this.groupBox2.ResumeLayout(false);
        	this.groupBox2.PerformLayout();
        	((System.ComponentModel.ISupportInitialize)(this.txtHoldingTime)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.txtFinalReserveFuel)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
        	this.tabControl1.ResumeLayout(false);
        	this.tabPage3.ResumeLayout(false);
        	this.tabPage3.PerformLayout();
        	this.groupBox4.ResumeLayout(false);
        	this.groupBox4.PerformLayout();
        	this.groupBox3.ResumeLayout(false);
        	this.groupBox3.PerformLayout();
        	this.tabPage5.ResumeLayout(false);
        	this.tabPage5.PerformLayout();
        	this.groupBox6.ResumeLayout(false);
        	this.groupBox6.PerformLayout();
        	((System.ComponentModel.ISupportInitialize)(this.nudGlideRatio)).EndInit();
        	this.tabPage2.ResumeLayout(false);
        	this.tabPage2.PerformLayout();
        	this.gbSimpleWB.ResumeLayout(false);
        	this.gbSimpleWB.PerformLayout();
        	this.gbEnvelope.ResumeLayout(false);
        	this.gbEnvelope.PerformLayout();
        	this.tabPage4.ResumeLayout(false);
        	this.contextAddLoadingPoint.ResumeLayout(false);
        	this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label lblCoGLon;
        private Garvelix.PelroZo.UI.DoubleTextBox txtCoGLon;
        private System.Windows.Forms.Label lblEmptyWeightUnits;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox txtEmptyWeight;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox txtCoGEnvelope;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Button btnRemoveLoadingPoint;
        private System.Windows.Forms.Button btnAddLoadingPoint;
        private System.Windows.Forms.TextBox txtRegistration;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.ComboBox comboFuelType;
        private System.Windows.Forms.TextBox txtLandingFuelBurn;
        private System.Windows.Forms.TextBox txtTaxiFuelBurn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label lblLandingFuelBurnUnits;
        private System.Windows.Forms.Label lblFuelBurnTaxiUnits;
        private System.Windows.Forms.TextBox txtColourMarkings;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtAircraftType;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button btnEquipmentEditor;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button btnDeleteProfile;
        private System.Windows.Forms.Button btnCopyProfile;
        private System.Windows.Forms.ListBox lstProfile;
        private System.Windows.Forms.Label label12;
        private Garvelix.PelroZo.UI.Int32TextBox txtServiceCeiling;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.GroupBox groupBox2;
        private Garvelix.PelroZo.UI.DoubleTextBox txtClimbFpmSL;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label10;
        private Garvelix.PelroZo.UI.SpeedTextBox txtClimbIas;
        private Garvelix.PelroZo.UI.DoubleTextBox txtClimbFpmSS;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label lblClimbIasUnits;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label lblFuelBurnClimbSLUnits;
        private System.Windows.Forms.Label lblFuelBurnClimbSSUnits;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label lblFuelBurnDescentUnits;
        private Garvelix.PelroZo.UI.DoubleTextBox txtDescentFpm;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label21;
        private Garvelix.PelroZo.UI.DoubleTextBox txtDescentFuelBurn;
        private System.Windows.Forms.Label lblDescentIasUnits;
        private System.Windows.Forms.Label label23;
        private Garvelix.PelroZo.UI.SpeedTextBox txtDescentIas;
        private System.Windows.Forms.Label label28;
        private Garvelix.PelroZo.UI.DoubleTextBox txtClimbFuelBurnSL;
        private Garvelix.PelroZo.UI.DoubleTextBox txtClimbFuelBurnSS;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.NumericUpDown txtHoldingTime;
        private System.Windows.Forms.TextBox txtFuelContingency;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.CheckBox chkHourlyCostIncludesFuel;
        private Garvelix.PelroZo.UI.DecimalTextBox txtHourlyCost;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.LinkLabel linkAircraftTypes;
        private System.Windows.Forms.ComboBox comboFuelMeasurement;
        private System.Windows.Forms.GroupBox groupBox6;
        private Garvelix.PelroZo.UI.SpeedTextBox txtGlideAirspeed;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label lblGlideAirspeedUnits;
        private System.Windows.Forms.NumericUpDown nudGlideRatio;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.ContextMenuStrip contextAddLoadingPoint;
        private System.Windows.Forms.ToolStripMenuItem menuAddLoadingPoint;
        private System.Windows.Forms.ToolStripMenuItem menuAddFuelTank;
        private System.Windows.Forms.Button btnEditLoadingPoint;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.TextBox txtDefaultLevel;
        private System.Windows.Forms.Label lblCoGLat;
        private Garvelix.PelroZo.UI.DoubleTextBox txtCoGLat;
        private System.Windows.Forms.ComboBox comboAlternateFuel;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.ComboBox cmbWeightBalanceType;
        private System.Windows.Forms.GroupBox gbEnvelope;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.GroupBox gbSimpleWB;
        private System.Windows.Forms.TextBox txtMaximumWeight;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.Label lblMaximumWeightUnits;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox cmbSymbolType;
        private Garvelix.PelroZo.UI.DoubleTextBox txtMinimumRunwayLength;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Button btnEditProfile;
        private System.Windows.Forms.TextBox txtHexCode;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.NumericUpDown txtFinalReserveFuel;
        private System.Windows.Forms.Label lblReserveFuelBurnUnits;
        private System.Windows.Forms.Label lblMaximumArmLat;
        private Garvelix.PelroZo.UI.DoubleTextBox txtMaximumArmLat;
        private Garvelix.PelroZo.UI.DoubleTextBox txtMinimumArmLat;
        private System.Windows.Forms.Label lblMinimumArmLat;
        private System.Windows.Forms.ListView lvwLoadingPoints;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnLeverArm;
        private System.Windows.Forms.CheckBox chkBallisticRecoverySystem;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.ListView lvwChecklists;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button buttonEditChecklist;
        private System.Windows.Forms.Button buttonDeleteChecklist;
        private System.Windows.Forms.Button buttonAddChecklist;
    }
}
