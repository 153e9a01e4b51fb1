using System;
using System.Drawing;

using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Setup
{
	/// <summary>
	/// Sign-in panel with email and password fields, reset-password and log-in buttons, and a
	/// subscription note.
	/// </summary>
	internal class LoginView : SetupView, ITextEnterKeyListener
	{
		private LoginHelper loginHelper;
		private bool busy;

		private static int textFieldHeight = (int)ScaledRendering.MM(7);
		private static int busyIndicatorSize = (int)ScaledRendering.MM(8);
		private Rectangle resetPasswordBounds;
		private Rectangle loginBounds;
		private Rectangle iapBounds;
		private EditText textLogin;
		private EditText textPassword;
		private TextView textTrialLink;

		public event EventHandler LoginDone;

		public LoginView(LicensingService licensing)
		{
			this.loginHelper = new LoginHelper(licensing);
			// The helper's busy state disables the fields and greys the buttons until a request
			// ends.
			this.loginHelper.BusyChanged += OnLoginHelperBusyChanged;
			this.loginHelper.LoginSucceeded += OnLoginHelperSucceeded;

			this.textLogin = new EditText(this.Context);
			this.textLogin.Text = string.Empty;
			this.textLogin.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
			this.textLogin.Hint = "Email Address";
			this.textLogin.TextChanged += OnTextFieldEditingChanged;
			this.AddView(this.textLogin);

			this.textPassword = new EditText(this.Context);
			this.textPassword.Text = string.Empty;
			this.textPassword.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
			this.textPassword.Hint = SettingsScreen.TrimColon(LanguageStrings.LabelPassword);
			this.textPassword.TextChanged += OnTextFieldEditingChanged;
			// The enter key on the password field arrives through NotifyEnterKeyPressed.
			this.textPassword.SetOnEditorActionListener(new Listener(this));
			this.AddView(this.textPassword);

			this.textTrialLink = new TextView(this.Context);
			this.textTrialLink.Gravity = GravityFlags.Center;

			this.textTrialLink.Text = "Visit our website to purchase a subscription or request a free trial.";
			this.AddView(this.textTrialLink);
		}

		protected override void Draw(DrawingContext context)
		{
			Rectangle bounds = this.Bounds;

			// We just need padding top and bottom since left and right will be
			// padded in any case since this view is hosting a table view.
			//
			bounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			using (Font headingFont = this.CreateHeadingFont())
			using (Font fittedHeadingFont = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, bounds.Width, LanguageStrings.ButtonLogIn))
			{
				Font textFont = (fittedHeadingFont.Size < headingFont.Size) ? fittedHeadingFont : headingFont;

				// Measure the size of the text we need.
				//
				Size textSize = context.MeasureText(LanguageStrings.ButtonLogIn, textFont);

				// Determine the drawing boounds for the heading text.
				//
				Rectangle textBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, textSize.Height);

				// Draw it.
				//
				context.DrawText(LanguageStrings.ButtonLogIn, textFont, textBounds, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.FromArgb(192, 0, 0, 0), ColorUtility.Transparent);

				bounds.Y += textSize.Height + UIElementSize.StandardPadding * 2;
				bounds.Height -= textSize.Height + UIElementSize.StandardPadding * 2;
			}

			// Determine the sizes of all controls at the bottom.
			//
			int width = (bounds.Width - UIElementSize.StandardPadding) / 2;
			this.resetPasswordBounds = new Rectangle(bounds.X, bounds.Bottom - ButtonHeight, width, ButtonHeight);
			this.loginBounds = new Rectangle(bounds.Right - width, bounds.Bottom - ButtonHeight, width, ButtonHeight);

			// Draw the login buttons.
			//
			var canLogin = (this.Busy == false);
			// Reset is greyed only while busy, because an empty email is handled with a message
			// when it is tapped.
			this.DrawButton(context, this.resetPasswordBounds, canLogin ? ColorUtility.FromArgb(21, 115, 216) : ColorUtility.Gray, null, LanguageStrings.ButtonResetPassword2);

			canLogin = (this.Busy == false && this.CanLogin());
			this.DrawButton(context, this.loginBounds, canLogin ? ColorUtility.FromArgb(57, 153, 38) : ColorUtility.Gray, null, LanguageStrings.ButtonLogIn);

			// Modify the remaining space.
			//
			bounds.Height -= ButtonHeight + UIElementSize.StandardPadding;

			// This is how much we would like to reserve for edit boxes and such
			// in one fell swoop
			//
			var idealFreeHeight = textFieldHeight * 2 + UIElementSize.StandardPadding * 2 + busyIndicatorSize;
			// Adding and then removing busyIndicatorSize leaves two fields and two paddings.
			idealFreeHeight -= busyIndicatorSize;
			// Room for the note row, matching PerformLayout.
			idealFreeHeight += textFieldHeight + UIElementSize.StandardPadding;

			// Draw the help text.
			//
			using (Font helpFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				Size helpSize = context.MeasureText(LanguageStrings.HelpLogin, helpFont, new Size(bounds.Width, int.MaxValue));

				// The help text is drawn only if that room still remains below it; PerformLayout
				// must decide the same way, or the fields move under the text.
				if (bounds.Height - helpSize.Height >= idealFreeHeight)
				{
					context.DrawText(LanguageStrings.HelpLogin, helpFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, helpSize.Height), TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.FromArgb(180, 0, 0, 0), ColorUtility.Transparent);
					bounds.Y += helpSize.Height + UIElementSize.StandardPadding;
					bounds.Height -= helpSize.Height + UIElementSize.StandardPadding;
				}
			}
		}

		protected override void PerformLayout(Rectangle bounds)
		{
			// We just need padding top and bottom since left and right will be
			// padded in any case since this view is hosting a table view.
			//
			bounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			// This is how much we would like to reserve for edit boxes and such
			// in one fell swoop
			//
			var idealFreeHeight = textFieldHeight * 2 + UIElementSize.StandardPadding * 2 + busyIndicatorSize;
			idealFreeHeight -= busyIndicatorSize;
			// Layout also keeps room for a third row, and Draw applies the same help test, so the
			// text is drawn only where its space is reserved.
			idealFreeHeight += textFieldHeight + UIElementSize.StandardPadding;

			using (Font headingFont = this.CreateHeadingFont())
			{
				// Measure the size of the text we need.
				//
				Size textSize = IndependentText.MeasureText("AaBbCc", headingFont, new SizeF(Single.MaxValue, Single.MaxValue));

				bounds.Y += textSize.Height + UIElementSize.StandardPadding * 2;
				bounds.Height -= textSize.Height + UIElementSize.StandardPadding * 2;
			}

			bounds.Height -= SetupView.ButtonHeight + UIElementSize.StandardPadding;

			using (Font helpFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				Size helpSize = IndependentText.MeasureText(LanguageStrings.HelpLogin, helpFont, new SizeF(bounds.Width, Single.MaxValue));

				// Only reserve space for the help text if we have space for it
				//
				if (bounds.Height - helpSize.Height >= idealFreeHeight)
				{
					bounds.Y += helpSize.Height + UIElementSize.StandardPadding;
					bounds.Height -= helpSize.Height + UIElementSize.StandardPadding;
				}
			}

			// The fields are centred horizontally and at most 50 mm wide.
			int width = Math.Min(bounds.Width, (int)ScaledRendering.MM(50));

			// Position controls differently if we have plenty of space. Otherwise stick them to the top under
			// the help text.
			//
			if (bounds.Height > idealFreeHeight)
			{
				// Center the available space.
				//
				var offset = bounds.Height - idealFreeHeight;
				// Only the upper half of the spare height is removed, so the rows move down by
				// half the spare space.
				bounds.Y += offset / 2;
				bounds.Height -= offset / 2;
			}

			// Arrange the login and password text fields.
			//
			this.textLogin.Layout(new Rectangle(bounds.X + bounds.Width / 2 - width / 2, bounds.Y, width, textFieldHeight));
			bounds.Y += textFieldHeight + UIElementSize.StandardPadding;
			bounds.Height -= textFieldHeight + UIElementSize.StandardPadding;

			this.textPassword.Layout(new Rectangle(bounds.X + bounds.Width / 2 - width / 2, bounds.Y, width, textFieldHeight));
			bounds.Y += textFieldHeight + UIElementSize.StandardPadding;
			bounds.Height -= textFieldHeight + UIElementSize.StandardPadding;

			// The note uses the size measured in OnMeasure, at most the view width minus two
			// paddings.
			this.textTrialLink.Layout(new Rectangle(bounds.X + bounds.Width / 2 - this.textTrialLink.MeasuredWidth / 2, bounds.Y, this.textTrialLink.MeasuredWidth, this.textTrialLink.MeasuredHeight));
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int max = this.MeasuredWidth;
			max -= UIElementSize.StandardPadding * 2;
			this.textTrialLink.Measure(MeasureSpec.MakeMeasureSpec(max, MeasureSpecMode.AtMost), heightMeasureSpec);
		}

		protected override void OnTap(PointF point)
		{
			// Every tap is ignored during a request, so it cannot be sent twice.
			if (this.Busy)
				return;

			if (this.resetPasswordBounds.Contains(Point.Round(point)))
			{
				// The email is trimmed; a blank one shows instructions instead of starting a
				// reset.
				if (this.textLogin.Text.Trim().Length != 0)
				{
					this.loginHelper.ResetPassword(this.textLogin.Text.Trim());
				}
				else
				{
					UserInterfaceServices.Instance.ShowMessage("Enter your email address then press this button again to begin the password reset process.");
				}
			}
			else if (this.loginBounds.Contains(Point.Round(point)) && this.CanLogin())
			{
				this.Login();
			}
		}

		private void Login()
		{
			// Both email and password are trimmed before they are sent.
			this.loginHelper.Login(this.textLogin.Text.Trim(), this.textPassword.Text.Trim());
		}

		private bool CanLogin()
		{
			return this.textLogin.Text.Trim().Length != 0 && this.textPassword.Text.Trim().Length != 0;
		}

		protected internal override void OnShown()
		{
			this.textLogin.RequestFocus();
			// Focusing the field does not open the keyboard on its own, so it is requested
			// explicitly.
			InputMethodManager imm = (InputMethodManager)this.textLogin.Context.GetSystemService(Android.Content.Context.InputMethodService);
			imm.ShowSoftInput(this.textLogin, ShowFlags.Implicit);
		}

		private bool Busy
		{
			get
			{
				return this.busy;
			}
			set
			{
				// Changes only when the value differs, so fields and redraw update once per
				// switch.
				if (value != this.busy)
				{
					this.busy = value;
					this.textLogin.Enabled = !this.busy;
					this.textPassword.Enabled = !this.busy;
					this.Invalidate();
				}
			}
		}

		protected virtual void OnLoginDone(EventArgs e)
		{
			if (this.LoginDone != null)
				this.LoginDone(this, e);
		}

		private void OnTextFieldEditingChanged(object sender, EventArgs e)
		{
			// Redraws so the log-in button colour follows whether both fields are filled.
			this.Invalidate();
		}

		private void OnLoginHelperBusyChanged(object sender, EventArgs e)
		{
			this.Busy = this.loginHelper.Busy;
		}

		private void OnLoginHelperSucceeded(object sender, EventArgs e)
		{
			this.OnLoginDone(EventArgs.Empty);
		}

		/// <summary>
		/// Capped at 80 by 90 mm.
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			float width = Math.Min(availableWidth, ScaledRendering.MM(80));
			float height = Math.Min(availableHeight, ScaledRendering.MM(90));
			return new SizeF(width, height);
		}

		public bool NotifyEnterKeyPressed(bool movingNext)
		{
			if (this.Busy == false && this.CanLogin())
			{
				this.Login();
			}

			// Always returns true, reporting the key as handled even when login is not possible.
			return true;
		}
	}
}
