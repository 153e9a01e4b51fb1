/*
 * Binds an on/off switch row to a bool property found by reflection, including non-public
 * properties: the switch is loaded from the property when the row appears and written back on each
 * toggle.
 */
using System;
using System.Reflection;

namespace Garvelix.PelroZo.UI
{
    class TableViewBoundSwitchItem : TableViewSwitchItem
    {
        private object classInstance;
        private string propertyName;
        
        public TableViewBoundSwitchItem( string text, object classInstance, string propertyName )
            : base( text )
        {
            this.classInstance = classInstance;
            this.propertyName = propertyName;
        }

        protected override void OnSwitchValueChanged()
        {
            base.OnSwitchValueChanged();
            CurrentValue = Switch.Checked;
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();
            Switch.Checked = CurrentValue;
        }

        private bool CurrentValue
        {
            get
            {
                PropertyInfo prop = classInstance.GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                if ( prop != null )
                {
                    // Unboxing requires the property to hold a bool.
                    return (bool)prop.GetValue( classInstance, null );
                }
                else
                {
                    // A missing property is reported to CrashReporter and read as false, so the
                    // switch shows off instead of failing.
                    CrashReporter.LogException( new Exception( "Property " + propertyName + " does not exist on type " + classInstance.GetType().Name ), GetType().Name );
                    return false;
                }
            }
            set
            {
                PropertyInfo prop = classInstance.GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
                // A write to a missing property is dropped without a report; only reads log it.
                if ( prop != null )
                {
                    prop.SetValue( classInstance, value, null );
                }
            }
        }
    }
}
