/*
 * Binds a fixed-height text view row to a string property found by reflection, writing the text
 * into the property on every live edit. Unlike in the text field row, live pushing here always
 * happens; RefreshValueFromSourceWhileEditing only decides whether a value the setter changed is
 * copied back into the view during editing.
 */
using System;
using Android.Widget;
using System.Reflection;

namespace Garvelix.PelroZo.UI
{
    class TableViewBoundTextViewItem : TableViewTextViewItem
    {
        public bool RefreshValueFromSourceWhileEditing = true;
        private object classInstance;
        private string propertyName;
        
        public TableViewBoundTextViewItem( float height, object classInstance, string propertyName )
            : base( height )
        {
            this.classInstance = classInstance;
            this.propertyName = propertyName;
        }
        
        protected override void OnLiveEdit()
        {
            base.OnLiveEdit();
            // A failed push sets HasError instead of throwing out of the edit callback.
            HasError = false;
            try
            {
                PushEditorValue( Control.Text );
            } catch
            {
                HasError = true;
            }
        }
        
        protected virtual void PushEditorValue( string value )
        {
            CurrentValue = value;
            // String != compares ordinally, so any difference, even in case alone, triggers the
            // refresh.
            if ( (string)CurrentValue != Control.Text && RefreshValueFromSourceWhileEditing )
                NotifyBoundValueChanged();
        }

        protected object CurrentValue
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
            // EditingText is set both before and after base.OnWillAppear, so the property's text
            // is in place while the base runs and again once it returns.
            EditingText = ( string ) CurrentValue;
            base.OnWillAppear();
            NotifyBoundValueChanged();
        }
        
        protected virtual void NotifyBoundValueChanged()
        {
            EditingText = ( string ) CurrentValue;
        }
        
        protected internal override void OnClicked( EventArgs e )
        {
            base.OnClicked( e );
            // Focus the field when tapping anywhere on the cell
            Control.RequestFocus();
        }
    }
}
