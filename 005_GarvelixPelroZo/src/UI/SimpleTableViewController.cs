/*
 * Shows a vertically scrolling list of table rows under the toolbar of a DisplayViewGroup, with an
 * optional header, footer, empty-state text and a spinning busy indicator. Each time the screen
 * appears, Populate asks the subclass's PopulateCore for a TableViewItemSource and adds one view
 * per source position into an inner layout, then detaches the previous source's appearing items.
 * The source is kept in a field so that disappearance, focus handling and later repopulation can
 * reach its categories and items. OnMeasure and LayoutDefaults follow the same rule: the toolbar
 * takes its measured height at the top, and the scroll view, spinner and empty text share what is
 * left.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A controller that presents a scrolling table of items.
	/// </summary>
	internal abstract class SimpleTableViewController : DisplayViewGroup
	{
		/// <summary>
		/// The source from the most recent Populate call; null until the first one.
		/// </summary>
		private TableViewItemSource source;
		private bool busy;
		
		private ScrollView scrollView;
		/// <summary>
		/// Spinner image, created on the first switch to busy and kept afterwards.
		/// </summary>
		private ImageView imageOrb;
		private LinearLayout mainLayout;
		/// <summary>
		/// Holds the row views produced by the current source; Populate empties and refills it.
		/// </summary>
		private LinearLayout itemsLayout;
		private View headerView, footerView;
		/// <summary>
		/// Created on the first assignment of EmptyText and added directly to this controller
		/// rather than to the scroll view, so it is laid out over the list area.
		/// </summary>
		private TextView emptyTextView;

		protected abstract TableViewItemSource PopulateCore();

		protected void CommitEdits()
		{
		}

		public static int IdealImageHeight
		{
			get
			{
				return (int)ScaledRendering.MM(5f);
			}
		}

		protected void PushViewController(DisplayViewGroup controller)
		{
			// Pushing works only when this controller's direct parent is a NavigationController;
			// under any other parent the call does nothing.
			NavigationController nav = Parent as NavigationController;
			if (nav != null)
				nav.Push(controller);
		}

		public static void SetStandardBackgroundColor(View view)
		{
			// Same colour as the constructor's background and CreateStandardBackground, so screens
			// built from these helpers match.
			view.SetBackgroundColor(ColorUtility.FromArgb(235, 235, 242).ToAndroidColor());
		}

		/// <summary>
		/// The standard background of table screens as a drawable, in the same colour as
		/// SetStandardBackgroundColor.
		/// </summary>
		public static Android.Graphics.Drawables.Drawable CreateStandardBackground()
		{
			return new Android.Graphics.Drawables.ColorDrawable(ColorUtility.FromArgb(235, 235, 242).ToAndroidColor());
		}

		/// <summary>
		/// Takes its context from UserInterfaceHelpers.CurrentActivity.
		/// </summary>
		protected SimpleTableViewController()
			: this(UserInterfaceHelpers.CurrentActivity)
		{
		}

		protected SimpleTableViewController(Context context)
			: base(context)
		{
			LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			SetBackgroundColor(ColorUtility.FromArgb(235, 235, 242).ToAndroidColor());

			scrollView = new ScrollView(context) { FillViewport = true };
			scrollView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			// The scroll view becomes the content; the main layout added below is its one direct
			// child, as a ScrollView allows only one.
			Content = ScrollView;
			
			mainLayout = new LinearLayout(context) { Orientation = Android.Widget.Orientation.Vertical };
			mainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			itemsLayout = new LinearLayout(context) { Orientation = Android.Widget.Orientation.Vertical };
			itemsLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			itemsLayout.SetPadding(0, 0, 0, 0);
			// The zero-height filler sits at index 0 of the main layout, which is why HeaderView
			// inserts at index 1, ahead of the item rows.
			mainLayout.AddView(new DummyFillSpaceView(Context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) });
			mainLayout.AddView(itemsLayout);
			scrollView.AddView(mainLayout);
		}

		public string EmptyText
		{
			get
			{
				// Reads as an empty string until a value has been set.
				return emptyTextView == null ? string.Empty : emptyTextView.Text;
			}
			set
			{
				if (emptyTextView == null)
				{
					emptyTextView = new TextView(Context);
					emptyTextView.Gravity = GravityFlags.Center;
					emptyTextView.SetPadding((int)ScaledRendering.MM(5), (int)ScaledRendering.MM(10), (int)ScaledRendering.MM(5), (int)ScaledRendering.MM(10));
					emptyTextView.SetTextColor(Android.Graphics.Color.Argb(255, 128, 128, 128));
					emptyTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
					AddView(emptyTextView);
				}
				// Assigns only on change, so setting the same text again leaves the label
				// untouched.
				if (value != emptyTextView.Text)
					emptyTextView.Text = value;
			}
		}

		protected TableViewItemSource Source
		{
			get
			{
				return source;
			}
		}

		protected View ScrollView
		{
			get
			{
				return scrollView;
			}
		}

		/// <summary>
		/// Subclasses may override; the base always answers true.
		/// </summary>
		public virtual bool AutoFocusFirstItem
		{
			get
			{
				return true;
			}
		}

		public bool Busy
		{
			get
			{
				return busy;
			}

			set
			{
				// Setting the current value again does nothing, so a running animation is not
				// restarted.
				if (value != busy)
				{
					busy = value;

					if (busy && imageOrb == null)
					{
						imageOrb = new ImageView(Context);
						imageOrb.SetImageResource(Garvelix.PelroZo.Resource.Drawable.spinning_orb_48);
						AddView(imageOrb);
					}

					scrollView.Visibility = busy ? ViewStates.Invisible : ViewStates.Visible;
					// imageOrb is non-null here: busy can only change to false after a change to
					// true, and that change created the orb.
					imageOrb.Visibility = busy ? ViewStates.Visible : ViewStates.Invisible;

					if (busy)
					{
                        // One full turn per second around the orb's centre, repeated without end
                        // at constant speed; the pivot is half of UIElementSize.SpinningOrbSize,
                        // the same size LayoutDefaults gives the orb.
                        RotateAnimation anim = new RotateAnimation(
							0,										// from deg
							360,									// to
							UIElementSize.SpinningOrbSize / 2,  // centre x
							UIElementSize.SpinningOrbSize / 2);	// centre y
						anim.RepeatMode = RepeatMode.Restart;
						anim.RepeatCount = Animation.Infinite;
						anim.Duration = 1000; // millis
						anim.Interpolator = new LinearInterpolator();

						imageOrb.StartAnimation(anim);
					}
					else
					{
						// Stops the rotation when busy ends; the orb stays as a hidden child.
						imageOrb.ClearAnimation();
					}
				}
			}
		}

		/// <summary>
		/// Width is the offered width, capped at MaximumFloatingWidth inside a popover. Height is
		/// the toolbar's height (unless Gone) plus the scroll view's height, raised to at least
		/// MM(15), then capped by the space under the toolbar, then raised to fit the empty text.
		/// Example: 1000 offered, toolbar 100, scroll content 2000 gives min(2000, 900) = 900, so
		/// 1000 in total; because the cap comes after the floor, the cap wins when the space is
		/// smaller than MM(15).
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);
			
			if (InPopover)
				width = Math.Min(width, MaximumFloatingWidth);

			if (emptyTextView != null)
				emptyTextView.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), heightMeasureSpec);

			if (imageOrb != null)
				imageOrb.Measure(widthMeasureSpec, heightMeasureSpec);

			var usedHeight = ToolBar.Visibility == ViewStates.Gone ? 0 : ToolBar.MeasuredHeight;

			height -= usedHeight;
			var desiredHeight = scrollView.MeasuredHeight;

			// guarantee a minimum height
			desiredHeight = Math.Max(desiredHeight, (int)ScaledRendering.MM(15));

			// honour the max height constraint, if there is one
			desiredHeight = Math.Min(desiredHeight, height);

			if (emptyTextView != null)
				desiredHeight = Math.Max(desiredHeight, emptyTextView.MeasuredHeight);

			usedHeight += desiredHeight;
			SetMeasuredDimension(width, usedHeight);
		}
		
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// Bounds are relative to this view, starting at 0,0.
			var bounds = new System.Drawing.Rectangle(0, 0, r - l, b - t);

			LayoutDefaults(bounds);
		}

		/// <summary>
		/// Places the toolbar at the top at its measured height and gives the rest to the scroll
		/// view; the spinner and the empty text are centred within that rest, overlapping the list.
		/// The remaining height is clamped at 0 when the toolbar is taller than the bounds.
		/// </summary>
		protected void LayoutDefaults(Rectangle bounds)
		{
			if (ToolBar.Visibility != ViewStates.Gone)
			{
				ToolBar.Layout(new Rectangle(bounds.X, bounds.Y, bounds.Width, ToolBar.MeasuredHeight));
				bounds.Y += ToolBar.MeasuredHeight;
				bounds.Height = Math.Max(bounds.Height - ToolBar.MeasuredHeight, 0);
			}
			scrollView.Layout(bounds);

			if (imageOrb != null)
				imageOrb.Layout(
					new System.Drawing.Rectangle(
						bounds.X + bounds.Width / 2 - UIElementSize.SpinningOrbSize / 2,
						bounds.Y + bounds.Height / 2 - UIElementSize.SpinningOrbSize / 2,
						UIElementSize.SpinningOrbSize,
						UIElementSize.SpinningOrbSize));

			if (emptyTextView != null)
			{
				var hintBounds = new Rectangle(
					bounds.X + bounds.Width / 2 - emptyTextView.MeasuredWidth / 2,
					bounds.Y + bounds.Height / 2 - emptyTextView.MeasuredHeight / 2,
					emptyTextView.MeasuredWidth,
					emptyTextView.MeasuredHeight);
				emptyTextView.Layout(hintBounds);
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// Rebuilds all rows on every appearance, so the subclass's PopulateCore runs each
			// time.
			Populate();
		}

		public override void OnDisappeared()
		{
			base.OnDisappeared();
			// Detaches the rows of the current source and stops any spinner; the source itself is
			// kept for the next Populate.
			var sourceCache = Source;
			if (sourceCache != null)
				FireDidDisappear(sourceCache);
			Busy = false;
		}

		/// <summary>
		/// Detaches only items that are currently appearing; items never shown are skipped.
		/// </summary>
		private void FireDidDisappear(TableViewItemSource source)
		{
            foreach (var cat in source.Categories)
            {
                foreach (var item in cat.Items)
                {
                    if (item.Appearing)
                        item.Detach();
                }
            }
        }
		
		public View FooterView
		{
			get
			{
				return footerView;
			}
			set
			{
				// Removes the old footer from the main layout before appending the new one after
				// the item rows; assigning null only removes it.
				if (value != footerView)
				{
					if (footerView != null)
						mainLayout.RemoveView(footerView);
					footerView = value;
					if (footerView != null)
						mainLayout.AddView(footerView);
				}
			}
		}
		
		public View HeaderView
		{
			get
			{
				return headerView;
			}
			set
			{
				// Index 1 places the header after the zero-height filler and before the item rows.
				if (value != headerView)
				{
					if (headerView != null)
						mainLayout.RemoveView(headerView);
					headerView = value;
					if (headerView != null)
						mainLayout.AddView(headerView, 1);
				}
			}
		}

		/// <summary>
		/// Order matters: the old rows are removed, the new source is built and stored, the old
		/// items are detached, and only then are the new rows created. Each source position becomes
		/// one child view, header and footer slots included, so categories of 3 and 1 items add 5 +
		/// 3 = 8 views.
		/// </summary>
		public void Populate()
		{
			for (int i = itemsLayout.ChildCount - 1; i >= 0; i--)
				itemsLayout.RemoveViewAt(i);

			var oldSource = source;
			var newSource = source = PopulateCore();
			if (oldSource != null)
				FireDidDisappear(oldSource);

			int count = newSource.Count;
			for (int i = 0; i < count; i++)
			{
				View cell = newSource.GetView(i, null, this);
				itemsLayout.AddView(cell);
			}

			// Emptiness is judged from the first category only: the text shows when there are no
			// categories or the first one has no items.
			if (emptyTextView != null)
				emptyTextView.Visibility = (newSource.Categories.Count == 0 || newSource.Categories[0].Items.Count == 0) ? ViewStates.Visible : ViewStates.Invisible;
		}

		public SizeF Measure()
		{
			return SizeF.Empty;
		}

		/// <summary>
		/// Measures to the full offered width with zero height.
		/// </summary>
		private class DummyFillSpaceView : View
		{
			public DummyFillSpaceView(Context context) :
				base(context)
			{
			}
			
			protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
			{
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
				int width = MeasureSpec.GetSize(widthMeasureSpec);
				SetMeasuredDimension(width, 0);
			}
		}

        protected internal virtual void OnDeleteClicked(TableViewItem item)
        {
            // stub impl
        }

        /// <summary>
        /// Looks only at the first item of the first category. A text field item gets focus, all of
        /// its text selected and a forced soft keyboard; a text view item gets the same with an
        /// implicit keyboard request. Returns the focused item, or null when the source is missing
        /// or empty or the first item is neither kind.
        /// </summary>
        protected TableViewItem FocusFirstItem()
        {
			var src = Source;
            if (src != null && src.Categories.Count > 0 && src.Categories[0].Items.Count > 0)
            {
                var textField = src.Categories[0].Items[0] as TableViewTextFieldItem;
                if (textField != null)
                {
                    textField.Control.RequestFocus();
					textField.Control.SelectAll();
					((InputMethodManager)Context.GetSystemService(Context.InputMethodService)).ShowSoftInput(textField.Control, ShowFlags.Forced);
                    return textField;
                }
                var textView = src.Categories[0].Items[0] as TableViewTextViewItem;
                if (textView != null)
                {
                    textView.Control.RequestFocus();
					textView.Control.SelectAll();
					((InputMethodManager)Context.GetSystemService(Context.InputMethodService)).ShowSoftInput(textView.Control, ShowFlags.Implicit);
					return textView;
                }
            }
            return null;
        }
    }
}
