using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Garvelix.PelroZo.Drawing;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static Android.Widget.PopupMenu;
using Java.Lang;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Displays a floating list of buttons
    /// </summary>
    internal class SimpleActionSheet : Java.Lang.Object, IOnMenuItemClickListener
    {
        /// <summary>
        /// The title to display
        /// </summary>
        string title;

        /// <summary>
        /// The buttons to display on the action sheet
        /// </summary>
        List<string> buttons;

        private PopupMenu popupMenu;

        /// <summary>
        /// Event raised when a button is clicked
        /// </summary>
        public event EventHandler<ActionSheetButtonEventArgs> ButtonClicked;

        /// <summary>
        /// Creates a new instance of the SimpleActionSheet class
        /// </summary>
        /// <param name="title">The title to display in the action sheet</param>
        public SimpleActionSheet(string title)
        {
            // Set the title
            this.title = title;

            // Create the buttons
            buttons = new List<string>();
        }

        /// <summary>
        /// Displays the action sheet. In truth, on most platforms this method launches the action sheet 
        /// in a smart way (ie. using a popup on the iPads).
        /// </summary>
        /// <param name="parentScreen">The view that calls this method</param>
        /// <param name="anchor">On tablet devices where presentation occurs in a popup, this view will be used 
        /// as an anchor from which the popup is sprung</param>
        /// <param name="bounds">The bounds of the first view in the chain responsible for triggering the popup (ie. the TableView?)</param>
        public void Show(View parentScreen, View anchor, RectangleF bounds)
        {
            // The bounds are ignored, so this overload behaves the same as Show with only the
            // anchor.
            Show(parentScreen, anchor);
        }

        /// <summary>
        /// Displays the action sheet. In truth, on most platforms this method launches the action sheet 
        /// in a smart way (ie. using a popup on the iPads).
        /// </summary>
        /// <param name="parentScreen">The view that calls this method</param>
        /// <param name="anchor">On tablet devices where presentation occurs in a popup, this view will be used 
        /// as an anchor from which the popup is sprung</param>
        public void Show(View parentScreen, TableViewButton anchor)
        {
            // The table button is turned into a toolbar button view, which the popup then uses as
            // its anchor.
            Show(parentScreen, anchor.GetToolBarButton(parentScreen.Context));
        }

        /// <summary>
        /// Displays the action sheet. In truth, on most platforms this method launches the action sheet 
        /// in a smart way (ie. using a popup on the iPads).
        /// </summary>
        /// <param name="parentScreen">The view that calls this method</param>
        /// <param name="anchor">On tablet devices where presentation occurs in a popup, this view will be used 
        /// as an anchor from which the popup is sprung</param>
        public void Show(View parentScreen, View anchor)
        {
            // A new PopupMenu is built on every Show, with one item per added button in the order
            // they were added.
            popupMenu = new PopupMenu(anchor.Context, anchor);
            foreach (string button in buttons)
                popupMenu.Menu.Add(button);

            popupMenu.SetOnMenuItemClickListener(this);
            // Any exception from showing the menu is swallowed, and the sheet then just does not
            // appear.
            try
            {
                popupMenu.Show();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raises the ButtonClicked event
        /// </summary>
        /// <param name="e">Event arguemnts</param>
        protected virtual void OnButtonClicked(ActionSheetButtonEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(this, e);
        }

        /// <summary>
        /// Adds a new button to the sheet
        /// </summary>
        /// <param name="text">The text the button should display</param>
        public void AddButton(string text)
        {
            buttons.Add(text);
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            // The item is matched back to its button by its text, so if two buttons share the same
            // text, both report the first one's index.
            string name = item.ToString();

            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i] == name)
                {
                    OnButtonClicked(new ActionSheetButtonEventArgs(i));
                    return true;
                }
            }

            // The click is reported as handled even if no button matches, and in that case no
            // event is raised.
            return true;
        }
    }

    /// <summary>
    /// Carries the position in the order the buttons were added to the sheet.
    /// </summary>
    internal class ActionSheetButtonEventArgs : EventArgs
    {
        /// <summary>
        /// The index of button that was clicked
        /// </summary>
        int buttonIndex;

        public ActionSheetButtonEventArgs(int buttonIndex)
        {
            this.buttonIndex = buttonIndex;
        }

        /// <summary>
        /// Gets the index of button that was clicked
        /// </summary>
        public int ButtonIndex
        {
            get { return buttonIndex; }
        }
    }
}
