/*
 * Keeps the root activity, at most one popover and at most one modal dialog in static fields, and
 * sends navigation calls to whichever of them is in front. CurrentNavigationController checks the
 * popover first, then the modal, then the root activity's own controller. PushOnStack, PopTo,
 * PopFromStack and HandleBackButton all go through that choice. Modals are AlertDialogs that wrap
 * the view, or a NavigationController around it, and popovers are FloatingViewHost views laid over
 * the activity content. Both paths fire appearing and appeared events around showing, and
 * disappearing and disappeared events on close, so Initialize must run before any launch.
 */
using System.Drawing;
using Android.Views;
using Android.Graphics;
using Android.App;
using System;

using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;
using AndroidX.Core.View;

namespace Garvelix.PelroZo
{
    static class UserInterfaceHelpers
    {
        /// <summary>
        /// Used as the dialog builder's context and as the parent of popovers; when nothing is open
        /// it is cast to Activity1 for its navigation controller.
        /// </summary>
        private static Activity rootActivity;
        /// <summary>
        /// Set only while a popover is shown; DismissPopovers and the Closed handler both set it
        /// back to null.
        /// </summary>
        private static UI.FloatingViewHost currentFloatingViewHost;
        /// <summary>
        /// Set while a modal dialog is open, and LaunchModally refuses to open a second modal until
        /// it is cleared.
        /// </summary>
        private static SkyDemonModalUI mui;

        public static void Initialize(Activity rootActivity)
        {
            // Calling again with another activity replaces the stored one but leaves any open
            // popover or modal untouched.
            if (rootActivity != UserInterfaceHelpers.rootActivity)
            {
                UserInterfaceHelpers.rootActivity = rootActivity;
            }
        }

        public static Activity CurrentActivity
        {
            get { return rootActivity; }
        }

        /// <summary>
        /// If a popover hosts a plain view and not a NavigationController, the 'as' cast yields
        /// null rather than falling back to the modal or the root controller.
        /// </summary>
        public static UI.NavigationController CurrentNavigationController
        {
            get
            {
                if (currentFloatingViewHost != null)
                {
                    return currentFloatingViewHost.HostedView as UI.NavigationController;
                }
                else
                {
                    if (mui != null)
                    {
                        return mui.NavigationController;
                    }
                    return ((Activity1)rootActivity).NavigationController;
                }
            }
        }

        /// <summary>
        /// A null controller occurs when a popover hosts a plain view; the user sees an error
        /// message and nothing is pushed.
        /// </summary>
        public static void PushOnStack(UI.DisplayViewGroup launchView)
        {
            if (CurrentNavigationController == null)
            {
                UserInterfaceServices.Instance.ShowErrorMessage("Cannot show a new window.");
                return;
            }
            CurrentNavigationController.Push(launchView);
        }

        public static void LaunchModally(DisplayViewGroup launchView, View parentView, bool navcont)
        {
            if (mui != null)
            {
                UserInterfaceServices.Instance.ShowMessage("The " + launchView.Title + " window cannot be shown at the moment because another window is open.");
                return;
            }

            DisplayViewGroup cachedLaunchView = launchView;
            var builder = new AlertDialog.Builder(rootActivity);

            UI.NavigationController nc = null;
            View rootView;
            if (navcont)
            {
                nc = new UI.NavigationController(launchView) { InModal = true};
                rootView = nc;
            }
            else
                rootView = launchView;


            builder.SetView(rootView);

            

            AlertDialog dialog = builder.Create();

            // Storing the dialog in the view's Tag lets code that holds the view reach its dialog.
            launchView.Tag = dialog;

            mui = new SkyDemonModalUI(dialog, nc, launchView);
            // The launched view acts as the dialog's key listener, so key presses in the dialog go
            // to it.
            dialog.SetOnKeyListener(cachedLaunchView);

            // Lifecycle events target the wrapping controller when one exists, otherwise the bare
            // view; FireAppeared below makes the same choice.
            UI.NavigationController.FireAppearing2(mui.NavigationController!=null? mui.NavigationController:mui.View);
            if (parentView != null)
            {
                Rect visibleRect = new Rect();

                parentView.GetWindowVisibleDisplayFrame(visibleRect);
                int width = visibleRect.Width();
                int height = visibleRect.Height();

                // With a visible frame 1080 wide and ScaledRendering.MM(100) at 600, the dialog is
                // laid out 600 wide at full visible height.
                width = System.Math.Min(width, (int)ScaledRendering.MM(100));

                dialog.Window.SetLayout(width, height);
            }

            // AdjustResize shrinks the dialog when the soft keyboard opens, and StateHidden keeps
            // the keyboard closed when it first shows.
            dialog.Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateHidden);
            dialog.Show();


            // This runs after Show and overrides the earlier layout, with height -1 (match
            // parent). For example, a maximum of 800 in a 720-wide frame gives 720; with no
            // parentView the width is 800.
            if (launchView.MaximumModalWidth > 0)
            {
                int max = Int32.MaxValue;
                if (parentView != null)
                {
                    Rect visibleRect = new Rect();

                    parentView.GetWindowVisibleDisplayFrame(visibleRect);
                    max = visibleRect.Width();
                }
                dialog.Window.SetLayout(System.Math.Min(launchView.MaximumModalWidth, max), -1);
            }


            // AlertDialog sets this flag when its view has no text editor at creation; clearing it
            // lets the soft keyboard open for text fields in the launched view.
            if((dialog.Window.Attributes.Flags & WindowManagerFlags.AltFocusableIm)==WindowManagerFlags.AltFocusableIm)
            {
                dialog.Window.ClearFlags(WindowManagerFlags.AltFocusableIm);
            }



            UI.NavigationController.FireAppeared(mui.NavigationController != null ? mui.NavigationController : mui.View);
            // The dismiss handler fires the disappearing events and disposes the dialog when it
            // still belongs to the stored modal.
            dialog.DismissEvent += (o, e) => OnDialogDismissed(dialog, rootView);
        }

        /// <summary>
        /// The popover is aligned to the whole bounds of the tool bar button built for the table
        /// button.
        /// </summary>
        public static void LaunchInPopup(UI.DisplayViewGroup launchView, UI.TableViewButton launchedFromButton, bool navcont)
        {
            UI.ToolBarButton buttonImpl = launchedFromButton.GetToolBarButton(launchView.Context);
            LaunchInPopup(launchView, buttonImpl, new RectangleF(0, 0, buttonImpl.Width, buttonImpl.Height), navcont);
        }
        public static void LaunchInPopup(DisplayViewGroup launchView, View launchedFromButton, bool navcont)
        {
            LaunchInPopup(launchView, launchedFromButton, new RectangleF(0, 0, launchedFromButton.Width, launchedFromButton.Height), navcont);
        }
        public static void LaunchInPopup(DisplayViewGroup launchView, View hostView, RectangleF alignBoundsF, bool navcont)
        {
            // Any existing popover is closed first, so there is never more than one.
            if (currentFloatingViewHost != null)
                DismissPopovers();

            Rectangle alignBounds;
            try
            {
                alignBounds = Rectangle.Round(alignBoundsF);
            }
            catch (Exception e)
            {
                // Any rounding failure is rethrown with the rectangle's text, so the bad values
                // show up in the error.
                throw new Exception("Failed to round rectangle " + alignBoundsF.ToString(), e);
            }

            if (navcont)
                currentFloatingViewHost = new FloatingViewHost(launchView.Context, new UI.NavigationController(launchView), hostView, alignBounds);
            else
                currentFloatingViewHost = new FloatingViewHost(launchView.Context, launchView, hostView, alignBounds);


            // Lets the host clear the static state when it closes itself.
            currentFloatingViewHost.Closed += OnFloatingViewHostClosed;
            UI.NavigationController.FireAppearing2(currentFloatingViewHost.HostedView);

            // Match-parent in both directions makes the host cover the whole activity content.
            rootActivity.AddContentView(currentFloatingViewHost, new ViewGroup.LayoutParams(-1, -1));
            // Window insets for the popover are handled by the root activity when it implements
            // IOnApplyWindowInsetsListener (the main activity); over the welcome screen, which does
            // not, the popover keeps the default handling.
            ViewCompat.SetOnApplyWindowInsetsListener(currentFloatingViewHost, rootActivity as IOnApplyWindowInsetsListener);

            UI.NavigationController.FireAppeared(currentFloatingViewHost.HostedView);
            currentFloatingViewHost.AnimateAndFocus();
        }

        /// <summary>
        /// Unsubscribing before clearing the field drops the host's reference back to this handler.
        /// </summary>
        private static void OnFloatingViewHostClosed(object sender, EventArgs e)
        {
            UI.NavigationController.FireDisappearing2(currentFloatingViewHost.HostedView);
            UI.NavigationController.FireDisappeared(currentFloatingViewHost.HostedView);
            currentFloatingViewHost.Closed -= OnFloatingViewHostClosed;
            currentFloatingViewHost = null;
        }

        private static void OnDialogDismissed(Dialog dialog, View rootView)
        {
            UI.NavigationController.FireDisappearing2(rootView);
            UI.NavigationController.FireDisappeared(rootView);
            // CloseModal may already have cleared mui before this dismiss event arrives, or mui may
            // now hold a newer modal, so the dispose is skipped in those cases.
            if (mui != null && mui.Dialog == dialog)
            {
                mui.Dialog.Dispose();
                mui = null;
            }
        }

        public static void DismissPopoversImmediate()
        {
            DismissPopovers();
        }
        /// <summary>
        /// The field is cleared after Close even if Close already raised Closed and cleared it.
        /// </summary>
        public static void DismissPopovers()
        {
            if (currentFloatingViewHost != null)
            {
                currentFloatingViewHost.Close();
                currentFloatingViewHost = null;
            }
        }

        /// <summary>
        /// With no current controller (a popover hosting a plain view), PopTo and PopFromStack
        /// throw.
        /// </summary>
        internal static void PopTo(DisplayViewGroup viewController)
        {
            if (CurrentNavigationController == null)
                throw new InvalidOperationException();

            CurrentNavigationController.PopTo(viewController);
        }
        internal static void PopFromStack()
        {
            if (CurrentNavigationController == null)
                throw new InvalidOperationException();

            CurrentNavigationController.Pop();
        }

        public static UI.FloatingViewHost CurrentFloatingViewHost
        {
            get { return currentFloatingViewHost; }
        }

        /// <summary>
        /// Returns true when the back press was used. The popover's controller gets the first
        /// chance. An open modal then passes it to its own controller or, failing that, is
        /// dismissed. False lets the caller handle it, and a popover that does not use the press
        /// lets it reach the modal.
        /// </summary>
        internal static bool HandleBackButton()
        {
            if (currentFloatingViewHost != null)
            {
                if (currentFloatingViewHost.HostedView is NavigationController nc && nc.NotifyChildBackUp())
                    return true;
            }

            if (mui != null)
            {
                if (mui.NavigationController != null && mui.NavigationController.NotifyChildBackUp())
                    return true;
                else
                {
                    try
                    {
                        // Errors from Dismiss are ignored, and the press still counts as handled.
                        mui.Dialog.Dismiss();
                    }
                    catch
                    {

                    }
                    return true;
                }
            }

            return false;
        }

        public static void CloseModal()
        {
            if (mui != null)
            {
                try
                {
                    mui.Dialog.Dismiss();
                }
                catch
                {

                }
                // Clearing mui here, before the dismiss handler runs, lets a new modal open at
                // once; the handler still fires the disappearing events for the old view.
                mui = null;
            }
        }

        /// <summary>
        /// An open popover is closed in preference to the modal, and with neither open nothing
        /// happens.
        /// </summary>
        internal static void CloseCurrent()
        {
            if (currentFloatingViewHost != null)
            {
                DismissPopovers();
            }
            else
            {
                CloseModal();
            }
        }
    }



    /// <summary>
    /// Holds the open modal's dialog, its NavigationController (null when launched without one) and
    /// the launched view.
    /// </summary>
    class SkyDemonModalUI
    {
        public Dialog Dialog;
        public UI.NavigationController NavigationController;
        public View View;

        public SkyDemonModalUI(Dialog dialog, UI.NavigationController navigationController, View view)
        {
            Dialog = dialog;
            NavigationController = navigationController;
            View = view;
        }
    }



    class TimerTickHandler
    {
        IndependentTimer timer;

        public TimerTickHandler(IndependentTimer timer)
        {
            this.timer = timer;
        }

        /// <summary>
        /// Ticks go to the timer only while this instance is still its tickHandler, so an old
        /// handler that has been replaced does nothing on a late tick.
        /// </summary>
        public void OnTimerTick()
        {
            if (timer != null && timer.tickHandler == this)
            {
                timer.OnTimerTick();
            }
        }

    }
}
