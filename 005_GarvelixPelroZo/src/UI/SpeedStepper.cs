/*
 * Steps a speed property held as a double or a float, showing it in the user's speed units from
 * FormattingOptions.Default; the range runs from 0 up to an optional maximum, which defaults to
 * double.MaxValue.
 */
using System;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
    class SpeedStepper : TableViewBoundStepperItem
    {
        public SpeedStepper( string text, double increment, object classInstance, string propertyName )
            : base( text, 0, double.MaxValue, increment, classInstance, propertyName )
        {
        }

        public SpeedStepper( string text, double maxValue, double increment, object classInstance, string propertyName )
            : base( text, 0, maxValue, increment, classInstance, propertyName )
        {
        }

        protected override double GetValueForEditor( object propertyValue )
        {
            double value;
            if ( propertyValue is double )
            {
                value = (double)propertyValue;
            }
            else if ( propertyValue is float )
            {
                value = (float)propertyValue;
            }
            else
            {
                // Any other property type is rejected here, including int and decimal, which the
                // base would accept.
                throw new InvalidOperationException();
            }
            // For example, a converted 97.4 with a step of 5 gives Math.Round(19.48) = 19, so the
            // stepper value is 95.
            return Math.Round( FormattingOptions.Default.ConvertSpeed( value ) / Control.StepValue ) * Control.StepValue;
        }

        protected override void PushValueFromEditor( double value )
        {
            value = FormattingOptions.Default.ConvertSpeedBack( value );
            // The base writes the value back cast to the property's own type, so a float property
            // receives a float.
            base.PushValueFromEditor( value );
        }

        protected override string FormatEditorValue( double editorValue )
        {
            return FormattingOptions.Default.FormatSpeed( FormattingOptions.Default.ConvertSpeedBack( editorValue ) );
        }
    }
}
