// Part of the stand-in for the Android platform (Mono.Android): Android.App.Dialog, AlertDialog and
// ProgressDialog. A shown dialog is a panel over the current activity in the launcher's window.
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		readonly Window window = new Window();
		DecorView decor;
		IDialogInterfaceOnKeyListener onKeyListener;
		bool created;

		public Dialog(Context context)
		{
			Context = context;
			window.Attributes.Width = ViewGroup.LayoutParams.WrapContent;
			window.Attributes.Height = ViewGroup.LayoutParams.WrapContent;
		}

		public Context Context { get; private set; }
		public Window Window { get { return window; } }
		public bool IsShowing { get; private set; }
		internal bool CanceledOnTouchOutside { get; set; }

		/// <summary>Where a popup sits in the window; a dialog without one is centred.</summary>
		internal System.Drawing.Point? Position { get; set; }

		public event EventHandler DismissEvent;
		public event EventHandler CancelEvent;

		internal DecorView Decor
		{
			get
			{
				if (decor == null)
					decor = new DecorView(Context);
				return decor;
			}
		}

		/// <summary>Builds the dialog's views the first time it is shown.</summary>
		internal virtual void OnCreate()
		{
		}

		internal void SetContentView(View view)
		{
			Decor.RemoveAllViews();
			Decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
		}

		public View FindViewById(int id)
		{
			EnsureCreated();
			return Decor.FindViewById(id);
		}

		void EnsureCreated()
		{
			if (!created)
			{
				created = true;
				OnCreate();
			}
		}

		public void SetOnKeyListener(IDialogInterfaceOnKeyListener onKeyListener)
		{
			this.onKeyListener = onKeyListener;
		}

		internal bool DispatchKey(KeyEvent e)
		{
			return onKeyListener != null && onKeyListener.OnKey(this, e.KeyCode, e);
		}

		public void Show()
		{
			EnsureCreated();
			if (IsShowing)
				return;
			IsShowing = true;
			ActivityHost.Show(this);
		}

		public void Cancel()
		{
			if (!IsShowing)
				return;
			if (CancelEvent != null)
				CancelEvent(this, EventArgs.Empty);
			Dismiss();
		}

		public void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			ActivityHost.Hide(this);
			// DismissEvent is raised at once inside Dismiss; Android posts the dismiss notice to
			// run later on the dialog's handler.
			if (DismissEvent != null)
				DismissEvent(this, EventArgs.Empty);
		}
	}

	public class AlertDialog : Dialog
	{
		string title;
		string message;
		View view;
		readonly string[] buttonTexts = new string[3];
		readonly EventHandler<DialogClickEventArgs>[] buttonHandlers = new EventHandler<DialogClickEventArgs>[3];

		const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;

		protected AlertDialog(Context context) : base(context)
		{
			CanceledOnTouchOutside = true;
		}

		public void SetTitle(string title)
		{
			this.title = title;
		}

		public void SetMessage(string message)
		{
			this.message = message;
		}

		internal void SetView(View view)
		{
			this.view = view;
		}

		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			SetButton(ButtonPositive, text, handler);
		}

		internal void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			buttonTexts[-whichButton - 1] = text;
			buttonHandlers[-whichButton - 1] = handler;
		}

		/// <summary>
		/// Runs once, at the first Show or FindViewById, and copies title, message, view and
		/// buttons into new views. Later SetTitle or SetMessage calls change nothing on screen,
		/// whereas Android's AlertDialog updates the shown text.
		/// </summary>
		internal override void OnCreate()
		{
			var layout = new LinearLayout(Context) { Orientation = Orientation.Vertical };
			layout.SetPadding(16, 16, 16, 16);
			if (title != null)
				layout.AddView(new TextView(Context) { Text = title, TextSize = 20 });
			if (message != null)
				layout.AddView(new TextView(Context) { Text = message });
			if (view != null)
				layout.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
			var buttons = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
			// Android puts the neutral button first, then the negative one, then the positive one.
			foreach (int which in new[] { ButtonNeutral, ButtonNegative, ButtonPositive })
			{
				string text = buttonTexts[-which - 1];
				if (text == null)
					continue;
				var button = new Button(Context) { Text = text };
				int clicked = which;
				button.Click += (sender, e) =>
				{
					var handler = buttonHandlers[-clicked - 1];
					if (handler != null)
						handler(this, new DialogClickEventArgs(clicked));
					Dismiss();
				};
				buttons.AddView(button);
			}
			if (buttons.ChildCount > 0)
				layout.AddView(buttons);
			SetContentView(layout);
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context)
			{
				dialog = new AlertDialog(context);
			}

			public Builder SetTitle(string title)
			{
				dialog.SetTitle(title);
				return this;
			}

			public Builder SetView(View view)
			{
				dialog.SetView(view);
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.SetButton(ButtonPositive, text, handler);
				return this;
			}

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.SetButton(ButtonNeutral, text, handler);
				return this;
			}

			public AlertDialog Create()
			{
				// Returns the one dialog this builder made, so a second Create gives the same
				// object; Android's Builder makes a new dialog on each call.
				return dialog;
			}
		}
	}

	public enum ProgressDialogStyle
	{
		Spinner = 0,
		Horizontal = 1,
	}

	public class ProgressDialog : AlertDialog
	{
		ProgressDialogStyle style;
		int progress;
		ProgressBarView bar;

		public ProgressDialog(Context context) : base(context)
		{
			CanceledOnTouchOutside = false;
			Max = 100;
		}

		public int Max { get; set; }

		public int Progress
		{
			get { return progress; }
			set { progress = value; if (bar != null) bar.Invalidate(); }
		}

		public void SetProgressStyle(ProgressDialogStyle style)
		{
			this.style = style;
		}

		internal override void OnCreate()
		{
			bar = new ProgressBarView(this);
			SetView(bar);
			base.OnCreate();
		}

		/// <summary>The bar of a horizontal progress dialog: the filled part is Progress out of Max.</summary>
		sealed class ProgressBarView : View
		{
			readonly ProgressDialog owner;

			internal ProgressBarView(ProgressDialog owner) : base(owner.Context)
			{
				this.owner = owner;
			}

			protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
			{
				SetMeasuredDimension(GetDefaultSize(300, widthMeasureSpec), 24);
			}

			protected override void OnDraw(Graphics.Canvas canvas)
			{
				var paint = new Graphics.Paint { Color = Graphics.Color.Gray };
				canvas.DrawRect(0, 8, Width, 16, paint);
				// A Spinner-style dialog draws only the grey track, without the turning indicator
				// that Android shows.
				if (owner.style == ProgressDialogStyle.Horizontal && owner.Max > 0)
				{
					paint.Color = Graphics.Color.White;
					canvas.DrawRect(0, 8, Width * Math.Min(owner.progress, owner.Max) / owner.Max, 16, paint);
				}
			}
		}
	}
}
