/*
 * Steps a distance property kept in stored units while showing it in the user's distance units
 * from FormattingOptions.Default, with no practical lower or upper bound.
 */
using System;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
    class HorizontalDistanceStepper : TableViewBoundStepperItem
    {
        public HorizontalDistanceStepper( string text, double increment, object classInstance, string propertyName )
            : base( text, double.MinValue, double.MaxValue, increment, classInstance, propertyName )
        {
        }

        protected override double GetValueForEditor( object propertyValue )
        {
            double value = (double)propertyValue;
            // Converts to display units and snaps to the nearest step: 12.3 with a step of 0.5
            // gives Math.Round(24.6) = 25, which is 12.5.
            return Math.Round( FormattingOptions.Default.ConvertDistance( value ) / Control.StepValue ) * Control.StepValue;
        }

        protected override void PushValueFromEditor( double value )
        {
            value = FormattingOptions.Default.ConvertDistanceBack( value );
            CurrentValue = value;
        }

        protected override string FormatEditorValue( double editorValue )
        {
            return FormattingOptions.Default.FormatDistance( FormattingOptions.Default.ConvertDistanceBack( editorValue ) );
        }
    }
}
