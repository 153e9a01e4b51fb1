using System.IO;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Runtime;

using Font = System.Drawing.Font;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Setup
{
    /// <summary>
    /// Base class for a view that is shown as one page in the setup wizard 
    /// </summary>
    class SetupView : BasicViewWithChildSupport
    {
		/// <summary>
		/// Gets or sets the button height used
		/// </summary>
		public static int ButtonHeight = ScaledRendering.HitTestSize;

		/// <summary>
		/// Initialises a new instance of the <see cref="SetupView" /> class.
		/// </summary>
		public SetupView()
		{
		}

		protected override void DrawBackground(DrawingContext context)
		{
            var back = ColorUtility.FromArgb(0xaa, 0xff, 0xff, 0xff);

            context.DrawRectangle(Bounds, new SkyDemonSolidBrush(back));           
            context.DrawRadialGradient(Bounds, new Color[] { back, ColorUtility.FromArgb(0x00, back) }, new float[] { 0f, 1f });            
		}

		/// <summary>
		/// Draws a button with the specified image and text
		/// </summary>
		protected void DrawButton(DrawingContext context,
		                          Rectangle bounds, Color foreColor,
		                          Bitmap image, string text)
		{
            // A radius of half the height gives the button fully rounded ends.
            using (var path = DrawingExtensions.CreateRoundedRectangle(bounds, bounds.Height * 0.5f))
            {            
                var highlightedForeColor = ColorUtility.InterpolateColors(foreColor, ColorUtility.White, 0.8f);

                context.DrawPath(path, new SkyDemonSolidBrush(ColorUtility.FromArgb(0x80, highlightedForeColor)));
            }

			using (var font = FontSizing.CreateReadingFont(SdFontSize.Large))
            using (var drawFont = FontSizing.CreateFontVariant(font, true, false, 1f))
			{
				int textWidth = context.MeasureText(text, drawFont).Width;

                if (image != null)
				{
					int imageSize = (int)ScaledRendering.MM(5f);
                    int totalWidth = imageSize + UIElementSize.StandardPadding + textWidth;

					var x = bounds.X + bounds.Width / 2 - totalWidth / 2;

					context.DrawImage(image, 
						              new RectangleF(x, 
					                                 bounds.Y + bounds.Height / 2 - imageSize / 2, 
					                                 imageSize,
					                                 imageSize));

					// With an image, the image and the text are centred together as one group, and
					// the text is drawn just to the right of the image.
					bounds.X = x + imageSize + UIElementSize.StandardPadding;
					bounds.Width = textWidth;
				}

                context.DrawText(text, drawFont, bounds, TextHAlign.Center, TextVAlign.Middle, false, foreColor, ColorUtility.Transparent);
			}
		}

		/// <summary>
		/// Creates the font used for page headings
		/// </summary>
		protected virtual Font CreateHeadingFont()
		{
			return FontSizing.CreateReadingFont(ScaledRendering.IsPhone ? 24 : 30, TypefaceStyle.Normal);
		}


		/// <summary>
		/// Responds when the view is shown
		/// </summary>
		protected internal virtual void OnShown()
		{
		}


        /// <summary>
        /// Gets the next required setup step.
        /// </summary>
        /// <param name="environment">The application environment.</param>
        public static SetupStep GetNextRequiredSetupStep(ApplicationEnvironment environment)
		{
            // Checks run in priority order: licensing first, then first-run options, then chart
            // data.
            if (!environment.Licensing.CanStartSoftware)
                return SetupStep.Login;

            if (environment.Options.LastDisplayOptions.FirstTime)
                return SetupStep.FirstTime;

            if (IsChartSetupNeeded())
                return SetupStep.ChartSelection;

            return SetupStep.None;
		}

		/// <summary>
		/// Determines whether chart data still needs to be set up.
		/// </summary>
		static bool IsChartSetupNeeded()
		{
			// Check that there's enough in the charts path for us to run
			bool haveCharts = Directory.GetFiles(StorageServices.Instance.ChartsPath, "*.skydata").Length > 0;
			bool haveDem = Directory.GetFiles(StorageServices.Instance.ChartsPath, "*.DEM").Length > 0;

			// Setup is needed unless at least one chart file and one DEM file are both present.
			return !haveCharts || !haveDem;
		}

		public static string GuessInitialLanguage()
		{
			switch (MappingOptions.GetCurrentCountry())
			{
				// These German-speaking countries all map to German.
				case "DE": // Germany
				case "CH": // Switzerland
				case "AT": // Austria
				case "LI": // Liechtenstein
					return "de-DE";
				case "FR":
					return "fr-FR";
				case "IT":
					return "it-IT";
				case "SE":
					return "sv-SE";
				case "HU":
					return "hu-HU";
				case "ES":
					return "es-ES";
				case "PL":
					return "pl-PL";
				default:
					return "en-GB";
			}
		}
    }
}
