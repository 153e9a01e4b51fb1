// Part of the stand-in for the Android platform (Mono.Android): Android.Widget.LinearLayout and RadioGroup,
// which stack their children in a row or a column.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public class LinearLayout : ViewGroup
	{
		/// <summary>
		/// No weight or gravity is held here, so every child takes only its measured size, unlike
		/// Android's LinearLayout.LayoutParams.
		/// </summary>
		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}

		Orientation orientation;

		public LinearLayout(Context context) : base(context)
		{
		}

		public Orientation Orientation
		{
			get { return orientation; }
			set { orientation = value; RequestLayout(); }
		}

		internal GravityFlags HorizontalGravity { get; set; }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			bool vertical = orientation == Orientation.Vertical;
			int used = 0, across = 0;
			int padMain = vertical ? PaddingTop + PaddingBottom : PaddingLeft + PaddingRight;
			int padAcross = vertical ? PaddingLeft + PaddingRight : PaddingTop + PaddingBottom;
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				// Each child gets the room the ones before it left.
				int mainSpec = vertical ? heightMeasureSpec : widthMeasureSpec;
				int left = Math.Max(0, MeasureSpec.GetSize(mainSpec) - used);
				int restSpec = MeasureSpec.GetMode(mainSpec) == MeasureSpecMode.Unspecified ? mainSpec : MeasureSpec.MakeMeasureSpec(left, MeasureSpec.GetMode(mainSpec));
				if (vertical)
					MeasureChild(child, widthMeasureSpec, restSpec);
				else
					MeasureChild(child, restSpec, heightMeasureSpec);
				used += vertical ? child.MeasuredHeight : child.MeasuredWidth;
				across = Math.Max(across, vertical ? child.MeasuredWidth : child.MeasuredHeight);
			}
			if (vertical)
				SetMeasuredDimension(ResolveSize(across + padAcross, widthMeasureSpec), ResolveSize(used + padMain, heightMeasureSpec));
			else
				SetMeasuredDimension(ResolveSize(used + padMain, widthMeasureSpec), ResolveSize(across + padAcross, heightMeasureSpec));
			// Children that match the parent across are measured again to the width (or height) it took.
			int size = vertical ? MeasuredWidth - padAcross : MeasuredHeight - padAcross;
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone || child.LayoutParameters == null)
					continue;
				int exact = MeasureSpec.MakeMeasureSpec(Math.Max(0, size), MeasureSpecMode.Exactly);
				if (vertical && child.LayoutParameters.Width == ViewGroup.LayoutParams.MatchParent)
					child.Measure(exact, MeasureSpec.MakeMeasureSpec(child.MeasuredHeight, MeasureSpecMode.Exactly));
				else if (!vertical && child.LayoutParameters.Height == ViewGroup.LayoutParams.MatchParent)
					child.Measure(MeasureSpec.MakeMeasureSpec(child.MeasuredWidth, MeasureSpecMode.Exactly), exact);
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			bool vertical = orientation == Orientation.Vertical;
			int x = PaddingLeft, y = PaddingTop;
			int innerWidth = r - l - PaddingLeft - PaddingRight;
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				int w = child.MeasuredWidth, h = child.MeasuredHeight;
				if (vertical)
				{
					int cx = x;
					// Only the centre gravity set through SetHorizontalGravity moves a child in
					// this stub; Android's LinearLayout also honours SetGravity and each child's
					// own layout gravity.
					if ((HorizontalGravity & GravityFlags.CenterHorizontal) == GravityFlags.CenterHorizontal && (HorizontalGravity & GravityFlags.Right) != GravityFlags.Right)
						cx = x + (innerWidth - w) / 2;
					child.Layout(cx, y, cx + w, y + h);
					y += h;
				}
				else
				{
					child.Layout(x, y, x + w, y + h);
					x += w;
				}
			}
		}
	}

	public class RadioGroup : LinearLayout
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId)
			{
				CheckedId = checkedId;
			}

			public int CheckedId { get; private set; }
		}

		public RadioGroup(Context context) : base(context)
		{
			Orientation = Orientation.Vertical;
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public void SetHorizontalGravity(GravityFlags horizontalGravity)
		{
			HorizontalGravity = horizontalGravity;
			RequestLayout();
		}

		/// <summary>Checking one button of the group unchecks the others.</summary>
		internal void OnChildChecked(CompoundButton button)
		{
			// Every CompoundButton child is unchecked here, a CheckBox too, while Android's
			// RadioGroup manages only its RadioButton children.
			for (int i = 0; i < ChildCount; i++)
			{
				var other = GetChildAt(i) as CompoundButton;
				if (other != null && other != button)
					other.Checked = false;
			}
			if (CheckedChange != null)
				CheckedChange(this, new CheckedChangeEventArgs(button.Id));
		}
	}
}
