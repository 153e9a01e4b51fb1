// Part of the stand-in for the Android platform (Mono.Android): Android.Widget.DatePicker and TimePicker.
// They hold a date or a time and draw it as text; a tap on the upper half of a field steps it up, on the
// lower half down, as the spinners of Android's pickers do.
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
	/// <summary>A row of number fields drawn as text, each stepped by a tap.</summary>
	public abstract class SpinnerFieldsView : View
	{
		internal SpinnerFieldsView(Context context) : base(context)
		{
			Clickable = true;
		}

		internal abstract string[] FieldTexts { get; }
		internal abstract void Step(int field, int delta);

		const float TextSize = 24;

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(ResolveSize(FieldTexts.Length * 90, widthMeasureSpec), ResolveSize(120, heightMeasureSpec));
		}

		protected override void OnDraw(Canvas canvas)
		{
			string[] texts = FieldTexts;
			float fieldWidth = (float)Width / texts.Length;
			using (var paint = new Paint(PaintFlags.AntiAlias) { Color = Color.Black, TextSize = TextSize, TextAlign = Paint.Align.Center })
			{
				for (int i = 0; i < texts.Length; i++)
				{
					float cx = fieldWidth * (i + 0.5f);
					canvas.DrawText("\u25B2", cx, Height * 0.25f, paint);
					canvas.DrawText(texts[i], cx, Height * 0.5f + TextSize / 3, paint);
					canvas.DrawText("\u25BC", cx, Height * 0.9f, paint);
				}
			}
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (Enabled && e.Action == MotionEventActions.Up && Width > 0)
			{
				int field = (int)(e.GetX() * FieldTexts.Length / Width);
				if (field >= 0 && field < FieldTexts.Length)
				{
					Step(field, e.GetY() < Height / 2 ? 1 : -1);
					Invalidate();
				}
			}
			return true;
		}
	}

	public class DatePicker : SpinnerFieldsView
	{
		public interface IOnDateChangedListener
		{
			void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
		}

		DateTime date = DateTime.Today;
		IOnDateChangedListener listener;

		public DatePicker(Context context) : base(context)
		{
		}

		public int Year { get { return date.Year; } }
		/// <summary>The month, from 0 for January.</summary>
		public int Month { get { return date.Month - 1; } }
		public int DayOfMonth { get { return date.Day; } }

		public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
		{
			date = new DateTime(year, monthOfYear + 1, dayOfMonth);
			listener = onDateChangedListener;
			Invalidate();
		}

		internal override string[] FieldTexts
		{
			get { return new[] { date.Year.ToString(), System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(date.Month), date.Day.ToString() }; }
		}

		internal override void Step(int field, int delta)
		{
			// No minimum or maximum date bounds a step in this stub. Android's DatePicker keeps
			// the date within its range, which runs from 1900 to 2100 by default.
			date = field == 0 ? date.AddYears(delta) : field == 1 ? date.AddMonths(delta) : date.AddDays(delta);
			if (listener != null)
				listener.OnDateChanged(this, Year, Month, DayOfMonth);
		}
	}

	public class TimePicker : SpinnerFieldsView
	{
		public class TimeChangedEventArgs : EventArgs
		{
			public TimeChangedEventArgs(int hourOfDay, int minute)
			{
				HourOfDay = hourOfDay;
				Minute = minute;
			}

			public int HourOfDay { get; private set; }
			public int Minute { get; private set; }
		}

		int hour, minute;
		/// <summary>
		/// Starts false, so the stub shows 12-hour fields until SetIs24HourView is called, while
		/// Android takes its default from the device's 24-hour setting.
		/// </summary>
		bool is24Hour;

		public TimePicker(Context context) : base(context)
		{
			DateTime now = DateTime.Now;
			hour = now.Hour;
			minute = now.Minute;
		}

		public event EventHandler<TimeChangedEventArgs> TimeChanged;

		public int CurrentHour
		{
			get { return hour; }
			// TimeChanged is raised even when the value is unchanged, while Android's TimePicker
			// returns early on an equal hour or minute.
			set { hour = value; Changed(); }
		}

		public int CurrentMinute
		{
			get { return minute; }
			set { minute = value; Changed(); }
		}

		public void SetIs24HourView(bool is24HourView)
		{
			is24Hour = is24HourView;
			Invalidate();
		}

		void Changed()
		{
			Invalidate();
			if (TimeChanged != null)
				TimeChanged(this, new TimeChangedEventArgs(hour, minute));
		}

		internal override string[] FieldTexts
		{
			get
			{
				if (is24Hour)
					return new[] { hour.ToString("00"), minute.ToString("00") };
				return new[] { ((hour + 11) % 12 + 1).ToString(), minute.ToString("00"), hour < 12 ? "AM" : "PM" };
			}
		}

		internal override void Step(int field, int delta)
		{
			if (field == 0)
				hour = (hour + delta + 24) % 24;
			else if (field == 1)
				minute = (minute + delta + 60) % 60;
			else
				hour = (hour + 12) % 24;
			Changed();
		}
	}
}
