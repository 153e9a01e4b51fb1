/*
 * Lets the user define a new waypoint as a distance and bearing from a chosen base position, then
 * hands the computed position to the parent screen to finish creation. Distance and Bearing are
 * bound by name to the two text fields. The True and Magnetic rows set the magnetic flag and
 * repopulate. The Next button converts the distance, applies magnetic declination when needed and
 * calls the parent's LaunchCreateManually.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// A waypoints screen that opens the relative waypoint screen and takes its result.
    /// </summary>
    internal interface IRelativeWaypointParent
    {
        Garvelix.Aviation.DataManager DataManager { get; }
        void LaunchCreateManually( EarthPosition position );
    }

    internal class RelativeWaypointScreen : SimpleTableViewController
    {
        private EarthPosition position;
        private IRelativeWaypointParent parent;
        private TableViewButton nextButton;

        private double distance;
        private double bearing;
        private string positionName;
        private bool magnetic;


        public RelativeWaypointScreen( EarthPosition position, IRelativeWaypointParent parent )
        {
            this.position = position;
            this.parent = parent;

            Title = "Create Relative Waypoint";

            positionName = parent.DataManager.WaypointManager.GetPositionName( position );

            Garvelix.Aviation.Waypoint resolvedWaypoint = parent.DataManager.WaypointManager.ResolveWaypoint( position );
            // Bearings default to magnetic only when the base position resolves to a VOR radio
            // aid; any other base starts as true.
            magnetic = resolvedWaypoint is Garvelix.Aviation.RadioAid && ( (Garvelix.Aviation.RadioAid) resolvedWaypoint ).IsVor;

            nextButton = new TableViewButton( Properties.LanguageStrings.ButtonNext, OnNextButtonClicked );
            RightButton = nextButton;
        }


        private void OnNextButtonClicked( object sender, EventArgs e )
        {
            // The field holds the distance in the user's display units, so it is converted back
            // before the great-circle calculation.
            double distance = Aviation.FormattingOptions.Default.ConvertDistanceBack( this.distance );
            double bearing = this.bearing;

            if( magnetic )
            {
                Aviation.Managers.MagneticDeclinationWarning warning;
                float declination = parent.DataManager.MagneticDeclination.CalculateDeclination( DateTime.UtcNow, (float)position.LatitudeInDegrees, (float)position.LongitudeInDegrees, 0f, out warning );
                // Adding the declination turns the entered magnetic bearing into a true one. If
                // the declination comes back NaN, the bearing is used as entered, which means it
                // is treated as true.
                if( !float.IsNaN( declination ) )
                    bearing = bearing + declination;
            }

            EarthPosition newPosition = GreatCircle.CalculatePosition(
                position,
                bearing, distance
            );

            // The parent pushes the manual waypoint editor at the computed position.
            parent.LaunchCreateManually( newPosition );
        }


        protected override TableViewItemSource PopulateCore()
        {
            System.Collections.Generic.List<TableViewCategory> categories = new System.Collections.Generic.List<TableViewCategory>();

            System.Collections.Generic.List<TableViewItem> items = new System.Collections.Generic.List<TableViewItem>();
            // The third argument names the bound property, so renaming Distance or Bearing would
            // break the binding.
            items.Add( new DoubleBoundTextField( "Distance", this, "Distance", "{0} " + Aviation.FormattingOptions.Default.GetDistanceUnits() ) { ClearsOnFocus = true } );
            items.Add( new DoubleBoundTextField( "Bearing", this, "Bearing", "{0}°" ) { ClearsOnFocus=true, LiveUpdate = true } );
            categories.Add( new TableViewCategory( "From " + positionName, items ) );

            items = new System.Collections.Generic.List<TableViewItem>();
            items.Add( new TableViewItem( "True" ) { Accessory = magnetic ? TableCellAccessory.None : TableCellAccessory.Checkmark } );
            items[items.Count - 1].Clicked += delegate( object o, EventArgs e ) { SelectMagnetic( false ); };
            items.Add( new TableViewItem( "Magnetic" ) { Accessory = magnetic ? TableCellAccessory.Checkmark : TableCellAccessory.None } );
            items[items.Count - 1].Clicked += delegate( object o, EventArgs e ) { SelectMagnetic( true ); };
            categories.Add( new TableViewCategory( "Bearing Type", items ) );

            return new TableViewItemSource( categories );
        }


        private void SelectMagnetic( bool magnetic )
        {
            this.magnetic = magnetic;
            // Repopulating rebuilds the rows so the checkmark moves to the chosen bearing type.
            Populate();
        }


        public double Distance
        {
            get { return distance; }
            set
            {
                // Negative entries are clamped to zero.
                value = Math.Max( value, 0 );
                if( value != distance )
                    distance = value;
            }
        }

        public double Bearing
        {
            get { return bearing; }
            set
            {
                // The C# remainder keeps the sign, so 370 becomes 10, 360 becomes 0 and -30 stays
                // -30.
                value = value % 360;
                if( value != bearing )
                    bearing = value;
            }
        }
    }
}
