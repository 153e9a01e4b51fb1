/*
 * Shows a "Radio" list of communication frequencies and rebuilds it from the data manager,
 * navigation services and journey on load and whenever the position monitor reports a change.
 * PopulateList fetches several groups of frequency details from LivePlogPreparation, turns each
 * non-empty group into a header followed by one FrequencyItem row per entry, and hands the result
 * to a SimpleList. FrequencyItem lays out each row with the callsign on the left and the frequency
 * in a fixed-width column on the right.
 */
namespace Garvelix.PelroZo.Briefing
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Garvelix.Aviation;
    using Garvelix.PelroZo;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Navigation;
    using Garvelix.PelroZo.UI;

    class NearbyAts : ScaledUIControl
    {
        DataManager dataManager;
        NavigationServices navigationServices;
        Journey journey;
        SimpleList list;
        IContainer components;

        public NearbyAts(DataManager dataManager, NavigationServices navigationServices, Journey journey)
        {
            this.dataManager = dataManager;
            this.navigationServices = navigationServices;
            this.journey = journey;

            this.InitializeComponent();

            // A thin white strip of 4 scaled pixels that keeps the first list row away from the
            // top edge.
            var marginPanel = new Panel
            {
                Height = ScaledRendering.ScaleInt(4),
                Dock = DockStyle.Top,
                BackColor = Color.White,
            };

            this.list = new SimpleList
            {
                Dock = DockStyle.Fill,
            };

            this.Controls.Add(this.list);
            // WinForms docks the last-added control first, so the margin panel takes the top strip
            // and the Fill list gets the remaining area.
            this.Controls.Add(marginPanel);

            // From here on, every position change rebuilds the whole list, so PopulateList runs
            // again each time the monitor raises ValueChanged.
            this.navigationServices.NavigationData.GetPositionMonitor(1d).ValueChanged += this.OnDependentItemChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // The handler must be removed, or the monitor would keep this control reachable and
            // call PopulateList after it is disposed.
            if (disposing)
                this.navigationServices.NavigationData.GetPositionMonitor(1d).ValueChanged -= this.OnDependentItemChanged;

            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            this.PopulateList();
        }

        void PopulateList()
        {
            var items = new List<SimpleListItem>();

            List<PlogFrequencyDetail> currentFirsOrClds;
            List<PlogFrequencyDetail> nextFirsOrClds;
            List<PlogFrequencyDetail> tmas;
            List<PlogFrequencyDetail> footers;
            // Every group comes back through an out parameter, and the loops below read Count on
            // each one, so the method relies on all of them being set.
            LivePlogPreparation.GetCommunicationFrequencies(this.dataManager, this.navigationServices, this.journey, out currentFirsOrClds, out nextFirsOrClds, out tmas, out footers);

            if (currentFirsOrClds.Count != 0)
            {
                items.Add(new HeaderListItem("Flight Information and Clearances (Now)"));
                foreach (var frequencyDetail in currentFirsOrClds)
                    items.Add(new FrequencyItem(ColorUtility.Black, frequencyDetail.Callsign, frequencyDetail.FormattedFrequency));
            }

            if (nextFirsOrClds.Count != 0)
            {
                items.Add(new HeaderListItem("Flight Information and Clearances (Next)"));
                foreach (var frequencyDetail in nextFirsOrClds)
                    items.Add(new FrequencyItem(ColorUtility.Black, frequencyDetail.Callsign, frequencyDetail.FormattedFrequency));
            }

            if (footers.Count != 0)
            {
                var lastHeader = string.Empty;
                // A header is added only when an item's category differs from the previous item's.
                // Categories A, A, B therefore give headers A and B, while A, B, A gives three
                // headers.
                foreach (var frequencyDetail in footers)
                {
                    if (frequencyDetail.Category != lastHeader)
                    {
                        items.Add(new HeaderListItem(frequencyDetail.Category));
                        lastHeader = frequencyDetail.Category;
                    }

                    items.Add(new FrequencyItem(ColorUtility.Black, frequencyDetail.Callsign, frequencyDetail.FormattedFrequency));
                }
            }

            // Add the 'no item' label.
            if (items.Count == 0)
                items.Add(new TextListItem("No frequencies found."));

            // The list's items are replaced as a whole rather than edited, so rows from an earlier
            // position never remain.
            this.list.SetItems(items);
        }

        protected internal override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Fills the list once when the control loads, because the position monitor may not
            // change again for some time.
            this.PopulateList();
            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "NearbyAts";
            this.Size = new System.Drawing.Size(320, 240);
            this.Title = "Radio";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A list row with a callsign drawn in the given colour and a frequency drawn in black.
        /// </summary>
        class FrequencyItem : SimpleListItem
        {
            Color color;
            string callsign;
            string formattedFrequency;

            public FrequencyItem(Color color, string callsign, string formattedFrequency)
            {
                this.color = color;
                this.callsign = callsign;
                this.formattedFrequency = formattedFrequency;
            }

            public override Size Measure(Graphics graphics, int availableWidth)
            {
                using (var blueBoldFont = this.CreateExtraLargeFont())
                {
                    var size = IndependentText.MeasureText(graphics, "AaBbCc", blueBoldFont, TextFormattingInformation.LeftCentreTextFormat);
                    // Adds 20% spacing to the height of a sample string, so 20 px of text gives a
                    // 24 px row; width 0 leaves the width to the list.
                    size.Height = (int) (size.Height * 1.2);
                    return new System.Drawing.Size(0, size.Height);
                }
            }

            public override void Draw(Garvelix.PelroZo.Drawing.DrawingContext context, Rectangle bounds)
            {
                var graphics = context.Graphics;

                using (var whiteFont = this.CreateNormalFont())
                using (var blueBoldFont = this.CreateExtraLargeFont())
                {
                    var textSize = IndependentText.MeasureText(graphics, "123.750#", blueBoldFont, TextFormattingInformation.LeftCentreTextFormat);
                    // The frequency column is as wide as a sample frequency in the large font, so
                    // it stays the same width in every row.
                    var frequencyBounds = new Rectangle(bounds.Right - textSize.Width, bounds.Y, textSize.Width, bounds.Height);
                    // The callsign gets what is left, less a scaled 4 px gap. With a 300 px row
                    // and a 90 px column, that leaves 206 px.
                    var callSignBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width - textSize.Width - ScaledRendering.ScaleInt(4), bounds.Height);
                    IndependentText.DrawText(graphics, this.callsign, whiteFont, callSignBounds, TextFormattingInformation.LeftCentreTextFormat, this.color);

                    // Draw the frequency separately, as we don't want that to get truncated by ellipses.
                    IndependentText.DrawText(graphics, this.formattedFrequency, blueBoldFont, frequencyBounds, TextFormattingInformation.LeftCentreTextFormat, Color.Black);
                }
            }
        }
    }
}
