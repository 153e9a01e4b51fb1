using System;
using System.Linq;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Expose a stepper that is useful to capture visibility where the underlying unit of measurement is meters. 
    /// This stepper will convert the underlying distance from meters into whichever visibilty type is selected.
    /// </summary>
    class VisibilityStepper : TableViewBoundStepperItem
    {
        public VisibilityStepper( string text, object classInstance, string propertyName )
            : base( text, 0, 10000, 500, classInstance, propertyName )
        {
            // The range is 0 to 10000 in editor units. Runway visual range in miles steps by a
            // quarter, and every other visibility type steps by 500.
            if ( FormattingOptions.Default.VisibilityType == VisibilityType.RunwayVisualRangeMiles )
            {
                Increment = 0.25;
            }
        }

        protected override double GetValueForEditor( object propertyValue )
        {
            // The bound property must be a float.
            float value = (float)propertyValue;
            // Converted to the display unit, then snapped to the nearest step so that the editor
            // always sits on a valid step.
            return Math.Round( FormattingOptions.Default.ConvertVisibility( value ) / Control.StepValue ) * Control.StepValue;
        }

        protected override void PushValueFromEditor( double value )
        {
            float val = FormattingOptions.Default.ConvertVisibilityBack( (float)value );
            CurrentValue = val;
        }

        protected override string FormatEditorValue( double editorValue )
        {
            // The label is formatted from the value in meters, so the display unit comes from
            // FormatVisibility.
            float value = FormattingOptions.Default.ConvertVisibilityBack( (float)editorValue );
            return FormattingOptions.Default.FormatVisibility( value );
        }
    }
}
