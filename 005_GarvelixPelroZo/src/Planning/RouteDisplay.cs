/*
 * Shows the legs of the selected journey as a docked grid with one row per leg, and lets the user
 * edit or delete the selected leg. Once attached to an environment, the window listens to four
 * environment events and rebuilds the rows through Populate whenever any of them fires. Populate
 * reuses the existing RouteGridRow items by position and only adds or removes rows at the end.
 * Each row formats its own cells from the leg and from the leg model its journey supplies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	internal class RouteDisplay : EnvironmentWindow
	{
		/// <summary>
		/// The unique GUID of the Route Display window.
		/// </summary>
		public static readonly Guid WindowGuid = new Guid ("{7FFDCD8B-7D35-413f-93C8-3F53569E78DA}");
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ListView lvwLegs;
		private ToolStrip toolBar1;
		private ToolStripButton btnDeleteLeg;
		private ToolStripButton btnEditSegment;

		public RouteDisplay()
		{
			InitializeComponent();

			// Set the GUID
			Guid = WindowGuid;

			// Set location
			SetPositionMetaData(TD.SandDock.DockSituation.Docked, TD.SandDock.ContainerDockLocation.Bottom);
			
			// Set up the columns
			lvwLegs.Columns.Add("From", 160);
			// The column order must match the order of the values passed to SetColumnText in
			// RouteGridRow.CreateSubItems.
			lvwLegs.Columns.Add("To", 160);
			lvwLegs.Columns.Add("Distance", 70);
			lvwLegs.Columns.Add("MSA", 70);
			lvwLegs.Columns.Add("Level", 70);
			lvwLegs.Columns.Add("TAS", 70);
			lvwLegs.Columns.Add("Track T", 70);
			lvwLegs.Columns.Add("Track M", 70);
			lvwLegs.Columns.Add("Wind", 70);
			lvwLegs.Columns.Add("Heading M", 70);
			lvwLegs.Columns.Add("GS", 70);
			lvwLegs.Columns.Add("Time", 70);
		}

		/// <summary>
		/// React to attaching to an Environment.
		/// </summary>
		protected override void AttachToEnvironment()
		{
			// These four sources all change what the rows show, so any one of them triggers a full
			// Populate.
			Environment.Trip.SelectedJourneyChanged += OnDependentItemChanged;
			Environment.DataManager.WaypointManager.WaypointsChanged += OnDependentItemChanged;
			Environment.Options.FormattingOptions.OptionsChanged += OnDependentItemChanged;
			Environment.PlanningServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;

			// Fills the grid right away, because none of the subscribed events may fire until the
			// data changes.
			Populate();
		}

		/// <summary>
		/// React to detaching from an Environment.
		/// </summary>
		protected override void DetachFromEnvironment()
		{
			// Removes exactly the handlers added in AttachToEnvironment, so the old environment no
			// longer calls into this window.
			Environment.Trip.SelectedJourneyChanged -= OnDependentItemChanged;
			Environment.DataManager.WaypointManager.WaypointsChanged -= OnDependentItemChanged;
			Environment.Options.FormattingOptions.OptionsChanged -= OnDependentItemChanged;
			Environment.PlanningServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;
			
			// Clear all items
			lvwLegs.Items.Clear();
		}

		private void OnDependentItemChanged (object sender, EventArgs e)
		{
			Populate();
		}

		/// <summary>
		/// Populates the rows.
		/// </summary>
		private void Populate()
		{
			// Copies AllLegs into a list, so Count and the indexer can be used while rows are
			// matched by position.
			List<RhumbLineLeg> legs = new List<RhumbLineLeg>(Environment.Trip.SelectedJourney.AllLegs);

			// Rows are matched by index. With 2 existing rows and 4 legs, rows 0 and 1 are
			// refreshed or reassigned, and rows 2 and 3 are added.
			for (int i = 0; i < legs.Count; i++)
			{
				// Check if the row already exists in the table
				if (i > lvwLegs.Items.Count - 1)
				{
					// No, create a new row and add it
					lvwLegs.Items.Add(new RouteGridRow(Environment, legs[i]));
				}
				else if (((RouteGridRow)lvwLegs.Items[i]).Leg == legs[i])
				{
					// Just refresh the row
					((RouteGridRow)lvwLegs.Items[i]).Refresh();
				}
				else
				{
					// Assign a new leg
					((RouteGridRow)lvwLegs.Items[i]).Leg = legs[i];
				}
			}

			// Delete excess rows
			while (lvwLegs.Items.Count > legs.Count)
			{
				// Remove last row
				lvwLegs.Items.RemoveAt(lvwLegs.Items.Count - 1);
			}
		}

		/// <summary>
		/// Both buttons act on SelectedLeg, so they are enabled only while exactly one RouteGridRow
		/// is selected.
		/// </summary>
		private void sandGrid1_SelectionChanged (object sender, EventArgs e)
		{
			btnDeleteLeg.Enabled = SelectedLeg != null;
			btnEditSegment.Enabled = SelectedLeg != null;
		}

		private RhumbLineLeg SelectedLeg
		{
			get
			{
				// MultiSelect is off, so a selection is either empty or a single item.
				if (lvwLegs.SelectedItems.Count == 1)
				{
					RouteGridRow row = lvwLegs.SelectedItems[0] as RouteGridRow;
					return row == null ? null : row.Leg;
				}
				return null;
			}
		}

		private void sandGrid1_RowActivated (object sender, EventArgs e)
		{
			// Goes through the edit button so that its click handler is reused for activating a
			// row.
			btnEditSegment.PerformClick();
		}

		private void btnDeleteLeg_Activate (object sender, EventArgs e)
		{
			// Relies on the delete button being enabled only when SelectedLeg is non-null.
			Environment.Trip.SelectedJourney.DeleteLeg(SelectedLeg);
		}

		private void btnEditSegment_Activate (object sender, EventArgs e)
		{
			// Opens the leg's property view, built with the waypoint manager.
			UserInterfaceHelpers.PushOnStack(new LegPropertiesTableView(SelectedLeg, Environment.DataManager.WaypointManager));
		}

		#region Component Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RouteDisplay));
			this.lvwLegs = new System.Windows.Forms.ListView();
			this.toolBar1 = new System.Windows.Forms.ToolStrip();
			this.btnEditSegment = new System.Windows.Forms.ToolStripButton();
			this.btnDeleteLeg = new System.Windows.Forms.ToolStripButton();
			this.SuspendLayout();
			// 
			// lvwLegs
			//
			this.lvwLegs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvwLegs.FullRowSelect = true;
			this.lvwLegs.HideSelection = false;
			this.lvwLegs.MultiSelect = false;
			this.lvwLegs.Name = "lvwRunways";
			this.lvwLegs.TabIndex = 5;
			this.lvwLegs.UseCompatibleStateImageBehavior = false;
			this.lvwLegs.View = System.Windows.Forms.View.Details;
			this.lvwLegs.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.lvwLegs.ItemActivate += this.sandGrid1_RowActivated;
			this.lvwLegs.SelectedIndexChanged += this.sandGrid1_SelectionChanged;
			// 
			// toolBar1
			//
			this.toolBar1.Dock = System.Windows.Forms.DockStyle.Left;
			this.toolBar1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnEditSegment,
            this.btnDeleteLeg});
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolBar1.Size = new System.Drawing.Size(24, 199);
			this.toolBar1.TabIndex = 4;
			this.toolBar1.Text = "toolBar1";
			// 
			// btnEditSegment
			// 
			this.btnEditSegment.Enabled = false;
			this.btnEditSegment.Image = ((System.Drawing.Image)(resources.GetObject("btnEditSegment.Image")));
			this.btnEditSegment.ToolTipText = "Edit Leg";
			this.btnEditSegment.Click += this.btnEditSegment_Activate;
			// 
			// btnDeleteLeg
			// 
			this.btnDeleteLeg.Enabled = false;
			this.btnDeleteLeg.Image = ((System.Drawing.Image)(resources.GetObject("btnDeleteLeg.Image")));
			this.btnDeleteLeg.ToolTipText = "Delete Leg";
			this.btnDeleteLeg.Click += this.btnDeleteLeg_Activate;
			// 
			// RouteDisplay
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BorderStyle = TD.SandDock.Rendering.BorderStyle.Dialog;
			this.Controls.Add(this.lvwLegs);
			this.Controls.Add(this.toolBar1);
			this.Enabled = false;
			this.Guid = new System.Guid("7ffdcd8b-7d35-413f-93c8-3f53569e78da");
			this.Name = "RouteDisplay";
			this.Size = new System.Drawing.Size(792, 201);
			this.TabImage = ((System.Drawing.Image)(resources.GetObject("$this.TabImage")));
			this.Text = "Route Plan";
			this.ResumeLayout(false); 
		}
		#endregion
	}

	/// <summary>
	/// A row in the route legs grid.
	/// </summary>
	internal class RouteGridRow : DataListViewItem
	{
		/// <summary>
		/// Kept so CreateSubItems can look up waypoint names for the leg's start and finish.
		/// </summary>
		private ApplicationEnvironment environment;
		private RhumbLineLeg leg;

		public RouteGridRow (ApplicationEnvironment environment, RhumbLineLeg leg)
		{
			this.environment = environment;
			this.leg = leg;
			// Turned off so each cell's BackColor and ForeColor, set in CreateSubItems, take
			// effect.
			UseItemStyleForSubItems = false;
			Refresh();
		}

		/// <summary>
		/// The leg this row represents.
		/// </summary>
		public RhumbLineLeg Leg
		{
			get { return leg; }
			set
			{
				// Assigning the same leg does nothing, which is why Populate calls Refresh
				// directly when the leg is unchanged.
				if (value != leg)
				{
					leg = value;
					Refresh();
				}
			}
		}

		/// <summary>
		/// Called when the subitems are to be refreshed.
		/// </summary>
		protected override void CreateSubItems()
		{
			// The model may be null. In that case TAS, magnetic track and wind are left blank.
			LegModelBase model = leg.Journey.GetLegModel(leg);
			// A model with zero time or a NaN heading counts as an error just like a missing one.
			// Heading, GS and Time are then blanked and highlighted.
			bool modelError = (
				model == null ||
				model.Time == TimeSpan.Zero ||
				Double.IsNaN(model.MagneticHeading));

			// Set subitem contents and display style
			SetColumnText(
				environment.DataManager.WaypointManager.GetPositionName(leg.Start),
				environment.DataManager.WaypointManager.GetPositionName(leg.Finish),
				FormattingOptions.Default.FormatDistance(leg.Distance),
				!Double.IsNaN(leg.Msa) ? FormattingOptions.Default.FormatVerticalDistance(leg.Msa) : String.Empty,
				FormattingOptions.Default.FormatLevel(leg.EffectiveLevel, true, false, false),
				model != null ? FormattingOptions.Default.FormatSpeed(model.TrueAirspeed) : String.Empty,
				FormattingOptions.Default.FormatAngle(leg.Track),
				model != null ? FormattingOptions.Default.FormatAngle(model.MagneticTrack) : String.Empty,
				model != null ? FormattingOptions.Default.FormatWindVector(model.Wind) : String.Empty,
				!modelError ? FormattingOptions.Default.FormatAngle(model.MagneticHeading) : String.Empty,
				!modelError ? FormattingOptions.Default.FormatSpeed(model.GroundSpeed) : String.Empty,
				!modelError ? FormattingOptions.Default.FormatTimeSpan(model.Time) : String.Empty);

			// Set special formatting of cells
			SubItems[3].BackColor = leg.PlannedBelowMsa ? SkyDemonColorTable.WarningCellBackColor : SystemColors.Window;
			// Index 3 lines up with the fourth value passed, MSA. It is marked when the leg is
			// planned below MSA.
			SubItems[3].ForeColor = leg.PlannedBelowMsa ? SkyDemonColorTable.WarningCellForeColor : SystemColors.WindowText;
			// Indexes 9 to 11 are Heading M, GS and Time, the three cells blanked when the model
			// is in error.
			SubItems[9].BackColor = modelError ? SkyDemonColorTable.WarningCellBackColor : SystemColors.Window;
			SubItems[10].BackColor = modelError ? SkyDemonColorTable.WarningCellBackColor : SystemColors.Window;
			SubItems[11].BackColor = modelError ? SkyDemonColorTable.WarningCellBackColor : SystemColors.Window;
		}
	}
}
