/*
 * Lets the user pick a date and time for a host, with an optional title and remove button. The
 * host's value is converted for display; each picker change rebuilds a DateTime, converts it back,
 * stores it as pending and re-arms a 600 ms timer, and the host receives it through SetDate only
 * on the tick, so a quick run of changes arrives once. The remove button skips the timer and sends
 * DateTime.MinValue at once. The title and button share a top row, and the pickers sit side by
 * side when they fit, otherwise stacked.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using SysDrawing = System.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// The host supplies the initial value and the title text and receives choices through SetDate,
	/// where DateTime.MinValue means the date was removed.
	/// </summary>
	interface IDateTimePickerScreenHost
	{
		void SetDate(DateTime date);
		DateTime CurrentValue { get; }
		string Text { get; }
	}

	class DateTimePickerScreen : ViewGroup, DatePicker.IOnDateChangedListener
	{
        #region Construction

        public DateTimePickerScreen(IDateTimePickerScreenHost parent, bool showRemove, bool showTitle)
            : base(UserInterfaceHelpers.CurrentActivity)
        {
            this.parent = parent;

            var initialValueLocal = parent.CurrentValue;
            initialValueLocal = FormattingOptions.Default.ConvertDateTime(initialValueLocal);

			// SpecifyKind relabels a value still marked Utc as Local without shifting its clock
			// time, so the pickers show the converted numbers as they are.
			if (initialValueLocal.Kind == DateTimeKind.Utc)
			{
				initialValueLocal = DateTime.SpecifyKind(initialValueLocal, DateTimeKind.Local);
			}

			SetBackgroundColor(Color.Black);

			if (showTitle)
			{
				title = new TextView(Context)
				{
					Text = parent.Text
				};

				title.SetTextColor(Color.White);
				title.SetTextSize(Android.Util.ComplexUnitType.Dip, 22f);
				title.Gravity = GravityFlags.CenterHorizontal | GravityFlags.Center;

				AddView(title);
			}

			datePicker = new DatePicker(Context);
            // DatePicker months start at 0, so March is passed as 2; FeedNewValue adds the 1 back.
            datePicker.Init(initialValueLocal.Year, initialValueLocal.Month - 1, initialValueLocal.Day, this);
            AddView(datePicker);

			timePicker = new TimePicker(Context);
            timePicker.SetIs24HourView(true);

            timePicker.CurrentHour = initialValueLocal.Hour;
            timePicker.CurrentMinute = initialValueLocal.Minute;
            timePicker.TimeChanged += OnTimeChanged;

            AddView(timePicker);

			if (showRemove)
			{
				removeButton = SkdColorButton.CreateRedButton(Properties.LanguageStrings.ButtonRemove);
				removeButton.Click += OnRemoveButtonClick;
				AddView(removeButton);
			}

            updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(600));
            updateTimer.Tick += OnUpdateTimerTick;
        }

        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each run of changes produce a single SetDate call.
            updateTimer.Stop();

            // pendingValue stays MinValue until a picker changes and is reset to it by the remove
            // button, so those cases send nothing here.
            if (pendingValue != DateTime.MinValue)
            {
                parent.SetDate(pendingValue);
            }
        } 
        #endregion

		#region Control Layout

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			if (title != null)
			{
				MeasureChild(title, widthMeasureSpec, heightMeasureSpec);
			}

			MeasureChild(datePicker, widthMeasureSpec, heightMeasureSpec);
			MeasureChild(timePicker, widthMeasureSpec, heightMeasureSpec);

			if (removeButton != null)
			{
				MeasureChild(removeButton, widthMeasureSpec, heightMeasureSpec);
			}

			int minimumWidth = 0;
			int minimumHeight = 0;

			if (title != null)
			{
				minimumWidth = title.MeasuredWidth;
				minimumHeight = title.MeasuredHeight;
			}

			// The remove button shares the title row, adding its width plus padding and making the
			// row at least as tall as the button.
			if (removeButton != null)
			{
				minimumWidth += UIElementSize.StandardPadding + UIElementSize.ButtonSize.Width;
				minimumHeight = Math.Max(minimumHeight, UIElementSize.ButtonSize.Height);
			}

			// With 600 px available, a 400 px date picker and a 300 px time picker need 700, so
			// they are stacked: width at least 400, heights added.
			if (datePicker.MeasuredWidth + timePicker.MeasuredWidth > width)
			{
				minimumWidth = Math.Max(minimumWidth, Math.Max(datePicker.MeasuredWidth, timePicker.MeasuredWidth));
				minimumHeight += datePicker.MeasuredHeight + timePicker.MeasuredHeight;
			}
			else
			{
				minimumWidth = Math.Max(minimumWidth, datePicker.MeasuredWidth + timePicker.MeasuredWidth);
				minimumHeight += Math.Max(datePicker.MeasuredHeight, timePicker.MeasuredHeight);
			}

			SetMeasuredDimension(minimumWidth + UIElementSize.StandardPadding * 2, minimumHeight + UIElementSize.StandardPadding * 2);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			var displayRect = new SysDrawing.Rectangle(0, 0, r - l, b - t);
			var titleRect = new SysDrawing.Rectangle(displayRect.X, displayRect.Y, displayRect.Width, title != null ? title.MeasuredHeight : 0);

			if (removeButton != null)
			{
				titleRect.Height = Math.Max(titleRect.Height, UIElementSize.ButtonSize.Height);

				removeButton.Layout(new SysDrawing.Rectangle(
					titleRect.Right - UIElementSize.ButtonSize.Width, titleRect.Y,
					UIElementSize.ButtonSize.Width, titleRect.Height));

				// The title is centred in the part of the row left after the button and its
				// padding.
				titleRect.Width = titleRect.Width - (UIElementSize.ButtonSize.Width + UIElementSize.StandardPadding);
			}

			if (title != null)
			{
                title.Layout(new SysDrawing.Rectangle(
					titleRect.X + titleRect.Width / 2 - title.MeasuredWidth / 2,
					titleRect.Y + titleRect.Height / 2 - title.MeasuredHeight / 2,
					title.MeasuredWidth, title.MeasuredHeight));
			}

			displayRect.Y += titleRect.Height;
			displayRect.Height -= titleRect.Height;

			var minimumWidth = datePicker.MeasuredWidth + timePicker.MeasuredWidth;

			// Repeats the measure test against the laid-out width; when stacked, each picker is
			// centred horizontally.
			if (minimumWidth > displayRect.Width)
			{
				datePicker.Layout(new SysDrawing.Rectangle(
					displayRect.X + displayRect.Width / 2 - datePicker.MeasuredWidth / 2, displayRect.Y,
					datePicker.MeasuredWidth, datePicker.MeasuredHeight));

				displayRect.Y += datePicker.MeasuredHeight;
				displayRect.Height -= datePicker.MeasuredHeight;

				timePicker.Layout(new SysDrawing.Rectangle(
					displayRect.X + displayRect.Width / 2 - timePicker.MeasuredWidth / 2, displayRect.Y,
					timePicker.MeasuredWidth, timePicker.MeasuredHeight));
			}
			else
			{
				// Side by side, the pair is centred as one block of their combined width, the date
				// picker at its left and the time picker at its right, both taking the remaining
				// height.
				displayRect = new SysDrawing.Rectangle(
					displayRect.X + displayRect.Width / 2 - minimumWidth / 2, displayRect.Y,
					minimumWidth, displayRect.Height);

				datePicker.Layout(new SysDrawing.Rectangle(displayRect.X, displayRect.Y, datePicker.MeasuredWidth, displayRect.Height));
				timePicker.Layout(new SysDrawing.Rectangle(displayRect.Right - timePicker.MeasuredWidth, displayRect.Y, timePicker.MeasuredWidth, displayRect.Height));
			}
		}

		#endregion

		#region Event Handling

		void OnTimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
		{
			FeedNewValue();
		}

		void OnRemoveButtonClick(object sender, EventArgs e)
		{
			// Clearing pendingValue keeps a later tick from resending the last picked date after
			// removal.
			pendingValue = DateTime.MinValue;
			parent.SetDate(DateTime.MinValue);
		}

		public void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
			FeedNewValue();
		} 
		#endregion

		private void FeedNewValue()
		{
			var triggerTime = new DateTime(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth, (int)timePicker.CurrentHour, (int)timePicker.CurrentMinute, 0);

            // Picker values are tagged Local or Utc by ShowLocalTime before ConvertDateTimeBack
            // turns them into stored form, mirroring the constructor's conversion; seconds are
            // always zero.
            triggerTime = DateTime.SpecifyKind(triggerTime, FormattingOptions.Default.ShowLocalTime ? DateTimeKind.Local : DateTimeKind.Utc);
            triggerTime = FormattingOptions.Default.ConvertDateTimeBack(triggerTime);

            pendingValue = triggerTime;

            // Switching the timer off and on re-arms it on every change, so the host hears of the
            // value only once changes pause.
            updateTimer.IsEnabled = false;
            updateTimer.IsEnabled = true;
        }

		#region Member Variables

		IDateTimePickerScreenHost parent;

		TextView title;
		DatePicker datePicker;
		TimePicker timePicker;
		SkdColorButton removeButton;
        IndependentTimer updateTimer;

        DateTime pendingValue;

        #endregion
    }
}
