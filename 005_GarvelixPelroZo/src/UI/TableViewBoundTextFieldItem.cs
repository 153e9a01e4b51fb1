/*
 * Binds a single-line text field row to a string property found by reflection. The text is pushed
 * into the property when editing is committed and, if LiveEdit is set, on every live edit. The
 * field is refilled from the property when the row appears, or when the property ends up holding
 * something other than what was typed.
 */
using System;
using Android.Widget;
using System.Reflection;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewBoundTextFieldItem : TableViewTextFieldItem
    {
        public bool LiveEdit = false;
        private object classInstance;
        private string propertyName;
        
        public TableViewBoundTextFieldItem( string header, object classInstance, string propertyName )
            : base( header )
        {
            this.classInstance = classInstance;
            this.propertyName = propertyName;
            this.Style = TableCellLayout.Value1;
        }
        
        protected override void OnEditingCommitted()
        {
            // Any exception from pushing, such as a failed parse in a subclass, sets HasError
            // instead of propagating, and the base commit still runs.
            HasError = false;
            try
            {
                PushEditorValue( Control.Text );
            } catch
            {
                HasError = true;
            }

            base.OnEditingCommitted();
        }
        
        protected override void OnLiveEdit()
        {
            base.OnLiveEdit();
            if ( LiveEdit )
            {
                HasError = false;
                try
                {
                    PushEditorValue( Control.Text );
                } catch
                {
                    HasError = true;
                }
            }
        }
        
        protected virtual void PushEditorValue( string value )
        {
            CurrentValue = value;
            // Reading the value back catches setters that normalize it; a setter that trims
            // spaces, for example, makes the field show the trimmed text.
            if ( (string)CurrentValue != Control.Text )
            {
                NotifyBoundValueChanged();
            }
        }

        protected virtual object CurrentValue
        {
            get
            {
                return classInstance.GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.Instance ).GetValue( classInstance, null );
            }
            set
            {
                classInstance.GetType().GetProperty( propertyName, BindingFlags.Public | BindingFlags.Instance ).SetValue( classInstance, value, null );
            }
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();
            NotifyBoundValueChanged();
        }
        
        protected virtual void NotifyBoundValueChanged()
        {
            // The cast requires the property to hold a string unless a subclass overrides this.
            EditingText = ( string )CurrentValue;
        }

        protected internal override void OnClicked( EventArgs e )
        {
            base.OnClicked( e );
            // Focus the field when tapping anywhere on the cell
            Control.RequestFocus();
        }
    }
}
