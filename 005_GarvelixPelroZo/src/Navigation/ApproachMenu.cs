/*
 * Builds a table menu for one runway end where the pilot picks a circuit direction and a join
 * type, then sends the resulting circuit approach to the extended centreline plotter. The
 * constructor picks a default direction from the airfield's lateral circuits and stacks an
 * orientation notice and any runway NOTAM warnings as the header. PopulateCore builds the rows
 * from the current direction. Choosing a direction stores it and repopulates so the checkmark
 * moves, while choosing a join or cancelling dismisses popovers and updates the plotter. The
 * Standard Overhead join appears only for airfields that ShouldOfferStandardOverheadJoin accepts.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
namespace Garvelix.PelroZo.Navigation
{
	internal class ApproachMenu : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		private RunwayEnd runway;
		/// <summary>
		/// Direction used for new approaches; it keeps its default value when the circuits do not
		/// settle on one side.
		/// </summary>
		private Garvelix.Aviation.CircuitDirection circuitDirection;
		public ApproachMenu(ApplicationEnvironment environment, RunwayEnd runway)
			: base()
		{
			this.environment = environment;
			this.runway = runway;
			SetDefaultCircuitDirection();
			// For identifier 27 the title reads "R27 Approach".
			Title = "R" + runway.Identifier + " Approach";
			List<View> headerViews = new List<View>();
			String infoMessage = "For orientation purposes only. Actual circuits will depend on local rules and aircraft performance.";
			headerViews.Add(new InfoBubbleView(infoMessage, Width));
			AddRunwayNotamWarnings(headerViews);
			// Actual header view
			LinearLayout headerView = new LinearLayout(Context);
			// Views are added in list order: the info bubble first, then one warning per NOTAM.
			headerView.Orientation = Orientation.Vertical;
			foreach (View header in headerViews)
			{
				headerView.AddView(header);
			}
			HeaderView = headerView;
		}
		private void SetDefaultCircuitDirection()
		{
			Boolean hasRightCircuit = false;
			Boolean hasLeftCircuit = false;
			foreach (AirfieldTrafficGuidance circuit in AirfieldTrafficGuidance.GetLateralCircuitsForRunway(this.runway.Runway.Airfield, this.runway, false))
			{
				Garvelix.Aviation.CircuitDirection direction = AirfieldTrafficGuidance.GetCircuitDirection(circuit, this.runway);
				hasRightCircuit |= (direction == Garvelix.Aviation.CircuitDirection.RightHand);
				hasLeftCircuit |= (direction == Garvelix.Aviation.CircuitDirection.LeftHand);
			}
			// Example: two left-hand circuits and no right-hand one give LeftHand; one of each, or
			// none, leaves the field unchanged.
			if(hasLeftCircuit && !hasRightCircuit)
			{
				this.circuitDirection = Garvelix.Aviation.CircuitDirection.LeftHand;
			}
			else if(hasRightCircuit && !hasLeftCircuit)
			{
				this.circuitDirection = Garvelix.Aviation.CircuitDirection.RightHand;
			}
		}
		private void AddRunwayNotamWarnings(List<View> warningViews)
		{
			// Without an ICAO entity there is no key for the NOTAM lookup, so no warnings are
			// added.
			if (this.runway.Runway.Airfield.IcaoEntity == null)
			{
                return;
			}
			var notams = environment.DataManager.NotamManager.GetFilteredRunwayNotams(this.runway.Runway.Airfield.IcaoEntity, this.runway.Identifier);
			foreach (Notam notam in notams)
			{
                String text = notam.ItemE;
                // The item E text of each NOTAM becomes a yellow warning with no action.
                warningViews.Add(new Planning.PlanningWarningView(text, PelroZoColorTable.YellowPlanningWarningColors, WarningActionType.None, Width));
			}
		}
		#region SimpleTableViewController overrides
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			// The cancel row appears only while an explicit approach is active.
			if (environment.InFlightServices.ExtendedCentrelinePlotter.IsExplicitApproach)
			{
				List<TableViewItem> items = new List<TableViewItem>();
				items.Add(new TableViewItem("Cancel Current Approach"));
				// The handler is attached to the item just added, which is read back as the last
				// one in the list.
				items[items.Count - 1].Clicked += (sender, e) => this.CancelCurrentApproach();
				categories.Add(new TableViewCategory(null, items));
			}
			List<TableViewItem> options = new List<TableViewItem>();
			// Only the row that equals CircuitDirection gets a checkmark.
			options.Add(new TableViewItem("Left Hand") { Accessory = (CircuitDirection == Garvelix.Aviation.CircuitDirection.LeftHand) ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			options[options.Count - 1].Clicked += (sender, e) => this.SelectCircuitDirection(Garvelix.Aviation.CircuitDirection.LeftHand);
			options.Add(new TableViewItem("Right Hand") { Accessory = (CircuitDirection == Garvelix.Aviation.CircuitDirection.RightHand) ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			options[options.Count - 1].Clicked += (sender, e) => this.SelectCircuitDirection(Garvelix.Aviation.CircuitDirection.RightHand);
			categories.Add(new TableViewCategory("Circuit Direction", options));
			// A fresh list starts the Join section so its rows stay apart from the direction rows.
			options = new List<TableViewItem>();
			if (ShouldOfferStandardOverheadJoin())
			{
				options.Add(new TableViewItem("Standard Overhead"));
				options[options.Count - 1].Clicked += (sender, e) => this.CreateApproach(CircuitJoinType.StandardOverhead);
			}
			options.Add(new TableViewItem("Downwind"));
			options[options.Count - 1].Clicked += (sender, e) => this.CreateApproach(CircuitJoinType.Downwind);
			options.Add(new TableViewItem("Downwind 45°"));
			options[options.Count - 1].Clicked += (sender, e) => this.CreateApproach(CircuitJoinType.StandardDownwind45);
			options.Add(new TableViewItem("Base"));
			options[options.Count - 1].Clicked += (sender, e) => this.CreateApproach(CircuitJoinType.Base);
			options.Add(new TableViewItem("Long Finals"));
			options[options.Count - 1].Clicked += (sender, e) => this.CreateApproach(CircuitJoinType.LongFinals);
			categories.Add(new TableViewCategory("Join", options));
			return new TableViewItemSource(categories);
		}
		private bool ShouldOfferStandardOverheadJoin()
		{
			var airfield = this.runway.Runway.Airfield;
			// An ICAO identifier that begins with EG is enough; otherwise the airfield's position
			// decides.
			if(airfield.IcaoEntity != null && airfield.IcaoEntity.Identifier.StartsWith("EG"))
			{
				return true;
			}
			return IsInUK(airfield.Position);
		}
		private static Boolean IsInUK(EarthPosition position)
		{
			// True when the position lies inside any of the three polygons.
			return GeometryUtilities.PointInPolygon(Gar.mainLandPolygon, position) || GeometryUtilities.PointInPolygon(Gar.isleOfManPolygon, position) || GeometryUtilities.PointInPolygon(Gar.northernIrelandPolygon, position);
		}
		#endregion
		#region Properties
		private Garvelix.Aviation.CircuitDirection CircuitDirection
		{
			get { return this.circuitDirection; }
			set { this.circuitDirection = value; }
		}
		#endregion
		#region Methods
		private void CancelCurrentApproach()
		{
			UserInterfaceHelpers.DismissPopovers();
			environment.InFlightServices.ExtendedCentrelinePlotter.ClearExplicitApproach();
		}
		private void CreateApproach(CircuitJoinType joinType)
		{
            UserInterfaceHelpers.DismissPopovers();
            // The approach uses the direction that is selected at the moment of the click.
            var approach = new CircuitApproach(runway.Runway.Airfield, runway, CircuitDirection, null, joinType);
			environment.InFlightServices.ExtendedCentrelinePlotter.SelectExplicitApproach(approach);
		}
		private void SelectCircuitDirection(Garvelix.Aviation.CircuitDirection direction)
		{
			this.circuitDirection = direction;
			// Repopulating redraws the rows so the checkmark follows the new choice.
			Populate();
		}
		#endregion
	}
}
