/*
 * Steps a length property in the user's length units, converting through
 * FormattingOptions.Default, with the range 0 to 100000 given to the base stepper.
 */
using System;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
    class LengthStepper : TableViewBoundStepperItem
    {
        public LengthStepper( string text, double increment, object classInstance, string propertyName )
            : base( text, 0, 100000, increment, classInstance, propertyName )
        {
        }

        protected override double GetValueForEditor( object propertyValue )
        {
            // The base accepts double, int, decimal or float properties; the converted length is
            // then snapped to the nearest multiple of the step.
            double value = base.GetValueForEditor( propertyValue );
            return Math.Round( FormattingOptions.Default.ConvertLength( value ) / Control.StepValue ) * Control.StepValue;
        }

        protected override void PushValueFromEditor( double value )
        {
            value = FormattingOptions.Default.ConvertLengthBack( value );
            base.PushValueFromEditor( value );
        }

        protected override string FormatEditorValue( double editorValue )
        {
            return FormattingOptions.Default.FormatLength( FormattingOptions.Default.ConvertLengthBack( editorValue ) );
        }
    }
}
