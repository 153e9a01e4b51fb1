/*
 * Shows one saved flight log in a dockable window. On attach, it adds a track-log-only overlay to
 * the main map and zooms the map to fit the log's lateral geometry. It also creates, once, a
 * virtual radar control that fills the details panel and shares the same overlay instance. The
 * left toolbar changes the radar's zoom. Detaching removes the overlay from the map but keeps the
 * overlay and radar for the next attach.
 */
#pragma warning disable CA1816 // Dispose methods should call SuppressFinalize
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Analysis;

/// <summary>
/// A window containing the flight logs UI, including overlay and virtual radar.
/// </summary>
internal class FlightLogWindow : EnvironmentWindow
{
	private FlightLogsOverlay flightLogsOverlay;

	private SavedFlightLog flightLog;

	private TrackLogVirtualRadar virtualRadar;

	private IContainer components;

	private Panel pnlDetails;
	private ToolStrip toolBar2;
	private ToolStripButton btnOrthographicZoomIn;
	private ToolStripButton btnOrthographicZoomOut;
	private ToolStripButton btnOrthographicZoomToFit;

	public FlightLogWindow(SavedFlightLog flightLog)
	{
		this.flightLog = flightLog;
		InitializeComponent();
		base.Text = "Flight Log: " + SavedFlightLog.TrimFilename(flightLog.Filename);
		TabText = "Flight Log";
	}

	protected override void AttachToEnvironment()
	{
		// The overlay is built only on the first attach, so later attaches add back the same
		// instance that the radar was given.
		if (flightLogsOverlay == null)
		{
			flightLogsOverlay = new FlightLogsOverlay(Environment.DataManager, Environment.Options.AircraftDisplayOptions, flightLog, trackLogOnly: true);
		}
		Environment.Interface.MapController.MapView.AddOverlay(flightLogsOverlay);
		// The region starts empty. The first part's clipping region is copied, and every later
		// part is unioned into it, giving one region that covers the whole track.
		SphereRegion empty = SphereRegion.Empty;
		foreach (FlightLogLateralGeometryPart geometryPart in flightLogsOverlay.GetGeometryParts(flightLog, Environment.Interface.Map.Projection))
		{
			if (empty.IsEmpty)
			{
				// This assumes that each geometry part is a MultiplePointsGeometry; any other type
				// makes the cast throw.
				empty = ((MultiplePointsGeometry)geometryPart.Geometry).ClippingRegion;
			}
			else
			{
				empty = SphereRegion.Union(empty, ((MultiplePointsGeometry)geometryPart.Geometry).ClippingRegion);
			}
		}
		Environment.Interface.Map.ZoomTo(empty, 5.0);
		// The radar control is created and added to the panel only once; a second attach would
		// otherwise stack a duplicate control in the panel.
		if (virtualRadar == null)
		{
			virtualRadar = new TrackLogVirtualRadar(Environment, Environment.Interface, flightLog, showLayers: true, flightLogsOverlay);
			virtualRadar.Dock = DockStyle.Fill;
			pnlDetails.Controls.Add(virtualRadar);
		}
	}

	protected override void DetachFromEnvironment()
	{
		// Only the map overlay is removed here, so the fields stay set and the null checks in
		// AttachToEnvironment skip re-creation.
		Environment.Interface.MapController.MapView.RemoveOverlay(flightLogsOverlay);
	}

	private void btnOrthographicZoomIn_Activate(object sender, EventArgs e)
	{
		// Each click multiplies the radar's zoom scale by 1.1, so two clicks give about 1.21 times
		// the starting scale. Zoom out uses 0.9, so one click in followed by one click out gives
		// 0.99, not exactly the starting scale.
		virtualRadar.AdjustZoomScale(1.1, new PointF(0f, 0f));
	}

	private void btnOrthographicZoomOut_Activate(object sender, EventArgs e)
	{
		virtualRadar.AdjustZoomScale(0.9, new PointF(0f, 0f));
	}

	private void btnOrthographicZoomToFit_Activate(object sender, EventArgs e)
	{
		virtualRadar.AutoFit = true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			// InitializeComponent never assigns components, so this guard leaves it undisposed and
			// goes straight to the base disposal.
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The panel fills the window and the 24-pixel toolbar docks left. Because the toolbar is added
	/// after the panel, it is docked first and takes the left strip, and the panel fills what
	/// remains.
	/// </summary>
	private void InitializeComponent()
	{
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FlightLogWindow));
		pnlDetails = new Panel();
		toolBar2 = new ToolStrip();
		btnOrthographicZoomIn = new ToolStripButton();
		btnOrthographicZoomOut = new ToolStripButton();
		btnOrthographicZoomToFit = new ToolStripButton();
		SuspendLayout();
		pnlDetails.Dock = DockStyle.Fill;
		pnlDetails.Location = new Point(24, 0);
		pnlDetails.Name = "pnlDetails";
		pnlDetails.Size = new Size(684, 151);
		pnlDetails.TabIndex = 6;
		toolBar2.Dock = DockStyle.Left;
		toolBar2.GripStyle = ToolStripGripStyle.Hidden;
		toolBar2.Items.AddRange(new ToolStripItem[3] { btnOrthographicZoomIn, btnOrthographicZoomOut, btnOrthographicZoomToFit });
		toolBar2.Location = new Point(0, 0);
		toolBar2.Name = "toolBar2";
		toolBar2.Size = new Size(24, 151);
		toolBar2.TabIndex = 7;
		toolBar2.Text = "toolBar2";
		btnOrthographicZoomIn.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnOrthographicZoomIn.Image");
		btnOrthographicZoomIn.Click += btnOrthographicZoomIn_Activate;
		btnOrthographicZoomOut.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnOrthographicZoomOut.Image");
		btnOrthographicZoomOut.Click += btnOrthographicZoomOut_Activate;
		btnOrthographicZoomToFit.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnOrthographicZoomToFit.Image");
		btnOrthographicZoomToFit.ToolTipText = "Zoom to Fit";
		btnOrthographicZoomToFit.Click += btnOrthographicZoomToFit_Activate;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(pnlDetails);
		base.Controls.Add(toolBar2);
		base.FloatingSize = new Size(700, 200);
		base.Name = "FlightLogWindow";
		base.Size = new Size(708, 151);
		base.Text = "Flight Log";
		ResumeLayout(false);
	}
}
