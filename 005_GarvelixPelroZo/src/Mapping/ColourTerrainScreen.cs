/*
 * Shows a small tool window that colours map terrain relative to a reference altitude the user
 * picks. The constructor builds an AbsoluteTerrainShader from the altitude spinner (5000 ft to
 * start, steps of 250, up to 15000) and installs it as the map controller's dynamic terrain. It
 * also docks a key for that shader along the bottom. Each spinner change is pushed straight into
 * the shader. When the GPS device opens, the window closes itself, and closing unsubscribes from
 * GPS events, removes the shader and clears Instance.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Windows.Forms;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Navigation;

	internal class ColourTerrainScreen : Form
	{
		/// <summary>
		/// Cleared to null when this form closes.
		/// </summary>
		public static ColourTerrainScreen Instance;
		private ApplicationEnvironment environment;
		private AbsoluteTerrainShader shader;

		public ColourTerrainScreen(ApplicationEnvironment environment) :
			base()
		{
			this.environment = environment;

			this.InitializeComponent();

			// initialise shader
			shader = new AbsoluteTerrainShader((int)this.nudAltitude.Value);
			// Replaces whatever dynamic terrain the map controller held before this window opened.
			environment.Interface.MapController.DynamicTerrain = shader;

			// create key control
			TerrainShaderKey key = new TerrainShaderKey(shader);
			key.Dock = DockStyle.Bottom;
			key.Margin = new Padding(UIElementSize.StandardPadding);
			this.Controls.Add(key);

			// Must be paired with the removal in the FormClosed handler, or the GPS services keep
			// raising events on a closed form.
			environment.InFlightServices.GpsServices.DeviceStateChanged += this.OnDeviceStateChanged;
		}

		private void FindDestinationScreen_FormClosed(Object sender, FormClosedEventArgs e)
		{
			environment.InFlightServices.GpsServices.DeviceStateChanged -= this.OnDeviceStateChanged;

			// remove shader
			if (environment.Interface.MapController.DynamicTerrain is AbsoluteTerrainShader)
			{
				environment.Interface.MapController.DynamicTerrain = null;
			}

			Instance = null;
		}

		private void OnDeviceStateChanged( Object sender, EventArgs e )
		{
			if ( this.environment.InFlightServices.GpsServices.IsDeviceOpen )
			{
				this.Close();
			}
		}

		private void nudAltitude_ValueChanged(object sender, EventArgs e)
		{
			shader.AltitudeFeet = (Int32)this.nudAltitude.Value;
		}

		// ------------------------------------------------------------------------
		#region Windows Form Designer generated code

		private System.Windows.Forms.NumericUpDown nudAltitude;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblRunwayLengthUnits;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.nudAltitude = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.lblRunwayLengthUnits = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.nudAltitude)).BeginInit();
			this.SuspendLayout();
			// 
			// nudAltitude
			// 
			this.nudAltitude.Increment = new decimal(new int[] {
            250,
            0,
            0,
            0});
			this.nudAltitude.Location = new System.Drawing.Point(132, 67);
			this.nudAltitude.Maximum = new decimal(new int[] {
            15000,
            0,
            0,
            0});
			this.nudAltitude.Name = "nudAltitude";
			this.nudAltitude.Size = new System.Drawing.Size(68, 21);
			this.nudAltitude.TabIndex = 8;
			this.nudAltitude.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
			this.nudAltitude.ValueChanged += new System.EventHandler(this.nudAltitude_ValueChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 69);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(101, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Reference Altitude:";
			// 
			// lblRunwayLengthUnits
			// 
			this.lblRunwayLengthUnits.AutoSize = true;
			this.lblRunwayLengthUnits.Location = new System.Drawing.Point(206, 69);
			this.lblRunwayLengthUnits.Name = "lblRunwayLengthUnits";
			this.lblRunwayLengthUnits.Size = new System.Drawing.Size(39, 13);
			this.lblRunwayLengthUnits.TabIndex = 9;
			this.lblRunwayLengthUnits.Text = "ft amsl";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(251, 49);
			this.label1.TabIndex = 4;
			this.label1.Text = "This colours all terrain relative to a reference altitude, helping you to plan ro" +
    "utes through mountain valleys.";
			// 
			// ColourTerrainScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(275, 190);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.nudAltitude);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblRunwayLengthUnits);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "ColourTerrainScreen";
			this.ShowInTaskbar = false;
			this.Text = "Colour High Terrain";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FindDestinationScreen_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.nudAltitude)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion


		#endregion

	}
}
