namespace Garvelix.Aviation
{
    /// <summary>
    /// A point of the flight model where the vertical profile changes (top of climb, top of
    /// descent, bottom of climb or descent), for labelling the route.
    /// </summary>
    public class VerticalNavigationLabel
    {
        public VerticalNavigationLabel(FlightModelPositionEntry entry)
        {
            Entry = entry;
        }

        /// <summary>
        /// The flight model entry at the point.
        /// </summary>
        public FlightModelPositionEntry Entry { get; private set; }

        public VerticalNavigationLabelType LabelType
        {
            get { return Entry.Label; }
        }
    }
}
