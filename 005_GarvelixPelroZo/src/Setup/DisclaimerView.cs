/*
 * Draws a setup page with a heading, the disclaimer, optional licence text and two buttons: one
 * opens a language picker and the other reports agreement through AgreeClicked. Draw works inside
 * the padded bounds. It places the title at the top, then the buttons and licence at the bottom,
 * and fills what is left with the disclaimer. It stores the button rectangles that OnTap
 * hit-tests, so taps only register after a draw. The language choice is a culture name kept in a
 * text file in the app's files directory. SetInitialLanguage reads or creates that file at
 * startup, and SwitchLanguage applies a new culture at once and overwrites the file.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;

using Font = System.Drawing.Font;
using Rectangle = System.Drawing.Rectangle;
using PointF = System.Drawing.PointF;
using Size = System.Drawing.Size;
using SizeF = System.Drawing.SizeF;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.Aviation;
using SkyDemonGraphicResources = Garvelix.PelroZo.PelroZoGraphicResources;

namespace Garvelix.PelroZo.Setup
{
    /// <summary>
    /// Provides a screen that displays the disclaimer for use of SkyDemon.
    /// </summary>
    class DisclaimerView : SetupView
    {
		/// <summary>
		/// Refilled from the current culture's strings on every draw, so a language switch shows at
		/// the next redraw.
		/// </summary>
		string titleText;
		string disclaimerText;

		string licenseText;

		/// <summary>
		/// Recorded during Draw and empty before the first draw, so no tap can match them until
		/// then.
		/// </summary>
		Rectangle languageButtonBounds;
		Rectangle agreeButtonBounds;

        /// <summary>
        /// Occurs when the user has clicked on the I Agree button.
        /// </summary>
		public event EventHandler AgreeClicked;

        #region Events

        protected virtual void OnAgreeClicked(EventArgs e)
		{
			if (AgreeClicked != null)
				AgreeClicked(this, e);
		}              

        /// <summary>
        /// The tap point is truncated to integers, and the agree button is tested before the
        /// language button.
        /// </summary>
        protected override void OnTap(PointF point)
        {
			// The tap areas are the drawn button rectangles.
			if (this.agreeButtonBounds.Contains((int)point.X, (int)point.Y))
				OnAgreeClicked(EventArgs.Empty);
			else if (this.languageButtonBounds.Contains((int)point.X, (int)point.Y))
				OnLanguageClicked(EventArgs.Empty);
        }


        /// <summary>
        /// Keeps the invisible anchor view over the language button, using the rectangle from the
        /// last Draw, so the action sheet opens from that spot.
        /// </summary>
        protected override void PerformLayout(Rectangle bounds)
        {
			if (this.dummyLanguageButtonView != null)
				this.dummyLanguageButtonView.Layout(this.languageButtonBounds);
        }

        #endregion


		/// <summary>
		/// The transparent anchor view is created on the first tap and reused after that.
		/// </summary>
		void OnLanguageClicked(EventArgs e)
		{
			if (this.dummyLanguageButtonView == null)
			{
				this.dummyLanguageButtonView = new View(Context);
				this.dummyLanguageButtonView.SetBackgroundColor(Color.Transparent);
				AddView(this.dummyLanguageButtonView);
			}

			var sheet = new SimpleActionSheet(null);
			// Buttons are added in this order, so ev.ButtonIndex indexes straight back into this
			// array.
			string[] cultures = { "en-GB", "fr-FR", "de-DE", "it-IT", "sv-SE", "hu-HU", "es-ES", "pl-PL" };

            // Each button shows the language's own name, read from LanguageName under that
            // culture.
            foreach (var culture in cultures)
			{
				// There's something freaky going on with the Resources, this is a workaround for the moment.
				var name = Properties.LanguageStrings.ResourceManager.GetString("LanguageName", new System.Globalization.CultureInfo(culture));
				sheet.AddButton(name);
			}

			sheet.ButtonClicked += (sender, ev) =>
			{
				SwitchLanguage(cultures[ev.ButtonIndex]);
			};

			sheet.Show(this, this.dummyLanguageButtonView);
		}


		/// <summary>
		/// The country-based guess is used only when no saved file exists, and in that case it is
		/// written so later starts read it. For example, on a device in Austria with no file, de-DE
		/// is saved and applied. A read or write failure keeps the guess, and a culture that cannot
		/// be built leaves the strings' culture unchanged.
		/// </summary>
		public static void SetInitialLanguage()
		{
			string language = SetupView.GuessInitialLanguage();
			
			try
			{
				if (FileSystem.FileExists(SavedCultureFile))
					language = System.IO.File.ReadAllText(SavedCultureFile, System.Text.Encoding.UTF8);
				else
					System.IO.File.WriteAllText(SavedCultureFile, language, System.Text.Encoding.UTF8);	
			}
			catch
			{
				// the code will try to open an invalid locale; a "catch" is added to avoid crashing the app
			}

			try
			{
				Properties.LanguageStrings.Culture = new System.Globalization.CultureInfo(language);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The culture is applied and a redraw requested before saving. If the write fails, the
		/// language still changes for this session and an error message is shown.
		/// </summary>
		void SwitchLanguage(string culture)
		{
			Properties.LanguageStrings.Culture = new System.Globalization.CultureInfo(culture);
			this.Invalidate();

			try
			{
				System.IO.File.WriteAllText(SavedCultureFile, culture, System.Text.Encoding.UTF8);
			}
			catch (Exception ex)
			{
				string message = "Your language preference will take effect for this session but we were unable to save it." + Environment.NewLine + Environment.NewLine + ex.Message;
				UserInterfaceServices.Instance.ShowErrorMessage(message);
			}
		}


		/// <summary>
		/// Resolved on every access from the current activity's files directory, so a current
		/// activity must exist.
		/// </summary>
		public static string SavedCultureFile
		{
			get { return System.IO.Path.Combine(((Context)UserInterfaceHelpers.CurrentActivity).FilesDir.AbsolutePath, "culture.txt"); }
		}

		void EnsureText()
		{
			this.titleText = Properties.LanguageStrings.HeadingWelcome;
			this.disclaimerText = Properties.LanguageStrings.NoticeDisclaimer;
		}

        protected override void Draw(DrawingContext context)
        {
			EnsureText();

			var bounds = this.Bounds;
			// All layout happens inside a margin of standard padding.
			bounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			using (var headingFont = CreateHeadingFont())
			using (var fontToFit = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, bounds.Width, this.titleText))
			{
				// Takes the smaller of the heading font and a font sized so the title fits the
				// width.
				var font = fontToFit.Size < headingFont.Size ? fontToFit : headingFont;

				var size = context.MeasureText(this.titleText, font);
                // This stops the title jumping between one and two lines, depending on whether the phone is in landscape or portrait mode.
			    size.Height = Math.Max(size.Height, (int)ScaledRendering.MM(10f));

				var rect = new Rectangle(bounds.X,
				                         bounds.Y,
				                         bounds.Width, (int)size.Height);
				context.DrawText(this.titleText, font, rect, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.FromArgb(0xc0, 0x00, 0x00, 0x00), ColorUtility.Transparent);

				// The title height plus double padding is taken off the top.
				bounds.Y += size.Height + UIElementSize.StandardPadding * 2;
				bounds.Height -= size.Height + UIElementSize.StandardPadding * 2;
			}

			// Two equal buttons share the width with one padding between them; for example, a
			// width of 300 and padding 10 give 145 each.
			int buttonWidth = (bounds.Width - UIElementSize.StandardPadding) / 2;

			this.languageButtonBounds = new Rectangle(bounds.X,
			                                     bounds.Bottom - ButtonHeight,
			                                     buttonWidth,
			                                     ButtonHeight);
			DrawButton(context, this.languageButtonBounds, ColorUtility.FromArgb(0x15, 0x73, 0xd8), 
			           GetLanguageImage(),
			           Properties.LanguageStrings.LanguageName);

			var agreeBounds = new Rectangle(bounds.Right - buttonWidth,
			                                     bounds.Bottom - ButtonHeight,
			                                     buttonWidth,
			                                     ButtonHeight);
			this.agreeButtonBounds = agreeBounds;
			DrawButton(context, agreeBounds,  ColorUtility.FromArgb(0x39, 0x99, 0x26), 
			           null,
			           Properties.LanguageStrings.ButtonIAgree);
							
			// The button row plus one padding is taken off the bottom.
			bounds.Height -= ButtonHeight + UIElementSize.StandardPadding;


			if (LicenseText != null)
			{
				using (var font = FontSizing.CreateReadingFont(SdFontSize.Medium))
				{
					var size = context.MeasureText(LicenseText, font, new Size(bounds.Width, int.MaxValue));

					// The minimum licence height is applied only when the remaining area is more
					// than 60 mm in both directions.
					if (bounds.Width > ScaledRendering.MM(60f) && bounds.Height > ScaledRendering.MM(60f))
					{
						// This stops the licence text jumping between one and two lines, depending on whether the phone is in landscape or portrait mode.
						size.Height = Math.Max(size.Height, (int)ScaledRendering.MM(10f)); 
					}

					// The licence block sits at the bottom of what remains, just above the
					// buttons.
					var rect = new Rectangle(bounds.X,
					                         bounds.Bottom - size.Height,
					                         bounds.Width, (int)size.Height);

					context.DrawRectangle(rect, new SkyDemonSolidBrush(ColorUtility.FromArgb(0x0f, 0x00, 0x00, 0x00)));
					context.DrawText(LicenseText, font, rect, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.FromArgb(0x72, 0x30, 0x52), ColorUtility.Transparent);

					bounds.Height -= size.Height + UIElementSize.StandardPadding;
				}
			}

			using (var font = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				var textBounds = bounds;
				textBounds.Inflate(-(int)ScaledRendering.MM(5f), 0);

				var size = context.MeasureText(this.disclaimerText, font, new Size(textBounds.Width, int.MaxValue));

				// The disclaimer is measured as wrapped text in the bounds narrowed by 5 mm on
				// each side. If it fits, it is drawn there; otherwise the fit routine draws it in
				// the full remaining bounds.
				if (size.Height <= textBounds.Height)
				{
					context.DrawText(this.disclaimerText, font, textBounds, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.FromArgb(0xb4, 0x00, 0x00, 0x00), ColorUtility.Transparent);
				}
				else
				{
					IndependentText.DrawTextToFit(context, this.disclaimerText, font, bounds, TextHAlign.Center, TextVAlign.Middle, ColorUtility.FromArgb(0xb4, 0x00, 0x00, 0x00), ColorUtility.Transparent);
				}
			}
		}
        
        Android.Views.View dummyLanguageButtonView;

		/// <summary>
		/// Maps the culture's two-letter language code to a flag; English, any unlisted language,
		/// or any exception gives the UK flag.
		/// </summary>
		private Bitmap GetLanguageImage()
		{
			try
			{
				switch (Properties.LanguageStrings.Culture.TwoLetterISOLanguageName.ToLowerInvariant())
				{
					case "de":
						return SkyDemonGraphicResources.GermanyFlag;
					case "fr":
						return SkyDemonGraphicResources.FranceFlag;
					case "it":
						return SkyDemonGraphicResources.ItalyFlag;
					case "sv":
						return SkyDemonGraphicResources.SwedenFlag;
					case "hu":
						return SkyDemonGraphicResources.HungaryFlag;
					case "es":
						return SkyDemonGraphicResources.SpainFlag;
					case "pl":
						return SkyDemonGraphicResources.PolandFlag;
					case "en":
					default:
						return SkyDemonGraphicResources.UkFlag;
				}
			}
			catch
			{
				return SkyDemonGraphicResources.UkFlag;
			}
		}


        /// <summary>
        /// Asks for at most 80 by 90 mm, shrinking to whatever space is available.
        /// </summary>
        public override SizeF Measure(int availableWidth, int availableHeight)
        {           
            float width = Math.Min(availableWidth, ScaledRendering.MM(80f));
			float height = Math.Min(availableHeight, ScaledRendering.MM(90f));
			return new SizeF(width, height);
        }


		/// <summary>
		/// Gets or sets the license text
		/// </summary>
		public string LicenseText
		{
			get { return this.licenseText; }
			set
			{
				// Redraws only when the text changes; a null value leaves out the licence block
				// entirely.
				if (value != this.licenseText)
				{
					this.licenseText = value;
					this.Invalidate();
				}
			}
		}
	}
}
