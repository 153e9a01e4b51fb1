/*
 * Hosts one screen as a vertical stack: a toolbar across the top, an optional footer pinned to the
 * bottom and an optional content view filling the space between. Callers set Content, Footer,
 * Title and the left and right toolbar buttons, and each setter removes the previous child before
 * adding the new one. When InPopover is true, measuring caps the width at MaximumFloatingWidth,
 * and the height always shrink-wraps the children. The Back key goes to a parent
 * NavigationController or FloatingViewHost. OnAppeared adds a back button unless this view is the
 * last entry of the parent controller's AllViews, and OnDisappeared removes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Runtime;
using Android.Widget;

using Android.Content;
using Android.Views;
using Android.Graphics;

using Garvelix.PelroZo.Drawing;

using AView = Android.Views.View;
using SDDrawing = Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Host for a view within the navigation hierarchy or in a modal window.
    /// 
    /// To produce an optimal appearance, when a DisplayViewGroup is to be shown
    /// in a Popover, UserInterfaceHelpers will consult its ToolbarType property.
    /// 
    /// If this is set to ToolbarType.Popover, then the following will happen:
    /// - The MaximumFloatingWidth property is used to set the maximum width of
    ///   the popover.  (This defaults to 62mm.)
    /// - The popover is sized to shrink-wrap the content.
    /// </summary>
    internal class DisplayViewGroup : ViewGroup, IDialogInterfaceOnKeyListener
    {
        public int MaximumModalWidth = -1;

        private ToolBar toolbar;
        private ToolBarButton backButton;

        private TableViewButton leftButton;
        private TableViewButton rightButton;
        private AView content;
        private AView footer;

        private bool inPopover;

        /// <summary>
        /// Default width cap used while InPopover is true: 62 mm converted by ScaledRendering.MM
        /// and truncated to an int.
        /// </summary>
        private int maximumFloatingWidth = (int) SDDrawing.ScaledRendering.MM(62f);

        private DismissType dismissType;

        /// <summary>
        /// Height counted for the content in OnMeasure when the content measures to zero height, so
        /// an empty content view still reserves space.
        /// </summary>
        internal int contentPlaceholderHeight;

        public DisplayViewGroup(Context context) : base(context)
        {
            // The toolbar is the first child and is always present; Content and Footer are added
            // after it through their setters.
            toolbar = new ToolBar();
            AddView(toolbar);

            // Lets the view take focus, which Android needs before it delivers key events such as
            // Back to OnKeyUp and OnKeyDown.
            FocusableInTouchMode = true;
            Focusable = true;
        }

        /// <summary>
        /// Uses UserInterfaceHelpers.CurrentActivity as the Android context.
        /// </summary>
        public DisplayViewGroup() : this(UserInterfaceHelpers.CurrentActivity)
        {
        }

        public ToolBar ToolBar 
        { 
            get { return toolbar; } 
        }

        public bool InPopover
        {
            get
            {
                return inPopover;
            }
            set
            {
                // Relayout happens only on a real change, because OnMeasure reads this flag to cap
                // the width.
                if (value != inPopover)
                {
                    inPopover = value;
                    RequestLayout();
                }
            }
        }

        public int MaximumFloatingWidth 
        { 
            get { return maximumFloatingWidth; } 
            set
            {
                // The value only matters while InPopover is true; a change triggers a new measure
                // pass.
                if (value != maximumFloatingWidth)
                {
                    maximumFloatingWidth = value;
                    RequestLayout();
                }
            }
        }

        protected internal TableViewButton LeftButton 
        { 
            get { return leftButton; } 
            set
            {
                // Setting the same button again does nothing. Otherwise the old button's toolbar
                // view is removed before the new one is aligned left and added, so the toolbar
                // holds only the latest left button set here.
                if (value != leftButton)
                {
                    if (leftButton != null)
                        ToolBar.RemoveView(leftButton.GetToolBarButton(Context));

                    leftButton = value;

                    if (leftButton != null)
                    {
                        leftButton.GetToolBarButton(Context).Alignment = ToolBarButtonAlignment.Left;
                        ToolBar.AddView(leftButton.GetToolBarButton(Context));
                    }
                }
            }
        }

        protected internal TableViewButton RightButton
        {
            get { return rightButton; }
            set
            {
                // Mirrors LeftButton, but aligns the new button to the right.
                if (value != rightButton)
                {
                    if (rightButton != null)
                        ToolBar.RemoveView(rightButton.GetToolBarButton(Context));

                    rightButton = value;

                    if (rightButton != null)
                    {
                        rightButton.GetToolBarButton(Context).Alignment = ToolBarButtonAlignment.Right;
                        ToolBar.AddView(rightButton.GetToolBarButton(Context));
                    }
                }                
            }
        }

        public AView Content
        {
            get { return content; }
            set
            {
                // Swaps the child view: the previous content is removed from this group before the
                // new one is added, and setting null only removes it.
                if (value != content)
                {
                    if (content != null)
                        RemoveView(content);

                    content = value;

                    if (content != null)
                        AddView(content);
                }
            }
        }

        public AView Footer
        {
            get { return footer; }
            set
            {
                // Same swap as Content; OnLayout places the footer against the bottom edge.
                if (value != footer)
                {
                    if (footer != null)
                        RemoveView(footer);

                    footer = value;

                    if (footer != null)
                        AddView(footer);
                }
            }
        }

        /// <summary>
        /// Children are measured top-down against the space left over: the toolbar gets the full
        /// height, the footer what remains after it, and the content what remains after both. For
        /// example, a 1000 px height with a 100 px toolbar and a 50 px footer allows the content at
        /// most 850 px. If the content then measures 0 and contentPlaceholderHeight is 200, the
        /// measured height is 100 + 200 + 50 = 350.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int height = MeasureSpec.GetSize(heightMeasureSpec);

            // In a popover the width is clamped to the cap; for example, 900 px available and a
            // 400 px cap gives 400.
            if (InPopover)
                width = Math.Min(width, MaximumFloatingWidth);

            MeasureChild(toolbar, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost),
                      MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
            // The remaining height shrinks so later children can't claim space the toolbar already
            // took.
            height -= toolbar.MeasuredHeight;

            if (Footer != null)
            {
                MeasureChild(Footer, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
                height -= Footer.MeasuredHeight;
            }

            if (Content != null)
                MeasureChild(Content, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));

            int totalWidth = toolbar.MeasuredWidth;
            int totalHeight = toolbar.MeasuredHeight;

            if (Content != null)
            {
                totalWidth = Math.Max(totalWidth, Content.MeasuredWidth);                
                totalHeight += (Content.MeasuredHeight == 0 ? contentPlaceholderHeight : Content.MeasuredHeight);
            }
            if (Footer != null)
            {
                // This adds the footer's MeasuredHeight from this measure pass.
                totalHeight += Footer.MeasuredHeight;
            }

            // The reported width is the spec size, capped in a popover, while the height
            // shrink-wraps the children instead of filling the spec.
            SetMeasuredDimension(width, totalHeight);
        }

        /// <summary>
        /// Places children in local coordinates: the toolbar across the top at its measured height,
        /// the footer against the bottom of what is left, and the content in the remainder. With an
        /// 800 px tall group, a 100 px toolbar and a 50 px footer, the footer spans y 750 to 800
        /// and the content y 100 to 750.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            Rectangle available = new Rectangle(0, 0, r - l, b - t);

            toolbar.Layout(new Rectangle(available.X, available.Y, available.Width, toolbar.MeasuredHeight));
            available.Y += toolbar.MeasuredHeight;
            available.Height -= toolbar.MeasuredHeight;

            if (Footer != null)
            {
                // available.Bottom is Y plus Height, so the footer sits flush with the bottom edge
                // of the group.
                Footer.Layout(new Rectangle(available.X, available.Bottom - Footer.MeasuredHeight, available.Width, Footer.MeasuredHeight));
                available.Height -= Footer.MeasuredHeight;
            }

            // Content receives the whole remaining rectangle, not just its measured size.
            if (Content != null)
                Content.Layout(available);
        }

        /// <summary>
        /// Back goes to the parent NavigationController or FloatingViewHost, whose result says
        /// whether the press was consumed.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {            
            // Only Back is intercepted; when the parent is neither host type, the key falls
            // through to the base handling.
            if (e.KeyCode == Keycode.Back)
            {
                NavigationController controller = Parent as NavigationController;
                FloatingViewHost host = Parent as FloatingViewHost;
                if (controller != null)
                {
                    return controller.NotifyChildBackUp();
                }
                else if (host != null)
                {
                    return host.NotifyChildBackUp();
                }
                else
                {
                    return base.OnKeyUp(keyCode, e);
                }
            }
            return base.OnKeyUp(keyCode, e);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            
            // Key-down for Back is forwarded the same way as key-up, so the parent sees both
            // halves of the press.
            if (e.KeyCode == Keycode.Back)
            {
                
                NavigationController controller = Parent as NavigationController;
                FloatingViewHost host = Parent as FloatingViewHost;
                if (controller != null)
                {                    
                    return controller.NotifyChildBackDown();
                }
                else if (host != null)
                {
                    return host.NotifyChildBackDown();
                }
                else
                {                    
                    return base.OnKeyDown(keyCode,e);
                }
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Key listener for a dialog showing this view. Every Back event is consumed, but only
        /// key-up runs UserInterfaceHelpers.HandleBackButton, so one press acts once; other keys
        /// return false and go on to the dialog.
        /// </summary>
        public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
        {            
            if (keyCode == Keycode.Back)
            {                
                if (e.Action == KeyEventActions.Down)
                {                    
                    return true;
                }
                else if (e.Action == KeyEventActions.Up)
                {
                    UserInterfaceHelpers.HandleBackButton();
                }
                return true;
            }
            return false;
        }

        public string Title
        {
            get { return toolbar.Title; }
            set { toolbar.Title = value; }
        }

        /// <summary>
        /// If there's anything in the navigation controller's back stack,
        /// we need to add a back button so that we can get back to it.
        /// </summary>
        private void AddBackButtonIfNecessary()
        {
            // A back button from an earlier appearance is still present, so a second one is not
            // added.
            if (backButton != null)
                return;

            NavigationController navigationController = Parent as NavigationController;
            if (navigationController == null)
                return; // Not, or not part of a, navigation controller: no need for a back button.

            List<AView> allViews = new List<AView>(navigationController.AllViews);
            if (allViews.IndexOf(this) == allViews.Count - 1)
                return; // Don't need a back button on top view of a navigation stack (e.g. root view)

            // Inserted at index 0 so it comes before any other toolbar buttons.
            backButton = ToolBarButton.CreateBackButton(OnBackButtonClicked);
            ToolBar.InsertButton(0, backButton);
        }

        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            NavigationController navigationController = Parent as NavigationController;
            // Pops the parent stack; nothing happens if this view is no longer inside a
            // NavigationController.
            if (navigationController != null)
            {
                navigationController.Pop();
            }
        }

        public virtual void OnAppearing()
        {
            // The appearance callbacks pass the content view, not this host, to the
            // NavigationController helpers.
            NavigationController.FireAppearing2(content);
        }

        public virtual void OnAppeared()
        {
            // The back button is decided here, once the view is in place, because the check needs
            // the parent NavigationController and its AllViews.
            AddBackButtonIfNecessary();
            NavigationController.FireAppeared(content);
        }

        public virtual void OnDisappearing()
        {            
            NavigationController.FireDisappearing2(content);
        }

        public virtual void OnDisappeared()
        {
            NavigationController.FireDisappeared(content);
            // Removing the back button and clearing the field lets the next OnAppeared decide
            // again from the stack as it is then.
            if (backButton != null)
            {
                ToolBar.RemoveButton(backButton);
                backButton = null;
            }
        }

        public DismissType DismissType
        {
            get { return dismissType; }
            set { dismissType = value; }
        }

        /// <summary>
        /// Closes the screen as its DismissType says: a screen pushed on a stack is popped, others
        /// close the current popover or modal.
        /// </summary>
        public void Close()
        {
            // A PopFromStack screen whose parent is not a NavigationController falls through to
            // CloseCurrent.
            if (DismissType == DismissType.PopFromStack && Parent is NavigationController navigationController)
                navigationController.Pop();
            else
                UserInterfaceHelpers.CloseCurrent();
        }
    }
}
