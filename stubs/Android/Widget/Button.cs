// Part of the stand-in for the Android platform (Mono.Android): Android.Widget.Button and the two-state
// buttons (CompoundButton, CheckBox, RadioButton). They hold their state and draw their text and mark.
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
			Clickable = true;
			Focusable = true;
			Gravity = GravityFlags.Center;
			SetPadding(16, 10, 16, 10);
			// The stub paints a flat grey rectangle, where Android's Button takes its background
			// drawable from the theme.
			SetBackgroundColor(Color.Argb(255, 214, 214, 214));
		}

		/// <summary>
		/// Empty in this stub and called only when Enabled changes; Android's View calls it on
		/// every change of drawable state, such as pressed, focused or checked, to update its
		/// drawables.
		/// </summary>
		protected virtual void DrawableStateChanged()
		{
		}

		public override bool Enabled
		{
			get { return base.Enabled; }
			set
			{
				if (value == base.Enabled)
					return;
				base.Enabled = value;
				DrawableStateChanged();
				Invalidate();
			}
		}
	}

	public abstract class CompoundButton : Button
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; private set; }
		}

		bool isChecked;

		protected CompoundButton(Context context) : base(context)
		{
			Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
			SetBackgroundColor(Color.Transparent);
			SetPadding(4, 6, 4, 6);
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (value == isChecked)
					return;
				isChecked = value;
				if (CheckedChange != null)
					CheckedChange(this, new CheckedChangeEventArgs(value));
				var group = Parent as RadioGroup;
				if (group != null && value)
					group.OnChildChecked(this);
				Invalidate();
			}
		}

		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}

		internal virtual void Toggle()
		{
			Checked = !Checked;
		}

		internal override int ExtraWidth { get { return (int)(TextSize * 1.6f); } }

		/// <summary>
		/// The box or circle is stroked in the text colour at the left padding, where Android's
		/// CompoundButton draws the button drawable that its theme gives.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			float size = TextSize, x = PaddingLeft, y = (Height - size) / 2;
			using (var paint = new Paint(PaintFlags.AntiAlias) { Color = TextColor, StrokeWidth = 2 })
			{
				paint.SetStyle(Paint.Style.Stroke);
				DrawMark(canvas, paint, x, y, size);
			}
		}

		internal abstract void DrawMark(Canvas canvas, Paint paint, float x, float y, float size);
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}

		internal override void DrawMark(Canvas canvas, Paint paint, float x, float y, float size)
		{
			canvas.DrawRect(x, y, x + size, y + size, paint);
			if (Checked)
			{
				canvas.DrawLine(x + size * 0.2f, y + size * 0.5f, x + size * 0.42f, y + size * 0.75f, paint);
				canvas.DrawLine(x + size * 0.42f, y + size * 0.75f, x + size * 0.82f, y + size * 0.22f, paint);
			}
		}
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context)
		{
		}

		/// <summary>A radio button is checked by a click but not unchecked.</summary>
		internal override void Toggle()
		{
			if (!Checked)
				Checked = true;
		}

		internal override void DrawMark(Canvas canvas, Paint paint, float x, float y, float size)
		{
			canvas.DrawCircle(x + size / 2, y + size / 2, size / 2, paint);
			if (Checked)
			{
				paint.SetStyle(Paint.Style.Fill);
				canvas.DrawCircle(x + size / 2, y + size / 2, size / 4, paint);
			}
		}
	}
}
