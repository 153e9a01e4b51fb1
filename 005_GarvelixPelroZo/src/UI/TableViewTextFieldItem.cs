/*
 * Table row with a single-line EditText accessory for entering text. It raises TextChanged on each
 * edit, EditingCommitted when focus leaves or Enter is pressed, and ReturnKeyPressed on the
 * keyboard's Done or Next action. The editor is inflated anew each time the row appears, and text
 * typed so far is carried over from the old control through the text field. The input type goes
 * through FixInputType, MakeUppercase adds an all-caps filter, and ClearsOnFocus empties the field
 * and forces the keyboard open on focus, then drops focus on Done.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Text;

using Object = Java.Lang.Object;
using AView = Android.Views.View;
using Garvelix.PelroZo.Drawing;
using Android.Util;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewTextFieldItem : TableViewItem, ITextEnterKeyListener
    {
        public event EventHandler TextChanged;
        public event EventHandler EditingCommitted;
        public event EventHandler ReturnKeyPressed;

        private EditText control;

        private string text = string.Empty;
        /// <summary>
        /// By default the input is plain text with suggestions turned off.
        /// </summary>
        private InputTypes inputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;

        private bool clearsOnFocus = false;
        private bool makeUppercase;

        public TableViewTextFieldItem(string header) : base(header) 
        {
            Style = TableCellLayout.Value2;
        }

        public bool MakeUppercase
        {
            get { return makeUppercase; }
            set { makeUppercase = value; }
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            if (this.TextChanged != null)
                this.TextChanged(this, e);
        }

        protected virtual void OnEditingCommitted()
        { 
            if (EditingCommitted != null)
                EditingCommitted(this, EventArgs.Empty);
        }

        protected virtual void OnLiveEdit()
        {
            OnTextChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A new EditText is inflated on every appearance, and text is set to null after use; the
        /// text of any previous control is carried over to the new one.
        /// </summary>
        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();

            if (control != null)
                text = control.Text;
            LayoutInflater inflater = (LayoutInflater)Cell.Context.GetSystemService("layout_inflater");
            control = (EditText)inflater.Inflate(Resource.Layout.TableRowEditText, null);

            control.SetBackgroundColor(Color.Transparent);
            control.SetTextColor(Color.Black);
            control.SetSingleLine(true);           

            control.Text = text;
            // Each edit raises TextChanged through OnLiveEdit.
            control.TextChanged += delegate { OnLiveEdit(); };            
            control.FocusChange += OnFocusChange;
            
            // The Listener turns Done and Next editor actions into NotifyEnterKeyPressed calls.
            control.SetOnEditorActionListener(new Listener(this));

            // With ClearsOnFocus, the keyboard shows a Done action, which OnReturnKeyPressed
            // answers by clearing focus and hiding the keyboard.
            if (ClearsOnFocus)
                control.ImeOptions = ImeAction.Done;

            // Value1 rows right-align the editor text; other styles keep the gravity from the
            // layout.
            if (Style == TableCellLayout.Value1)
            {
                control.Gravity = GravityFlags.Right;
            }

            text = null;
            control.InputType = FixInputType(InputType);

            if (MakeUppercase)
            {
                // Keeps any filters the inflated control already has and appends the all-caps
                // filter, so typed letters are upper-cased while the keyboard is also asked for
                // capitals.
                List<IInputFilter> filters = new List<IInputFilter>(control.GetFilters());
                filters.Add(new InputFilterAllCaps());
                control.SetFilters(filters.ToArray());
                control.InputType |= InputTypes.TextFlagCapCharacters;
            }

            Cell.AccessoryView = control;
            // Lets the editor stretch across the space beside the header.
            Cell.ExpandAccessoryView = true;
        }

        private void OnFocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            // Ignores focus events that arrive while there is no control or no cell.
            if (control == null || Cell == null)
                return;

            // Losing focus commits the edit. Gaining focus with ClearsOnFocus empties the text,
            // which also raises TextChanged, and forces the soft keyboard open.
            if (!control.HasFocus)
            {
                OnEditingCommitted();
                return;
            }

            if (ClearsOnFocus)
            {
                EditingText = string.Empty;
                InputMethodManager inputMethodManager = (InputMethodManager)Cell.Context.GetSystemService(Context.InputMethodService);
                inputMethodManager.ShowSoftInput(Control, ShowFlags.Forced);
            }
        }

        public bool ClearsOnFocus
        {
            get { return clearsOnFocus; }
            set { clearsOnFocus = value; }
        }

        public InputTypes InputType
        {
            get { return inputType; }
            set
            {
                if (value != inputType)
                {
                    inputType = value;
                    // A change made before the control exists is applied in OnWillAppear.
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

        #region ITextEnterKeyListener Members

        public bool NotifyEnterKeyPressed(bool movingNext)
        {
            return OnReturnKeyPressed(movingNext);
        }

        #endregion

        /// <summary>
        /// Enter commits the edit first and then raises ReturnKeyPressed. Only Done with
        /// ClearsOnFocus returns true, after dropping focus and hiding the keyboard; Next returns
        /// false, so Android still moves to the next field.
        /// </summary>
        protected virtual bool OnReturnKeyPressed(bool movingNext)
        {
            OnEditingCommitted();
            OnReturnKeyPressed(EventArgs.Empty);
            if (ClearsOnFocus && !movingNext && Control != null)
            { 
                Control.ClearFocus();                
                InputMethodManager inputMethodManager = (InputMethodManager)Control.Context.GetSystemService(Context.InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(Control.WindowToken, 0);
                return true;
            }
            return false;
        }

        protected virtual void OnReturnKeyPressed(EventArgs e)
        {
            if (ReturnKeyPressed != null)
                ReturnKeyPressed(this, e);
        }

        protected internal override void OnClicked(EventArgs e)
        {
            base.OnClicked(e);
        }
    }
}
