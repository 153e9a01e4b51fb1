/*
 * Binds a numeric stepper row to a named public instance property through reflection. When the row
 * appears, and after each edit, GetValueForEditor reads and converts the property into the
 * stepper's value. Edits flow back into the property through PushValueFromEditor. Subclasses
 * override these two hooks to change units, and the sealed wrapper keeps the stepper matched to
 * what the property actually stored.
 */
using System;
using System.Reflection;

namespace Garvelix.PelroZo.UI
{
    class TableViewBoundStepperItem : TableViewStepperItem
    {

        public TableViewBoundStepperItem( string text, double minValue, double maxValue, double increment, object classInstance, string propertyName )
            : base( text, minValue, maxValue, minValue, increment )
        {
            this.classInstance = classInstance;
            this.propertyName = propertyName;
            
            Style = TableCellLayout.Value1;
        }

        private object classInstance;
        private string propertyName;

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();
            NotifyBoundValueChanged();
        }

        protected void NotifyBoundValueChanged()
        {
            Control.Value = GetValueForEditor( CurrentValue );
            UpdateDetailLabel();
        }

        protected virtual double GetValueForEditor( object propertyValue )
        {
            if ( propertyValue is double )
            {
                return (double)propertyValue;
            }
            if ( propertyValue is int )
            {
                return (int)propertyValue;
            }
            if ( propertyValue is decimal )
            {
                return (double) ( decimal )propertyValue;
            }
            if ( propertyValue is float )
            {
                return (float)propertyValue;
            }
            // Only double, int, decimal and float values are accepted; any other type throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        protected sealed override void PushValueFromEditorWrapper( double value )
        {
            PushValueFromEditor( value );
            double adjustedValue = GetValueForEditor( CurrentValue );
            // Compares to three decimals so that tiny conversion differences don't reset the
            // stepper: an int property given 2.7 stores 2, so the stepper is moved back to 2.
            if ( Math.Round( adjustedValue, 3 ) != Math.Round( Control.Value, 3 ) )
            {
                Control.Value = adjustedValue;
            }
        }

        protected virtual void PushValueFromEditor( double value )
        {
            if ( CurrentValue is double )
            {
                CurrentValue = value;
            }
            else if ( CurrentValue is int )
            {
                // The cast truncates toward zero; a property of any other type is left unchanged.
                CurrentValue = (int) value;
            }
            else if ( CurrentValue is decimal )
            {
                CurrentValue = (decimal) value;
            }
            else if ( CurrentValue is float )
            {
                CurrentValue = (float) value;
            }
        }

        protected object CurrentValue
        {
            get
            {
                // GetProperty returns null for a missing or non-public property, and the GetValue
                // call on that null then throws NullReferenceException.
                return classInstance.GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.Instance ).GetValue( classInstance, null );
            }
            set
            {
                classInstance.GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.Instance ).SetValue( classInstance, value, null );
            }
        }

        public object ClassInstance
        {
            get
            {
                return classInstance;
            }
        }
    }
}
