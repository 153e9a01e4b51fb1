/*
 * Binds a double property to a numeric text field. The value is shown through a String.Format
 * pattern, and edits are parsed back after the pattern's literal prefix and suffix are stripped.
 * Reads and writes pass through CurrentConvertedValue, where the optional FormatFunction and
 * ParseFunction hooks convert between the stored value and the shown value. A committed edit
 * reaches PushEditorValue, which rewrites the text in canonical form when it differs.
 */
using System;
using Android.Text;
using Android.Widget;

namespace Garvelix.PelroZo.UI
{
    internal class DoubleBoundTextField : TableViewBoundTextFieldItem
    {
        public delegate double ConvertDoubleFunction( double value );
        private string formatString;
        private ConvertDoubleFunction formatFunction = null;
        private ConvertDoubleFunction parseFunction = null;
        /// <summary>
        /// When true, each live edit is parsed and stored at once; unlike PushEditorValue, this
        /// path never rewrites the text, so the field keeps what was typed.
        /// </summary>
        public bool LiveUpdate = false;
        
        public DoubleBoundTextField( string header, object classInstance, string propertyName, string formatString )
            : base( header, classInstance, propertyName )
        {
            this.formatString = formatString;
            this.Style = TableCellLayout.Value1;
            this.InputType = InputTypes.ClassNumber |
                InputTypes.NumberFlagDecimal |
                InputTypes.NumberFlagSigned;
        }

        protected override void OnLiveEdit()
        {
            base.OnLiveEdit();
            if ( LiveUpdate )
            {
                HasError = false;
                try
                {
                    double value = double.Parse( ParseFormattedEditorValue( Control.Text ) );
                    CurrentConvertedValue = value;
                } 
                catch
                {
                    HasError = true;
                }
            }
        }

        public ConvertDoubleFunction FormatFunction
        {
            get
            {
                return formatFunction;
            }
            set
            {
                formatFunction = value;
            }
        }

        public ConvertDoubleFunction ParseFunction
        {
            get
            {
                return parseFunction;
            }
            set
            {
                parseFunction = value;
            }
        }
        
        protected override void OnEditingCommitted()
        {
            base.OnEditingCommitted();
        }

        protected string ParseFormattedEditorValue( string stringValue )
        {
            // Strips the literal text before the first brace, but only when there is some (index
            // above zero); with "£{0:n2}", the "£" is removed from "£1,234.50".
            if ( formatString.IndexOf( '{' ) > 0 )
            {
                stringValue = stringValue.Replace( formatString.Substring( 0, formatString.IndexOf( '{' ) ), String.Empty );
            }
            // Strips any literal text after the last brace, such as a unit suffix; a pattern that
            // ends in "}" has none.
            if ( formatString.LastIndexOf( '}' ) != -1 &&
                formatString.LastIndexOf( '}' ) < formatString.Length - 1 )
            {
                stringValue = stringValue.Replace( formatString.Substring( formatString.LastIndexOf( '}' ) + 1 ), String.Empty );
            }

            return stringValue;
        }
        
        protected override void PushEditorValue( string stringValue )
        {
            stringValue = ParseFormattedEditorValue( stringValue );

            // double.Parse uses the current culture and accepts the group separators left by the n
            // format; a failure throws to the calling edit handler, which sets HasError.
            double value = double.Parse( stringValue );
            CurrentConvertedValue = value;
            // Rewrites the text only when it is not already in canonical form; for example, typed
            // "1234.5" becomes "£1,234.50".
            if ( Control.Text != String.Format( formatString, CurrentConvertedValue ) )
            {
                NotifyBoundValueChanged();
            }
        }

        protected override void NotifyBoundValueChanged()
        {
            Control.Text = String.Format( formatString, CurrentConvertedValue );
        }

        public double CurrentConvertedValue
        {
            get
            {
                // Unboxes the bound property, so it must hold a double; FormatFunction then maps
                // the stored value to the shown one.
                double value = ( double )CurrentValue;
                if ( FormatFunction != null )
                    value = FormatFunction( value );
                return value;
            }
            set
            {
                if( ParseFunction != null )
                    value=ParseFunction( value );
                CurrentValue = value;
            }
        }
    }
}
