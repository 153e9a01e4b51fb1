using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Values pass through the editor without unit conversion. Only the label uses the user's
    /// vertical unit, with " AGL" added when Agl is set.
    /// </summary>
    class VerticalDistanceStepper : TableViewBoundStepperItem
    {
        public bool Agl = false;

        /// <summary>
        /// Create a new VerticalDistanceStepper with the supplied label and bound to a number of meters (whether feet or meters).
        /// </summary>
        public VerticalDistanceStepper( string text, double increment, object classInstance, string propertyName )
            : base( text, 0, 100000, increment, classInstance, propertyName )
        {
        }

        public VerticalDistanceStepper( string text, double minValue, double maxValue, double increment, object classInstance, string propertyName )
            : base( text, minValue, maxValue, increment, classInstance, propertyName )
        {
        }

        protected override string FormatEditorValue( double editorValue )
        {
            if ( Agl )
                return FormattingOptions.Default.FormatVerticalDistance( editorValue ) + " AGL";

            return FormattingOptions.Default.FormatVerticalDistance( editorValue );
        }
    }
}
