/*
 * Listener forwards a TextView's Done and Next editor actions to any ITextEnterKeyListener.
 * TableViewTextViewItem is a table row with an EditText accessory that is not limited to a single
 * line. Unlike the text field row, it inflates its editor only on first appearance and reuses it
 * afterwards; text set earlier through EditingText is copied in, and the field is then set to
 * null. Each edit raises TextChanged, Enter actions raise ReturnKeyPressed, and every appearance
 * hides the soft keyboard.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Text;
using Android.Util;

using Garvelix.PelroZo.Drawing;

using Object = Java.Lang.Object;
using AView = Android.Views.View;

namespace Garvelix.PelroZo.UI
{
    public class Listener : Object, TextView.IOnEditorActionListener
    {
        private ITextEnterKeyListener item;

        public Listener(ITextEnterKeyListener item)
        {
            this.item = item;
        }

        public bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            // Done and Next both count as Enter, and movingNext is true only for Next; other
            // actions return false, so Android handles them as usual.
            if (actionId == ImeAction.Done || actionId == ImeAction.Next)
                return item.NotifyEnterKeyPressed(actionId == ImeAction.Next);
            return false;
        }
    }

    internal class TableViewTextViewItem : TableViewItem, ITextEnterKeyListener
    {
        public event EventHandler TextChanged;
        public event EventHandler ReturnKeyPressed;
        
        private EditText control;

        private string text = string.Empty;
        private InputTypes inputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;

        private float height;

        private bool readOnly;

        public TableViewTextViewItem(float height) : base(string.Empty)
        {
            this.height = height;
            this.Style = TableCellLayout.Default;
        }

        public bool AllowNewlines
        {
            // Reads and toggles the TextFlagMultiLine bit through InputType, so a change reaches a
            // live control at once and other flags stay as they are; for example, ClassText |
            // TextFlagNoSuggestions with AllowNewlines = true gains TextFlagMultiLine.
            get { return (inputType & InputTypes.TextFlagMultiLine) == InputTypes.TextFlagMultiLine; }
            set
            {
                if (value)
                    InputType |= InputTypes.TextFlagMultiLine;
                else
                    InputType &= ~InputTypes.TextFlagMultiLine;
            }
        }

        public bool ReadOnly 
        { 
            get { return readOnly; } 
            set
            {
                readOnly = value;
                // Read-only is applied by making the editor non-focusable, so it can't take input
                // focus.
                if (control != null)
                    control.Focusable = !readOnly;
            }
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            if (this.TextChanged != null)
                this.TextChanged(this, e);
        }

        protected virtual void OnLiveEdit()
        {            
        }

        /// <summary>
        /// OnLiveEdit runs before TextChanged is raised, so a subclass hook acts first.
        /// </summary>
        protected virtual void OnTextFieldTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            OnLiveEdit();
            OnTextChanged(EventArgs.Empty);
        }

        protected internal override void OnWillAppear()
        {            
            base.OnWillAppear();

            // The editor is created once and kept across appearances, unlike
            // TableViewTextFieldItem.
            if (control == null)
            {
                LayoutInflater inflater = (LayoutInflater)Cell.Context.GetSystemService("layout_inflater");
                control = (EditText)inflater.Inflate(Resource.Layout.TableRowEditText, null);

                control.SetBackgroundColor(Color.Transparent);
                control.SetTextColor(Color.Black);
                // Single-line mode is off so the text can wrap; whether newlines can be typed
                // depends on the TextFlagMultiLine bit set through AllowNewlines.
                control.SetSingleLine(false);
                
                control.TextChanged += OnTextFieldTextChanged;

                control.SetOnEditorActionListener(new Listener(this));

                control.Text = text;
                control.Focusable = !ReadOnly;                
                // From here on, EditingText goes through the control, and the field is no longer
                // read.
                text = null;

                control.InputType = FixInputType(InputType);
            }
            // Hides the soft keyboard for this editor each time the row appears.
            InputMethodManager inputMethodManager = (InputMethodManager)Control.Context.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(control.WindowToken, 0);

            Cell.AccessoryView = control;
            Cell.ExpandAccessoryView = true;
        }

        public InputTypes InputType
        {
            get { return inputType; }
            set
            {
                if (value != inputType)
                {
                    inputType = value;
                    if (control != null) 
                        control.InputType = FixInputType(value);
                }
            }
        }        

        public string EditingText 
        { 
            get
            {
                if (Control == null)
                    return text;
                else
                    return Control.Text;
            }
            set
            {
                if (Control != null)
                    Control.Text = value;
                else
                    text = value;
            }
        }

        public EditText Control
        {
            get { return control; }
        }

        protected virtual void OnReturnKeyPressed(EventArgs e)
        {
            if (this.ReturnKeyPressed != null)
                this.ReturnKeyPressed(this, e);
        }

        /// <summary>
        /// Always returns false, so the editor action isn't marked handled and Android still
        /// applies its default for Done or Next.
        /// </summary>
        public bool NotifyEnterKeyPressed(bool movingNext)
        {
            OnReturnKeyPressed(EventArgs.Empty);
            return false;
        }
    }
}
