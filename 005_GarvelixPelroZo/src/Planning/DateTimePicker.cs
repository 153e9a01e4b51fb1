/*
 * A control that combines an Android date picker with a free-text time box and reports a single
 * DateTime. The time text is parsed on each edit; an invalid entry tints the control red and keeps
 * the last valid time. Edits to the date or time restart a half-second timer, so ValueChanged
 * fires once after the user pauses. The Date property rebuilds the value and converts it back
 * through the shared formatting options.
 */
using System;
using System.Drawing;
using System.Globalization;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using DatePicker = Android.Widget.DatePicker;

namespace Garvelix.PelroZo.Planning
{
	class DateTimePicker : ViewGroup, DatePicker.IOnDateChangedListener
	{
		private static readonly int PaddingPixels = UIElementSize.StandardPadding;

		private DatePicker datePicker;
		private EditText timeTextbox;

		private TimeSpan lastGoodTime;

		private IndependentTimer updateTimer;

		public event EventHandler ValueChanged;

		public DateTimePicker(DateTime initialValue)
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			// After conversion, a value still marked UTC is relabelled Local with the same clock
			// time, so the picker shows the converted time as it is.
			initialValue = FormattingOptions.Default.ConvertDateTime(initialValue);
			if (initialValue.Kind == DateTimeKind.Utc)
				initialValue = DateTime.SpecifyKind(initialValue, DateTimeKind.Local);

			lastGoodTime = initialValue.TimeOfDay;

			datePicker = new DatePicker(Context);
			// Android's DatePicker counts months from 0, hence the -1 here and the +1 in Date.
			datePicker.Init(initialValue.Year, initialValue.Month - 1, initialValue.Day, this);
			AddView(datePicker);

			timeTextbox = new EditText(Context);
			timeTextbox.TextSize = 30f;
			timeTextbox.Text = initialValue.ToString("HH:mm");
			timeTextbox.SetSingleLine(true);
			timeTextbox.InputType = InputTypes.ClassDatetime | InputTypes.DatetimeVariationTime;
			timeTextbox.Gravity = GravityFlags.CenterHorizontal;
			timeTextbox.TextChanged += OnTimeTextChanged;
			// Five characters fit "HH:mm"; the compact "HHmm" form that ParseTime also accepts
			// fits too.
			timeTextbox.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(5) });
			AddView(timeTextbox);
		}

		void OnTimeTextChanged(object sender, TextChangedEventArgs e)
		{
			// TimeSpan.MinValue marks an unparseable entry. In that case lastGoodTime stays as it
			// was and no update is triggered.
			var newTime = ParseTime();
			if (newTime == TimeSpan.MinValue)
				SetBackgroundColor(ColorUtility.InterpolateColors(Color.White, Color.Red, 0.2f).ToAndroidColor());
			else
			{
				lastGoodTime = newTime;
				SetBackgroundColor(Android.Graphics.Color.White);
				TriggerPendingUpdate();
			}
		}

		TimeSpan ParseTime()
		{
			DateTime parsedDate;
			var success = DateTime.TryParseExact(timeTextbox.Text, "HH:mm", System.Globalization.CultureInfo.CurrentCulture, DateTimeStyles.None, out parsedDate);
			if (!success)
				success = DateTime.TryParseExact(timeTextbox.Text, "HHmm", System.Globalization.CultureInfo.CurrentCulture, DateTimeStyles.None, out parsedDate);
			if (success)
				return parsedDate.TimeOfDay;
			else
				return TimeSpan.MinValue;
		}

		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			MeasureChild(datePicker, widthMeasureSpec, heightMeasureSpec);
			MeasureChild(timeTextbox, MeasureSpec.MakeMeasureSpec((int)ScaledRendering.MM(30f), MeasureSpecMode.Exactly), heightMeasureSpec);

			int width = 0, height = 0;
			width = Math.Max(width, Math.Max(datePicker.MeasuredWidth, timeTextbox.MeasuredWidth));
			// Three paddings cover the top, the gap between the two children and the bottom,
			// matching OnLayout.
			height += datePicker.MeasuredHeight + timeTextbox.MeasuredHeight + PaddingPixels * 3;
			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Rectangle bounds = new Rectangle(0, 0, r - l, b - t);
			// A negative inflate removes one padding from the top and one from the bottom.
			bounds.Inflate(0, -PaddingPixels);

			datePicker.Layout(new Rectangle(bounds.X + bounds.Width / 2 - datePicker.MeasuredWidth / 2, bounds.Y, datePicker.MeasuredWidth, datePicker.MeasuredHeight));

			bounds.Y += datePicker.MeasuredHeight + PaddingPixels;
			bounds.Height -= datePicker.MeasuredHeight + PaddingPixels;

			var textboxWidth = (int)ScaledRendering.MM(30f);
			// The time box gets the same fixed 30 mm width it was measured with, centred
			// horizontally.
			timeTextbox.Layout(new Rectangle(bounds.X + bounds.Width / 2 - textboxWidth / 2, bounds.Y, textboxWidth, timeTextbox.MeasuredHeight));
		}

		void OnTimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
		{
			TriggerPendingUpdate();
		}

		public void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
			TriggerPendingUpdate();
		}

		private void TriggerPendingUpdate()
		{
			// Restarting the timer on every change debounces edits: ValueChanged fires 0.5 s after
			// the last change, not once per keystroke.
			if (updateTimer == null)
			{
				updateTimer = new IndependentTimer(TimeSpan.FromSeconds(0.5));
				updateTimer.Tick += OnUpdateTimerTick;
			}
			updateTimer.Stop();
			updateTimer.Start();
		}

		private void OnUpdateTimerTick(object sender, EventArgs e)
		{
			// Stopping the timer on the first tick makes each burst of edits raise the event only
			// once.
			updateTimer.Stop();
			OnValueChanged(EventArgs.Empty);
		}

		public DateTime Date
		{
			get
			{
				var date = new DateTime(
					datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth,
					lastGoodTime.Hours, lastGoodTime.Minutes, 0);
				// Seconds are always zero. The kind follows the ShowLocalTime option before
				// ConvertDateTimeBack reverses the conversion applied in the constructor.
				date = DateTime.SpecifyKind(date, FormattingOptions.Default.ShowLocalTime ? DateTimeKind.Local : DateTimeKind.Utc);
				date = FormattingOptions.Default.ConvertDateTimeBack(date);
				return date;
			}
		}
	}
}
