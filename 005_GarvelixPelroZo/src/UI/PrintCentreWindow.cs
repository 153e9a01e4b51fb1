/*
 * Shows a print preview of a briefing or debriefing pack and lets the user print it, change page
 * layout, or export the pilot log. The constructor picks an options object by mode. The form then
 * either wraps a document it was given or, on Load, builds a pack from the options. Every document
 * change goes through the Document setter, which applies orientation, printer and page settings
 * and attaches the document to the preview. Margins and the two-per-page choice are written back
 * to the options when the window closes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using BriefingPackOptions = Garvelix.PelroZo.Briefing.BriefingPackOptions;

namespace Garvelix.PelroZo.UI
{
	internal class PrintCentreWindow : Form
	{
		/// <summary>
		/// Created lazily from the shared printer's defaults. It is also assigned as the document's
		/// DefaultPageSettings, so changing it changes the document.
		/// </summary>
		private PageSettings pageSettings;

		/// <summary>
		/// Static, so every instance of this window uses one PrinterSettings, created on first use.
		/// </summary>
		private static PrinterSettings printerSettings;

		private ApplicationEnvironment environment;

		private PelroZoPrintDocumentWrapper document;

		/// <summary>
		/// Selects which options object is read and which pack is built.
		/// </summary>
		private PrintCentreMode mode;

		/// <summary>
		/// Either the briefing or the debriefing options from the environment. Toggles, orientation
		/// and margins are written back into it.
		/// </summary>
		private PrintedOutputOptions printOptions;

		/// <summary>
		/// Only set by the flight-log constructor; it is passed to the debriefing pack builder.
		/// </summary>
		private SavedFlightLog flightLog;

		private IContainer components;

		private TransparentPrintPreviewControl printPreviewControl1;

		private ToolStrip tbrMain;

		private ToolStripButton btnPilotLog;

		private ToolStripButton btnEnrouteCharts;

		private ToolStripButton btnEnroutePlates;

		private ToolStripButton btnWeatherBrief;

		private ToolStripButton btnNotamBrief;

		private ToolStrip tbrSettings;

		private ToolStripButton btnPrint;

		private ToolStripButton btnPageSetup;

		private ToolStripButton btnOrientation;

		private ToolStripButton btnSplit;

		private ToolStripButton btnSplitPage;

		private ToolStripButton btnPreviousPage;

		private ToolStripButton btnNextPage;

		private ToolStripButton btnSettings;

		private ToolStripButton btnEnrouteFeatures;

		private ToolStripButton btnClose;

		private ToolStripButton btnZoomIn;

		private ToolStripButton btnZoomOut;

		private ToolStripButton btnSaveHtml;

		private ToolStripButton btnSaveCsv;

		private ToolStripButton btnWeightBalance;

		private ToolStripSeparator toolStripSeparator1;

		private ToolStripSeparator toolStripSeparator2;

		private ToolStripSeparator toolStripSeparator3;

		private ToolStripSeparator toolStripSeparator4;

		private ToolStripSeparator toolStripSeparator5;

		private ToolStripSeparator toolStripSeparator6;

		/// <summary>
		/// Assigning the same wrapper does nothing. Callers always assign a new wrapper, so the
		/// setter reapplies settings and refreshes the preview.
		/// </summary>
		private PelroZoPrintDocumentWrapper Document
		{
			get
			{
				return document;
			}
			set
			{
				if (value != document)
				{
					document = value;
					// Orientation comes from the saved options each time, so a new pack keeps the
					// last orientation chosen.
					PageSettings.Landscape = printOptions.Landscape;
					Document.PrinterSettings = PrinterSettings;
					document.DefaultPageSettings = PageSettings;
					if (document != printPreviewControl1.Document)
					{
						// With no printers installed the preview is left on its previous document
						// and only a warning is shown.
						if (PrinterSettings.InstalledPrinters.Count == 0)
						{
							string message = "There are no printers installed. PelroZo print-related functionality requires a printer to be installed in order to function properly. You may be able to install a print-to-PDF driver to satisfy this requirement.";
							UserInterfaceServices.Instance.ShowWarningMessage(message);
						}
						else
						{
							printPreviewControl1.Document = document;
							// Zoom is reset to 1.0, and InvalidatePreview returns to the first
							// page.
							printPreviewControl1.Zoom = 1.0;
							InvalidatePreview();
						}
					}
				}
			}
		}

		public static PrinterSettings PrinterSettings
		{
			get
			{
				if (printerSettings == null)
				{
					printerSettings = new PrinterSettings();
				}
				return printerSettings;
			}
		}

		public PageSettings PageSettings
		{
			get
			{
				if (pageSettings == null)
				{
					pageSettings = PrinterSettings.DefaultPageSettings;
					pageSettings.Landscape = printOptions.Landscape;
					// Options hold margins in whole millimetres, while Margins uses hundredths of
					// an inch; 10 mm becomes 39.
					pageSettings.Margins = new Margins(ConvertMMToPrint(printOptions.LeftMarginMM), ConvertMMToPrint(printOptions.RightMarginMM), ConvertMMToPrint(printOptions.TopMarginMM), ConvertMMToPrint(printOptions.BottomMarginMM));
				}
				return pageSettings;
			}
		}

		public PrintCentreWindow(ApplicationEnvironment environment, MultiPrintDocument document, string title, PrintCentreMode mode)
		{
			this.environment = environment;
			this.mode = mode;
			// printOptions must be set before InitializeComponent and the Document setter, which
			// read Landscape and the margins from it.
			if (mode == PrintCentreMode.DebriefingPack)
			{
				printOptions = environment.Options.DebriefingPackOptions;
			}
			else
			{
				printOptions = environment.Options.BriefingPackOptions;
			}
			if (printOptions.TwoPerPage && document != null)
			{
				// The saved two-per-page choice is applied before wrapping, so the first preview
				// is already split.
				document.RequestSplitPage = true;
			}
			// This must run before Document is assigned, because the setter uses
			// printPreviewControl1.
			InitializeComponent();
			Text = title;
			btnSplit.Visible = document != null;
			if (document != null)
			{
				Document = new PelroZoPrintDocumentWrapper(document);
				btnSplit.Checked = document.RequestSplitPage;
				btnSaveHtml.Visible = (document.Documents.Length == 1 && document.Documents[0] is PilotLogPrinter);
				btnSaveCsv.Visible = (document.Documents.Length == 1 && document.Documents[0] is PilotLogPrinter);
			}
			// The inclusion toolbar is shown only when the window builds its own pack, meaning no
			// document was passed in.
			tbrMain.Visible = (Document == null);
		}

		/// <summary>
		/// Chains with a null document, so Load builds the debriefing pack. flightLog is assigned
		/// before Load runs.
		/// </summary>
		public PrintCentreWindow(ApplicationEnvironment environment, SavedFlightLog flightLog)
			: this(environment, null, "Debriefing Pack", PrintCentreMode.DebriefingPack)
		{
			this.flightLog = flightLog;
		}

		/// <summary>
		/// The page setup dialog may have changed the margins, so they are converted back to
		/// millimetres here.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			printOptions.LeftMarginMM = ConvertPrintToMM(PageSettings.Margins.Left);
			printOptions.TopMarginMM = ConvertPrintToMM(PageSettings.Margins.Top);
			printOptions.RightMarginMM = ConvertPrintToMM(PageSettings.Margins.Right);
			printOptions.BottomMarginMM = ConvertPrintToMM(PageSettings.Margins.Bottom);
			// btnSplit is made visible only when a document was passed in, so TwoPerPage is saved
			// only in that case.
			if (btnSplit.Available)
			{
				printOptions.TwoPerPage = btnSplit.Checked;
			}
			base.OnClosing(e);
		}

		private int ConvertMMToPrint(int marginMM)
		{
			// Millimetres to hundredths of an inch, rounded: 25 mm gives 98.425, stored as 98.
			return (int)Math.Round((float)marginMM / 25.4f * 100f);
		}

		private int ConvertPrintToMM(int marginPrint)
		{
			// The reverse conversion: 98 gives 24.892, rounded to 25, so whole-millimetre values
			// survive a round trip.
			return (int)Math.Round((float)marginPrint / 100f * 25.4f);
		}

		private void PrintCentreWindow_Load(object sender, EventArgs e)
		{
			BriefingPackOptions briefingPackOptions = printOptions as BriefingPackOptions;
			DebriefingPackOptions debriefingPackOptions = printOptions as DebriefingPackOptions;
			if (briefingPackOptions != null)
			{
				btnEnrouteCharts.Checked = briefingPackOptions.IncludeEnrouteCharts;
				btnEnrouteFeatures.Checked = briefingPackOptions.IncludeVirtualRadar;
				btnPilotLog.Checked = briefingPackOptions.IncludePlog;
				btnWeightBalance.Checked = briefingPackOptions.IncludeWeightBalance;
				btnWeatherBrief.Checked = briefingPackOptions.IncludeWeather;
				btnNotamBrief.Checked = briefingPackOptions.IncludeNotam;
				btnEnroutePlates.Checked = briefingPackOptions.IncludeAirfieldInformation;
				btnSplitPage.Checked = briefingPackOptions.TwoPerPage;
				btnSplit.Checked = briefingPackOptions.TwoPerPage;
			}
			else if (debriefingPackOptions != null)
			{
				btnEnrouteCharts.Checked = debriefingPackOptions.IncludeChart;
				btnEnrouteFeatures.Checked = debriefingPackOptions.IncludeVirtualRadar;
				// A debriefing pack offers only chart and virtual radar toggles, so the other
				// inclusion buttons are hidden.
				btnPilotLog.Visible = false;
				btnWeightBalance.Visible = false;
				btnWeatherBrief.Visible = false;
				btnNotamBrief.Visible = false;
				btnEnroutePlates.Visible = false;
				btnSplitPage.Checked = debriefingPackOptions.TwoPerPage;
			}
			// SetStyle is protected, so it is called by reflection. Without
			// SupportsTransparentBackColor, setting a Transparent BackColor throws.
			typeof(Control).GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(printPreviewControl1, new object[2]
			{
				ControlStyles.SupportsTransparentBackColor,
				true
			});
			printPreviewControl1.BackColor = System.Drawing.Color.Transparent;
			// No document was passed in, so a pack is built from the current options.
			if (Document == null)
			{
				if (mode == PrintCentreMode.BriefingPack)
				{
					CreateBriefingPack();
				}
				else
				{
					CreateDebriefingPack();
				}
			}
		}

		private void btnPageSetup_Activate(object sender, EventArgs e)
		{
			using (PageSetupDialog pageSetupDialog = new PageSetupDialog())
			{
				pageSetupDialog.EnableMetric = true;
				pageSetupDialog.PageSettings = printPreviewControl1.Document.DefaultPageSettings;
				if (pageSetupDialog.ShowDialog(this) == DialogResult.OK)
				{
					printPreviewControl1.Document.DefaultPageSettings = pageSetupDialog.PageSettings;
					InvalidatePreview();
				}
			}
		}

		private void btnPrint_Activate(object sender, EventArgs e)
		{
			// Opening the dialog is deferred until the toolbar click has finished processing.
			BeginInvoke((Action)delegate
			{
				ShowPrintDialog();
			});
		}

		private void ShowPrintDialog()
		{
			using (PrintDialog printDialog = new PrintDialog())
			{
				printDialog.Document = printPreviewControl1.Document;
				if (printDialog.ShowDialog(this) == DialogResult.OK)
				{
					try
					{
						printDialog.Document.Print();
					}
					catch (Exception ex)
					{
						UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					}
					// Use is recorded after any print error has been shown, and only for a
					// document made of one pilot log.
					if (document.Document.Documents.Length == 1 && document.Document.Documents[0] is PilotLogPrinter)
					{
						ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PrintedPilotLog);
					}
				}
			}
		}

		private void btnSplit_Activate(object sender, EventArgs e)
		{
			// CheckOnClick has already toggled btnSplit. Rewrapping the same document gives a new
			// reference, so the setter rebuilds the preview.
			MultiPrintDocument document = Document.Document;
			document.RequestSplitPage = btnSplit.Checked;
			Document = new PelroZoPrintDocumentWrapper(document);
		}

		private void btnOrientation_Activate(object sender, EventArgs e)
		{
			// This flips the shared PageSettings, which is the document's DefaultPageSettings, and
			// stores the result for future packs.
			PageSettings.Landscape = !PageSettings.Landscape;
			printOptions.Landscape = PageSettings.Landscape;
			InvalidatePreview();
		}

		/// <summary>
		/// The next page is probed by asking for startPage + 1. If the control reports back a
		/// clamped value, there is no next page. For example, with 3 pages and startPage 2, asking
		/// for 3 reads back 2, so Next is disabled and the page stays at 2. Otherwise the start
		/// page is set back to startPage.
		/// </summary>
		private void SetStartPage(int startPage)
		{
			printPreviewControl1.StartPage = startPage + 1;
			btnNextPage.Enabled = (printPreviewControl1.StartPage == startPage + 1);
			if (printPreviewControl1.StartPage != startPage)
			{
				printPreviewControl1.StartPage = startPage;
			}
			btnPreviousPage.Enabled = (printPreviewControl1.StartPage > 0);
		}

		private void btnNextPage_Activate(object sender, EventArgs e)
		{
			SetStartPage(printPreviewControl1.StartPage + 1);
		}

		private void btnPreviousPage_Activate(object sender, EventArgs e)
		{
			SetStartPage(printPreviewControl1.StartPage - 1);
		}

		private void InvalidatePreview()
		{
			try
			{
				printPreviewControl1.InvalidatePreview();
				SetStartPage(0);
			}
			catch (Exception exception)
			{
				// Preview failures are logged rather than shown, and the window stays open.
				CrashReporter.LogException(exception, "Invalidating Print Preview");
			}
		}

		private void btnSettings_Activate(object sender, EventArgs e)
		{
			// The briefing options are passed in both modes.
			using (PrintingOptionsWindow printingOptionsWindow = new PrintingOptionsWindow(environment.Options.BriefingPackOptions, environment.Options.PlogGenerationOptions, environment.Options.EnrouteChartPrintingOptions))
			{
				if (printingOptionsWindow.ShowDialog(this) == DialogResult.OK)
				{
					InvalidatePreview();
				}
			}
		}

		/// <summary>
		/// Each toggle writes every button state into the environment options and then rebuilds the
		/// whole pack, which replaces the document.
		/// </summary>
		private void ApplyBriefingPackInclusion()
		{
			if (mode == PrintCentreMode.BriefingPack)
			{
				environment.Options.BriefingPackOptions.IncludeEnrouteCharts = btnEnrouteCharts.Checked;
				environment.Options.BriefingPackOptions.IncludeVirtualRadar = btnEnrouteFeatures.Checked;
				environment.Options.BriefingPackOptions.IncludePlog = btnPilotLog.Checked;
				environment.Options.BriefingPackOptions.IncludeWeightBalance = btnWeightBalance.Checked;
				environment.Options.BriefingPackOptions.IncludeWeather = btnWeatherBrief.Checked;
				environment.Options.BriefingPackOptions.IncludeNotam = btnNotamBrief.Checked;
				environment.Options.BriefingPackOptions.IncludeAirfieldInformation = btnEnroutePlates.Checked;
				environment.Options.BriefingPackOptions.TwoPerPage = btnSplitPage.Checked;
				CreateBriefingPack();
			}
			else if (mode == PrintCentreMode.DebriefingPack)
			{
				environment.Options.DebriefingPackOptions.IncludeChart = btnEnrouteCharts.Checked;
				environment.Options.DebriefingPackOptions.IncludeVirtualRadar = btnEnrouteFeatures.Checked;
				environment.Options.DebriefingPackOptions.TwoPerPage = btnSplitPage.Checked;
				CreateDebriefingPack();
			}
		}

		private void buttonBriefingPackInclusion_Activate(object sender, EventArgs e)
		{
			ApplyBriefingPackInclusion();
		}

		private void btnClose_Activate(object sender, EventArgs e)
		{
			Close();
		}

		private void CreateDebriefingPack()
		{
			MultiPrintDocument multiPrintDocument = DebriefingPackProduction.CreateDebriefingPackDocument(environment, flightLog);
			Document = new PelroZoPrintDocumentWrapper(multiPrintDocument);
		}

		private void CreateBriefingPack()
		{
			MultiPrintDocument multiPrintDocument = BriefingPackProduction.CreateBriefingPackDocument(environment);
			Document = new PelroZoPrintDocumentWrapper(multiPrintDocument);
		}

		private void btnZoomIn_Activate(object sender, EventArgs e)
		{
			// Zoom goes up by a factor of 1.25, so 1.0 becomes 1.25 and then 1.5625. Zoom out
			// divides by the same factor.
			printPreviewControl1.Zoom *= 1.25;
		}

		private void btnZoomOut_Activate(object sender, EventArgs e)
		{
			printPreviewControl1.Zoom /= 1.25;
		}

		private void btnSaveHtml_Activate(object sender, EventArgs e)
		{
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Filter = "HTML Files (*.html)|*.html";
				saveFileDialog.CheckPathExists = true;
				saveFileDialog.OverwritePrompt = true;
				if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					try
					{
						// The HTML is built from a fresh pilot log taken from the in-flight
						// services, not from the previewed document.
						HtmlParts body = PilotLogHtmlOutput.GeneratePilotLog(PilotLog.Create(environment.InFlightServices), null, float.NaN, canSendFrequencyToRadio: false);
						// Evaluation licences are passed on to the HTML document builder.
						bool evaluationMode = environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation;
						string value = HtmlOutput.CreateHtmlDocument(body, evaluationMode);
						System.IO.File.WriteAllText(saveFileDialog.FileName, value);
					}
					catch (Exception ex)
					{
						UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					}
				}
			}
		}

		private void btnSaveCsv_Activate(object sender, EventArgs e)
		{
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Filter = "CSV Files (*.csv)|*.csv";
				saveFileDialog.CheckPathExists = true;
				saveFileDialog.OverwritePrompt = true;
				if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					try
					{
						// FileMode.Create replaces any existing file. The overwrite was already
						// confirmed in the dialog.
						using (System.IO.Stream stream = new System.IO.FileStream(saveFileDialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
						{
							PilotLog.Create(environment.InFlightServices).ExportToCsv(stream);
						}
					}
					catch (Exception ex)
					{
						UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: every button on tbrMain routes to buttonBriefingPackInclusion_Activate,
		/// and the Load handler is attached last.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintCentreWindow));
			this.tbrMain = new System.Windows.Forms.ToolStrip();
			this.btnClose = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnPilotLog = new System.Windows.Forms.ToolStripButton();
			this.btnEnrouteCharts = new System.Windows.Forms.ToolStripButton();
			this.btnEnroutePlates = new System.Windows.Forms.ToolStripButton();
			this.btnEnrouteFeatures = new System.Windows.Forms.ToolStripButton();
			this.btnWeatherBrief = new System.Windows.Forms.ToolStripButton();
			this.btnNotamBrief = new System.Windows.Forms.ToolStripButton();
			this.btnWeightBalance = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnSplitPage = new System.Windows.Forms.ToolStripButton();
			this.tbrSettings = new System.Windows.Forms.ToolStrip();
			this.btnPrint = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.btnPageSetup = new System.Windows.Forms.ToolStripButton();
			this.btnOrientation = new System.Windows.Forms.ToolStripButton();
			this.btnSplit = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.btnPreviousPage = new System.Windows.Forms.ToolStripButton();
			this.btnNextPage = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.btnZoomIn = new System.Windows.Forms.ToolStripButton();
			this.btnZoomOut = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.btnSettings = new System.Windows.Forms.ToolStripButton();
			this.btnSaveHtml = new System.Windows.Forms.ToolStripButton();
			this.btnSaveCsv = new System.Windows.Forms.ToolStripButton();
			this.printPreviewControl1 = new Garvelix.PelroZo.UI.TransparentPrintPreviewControl();
			this.tbrMain.SuspendLayout();
			this.tbrSettings.SuspendLayout();
			base.SuspendLayout();
			this.tbrMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tbrMain.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.tbrMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[11]
			{
				this.btnClose,
				this.toolStripSeparator1,
				this.btnPilotLog,
				this.btnEnrouteCharts,
				this.btnEnroutePlates,
				this.btnEnrouteFeatures,
				this.btnWeatherBrief,
				this.btnNotamBrief,
				this.btnWeightBalance,
				this.toolStripSeparator2,
				this.btnSplitPage
			});
			this.tbrMain.Location = new System.Drawing.Point(0, 0);
			this.tbrMain.Name = "tbrMain";
			this.tbrMain.Size = new System.Drawing.Size(1014, 59);
			this.tbrMain.TabIndex = 2;
			this.tbrMain.Text = "toolBar1";
			this.btnClose.Image = (System.Drawing.Image)resources.GetObject("btnClose.Image");
			this.btnClose.Name = "btnClose";
			this.btnClose.Padding = new System.Windows.Forms.Padding(15, 0, 15, 0);
			this.btnClose.Size = new System.Drawing.Size(79, 56);
			this.btnClose.Text = "Close";
			this.btnClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnClose.Click += new System.EventHandler(btnClose_Activate);
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 59);
			this.btnPilotLog.CheckOnClick = true;
			this.btnPilotLog.Image = (System.Drawing.Image)resources.GetObject("btnPilotLog.Image");
			this.btnPilotLog.Name = "btnPilotLog";
			this.btnPilotLog.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.btnPilotLog.Size = new System.Drawing.Size(82, 56);
			this.btnPilotLog.Text = "Pilot Log";
			this.btnPilotLog.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnPilotLog.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.btnEnrouteCharts.CheckOnClick = true;
			this.btnEnrouteCharts.Image = (System.Drawing.Image)resources.GetObject("btnEnrouteCharts.Image");
			this.btnEnrouteCharts.Name = "btnEnrouteCharts";
			this.btnEnrouteCharts.Size = new System.Drawing.Size(109, 56);
			this.btnEnrouteCharts.Text = "Enroute Charts";
			this.btnEnrouteCharts.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnEnrouteCharts.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.btnEnroutePlates.CheckOnClick = true;
			this.btnEnroutePlates.Image = (System.Drawing.Image)resources.GetObject("btnEnroutePlates.Image");
			this.btnEnroutePlates.Name = "btnEnroutePlates";
			this.btnEnroutePlates.Size = new System.Drawing.Size(92, 56);
			this.btnEnroutePlates.Text = "Airfield Info";
			this.btnEnroutePlates.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnEnroutePlates.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.btnEnrouteFeatures.CheckOnClick = true;
			this.btnEnrouteFeatures.Image = (System.Drawing.Image)resources.GetObject("btnEnrouteFeatures.Image");
			this.btnEnrouteFeatures.Name = "btnEnrouteFeatures";
			this.btnEnrouteFeatures.Size = new System.Drawing.Size(99, 56);
			this.btnEnrouteFeatures.Text = "Virtual Radar";
			this.btnEnrouteFeatures.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnEnrouteFeatures.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.btnWeatherBrief.CheckOnClick = true;
			this.btnWeatherBrief.Image = (System.Drawing.Image)resources.GetObject("btnWeatherBrief.Image");
			this.btnWeatherBrief.Name = "btnWeatherBrief";
			this.btnWeatherBrief.Size = new System.Drawing.Size(103, 56);
			this.btnWeatherBrief.Text = "Weather Brief";
			this.btnWeatherBrief.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnWeatherBrief.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.btnNotamBrief.CheckOnClick = true;
			this.btnNotamBrief.Image = (System.Drawing.Image)resources.GetObject("btnNotamBrief.Image");
			this.btnNotamBrief.Name = "btnNotamBrief";
			this.btnNotamBrief.Size = new System.Drawing.Size(99, 56);
			this.btnNotamBrief.Text = "NOTAM Brief";
			this.btnNotamBrief.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnNotamBrief.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.btnWeightBalance.CheckOnClick = true;
			this.btnWeightBalance.Image = (System.Drawing.Image)resources.GetObject("btnWeightBalance.Image");
			this.btnWeightBalance.Name = "btnWeightBalance";
			this.btnWeightBalance.Size = new System.Drawing.Size(118, 56);
			this.btnWeightBalance.Text = "Weight/Balance";
			this.btnWeightBalance.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnWeightBalance.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 59);
			this.btnSplitPage.CheckOnClick = true;
			this.btnSplitPage.Image = (System.Drawing.Image)resources.GetObject("btnSplitPage.Image");
			this.btnSplitPage.Name = "btnSplitPage";
			this.btnSplitPage.Size = new System.Drawing.Size(100, 56);
			this.btnSplitPage.Text = "Two Per Page";
			this.btnSplitPage.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnSplitPage.Click += new System.EventHandler(buttonBriefingPackInclusion_Activate);
			this.tbrSettings.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tbrSettings.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.tbrSettings.Items.AddRange(new System.Windows.Forms.ToolStripItem[15]
			{
				this.btnPrint,
				this.toolStripSeparator3,
				this.btnPageSetup,
				this.btnOrientation,
				this.btnSplit,
				this.toolStripSeparator4,
				this.btnPreviousPage,
				this.btnNextPage,
				this.toolStripSeparator5,
				this.btnZoomIn,
				this.btnZoomOut,
				this.toolStripSeparator6,
				this.btnSettings,
				this.btnSaveHtml,
				this.btnSaveCsv
			});
			this.tbrSettings.Location = new System.Drawing.Point(0, 59);
			this.tbrSettings.Name = "tbrSettings";
			this.tbrSettings.Size = new System.Drawing.Size(1014, 27);
			this.tbrSettings.TabIndex = 4;
			this.tbrSettings.Text = "toolBar2";
			this.btnPrint.Image = (System.Drawing.Image)resources.GetObject("btnPrint.Image");
			this.btnPrint.Name = "btnPrint";
			this.btnPrint.Size = new System.Drawing.Size(63, 24);
			this.btnPrint.Text = "&Print";
			this.btnPrint.Click += new System.EventHandler(btnPrint_Activate);
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
			this.btnPageSetup.Image = (System.Drawing.Image)resources.GetObject("btnPageSetup.Image");
			this.btnPageSetup.Name = "btnPageSetup";
			this.btnPageSetup.Size = new System.Drawing.Size(107, 24);
			this.btnPageSetup.Text = "Page Setup";
			this.btnPageSetup.Click += new System.EventHandler(btnPageSetup_Activate);
			this.btnOrientation.Image = (System.Drawing.Image)resources.GetObject("btnOrientation.Image");
			this.btnOrientation.Name = "btnOrientation";
			this.btnOrientation.Size = new System.Drawing.Size(108, 24);
			this.btnOrientation.Text = "Orientation";
			this.btnOrientation.Click += new System.EventHandler(btnOrientation_Activate);
			this.btnSplit.CheckOnClick = true;
			this.btnSplit.Image = (System.Drawing.Image)resources.GetObject("btnSplit.Image");
			this.btnSplit.Name = "btnSplit";
			this.btnSplit.Size = new System.Drawing.Size(120, 24);
			this.btnSplit.Text = "Two Per Page";
			this.btnSplit.Click += new System.EventHandler(btnSplit_Activate);
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
			this.btnPreviousPage.Enabled = false;
			this.btnPreviousPage.Image = (System.Drawing.Image)resources.GetObject("btnPreviousPage.Image");
			this.btnPreviousPage.Name = "btnPreviousPage";
			this.btnPreviousPage.Size = new System.Drawing.Size(124, 24);
			this.btnPreviousPage.Text = "Previous Page";
			this.btnPreviousPage.Click += new System.EventHandler(btnPreviousPage_Activate);
			this.btnNextPage.Image = (System.Drawing.Image)resources.GetObject("btnNextPage.Image");
			this.btnNextPage.Name = "btnNextPage";
			this.btnNextPage.Size = new System.Drawing.Size(100, 24);
			this.btnNextPage.Text = "Next Page";
			this.btnNextPage.Click += new System.EventHandler(btnNextPage_Activate);
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
			this.btnZoomIn.Image = (System.Drawing.Image)resources.GetObject("btnZoomIn.Image");
			this.btnZoomIn.Name = "btnZoomIn";
			this.btnZoomIn.Size = new System.Drawing.Size(29, 24);
			this.btnZoomIn.Click += new System.EventHandler(btnZoomIn_Activate);
			this.btnZoomOut.Image = (System.Drawing.Image)resources.GetObject("btnZoomOut.Image");
			this.btnZoomOut.Name = "btnZoomOut";
			this.btnZoomOut.Size = new System.Drawing.Size(29, 24);
			this.btnZoomOut.Click += new System.EventHandler(btnZoomOut_Activate);
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(6, 27);
			this.btnSettings.Image = (System.Drawing.Image)resources.GetObject("btnSettings.Image");
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(86, 24);
			this.btnSettings.Text = "Settings";
			this.btnSettings.Click += new System.EventHandler(btnSettings_Activate);
			this.btnSaveHtml.Image = (System.Drawing.Image)resources.GetObject("btnSaveHtml.Image");
			this.btnSaveHtml.Name = "btnSaveHtml";
			this.btnSaveHtml.Size = new System.Drawing.Size(107, 24);
			this.btnSaveHtml.Text = "Save HTML";
			this.btnSaveHtml.Visible = false;
			this.btnSaveHtml.Click += new System.EventHandler(btnSaveHtml_Activate);
			this.btnSaveCsv.Image = (System.Drawing.Image)resources.GetObject("btnSaveCsv.Image");
			this.btnSaveCsv.Name = "btnSaveCsv";
			this.btnSaveCsv.Size = new System.Drawing.Size(94, 24);
			this.btnSaveCsv.Text = "Save CSV";
			this.btnSaveCsv.Visible = false;
			this.btnSaveCsv.Click += new System.EventHandler(btnSaveCsv_Activate);
			this.printPreviewControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.printPreviewControl1.Location = new System.Drawing.Point(0, 86);
			this.printPreviewControl1.Margin = new System.Windows.Forms.Padding(4);
			this.printPreviewControl1.Name = "printPreviewControl1";
			this.printPreviewControl1.Size = new System.Drawing.Size(1014, 613);
			this.printPreviewControl1.TabIndex = 0;
			this.printPreviewControl1.UseAntiAlias = true;
			base.AutoScaleDimensions = new System.Drawing.SizeF(120f, 120f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			base.ClientSize = new System.Drawing.Size(1014, 699);
			base.Controls.Add(this.printPreviewControl1);
			base.Controls.Add(this.tbrSettings);
			base.Controls.Add(this.tbrMain);
			this.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			base.Margin = new System.Windows.Forms.Padding(4);
			this.MinimizeBox = false;
			base.Name = "PrintCentreWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Printable Output";
			base.Load += new System.EventHandler(PrintCentreWindow_Load);
			this.tbrMain.ResumeLayout(false);
			this.tbrMain.PerformLayout();
			this.tbrSettings.ResumeLayout(false);
			this.tbrSettings.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
