using System;
using System.Collections.Generic;
using Android.Views;
using Android.Views.Animations;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A stack of views where only the top one is shown; the Android form of the desktop
	/// Primitives.NavigationController. Pushing slides the new view in from the right, popping
	/// slides the uncovered view in from the left. Views get lifecycle events only while this
	/// controller is itself on screen.
	/// </summary>
	internal class NavigationController : ViewGroup
	{
		private Stack<View> views = new Stack<View>();
		private bool currentlyOnscreen;
		private bool inPopover;

		public NavigationController(View initialView) : base(initialView.Context)
		{
			Push(initialView, false);
		}

		/// <summary>
		/// Length of the push and pop slides, and of the popover animations, in milliseconds.
		/// </summary>
		public static long AnimationDuration
		{
			get { return 200; }
		}

		/// <summary>
		/// Set when the controller is the content of a modal dialog.
		/// </summary>
		public bool InModal { get; set; }

		/// <summary>
		/// The stack, top view first, so the last one is the root view.
		/// </summary>
		public IEnumerable<View> AllViews
		{
			get { return views; }
		}

		public View DisplayingView
		{
			get { return views.Count == 0 ? null : views.Peek(); }
		}

		/// <summary>
		/// The root view. This throws if the stack is empty.
		/// </summary>
		public View FirstView
		{
			get
			{
				var all = views.ToArray();
				return all[all.Length - 1];
			}
		}

		public virtual void OnAppearing()
		{
			if (DisplayingView != null)
				FireAppearing2(DisplayingView);
			// Set after the current view is notified, so from now on pushed and popped views get
			// their own lifecycle events.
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
			this.currentlyOnscreen = false;
		}

		public void Push(View view)
		{
			Push(view, true);
		}

		public void Push(View view, bool animate)
		{
			// A view may appear in the stack only once.
			if (views.Contains(view))
				throw new InvalidOperationException();

			HideDisplayingView();
			views.Push(view);
			ShowDisplayingView(true, animate);
		}

		public View Pop()
		{
			return Pop(true);
		}

		/// <summary>
		/// Returns null on an empty stack. The root can be popped too, which leaves nothing shown;
		/// only the back key refuses to do that.
		/// </summary>
		public View Pop(bool animate)
		{
			View result = null;
			if (DisplayingView != null)
			{
				HideDisplayingView();
				result = views.Pop();
			}
			ShowDisplayingView(false, animate);
			return result;
		}

		public void PopTo(View view)
		{
			PopTo(view, true);
		}

		/// <summary>
		/// If the view is not in the stack, every view is popped and nothing is shown.
		/// </summary>
		public void PopTo(View view, bool animate)
		{
			if (object.ReferenceEquals(DisplayingView, view))
				return;

			if (DisplayingView != null)
			{
				HideDisplayingView();
				views.Pop();
			}
			while (views.Count != 0 && !object.ReferenceEquals(views.Peek(), view))
				views.Pop();
			ShowDisplayingView(false, animate);
		}

		/// <summary>
		/// The back key was pressed in the top view: it is consumed when releasing it will pop.
		/// </summary>
		public bool NotifyChildBackDown()
		{
			return views.Count > 1;
		}

		/// <summary>
		/// The back key was released in the top view: pops it unless it is the root or a popover
		/// of another controller is open over it, which Back closes first. Returns whether a view
		/// was popped.
		/// </summary>
		public bool NotifyChildBackUp()
		{
			if (views.Count <= 1 || (UserInterfaceHelpers.CurrentFloatingViewHost != null && UserInterfaceHelpers.CurrentFloatingViewHost.HostedView != this))
				return false;
			Pop();
			return true;
		}

		private void ShowDisplayingView(bool forwards, bool animate)
		{
			var newView = DisplayingView;
			if (newView == null)
				return;

			if (inPopover)
				SetInPopover(newView, true);
			if (currentlyOnscreen)
				FireAppearing2(newView);
			AddView(newView);
			if (currentlyOnscreen)
			{
				FireAppeared(newView);
				newView.RequestFocus();
				if (animate)
				{
					// Going forwards the new view comes in from the right, going back from the left.
					var slide = new TranslateAnimation(Dimension.RelativeToSelf, forwards ? 1.0f : -1.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f);
					slide.Duration = AnimationDuration;
					slide.Interpolator = new DecelerateInterpolator();
					newView.StartAnimation(slide);
				}
			}
			RequestLayout();
		}

		private void HideDisplayingView()
		{
			var oldView = DisplayingView;
			if (oldView == null)
				return;

			if (currentlyOnscreen)
				FireDisappearing2(oldView);
			RemoveView(oldView);
			if (currentlyOnscreen)
				FireDisappeared(oldView);
		}

		/// <summary>
		/// The top view fills the offered space; where the space is not fixed (a popover or a
		/// dialog), the controller takes the size the top view wants.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var view = DisplayingView;
			if (view == null)
			{
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
				return;
			}
			MeasureChild(view, widthMeasureSpec, heightMeasureSpec);
			SetMeasuredDimension(ResolveSize(view.MeasuredWidth, widthMeasureSpec), ResolveSize(view.MeasuredHeight, heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			var view = DisplayingView;
			if (view != null)
				view.Layout(0, 0, r - l, b - t);
		}

		/// <summary>
		/// A DisplayViewGroup, NavigationController or INavigationView gets exactly one call.
		/// </summary>
		public static void FireAppearing2(View view)
		{
			if (view is DisplayViewGroup displayViewGroup)
				displayViewGroup.OnAppearing();
			else if (view is NavigationController navController)
				navController.OnAppearing();
			else if (view is INavigationView navigationView)
				navigationView.OnAppearing();
		}

		public static void FireAppeared(View view)
		{
			if (view is DisplayViewGroup displayViewGroup)
				displayViewGroup.OnAppeared();
			else if (view is NavigationController navController)
				navController.OnAppeared();
			else if (view is INavigationView navigationView)
				navigationView.OnAppeared();
		}

		public static void FireDisappearing2(View view)
		{
			if (view is DisplayViewGroup displayViewGroup)
				displayViewGroup.OnDisappearing();
			else if (view is NavigationController navController)
				navController.OnDisappearing();
			else if (view is INavigationView navigationView)
				navigationView.OnDisappearing();
		}

		public static void FireDisappeared(View view)
		{
			if (view is DisplayViewGroup displayViewGroup)
				displayViewGroup.OnDisappeared();
			else if (view is NavigationController navController)
				navController.OnDisappeared();
			else if (view is INavigationView navigationView)
				navigationView.OnDisappeared();
		}

		/// <summary>
		/// Tells a view that it is shown in a popover, so a DisplayViewGroup narrows itself to its
		/// MaximumFloatingWidth. For a NavigationController this holds for every view in its stack,
		/// including views pushed later.
		/// </summary>
		public static void SetInPopover(View view, bool inPopover)
		{
			if (view is DisplayViewGroup displayViewGroup)
				displayViewGroup.InPopover = inPopover;
			else if (view is NavigationController navController)
			{
				navController.inPopover = inPopover;
				foreach (var child in navController.views)
					SetInPopover(child, inPopover);
			}
		}
	}
}
