/*
 * Keeps a stack of child controls and shows the top one filling the client area. Push, Pop and
 * PopTo each run HideDisplayingView on the old top, change the stack, then run ShowDisplayingView
 * on the new top. Views get lifecycle calls only while currentlyOnscreen is set, and this
 * controller's own OnAppearing and OnDisappeared toggle that flag. During an animated change both
 * views stay in Controls while a timer re-runs layout to slide them. The old view is removed only
 * in the completion handler, and every stack change first calls StopAnimation to finish a pending
 * slide.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI.Primitives;

namespace Garvelix.PelroZo.UI.Primitives
{
	/// <summary>
	/// A stack of views where only the top one is shown. Pushing slides the old view out to the
	/// left and the new one in from the right; popping slides the other way. Views get lifecycle
	/// events only while this controller is itself on screen. This is the desktop form; the
	/// Android program uses Garvelix.PelroZo.UI.NavigationController (NavigationController.Mobile.cs).
	/// </summary>
	internal class NavigationController : Control, IAppearanceAwareControl, IDesiredPCWindowSize
	{
		private enum AnimateWindowFlags : uint
		{
			AW_HOR_POSITIVE = 0x00000001,
			AW_HOR_NEGATIVE = 0x00000002,
			AW_VER_POSITIVE = 0x00000004,
			AW_VER_NEGATIVE = 0x00000008,
			AW_CENTER = 0x00000010,
			AW_HIDE = 0x00010000,
			AW_ACTIVATE = 0x00020000,
			AW_SLIDE = 0x00040000,
			AW_BLEND = 0x00080000
		}

		/// <summary>
		/// Slide length in milliseconds, compared against elapsed Environment.TickCount.
		/// </summary>
		private const int ANIMATIONDURATION = 200;
		/// <summary>
		/// The top of the stack is the displayed view and the only one kept in Controls; the bottom
		/// is FirstView, which never gets a back button.
		/// </summary>
		private Stack<Control> views = new Stack<Control>();
		private bool currentlyOnscreen;
		private ToolStripButton backButton;
		/// <summary>
		/// OnLayout places the left view at leftRect and the right view at rightRect while the
		/// timer runs; all other children fill the client area.
		/// </summary>
		private Control animationLeftControl;
		private Control animationRightControl;
		private IndependentTimer animationTimer;
		private int animationStartTime;
		private int animationDuration;
		private Action animationCompletionHandler;
		private bool animatingSlideRight;

		[DllImport("user32")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool AnimateWindow(IntPtr hwnd, int time, AnimateWindowFlags flags);

		public event EventHandler DisplayingViewChanged;

		/// <summary>
		/// The initial view is pushed unanimated while currentlyOnscreen is still false, so it gets
		/// no lifecycle calls until OnAppearing runs.
		/// </summary>
		public NavigationController(Control initialView)
		{
			Dock = DockStyle.Fill;
			Push(initialView, false);
		}

		/// <summary>
		/// Only one of the two controls is given here; ShowDisplayingView fills the other slot with
		/// the incoming view afterwards. slideRight false moves content leftwards, as for a push;
		/// true moves it rightwards, as for a pop.
		/// </summary>
		private void StartAnimation(Control leftControl, Control rightControl, int duration, bool slideRight, Action completionHandler)
		{
			this.animationLeftControl = leftControl;
			this.animationRightControl = rightControl;
			this.animationDuration = duration;
			this.animatingSlideRight = slideRight;
			this.animationCompletionHandler = completionHandler;
			if (this.animationTimer == null)
			{
				this.animationTimer = new IndependentTimer(TimeSpan.FromMilliseconds(15));
				this.animationTimer.Tick += this.OnAnimationTimerTick;
			}
			this.animationStartTime = Environment.TickCount;
			this.animationTimer.Start();
		}

		/// <summary>
		/// Each tick re-runs layout, so OnLayout recomputes positions from the elapsed time. On the
		/// tick where the elapsed time reaches the duration, t is clamped to 1 and the animation
		/// then stops.
		/// </summary>
		private void OnAnimationTimerTick(object sender, EventArgs e)
		{
			this.PerformLayout();
			if (Environment.TickCount >= this.animationStartTime + this.animationDuration)
				this.StopAnimation();
		}

		/// <summary>
		/// The IsEnabled guard makes this a no-op when no slide is running. The handler is cleared
		/// before it is invoked, so it runs at most once, and the slots are cleared so later
		/// layouts fill the client area.
		/// </summary>
		private void StopAnimation()
		{
			if (this.animationTimer != null && this.animationTimer.IsEnabled)
			{
				this.animationTimer.Stop();
				var completionHandler = this.animationCompletionHandler;
				this.animationCompletionHandler = null;
				this.animationLeftControl = null;
				this.animationRightControl = null;
				if (completionHandler != null)
					completionHandler();
			}
		}

		public IEnumerable<Control> AllViews
		{
			get { return views; }
		}

		public Control FirstView
		{
			// Stack.CopyTo writes the elements top first, so the last element is the bottom of the
			// stack.
			get { var controls = new Control[views.Count];
				views.CopyTo(controls, 0);
				return controls[controls.Length - 1]; }
		}

		/// <summary>
		/// The displayed view is notified before the flag is set; a nested NavigationController
		/// passes the call on to its own top view.
		/// </summary>
		public virtual void OnAppearing()
		{
			if (DisplayingView != null)
				FireAppearing2(DisplayingView);
			this.currentlyOnscreen = true;
		}

		public virtual void OnAppeared()
		{
			if (DisplayingView != null)
				FireAppeared(DisplayingView);
		}

		public virtual void OnDisappearing()
		{
			if (DisplayingView != null)
				FireDisappearing2(DisplayingView);
		}

		public virtual void OnDisappeared()
		{
			if (DisplayingView != null)
				FireDisappeared(DisplayingView);
			// The flag is cleared only after Disappeared has reached the displayed view.
			this.currentlyOnscreen = false;
		}

		protected virtual void OnDisplayingViewChanged(EventArgs e)
		{
			var handler = this.DisplayingViewChanged;
			if (handler != null)
				handler(this, e);
		}

		public Control DisplayingView
		{
			get { return views.Count == 0 ? null : views.Peek(); }
		}

		/// <summary>
		/// Copies the title only from the displayed view, so a text change on the top view updates
		/// this controller's Text.
		/// </summary>
		private void OnDisplayingViewTextChanged(object sender, EventArgs e)
		{
			if (object.ReferenceEquals(DisplayingView, sender))
				Text = DisplayingView.Text;
		}

		public void PopToRoot(bool animate)
		{
			PopTo(FirstView, animate);
		}

		public void PopTo(Control view)
		{
			PopTo(view, true);
		}

		/// <summary>
		/// The current top is hidden, with animation if requested, and popped; views below it are
		/// popped without any Hide calls until view is on top. If view is not in the stack, every
		/// view is popped, nothing is shown and Text is cleared.
		/// </summary>
		public void PopTo(Control view, bool animate)
		{
			// Stop any animating
			StopAnimation();

			// When view is already on top nothing changes and no DisplayingViewChanged is raised,
			// though any running slide has already been finished.
			if (object.ReferenceEquals(DisplayingView, view))
				return;

			if (DisplayingView != null)
			{
				HideDisplayingView(false, animate);
				views.Pop();
			}
			while (views.Count != 0)
			{
				if (object.ReferenceEquals(views.Peek(), view))
					break;
				views.Pop();
			}
			ShowDisplayingView(false, animate);
		}

		public Control Pop()
		{
			return Pop(true);
		}

		/// <summary>
		/// Returns the popped view, or null if the stack was empty; popping the last view leaves
		/// the controller empty.
		/// </summary>
		public Control Pop(bool animate)
		{
			// Stop any animating
			StopAnimation();

			Control result = null;
			if (DisplayingView != null)
			{
				HideDisplayingView(false, animate);
				result = views.Pop();
			}
			ShowDisplayingView(false, animate);
			return result;
		}

		/// <summary>
		/// Appearing fires before the view joins Controls, and Appeared and focus follow after.
		/// When animating on screen, the new view takes the slot that HideDisplayingView left
		/// empty: the right slot on a push, the left on a pop.
		/// </summary>
		private void ShowDisplayingView(bool forwards, bool animate)
		{
			var newView = DisplayingView;
			if (newView != null)
			{
				if (!object.ReferenceEquals(newView, FirstView))
					AddBackButtonToToolbar(newView);
				if (currentlyOnscreen)
					FireAppearing2(newView);
				Controls.Add(newView);
				if (currentlyOnscreen)
				{
					FireAppeared(newView);
					newView.Focus();
					if (animate)
					{
						if (forwards)
							animationRightControl = newView;
						else
							animationLeftControl = newView;
					}
				}
				Text = newView.Text;
				newView.TextChanged += OnDisplayingViewTextChanged;
			}
			else
                Text = string.Empty;

			this.OnDisplayingViewChanged(EventArgs.Empty);
		}

		/// <summary>
		/// This must run before the stack changes because it reads DisplayingView. With animation,
		/// the removal, back-button removal and Disappeared wait for FinishHiding in the completion
		/// handler; without it they happen immediately.
		/// </summary>
		private void HideDisplayingView(bool forwards, bool animate)
		{
			var oldView = DisplayingView;
			if (oldView != null)
			{
				if (currentlyOnscreen)
					FireDisappearing2(oldView);
				if (animate)
				{
					// On a push the old view sits in the left slot and slides out leftwards; on a
					// pop it sits in the right slot and slides out rightwards.
					if (forwards)
						StartAnimation(oldView, null, ANIMATIONDURATION, false, () =>
							{
								FinishHiding(oldView);
							});
					else
						StartAnimation(null, oldView, ANIMATIONDURATION, true, () =>
							{
								FinishHiding(oldView);
							});
				}
				else
				{
					RemoveBackButtonFromToolBar(oldView);
					Controls.Remove(oldView);
					if (currentlyOnscreen)
						FireDisappeared(oldView);
				}
				oldView.TextChanged -= OnDisplayingViewTextChanged;
			}
		}
		private void FinishHiding(Control oldView)
		{
			RemoveBackButtonFromToolBar(oldView);
			Controls.Remove(oldView);
			if (currentlyOnscreen)
				FireDisappeared(oldView);
		}

		private void RemoveBackButtonFromToolBar(Control parent)
		{
			var toolstrip = FindToolBar(parent);
			if (toolstrip != null)
				if (backButton != null)
					if (toolstrip.Items.Contains(backButton))
						toolstrip.Items.Remove(backButton);
		}

		/// <summary>
		/// One back button, created on first use, is shared by all views. It is inserted at index 0
		/// of the first ToolStrip among the view's direct children, and a view without such a
		/// toolbar gets no button.
		/// </summary>
		private void AddBackButtonToToolbar(Control parent)
		{
			var toolstrip = FindToolBar(parent);
			if (toolstrip != null)
			{
				if (this.backButton == null)
				{
					backButton = new ToolStripButton("Back") { Image = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.back.png")) };
					backButton.Click += OnBackButtonActivate;
				}
				toolstrip.Items.Insert(0, backButton);
			}
		}

		/// <summary>
		/// The Count &gt; 1 check keeps the root view from being popped by this button.
		/// </summary>
		private void OnBackButtonActivate(object sender, EventArgs e)
		{
			if (views.Count > 1)
				Pop();
		}

		private ToolStrip FindToolBar(Control parent)
		{
			foreach (var v in parent.Controls)
			{
				var t = v as ToolStrip;
				if (t != null)
					return t;
			}
			return null;
		}

		public void Push(Control view)
		{
			Push(view, true);
		}

		public void Push(Control view, bool animate)
		{
			StopAnimation();
			// A view may be on the stack only once, since PopTo and the text handler match views
			// by reference.
			if (views.Contains(view))
				throw new InvalidOperationException();

			HideDisplayingView(true, animate);
			views.Push(view);
			ShowDisplayingView(true, animate);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);

			var leftRect = this.ClientRectangle;
			var rightRect = this.ClientRectangle;
			if (this.animationTimer != null && this.animationTimer.IsEnabled)
			{
				// Example: width 400, 50 ms into a 200 ms slide gives t = 0.25 and offs = 100. On
				// a push, left (old) is at X = -100 and right (new) at 300; on a pop, left (new)
				// is at -300 and right (old) at 100.
				var t = (float)(Environment.TickCount - this.animationStartTime) / (float)this.animationDuration;
				t = Math.Min(Math.Max(t, 0f), 1f);
				var offs = (int)(this.ClientRectangle.Width * t);
				if (this.animatingSlideRight)
				{
					leftRect.X = -(this.ClientRectangle.Width - offs);
					rightRect.X += offs;
				}
				else
				{
					leftRect.X = -offs;
					rightRect.X = this.ClientRectangle.Width - offs;
				}
			}

			foreach (Control ctl in Controls)
			{
				if (this.animationTimer != null && this.animationTimer.IsEnabled && object.ReferenceEquals(ctl, this.animationLeftControl))
					ctl.Bounds = leftRect;
				else if (this.animationTimer != null && this.animationTimer.IsEnabled && object.ReferenceEquals(ctl, this.animationRightControl))
					ctl.Bounds = rightRect;
				else
					ctl.Bounds = this.ClientRectangle;
			}
		}

		/// <summary>
		/// Dispatches by type, and a view implementing none of these types gets no call.
		/// </summary>
		public static void FireAppearing2(Control view)
		{
			var webView = view as SimpleWebViewController;
			var navController = view as NavigationController;
			var appearanceAware = view as IAppearanceAwareControl;
			if (webView != null)
				webView.OnAppearing();
			else if (navController != null)
				navController.OnAppearing();
			else if (appearanceAware != null)
				appearanceAware.OnAppearing();
		}

		public static void FireAppeared(Control view)
		{
			var webView = view as SimpleWebViewController;
			var navController = view as NavigationController;
			var appearanceAware = view as IAppearanceAwareControl;
			if (webView != null)
				webView.OnAppeared();
			else if (navController != null)
				navController.OnAppeared();
			else if (appearanceAware != null)
				appearanceAware.OnAppeared();
			// After Appeared, a hosting FloatingWindowHost is asked to recompute its size, because
			// GetDesiredFloatingSize depends on the displayed view.
			var fwh = view.FindForm() as FloatingWindowHost;
			if (fwh != null)
				fwh.NotifyChildDesiredSizeChanged();
		}

		public static void FireDisappearing2(Control view)
		{
			var webView = view as SimpleWebViewController;
			var navController = view as NavigationController;
			var appearanceAware = view as IAppearanceAwareControl;
			if (webView != null)
				webView.OnDisappearing();
			else if (navController != null)
				navController.OnDisappearing();
			else if (appearanceAware != null)
				appearanceAware.OnDisappearing();
		}

		public static void FireDisappeared(Control view)
		{
			var webView = view as SimpleWebViewController;
			var navController = view as NavigationController;
			var appearanceAware = view as IAppearanceAwareControl;
			if (webView != null)
				webView.OnDisappeared();
			else if (navController != null)
				navController.OnDisappeared();
			else if (appearanceAware != null)
				appearanceAware.OnDisappeared();
		}

		/// <summary>
		/// The search starts at control itself, so a NavigationController argument returns itself;
		/// otherwise it returns the nearest ancestor controller, or null.
		/// </summary>
		public static NavigationController FindNavigationController(Control control)
		{
			var view = control;
			while (view != null)
			{
				var controller = view as NavigationController;
				if (controller != null)
					return controller;
				view = view.Parent;
			}
			return null;
		}

		/// <summary>
		/// Size.Empty is returned when there is no displayed view or that view does not implement
		/// IDesiredPCWindowSize.
		/// </summary>
		public Size GetDesiredFloatingSize(WindowShowMethod showMethod)
		{
			var view = this.DisplayingView as IDesiredPCWindowSize;
			if (view != null)
				return view.GetDesiredFloatingSize(showMethod);
			return Size.Empty;
		}
	}
}
