// Part of the stand-in for the Android platform (Mono.Android): Android.Views.ViewGroup, a view that holds
// children, measures them, draws them in order and passes touches to the child under the finger.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	public abstract class ViewGroup : View, IViewParent
	{
		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		readonly List<View> children = new List<View>();
		View touchTarget;

		protected ViewGroup(Context context) : base(context)
		{
		}

		public int ChildCount { get { return children.Count; } }

		IViewParent IViewParent.Parent { get { return Parent; } }

		public View GetChildAt(int index)
		{
			return index >= 0 && index < children.Count ? children[index] : null;
		}

		public int IndexOfChild(View child)
		{
			return children.IndexOf(child);
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1, child.LayoutParameters);
		}

		public virtual void AddView(View child, int index)
		{
			AddView(child, index, child.LayoutParameters);
		}

		public virtual void AddView(View child, LayoutParams @params)
		{
			AddView(child, -1, @params);
		}

		public virtual void AddView(View child, int width, int height)
		{
			AddView(child, -1, new LayoutParams(width, height));
		}

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (@params == null)
				@params = GenerateDefaultLayoutParams();
			child.LayoutParameters = @params;
			if (index < 0 || index > children.Count)
				children.Add(child);
			else
				children.Insert(index, child);
			child.Parent = this;
			RequestLayout();
			Invalidate();
		}

		protected virtual LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		}

		public virtual void RemoveView(View view)
		{
			int index = children.IndexOf(view);
			if (index >= 0)
				RemoveViewAt(index);
		}

		public virtual void RemoveViewAt(int index)
		{
			View child = children[index];
			children.RemoveAt(index);
			child.Parent = null;
			if (touchTarget == child)
				touchTarget = null;
			if (View.FocusedView != null && View.FocusedView.IsIn(child))
				View.FocusedView.ClearFocus();
			RequestLayout();
			Invalidate();
		}

		public virtual void RemoveAllViews()
		{
			while (children.Count > 0)
				RemoveViewAt(children.Count - 1);
		}

		// Measuring and layout

		protected virtual void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
		{
			LayoutParams lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
			child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
				GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
		}

		protected virtual void MeasureChildren(int widthMeasureSpec, int heightMeasureSpec)
		{
			foreach (View child in children.ToArray())
				if (child.Visibility != ViewStates.Gone)
					MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
		}

		public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
		{
			MeasureSpecMode specMode = MeasureSpec.GetMode(spec);
			int size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
			if (childDimension >= 0)
				return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
			if (childDimension == LayoutParams.MatchParent)
				return MeasureSpec.MakeMeasureSpec(size, specMode == MeasureSpecMode.Unspecified ? MeasureSpecMode.Unspecified : specMode);
			// WrapContent
			return MeasureSpec.MakeMeasureSpec(size, specMode == MeasureSpecMode.Unspecified ? MeasureSpecMode.Unspecified : MeasureSpecMode.AtMost);
		}

		protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

		// Drawing

		protected override void DispatchDraw(Canvas canvas)
		{
			foreach (View child in children.ToArray())
				DrawChild(canvas, child);
		}

		protected virtual bool DrawChild(Canvas canvas, View child)
		{
			if (child.Visibility != ViewStates.Visible && child.Animation == null)
				return false;
			if (child.Width <= 0 || child.Height <= 0)
				return false;
			int save = canvas.Save();
			canvas.Translate(child.Left - ScrollX, child.Top - ScrollY);
			// The child is placed only by Left and Top and changed only by its animation; its
			// Alpha and TranslationX are never applied, while Android draws a view with both.
			float alpha = child.Animation != null ? child.Animation.ApplyTransformation(canvas, child) : 1f;
			canvas.ClipRect(0, 0, child.Width, child.Height);
			if (alpha >= 1f)
				child.Draw(canvas);
			else if (alpha > 0f)
				canvas.DrawWithAlpha(child.Width, child.Height, alpha, child.Draw);
			canvas.RestoreToCount(save);
			return true;
		}

		// Touch dispatch

		public virtual bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return false;
		}

		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				touchTarget = null;
				if (!OnInterceptTouchEvent(e))
				{
					for (int i = children.Count - 1; i >= 0; i--)
					{
						View child = children[i];
						// Only Visible children are hit-tested; Android also lets an invisible
						// child with a running animation receive the touch.
						if (child.Visibility != ViewStates.Visible)
							continue;
						float x = e.GetX() + ScrollX - child.Left, y = e.GetY() + ScrollY - child.Top;
						if (x < 0 || y < 0 || x >= child.Width || y >= child.Height)
							continue;
						if (DispatchToChild(child, e))
						{
							touchTarget = child;
							return true;
						}
					}
				}
				return base.DispatchTouchEvent(e);
			}
			if (touchTarget != null)
			{
				if (OnInterceptTouchEvent(e))
				{
					// A parent that takes over a gesture cancels it for the child.
					DispatchToChild(touchTarget, e.WithAction(MotionEventActions.Cancel));
					touchTarget = null;
					return true;
				}
				View target = touchTarget;
				if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
					touchTarget = null;
				return DispatchToChild(target, e);
			}
			return base.DispatchTouchEvent(e);
		}

		bool DispatchToChild(View child, MotionEvent e)
		{
			MotionEvent local = e.Offset(ScrollX - child.Left, ScrollY - child.Top);
			return child.DispatchTouchEvent(local);
		}

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
				return this;
			foreach (View child in children)
			{
				View found = child.FindViewTraversal(id);
				if (found != null)
					return found;
			}
			return null;
		}

		internal IEnumerable<View> Children { get { return children; } }
	}
}
