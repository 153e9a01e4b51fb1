/*
 * Base for views that receive Appearing, Appeared, Disappearing and Disappeared calls, with empty
 * defaults for subclasses to override. Its helpers find the nearest NavigationController among the
 * control and its parents, then push, pop or look up views through it. Each navigation helper does
 * nothing, or returns null, when no controller is found.
 */
using System;
using System.Windows.Forms;
using Garvelix.PelroZo.UI.Primitives;

namespace Garvelix.PelroZo.UI
{
	internal class AppearanceAwareControl : Control, IAppearanceAwareControl
	{
		private Primitives.NavigationController navigationController;

		/// <summary>
		/// Does nothing when the control is not on a form.
		/// </summary>
		protected void Close()
		{
			var form = this.FindForm();
			if (form != null)
				form.Close();
		}

		public virtual void OnAppeared()
		{
			// Nothing by default
		}

		public virtual void OnAppearing()
		{
			// Nothing by default
		}

		public virtual void OnDisappeared()
		{
			// Nothing by default
		}

		public virtual void OnDisappearing()
		{
			// Nothing by default
		}

		/// <summary>
		/// A found controller is cached, but a null result is not, so a call made before the
		/// control is parented is tried again later.
		/// </summary>
		protected Primitives.NavigationController FindNavigationController()
		{
			if (this.navigationController != null)
				return this.navigationController;
			this.navigationController = Primitives.NavigationController.FindNavigationController(this);
			return this.navigationController;
		}

		protected Control DisplayingViewInNavigationController
		{
			get
			{
				var navController = this.FindNavigationController();
				if (navController != null)
					return navController.DisplayingView;
				return null;
			}
		}

		/// <summary>
		/// Matches the exact runtime type, not subclasses, and returns the topmost match because
		/// the stack enumerates from the top down.
		/// </summary>
		protected Control FindViewInNavigationController(Type type)
		{
			var controller = FindNavigationController();
			if (controller != null)
				foreach (var view in controller.AllViews)
					if (view.GetType() == type)
						return view;
			return null;
		}

		public void PushScreen(Control screen)
		{
			this.PushScreen(screen, true);
		}

		public void PushScreen(Control screen, bool animated)
		{
			var navController = FindNavigationController();
			if (navController != null)
				navController.Push(screen, animated);
		}

		public void PopScreen()
		{
			var navController = FindNavigationController();
			if (navController != null)
				navController.Pop();
		}

		public void PopToScreen(Control screen)
		{
			this.PopToScreen(screen, true);
		}

		public void PopToScreen(Control screen, bool animated)
		{
			var navController = FindNavigationController();
			if (navController != null)
				navController.PopTo(screen, animated);
		}
	}
}
