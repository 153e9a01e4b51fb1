/*
 * Runs the app's launch screen: it shows a welcome and disclaimer view, and once the user agrees
 * it sends them to one of three places. Users without a usable license get a login dialog, users
 * with no chart files get a chart selection screen, and everyone else goes on to the main
 * activity. Login success and the end of chart selection both run the same check again, so the
 * user moves forward one step at a time until nothing is missing. The same code defines the
 * welcome view, its language picker popover, and a progress bar drawn as an aircraft moving along
 * a route.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Graphics;
using Android.Hardware;
using Android.Provider;
using Android.Net;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Setup;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;

using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo 
{
	/// <summary>
	/// NoHistory keeps this screen off the back stack, so it is dropped once the main activity
	/// starts; MainLauncher makes it the entry point.
	/// </summary>
	[Activity (Name="aero.pelrozo.pelrozoandroid.SplashActivity", Icon="@drawable/icon", Theme="@style/Theme.Splash", MainLauncher = true, NoHistory=true, LaunchMode=LaunchMode.SingleTask)]
    public class SplashActivity : Activity, ITextEnterKeyListener
    {
		/// <summary>
		/// Id passed to ShowDialog; OnCreateDialog and OnPrepareDialog use it to recognise the
		/// login dialog.
		/// </summary>
		static int LOGINDIALOG = 0;
		
		WelcomeView welcomeView;
		LoginHelper loginHelper;
		/// <summary>
		/// Set in OnPrepareDialog each time the dialog is shown, so NotifyEnterKeyPressed can
		/// dismiss the dialog currently on screen.
		/// </summary>
		Dialog loginDialog;
		/// <summary>
		/// Both fields are refreshed from the shown dialog's views and are read by the button
		/// handlers.
		/// </summary>
		EditText textLogin;
		EditText textPassword;

        /// <summary>
        /// Storage must be set up first, because the crash log path is built from its settings
        /// folder. The other services are set up before the welcome view is built; the view itself
        /// relies on UserInterfaceHelpers.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate (bundle);
			
			StorageServices.Initialize(this);
			CrashReporter.CrashFile = System.IO.Path.Combine(StorageServices.Instance.SettingsPath, "debug.log");
			ScaledRendering.Initialize(this);
			UserInterfaceServices.Instance = new UserInterfaceServices(this);
			UserInterfaceHelpers.Initialize(this);
			PelroZoGraphicResources.Initialize(this);

			welcomeView = new WelcomeView(this);
			welcomeView.UserAgreed += new EventHandler(OnUserAgreed);
			this.SetContentView(welcomeView);

			// The license line is shown only when a planning license exists; otherwise LicenseText
			// stays null and no space is reserved for it.
			LicensingService service = new LicensingService();
			if (service.Licenses.PlanningLicense != null) {
				welcomeView.LicenseText = service.Licenses.FriendlyLicenseState;
			}
        }
		
		/// <summary>
		/// Handles both the agree button and a successful login, because the helper's
		/// LoginSucceeded event is wired here too.
		/// </summary>
		void OnUserAgreed(object sender, EventArgs e) {
			Console.WriteLine("User Agreed");
			ShowLoginOrProceed();
		}
		
		/// <summary>
		/// Uses a fresh LicensingService on each call, so a login that just succeeded is seen on
		/// the next pass.
		/// </summary>
		void ShowLoginOrProceed() {
			LicensingService licensingService = new LicensingService();
			if (!licensingService.CanStartSoftware) {
				ShowDialog(LOGINDIALOG);
			} else if (IsChartSetupNeeded()) {
				InternetConnectivity internetConnectivity = new InternetConnectivity(ApplicationEnvironment.ProductName, ApplicationEnvironment.ProductVersion.ToString(), licensingService);
				ChartSelectionScreen screen = new ChartSelectionScreen(this, null, internetConnectivity, licensingService.Licenses);
				screen.Done += new EventHandler(OnChartSelectionDone);
				// When the modal screen raises Done, OnChartSelectionDone runs this check again.
				UserInterfaceHelpers.LaunchModally(screen, welcomeView, true);
			} else {
				// Hides the buttons and spins the orb while the main activity starts.
				welcomeView.Busy = true;
				StartActivity(typeof(Activity1));
			}
		}
		
		/// <summary>
		/// Unsubscribes first, so a later chart screen cannot fire this handler twice.
		/// </summary>
		void OnChartSelectionDone(object sender, EventArgs e) {
			((ChartSelectionScreen)sender).Done -= new EventHandler(OnChartSelectionDone);
			ShowLoginOrProceed();
		}
		
		/// <summary>
		/// Chart setup is needed when the charts folder holds no .skydata files. Directory.GetFiles
		/// throws if that folder does not exist.
		/// </summary>
		bool IsChartSetupNeeded() {
			return Directory.GetFiles(StorageServices.Instance.ChartsPath, "*.skydata").Length == 0;
		}
		
		public override void OnBackPressed()
		{
			// Back closes the language popover before it leaves the welcome screen.
			if (UserInterfaceHelpers.CurrentFloatingViewHost != null)
			{
				UserInterfaceHelpers.DismissPopovers();
				return;
			}
			base.OnBackPressed();
		}
		
		/// <summary>
		/// Android calls this on every showing of a managed dialog, while OnCreateDialog runs only
		/// once per id. The view references are therefore fetched here.
		/// </summary>
		protected override void OnPrepareDialog (int id, Dialog dialog)
		{
			base.OnPrepareDialog (id, dialog);
			if (id == LOGINDIALOG) {
				loginDialog = dialog;
				textLogin = (EditText)dialog.FindViewById(Resource.Id.dialogLogin);
				textPassword = (EditText)dialog.FindViewById(Resource.Id.textPassword);
				// Lets the keyboard's enter or action key on the password field submit the login
				// through NotifyEnterKeyPressed.
				textPassword.SetOnEditorActionListener(new Listener(this));
			}
		}
		
		protected override Dialog OnCreateDialog (int id)
		{
			if (id == LOGINDIALOG) {
				View dialogView = LayoutInflater.Inflate(Resource.Layout.dialog_login, null);
				AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(this);
				dialogBuilder.SetTitle(LanguageStrings.ButtonLogIn);
				dialogBuilder.SetView(dialogView);
				dialogBuilder.SetPositiveButton(LanguageStrings.ButtonLogIn, OnLogInButtonClick);
				dialogBuilder.SetNeutralButton("Reset Password", OnResetPasswordButtonClick);
				return dialogBuilder.Create();
			}
			// Only the login dialog id is handled; any other id is rejected.
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// Needs only the email field; an empty or whitespace-only address shows a message instead.
		/// </summary>
		void OnResetPasswordButtonClick(object sender, DialogClickEventArgs e) {
			if (textLogin.Text.Trim().Length == 0) {
				UserInterfaceServices.Instance.ShowMessage("You must enter your email address to reset your password.");
			} else {
				EnsureLoginHelper();
				loginHelper.ResetPassword(textLogin.Text.Trim());
			}
		}
		
		/// <summary>
		/// Creates the helper once, so its events are subscribed only once however many times the
		/// buttons are pressed.
		/// </summary>
		void EnsureLoginHelper() {
			if (loginHelper == null) {
				loginHelper = new LoginHelper(new LicensingService());
				loginHelper.LoginSucceeded += new EventHandler(OnUserAgreed);
				loginHelper.BusyChanged += new EventHandler(OnLoginHelperBusyChanged);
			}
		}
		
		/// <summary>
		/// Both fields are trimmed before the check and before being sent, so whitespace-only input
		/// counts as empty.
		/// </summary>
		void OnLogInButtonClick(object sender, DialogClickEventArgs e) {
			if (textLogin.Text.Trim().Length == 0 || textPassword.Text.Trim().Length == 0) {
				UserInterfaceServices.Instance.ShowMessage("You must enter your email address and PelroZo password to continue.");
			} else {
				EnsureLoginHelper();
				loginHelper.Login(textLogin.Text.Trim(), textPassword.Text.Trim());
			}
		}
		
		/// <summary>
		/// Mirrors the helper's busy state onto the welcome view, which hides the buttons and shows
		/// the spinner.
		/// </summary>
		void OnLoginHelperBusyChanged(object sender, EventArgs e) {
			welcomeView.Busy = loginHelper.Busy;
		}
		
		#region ITextEnterKeyListener
		public void NotifyEditingShouldCommit () {}
		
		/// <summary>
		/// Does the same as the Log In button, after dismissing the dialog by hand because no
		/// button click closed it. Returns true to mark the key as handled.
		/// </summary>
		public bool NotifyEnterKeyPressed (bool movingNext)
		{
			loginDialog.Dismiss();
			OnLogInButtonClick(null, null);
			return true;
		}
		#endregion

    }
	
	class LanguageSelectionScreen : SimpleTableViewController {
		public event EventHandler LanguageChanged;
		
		public LanguageSelectionScreen(Context context) : base(context) {
		}
		
		protected virtual void OnLanguageChanged(EventArgs e) {
			if (LanguageChanged != null) {
				LanguageChanged(this, e);
			}
		}
		
		/// <summary>
		/// Builds one row for each of the five supported cultures. Each row's label is the
		/// LanguageName resource looked up in that culture, so every language is listed under its
		/// own name.
		/// </summary>
		protected override TableViewItemSource PopulateCore () {
			List<TableViewItem> items = new List<TableViewItem>();
			foreach (string culture in new string[]{"en-GB", "fr-FR", "de-DE", "it-IT", "sv-SE"}) {
				string cultureLanguageName = LanguageStrings.ResourceManager.GetString("LanguageName", new System.Globalization.CultureInfo(culture));
				TableViewItem item = new TableViewItem(cultureLanguageName);
				// The culture code is stored on the row so the click handler can apply it.
				item.Tag = culture;
				item.Clicked += new EventHandler(OnLanguageItemClicked);
				items.Add(item);
			}
			return new TableViewItemSource(items);
		}
		
		void OnLanguageItemClicked(object sender, EventArgs e) {
			UserInterfaceHelpers.DismissPopovers();
			// Closes the popover before switching the culture; the LanguageChanged event then lets
			// the welcome view reload its text.
			LanguageStrings.Culture = new System.Globalization.CultureInfo((string)((TableViewItem)sender).Tag);
			OnLanguageChanged(e);
		}
	}
	
	/// <summary>
	/// Custom layout that positions its own children. Draw paints the title, disclaimer and license
	/// text directly instead of using text views.
	/// </summary>
	class WelcomeView : ViewGroup {
		SkdColorButton buttonLanguage;
		SkdColorButton buttonAgree;
		ImageView imageOrb;
		/// <summary>
		/// Initialised on first use of WelcomeView and never updated afterwards.
		/// </summary>
		static int BUTTONWIDTH = UIElementSize.ButtonSize.Width;
		static int BUTTONHEIGHT = UIElementSize.ButtonSize.Height;
		string licenseText;
		bool busy;
		/// <summary>
		/// Area left for the title and disclaimer after OnLayout has placed the buttons; Draw reads
		/// it.
		/// </summary>
		Rectangle textBounds;

		public event EventHandler UserAgreed;

		public WelcomeView(Context context) : base (context) {
			// Without this a ViewGroup skips Draw, and the painted text would never appear.
			SetWillNotDraw(false);
			buttonLanguage = SkdColorButton.CreateBlueButton(context, LanguageStrings.LanguageName);
			buttonLanguage.Click += new EventHandler(OnButtonLanguageClick);
			AddView(buttonLanguage);

			buttonAgree = SkdColorButton.CreateGreenButton(context, LanguageStrings.ButtonIAgree);
			buttonAgree.Click += new EventHandler(OnButtonAgreeClick);
			AddView(buttonAgree);
			
			imageOrb = new ImageView(context);
			imageOrb.SetImageResource(Resource.Drawable.floatingorb);
			// Stays hidden until Busy turns it into the spinner.
			imageOrb.Visibility = ViewStates.Invisible;
			AddView(imageOrb);
		}

		public string LicenseText {
			get { return licenseText; }
			set {
				if (value != licenseText) {
					licenseText = value;
					// A layout pass is requested because OnLayout reserves space at the bottom for
					// the license text.
					RequestLayout();
				}
			}
		}
		
		public bool Busy {
			get { return busy; }
			set {
				if (value != busy) {
					busy = value;
					buttonLanguage.Visibility = !busy ? ViewStates.Visible : ViewStates.Invisible;
					buttonAgree.Visibility = !busy ? ViewStates.Visible : ViewStates.Invisible;
					imageOrb.Visibility = !busy ? ViewStates.Invisible : ViewStates.Visible;
					if (busy) {
						// The pivot is half the orb size on both axes, so the orb spins about its
						// own centre. RepeatCount -1 repeats forever, at one turn per 1000 ms.
						RotateAnimation rotateAnimation = new RotateAnimation(0, 360, UIElementSize.SpinningOrbSize / 2, UIElementSize.SpinningOrbSize / 2);
						rotateAnimation.RepeatMode = RepeatMode.Restart;
						rotateAnimation.RepeatCount = -1;
						rotateAnimation.Duration = 1000;
						rotateAnimation.Interpolator = new LinearInterpolator();
						imageOrb.StartAnimation(rotateAnimation);
					} else {
						imageOrb.ClearAnimation();
					}
					Invalidate();
				}
			}
		}

		protected virtual void OnUserAgreed(EventArgs e) {
			if (UserAgreed != null) {
				UserAgreed(this, e);
			}
		}

		void OnButtonAgreeClick(object sender, EventArgs e) {
			OnUserAgreed(e);
		}

		void OnButtonLanguageClick(object sender, EventArgs e) {
			LanguageSelectionScreen screen = new LanguageSelectionScreen(Context);
			screen.LanguageChanged += new EventHandler(OnLanguageChanged);
			UserInterfaceHelpers.LaunchInPopup(screen, buttonLanguage, true);
		}

		void OnLanguageChanged(object sender, EventArgs e) {
			// Only the button labels and the drawing are refreshed; the painted text is reloaded
			// from LanguageStrings on the next Draw.
			SetButtonText();
			Invalidate();
		}

		void SetButtonText() {
			buttonLanguage.Text = LanguageStrings.LanguageName;
			buttonAgree.Text = LanguageStrings.ButtonIAgree;
		}
		
		System.Drawing.Font CreateTitleFont() {
			return FontSizing.CreateReadingFont(FontSizing.NormalFontType.ExtraHuge);
		}

		System.Drawing.Font CreateTextFont() {
			return FontSizing.CreateReadingFont(FontSizing.NormalFontType.ExtraLarge);
		}

		public override void Draw(Canvas canvas) {
			base.Draw(canvas);
			using (DrawingContext context = new DrawingContext(canvas)) {
				// The license text sits in a band along the bottom edge, padded above and below,
				// matching the height OnLayout removed.
				if (LicenseText != null) {
					using (System.Drawing.Font font = CreateLicenseFont()) {
						Size licenseSize = context.MeasureText(LicenseText, font, new Size(Width - UIElementSize.StandardPadding * 2, Height));
						licenseSize.Height += UIElementSize.StandardPadding * 2;
						context.DrawText(LicenseText, font, new Rectangle(0, Height - licenseSize.Height, Width, licenseSize.Height), TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.FromArgb(255, 105, 180), ColorUtility.Black);
					}
				}
				
				// While busy, only the spinner and the license text show.
				if (!Busy) {
					Rectangle titleBounds = textBounds;
					using (System.Drawing.Font font = CreateTitleFont()) {
						Size size = IndependentText.MeasureTextSingleLine(context, LanguageStrings.HeadingWelcome, font);
						IndependentText.DrawTextSingleLine(context, LanguageStrings.HeadingWelcome, font, new PointF(titleBounds.X + titleBounds.Width / 2, titleBounds.Y), size, TextHAlign.Center, TextVAlign.Top, ColorUtility.Yellow, ColorUtility.Black);
						// Moves the top of the area below the title so the disclaimer fills what
						// is left.
						titleBounds.Y += size.Height + UIElementSize.StandardPadding;
						titleBounds.Height -= size.Height + UIElementSize.StandardPadding;
					}
		
					using (System.Drawing.Font font = CreateTextFont()) {
						IndependentText.DrawTextToFit(context, LanguageStrings.NoticeDisclaimer, font, titleBounds, TextHAlign.Center, TextVAlign.Middle, ColorUtility.White, ColorUtility.Black);
					}
				}
			}
		}
		
		/// <summary>
		/// Uses the full size offered and measures only the two buttons. OnLayout needs
		/// buttonLanguage.MeasuredHeight, while the orb gets explicit bounds.
		/// </summary>
		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);
			MeasureChild(buttonLanguage, widthMeasureSpec, heightMeasureSpec);
			MeasureChild(buttonAgree, widthMeasureSpec, heightMeasureSpec);
			SetMeasuredDimension(width, height);
		}
		
		System.Drawing.Font CreateLicenseFont() {
			return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium);
		}
		protected override void OnLayout (bool changed, int l, int t, int r, int b)
		{
			Rectangle clientBounds = new Rectangle(0, 0, r - l, b - t);
			if (LicenseText != null) {
				using (System.Drawing.Font licenseFont = CreateLicenseFont()) {
					Size licenseSize = IndependentText.MeasureText(LicenseText, licenseFont, new SizeF(clientBounds.Width - UIElementSize.StandardPadding * 2, float.MaxValue));
					licenseSize.Height += UIElementSize.StandardPadding * 2;
					clientBounds.Height -= licenseSize.Height;
				}
			}
			// Centres the orb in the area above the license band.
			imageOrb.Layout(new Rectangle(clientBounds.X + clientBounds.Width / 2 - Garvelix.PelroZo.Drawing.UIElementSize.SpinningOrbSize / 2, clientBounds.Y + clientBounds.Height / 2 - Garvelix.PelroZo.Drawing.UIElementSize.SpinningOrbSize / 2, Garvelix.PelroZo.Drawing.UIElementSize.SpinningOrbSize, Garvelix.PelroZo.Drawing.UIElementSize.SpinningOrbSize));
		
			// The content column is at most 80 mm wide and is centred. For example, a 1000 px wide
			// area with 80 mm = 500 px gives x = 500 - 250 = 250 and width 500.
			int width = Math.Min((int)Garvelix.PelroZo.Drawing.ScaledRendering.MM(80), clientBounds.Width - UIElementSize.StandardPadding * 2);
			clientBounds = new Rectangle(clientBounds.X + clientBounds.Width / 2 - width / 2, clientBounds.Y, width, clientBounds.Height);
		
			Size titleSize;
			using (System.Drawing.Font titleFont = CreateTitleFont()) {
				titleSize = IndependentText.MeasureText(LanguageStrings.HeadingWelcome, titleFont, new SizeF(clientBounds.Width, float.MaxValue));
			}
			Size textSize;
			using (System.Drawing.Font textFont = CreateTextFont()) {
				textSize = IndependentText.MeasureText(LanguageStrings.NoticeDisclaimer, textFont, new SizeF(clientBounds.Width, float.MaxValue));
			}
		
			// The column's height is 10% more than title, disclaimer and one button row, capped to
			// fit inside the padding. For example, heights of 60 + 300 + 40 give 440, which is
			// then centred vertically.
			int height = Math.Min((int)((titleSize.Height + textSize.Height + buttonLanguage.MeasuredHeight) * 1.1), clientBounds.Height - UIElementSize.StandardPadding * 2);
			clientBounds = new Rectangle(clientBounds.X, clientBounds.Y + clientBounds.Height / 2 - height / 2, clientBounds.Width, height);		
	
			// The language button sits at the column's bottom-left and the agree button at its
			// bottom-right.
			buttonLanguage.Layout(new Rectangle(clientBounds.X, clientBounds.Bottom - WelcomeView.BUTTONHEIGHT, WelcomeView.BUTTONWIDTH, WelcomeView.BUTTONHEIGHT));
			buttonAgree.Layout(new Rectangle(clientBounds.Right - WelcomeView.BUTTONWIDTH, clientBounds.Bottom - WelcomeView.BUTTONHEIGHT, WelcomeView.BUTTONWIDTH, WelcomeView.BUTTONHEIGHT));
			// Takes the button row and one padding off the bottom; what remains becomes textBounds
			// for Draw.
			clientBounds.Height -= WelcomeView.BUTTONHEIGHT + UIElementSize.StandardPadding;
			textBounds = clientBounds;
		}
	}
	
	class PlaneProgressBar : View {
		float value;
		
		public PlaneProgressBar(Context context) : base(context) {}
		
		/// <summary>
		/// Clamps the input to the range 0 to 1 and redraws only when the stored value changes.
		/// </summary>
		public float Value { 
			get { return value; }
			set {
				value = Math.Max(value, 0F);
				value = Math.Min(value, 1F);
				if (value != this.value) {
					this.value = value;
					Invalidate();
				}
			}
		}
		
		public override void Draw (Canvas canvas)
		{
			base.Draw (canvas);
			using (DrawingContext context = new DrawingContext(canvas)) {
				Rectangle clientBounds = new Rectangle(0, 0, Width, Height);
				
				float size = clientBounds.Height;
				// Draws nothing unless the bar is wider than it is tall, because the route needs
				// length beyond the two end circles.
				if (clientBounds.Width <= size) {
					return;
				}
				
				float routeThickness = Garvelix.PelroZo.Planning.RouteDrawing.GetRouteThickness(size * 0.2F);
				// The route ends are inset by half the height, so the end markers and the plane
				// fit within the bar.
				PointF p0 = new PointF(clientBounds.X + size / 2F, clientBounds.Y + clientBounds.Height / 2);
				PointF p1 = new PointF(clientBounds.Right - size / 2F, clientBounds.Y + clientBounds.Height / 2);
				// A thin rectangle made of the points above and below each end, at 0 and 180
				// degrees and half the route thickness away.
				PointF[] points = new PointF[] {
					PolygonUtilities.GetCirclePoint(p0, routeThickness / 2F, 0),
					PolygonUtilities.GetCirclePoint(p1, routeThickness / 2F, 0),
					PolygonUtilities.GetCirclePoint(p1, routeThickness / 2F, 180),
					PolygonUtilities.GetCirclePoint(p0, routeThickness / 2F, 180)
				};
				Garvelix.PelroZo.Planning.RouteInteractionOverlay.DrawRoute(context, points, false, false, false, true, false);
				
				// Draw turning points
				float turningPointRadius = size * 0.2F;
				Garvelix.PelroZo.Planning.RouteDrawing.DrawTurningPoint(context, new RectangleF(p0.X - turningPointRadius, p0.Y - turningPointRadius, turningPointRadius * 2, turningPointRadius * 2), false, null, null, false);
				Garvelix.PelroZo.Planning.RouteDrawing.DrawTurningPoint(context, new RectangleF(p1.X - turningPointRadius, p1.Y - turningPointRadius, turningPointRadius * 2, turningPointRadius * 2), false, null, null, false);
				
				// Draw some plane
				float centrelineLength = clientBounds.Width - size;
				float centreOffset = centrelineLength * Value;
				// The box is offset by -0.05 times the size, and the plane is drawn at 0.55 times
				// the size into it, so the plane's centre lands on p0.X + centreOffset. For
				// example, with width 300 and height 50 at Value 0.5: 122.5 + 27.5 = 150 = 25 +
				// 125.
				RectangleF symbolArea = new RectangleF((float)clientBounds.X + centreOffset - size * 0.05F, clientBounds.Y, size, size);
				Garvelix.PelroZo.Drawing.AircraftDisplayOptions options = new Garvelix.PelroZo.Drawing.AircraftDisplayOptions();
				// Converts the box height from pixels to inches at the screen's DPI, with a 5%
				// margin.
				options.SymbolSizeInches = symbolArea.Height / Garvelix.PelroZo.Drawing.ScaledRendering.DotsPerInch * 0.95F;
				Garvelix.PelroZo.Drawing.AircraftRendering.DrawPlanAircraft(context, Garvelix.Aviation.AircraftSymbolType.Aeroplane, options, new PointF(symbolArea.X + symbolArea.Width * 0.55F, symbolArea.Y + symbolArea.Height / 2), 90);
			}
		}
	}
}
