using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Prints a PDF pilot's log
    /// </summary>
    class PilotLogPrinter : SkyDemonPrintDocument
    {
        /// <summary>
        /// Built in CalculateNumberOfPages and reused by every DrawPage call, so page counting must
        /// run before any page is drawn.
        /// </summary>
        PilotLog plog;
        NavigationServices navigationServices;
        PlanningServices planningServices;
        FlowParentElement document;

        /// <summary>
        /// Create a new PilotLogPrinter
        /// </summary>
        /// <param name="navigationServices">A reference to the NavigationServices object.</param>
        /// <param name="license">The user's license permissions.</param>
        /// <param name="printingOptions">The user's selected printing options.</param>
        public PilotLogPrinter(NavigationServices navigationServices, DeviceLogin license, BriefingPackOptions printingOptions)
            : base(license, printingOptions)
        {
            this.navigationServices = navigationServices;
            this.planningServices = navigationServices.PlanningServices;
        }

        /// <summary>
        /// Calculate the number of pages required to print the document.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="availableSize">Indicates the total amount of space available for the drawing, in document units.</param>
        /// <returns>The number of pages required to print the document.</returns>
        public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
        {
            // The log is rebuilt from the current navigation state each time pages are counted, so
            // the count and the drawn pages reflect the same snapshot.
            plog = PilotLog.Create(navigationServices);

            Rectangle bounds = new Rectangle(0, 0, availableSize.Width, availableSize.Height);
            // Page bounds here must shrink exactly as DrawPage shrinks them (title, then margin),
            // otherwise the page count disagrees with what is drawn.
            Printing.AdjustRectangleForTitle(context, planningServices.DataManager, ref bounds);
            bounds.Inflate(0, -PAGEVERTICALMARGIN);

            document = CreateFlowDocument();
            // Every page gets the same content area, since each page carries the same title block.
            return CalculateNumberOfPagesFromFlowDocument(context, document, delegate(int pageIndex)
                {
                    return bounds;
                });
        }

        /// <summary>
        /// Draw a single page to a given drawing target at original size.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="pageNumber">The page number to print (zero based).</param>
        /// <param name="bounds">The bounds within to draw the page, with the paper sizing being passed through the drawing
        /// context properties to allow for resizing.</param>
        protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
        {
            // Build the document tree if this is the first page
            if (pageNumber == 0)
            {
                // The tree is rebuilt for page 0 so that a new print run starts the flow from the
                // top rather than continuing from the previous run's position.
                document = CreateFlowDocument();
            }

            // A local flight has no route start to use, so its centre is preferred whenever it is
            // known.
            EarthPosition position = planningServices.LocalFlightCentre != EarthPosition.Unknown
                ? planningServices.LocalFlightCentre
                : planningServices.Trip.SelectedJourney.Start.Position;

            Printing.DrawTitle(context, planningServices.DataManager, ref bounds, plog.Header.Title, "PLOG", SaveInk, position);
            
            // Matches the margin applied in CalculateNumberOfPages; changing one without the other
            // desynchronises the page count.
            bounds.Inflate(0, -PAGEVERTICALMARGIN);

            // Bounds come back reduced to the space the flow left unused, and the ruled lines
            // below fill only that space.
            DrawPageFromFlowDocument(context, document, ref bounds);

            // Draw ruled lines in the remaining space
            int gridLineSpacing = (int)ScaledRendering.MM(8);

            var pen = new SkyDemonPen(Drawing.ColorUtility.FromArgb(192, 192, 192), 1);
            // Lines are laid from the bottom up in 8 mm steps, with at least one step of clearance
            // from the content above; with less than two steps of space, no lines are drawn.
            for (int y = bounds.Bottom - gridLineSpacing; y >= bounds.Top + gridLineSpacing; y -= gridLineSpacing)
            {
                context.DrawLine(pen, new PointF(bounds.X, y), new PointF(bounds.Right, y));
            }
        }

        /// <summary>
        /// Vertical margin between the title and the content
        /// </summary>
        static int PAGEVERTICALMARGIN = (int)ScaledRendering.MM(2);


        /// <summary>
        /// Create the page layout based on the current options
        /// </summary>
        private FlowParentElement CreateFlowDocument()
        {
            // Element order here is print order: header, waypoints, then communication and
            // radio-aid frequency tables.
            var stack = new StackFlow();

            // Header
            AddHeader(stack, plog.Header);

            // Waypoints
            if (plog.Waypoints != null)
            {
                stack.Children.Add(new FlowPlogWaypoints(plog.Waypoints));
                // A waypoints table is only followed by a spacer when it exists, so a missing
                // table leaves no gap.
                stack.Children.Add(new FlowSpacer((int)ScaledRendering.MM(2)));
            }

            // Frequencies
            if (plog.Frequencies != null)
            {
                // Start a new page for the frequencies table?
                if (plog.Frequencies.BeginNewPage)
                {
                    // The break is placed before both frequency tables, so the two always start
                    // together on the new page.
                    stack.Children.Add(new FlowPageBreak());
                }

                // Communication stations
                if (plog.Frequencies.CommContainers.Length > 0)
                {
                    var communicationStack = new StackFlow();
                    foreach (var container in plog.Frequencies.CommContainers)
                    {
                        AddCommunicationFrequencyContainerToStack(communicationStack, container);
                    }

                    // Lays the stations out in columns at least 60 mm wide with 3 mm between them;
                    // how many fit depends on page width.
                    stack.Children.Add(new ColumnFlow(communicationStack, (int)ScaledRendering.MM(60), (int)ScaledRendering.MM(3)));
                    stack.Children.Add(new FlowSpacer((int)ScaledRendering.MM(2)));
                }

                // Radio aids
                if (plog.Frequencies.NavContainers.Length > 0)
                {
                    var navigationStack = new StackFlow();
                    foreach (var container in plog.Frequencies.NavContainers)
                    {
                        AddNavigationFrequencyContainerToStack(navigationStack, container);
                    }

                    stack.Children.Add(new ColumnFlow(navigationStack, (int)ScaledRendering.MM(60), (int)ScaledRendering.MM(3)));
                    stack.Children.Add(new FlowSpacer((int)ScaledRendering.MM(2)));
                }
            }

            return stack;
        }

        /// <summary>
        /// Add a radio aid frequency container to a stack.
        /// </summary>
        /// <param name="stack">Where to add the container to</param>
        /// <param name="container">The container whose contents to add</param>
        private void AddNavigationFrequencyContainerToStack(StackFlow stack, NavFrequencyContainer container)
        {
            // We return this:
            //
            // | [ID] ID (NAME)  MORSE    12.34  |
            //

            FlowWrap radioAid = new FlowWrap();
            // Stretched layout with the frequency aligned right makes the frequency sit at the
            // right-hand edge of the row.
            radioAid.MarginEm = new SizeF(0.2f, 0.2f);
            radioAid.LayoutType = FlowWrapLayout.Stretched;
            radioAid.GapEm = new SizeF(0.5f, 0f);
            radioAid.BottomMargin = 0;

            // Draw the radio aid beacon
            FlowImage symbol = new FlowImage(DrawEntitySymbol, new Size((int)ScaledRendering.MM(6), (int)ScaledRendering.MM(6)));
            // The tag is what DrawEntitySymbol reads to decide which symbol to draw.
            symbol.Tag = container.RadioAid;

            FlowInline identifier = new FlowInline(container.RadioAid.Identifier);

            // If the aid has no name, just draw the call sign
            if (container.RadioAid.Name.Length == 0)
            {
                radioAid.Add(new CompactStack(new FlowContentElement[] { symbol, identifier }) { GapEm = 0.4f });
            }
            else
            {
                FlowInline name = new FlowInline("(" + container.RadioAid.Name + ")")
                {
                    FontSizeMultiplier = 1.0f,
                };

                radioAid.Add(new CompactStack(new FlowContentElement[] { symbol, identifier, name }) { GapEm = 0.4f });
            }

            FlowInline morse = new FlowInline(MorseCode.GetMorseForRadioAidIdentifier(container.RadioAid.Identifier))
            {
                FontSizeMultiplier = 1.5f,
            };

            FlowInline frequency = new FlowInline(container.FormattedFrequency)
            {
                FontSizeMultiplier = 1.1f,
                HorizontalAlignment = TextHAlign.Right,
            };

            radioAid.Add(morse);
            radioAid.Add(frequency);

            // Border
            stack.Children.Add(new FlowBorder(radioAid)
            {
                BackgroundColor = Color.FromArgb(245, 245, 245),
                BottomMarginEm = 0.2f
            });
        }

        /// <summary>
        /// Add a communication frequency container (i.e. a communications station number) to a stack.
        /// </summary>
        /// <param name="stack">Where to add the container to</param>
        /// <param name="container">The container whose contents to add</param>
        private void AddCommunicationFrequencyContainerToStack(StackFlow stack, CommFrequencyContainer container)
        {
            FlowInline text = new FlowInline(container.Entity.Text)
            {
                ForeColor = container.Entity.LabelStyle.ForeColor,
                HorizontalAlignment = TextHAlign.Left,
            };

            // Reference to an entity
            FlowContentElement stationName;
            // Airspace symbols are shown for every airspace type except transponder mandatory
            // zones, which get the plain text label only.
            if (container.Entity.Entity is Aerodrome || container.Entity.Entity is RadioAid || 
                (container.Entity.Entity is AirspaceEntity &&
                 ((AirspaceEntity)container.Entity.Entity).Type != AirspaceType.TransponderMandatoryZone))
            {
                stationName = new CompactStack(new FlowContentElement[] {
                    new FlowImage(DrawEntitySymbol, new Size((int)ScaledRendering.MM(5), (int)ScaledRendering.MM(5)))
                    {
                        Tag = container.Entity.Entity,
                    },
                    text }) { GapEm = 0.4f };
            }
            else
            {
                stationName = text;
            }

            // Label
            FlowBorder nameContainer = new FlowBorder(stationName)
            {
                BackgroundColor = container.Entity.LabelStyle.BackColor,
                BorderRadiusEm = 0.2f,
                PaddingEm = new SizeF(0.4f, 0.1f),
                BottomMarginEm = 0.2f,
            };
            // The name label goes in first, so each station's frequency rows follow directly
            // beneath it in the column.
            stack.Children.Add(nameContainer);

            // Frequencies
            foreach (PlogFrequency frequency in container.Frequencies)
            {
                FlowCallsignFrequency element = new FlowCallsignFrequency(frequency.Callsign, frequency.FormattedFrequency);
                // After the loop this line sets a bottom margin on the last child; if the station
                // has no frequencies, that child is the name label.
                stack.Children.Add(new FlowBorder(element) { PaddingEm = new SizeF(0, 0.1f) });
            }

            ((FlowBorder)stack.Children[stack.Children.Count - 1]).BottomMarginEm = 0.2f;
        }

        /// <summary>
        /// Callback to draw a spot entity's symbol inside a flow bounds
        /// </summary>
        /// <param name="sender">The FlowImage requesting the paint.</param>
        /// <param name="context">The drawing context.</param>
        /// <param name="bounds">The bounds to paint within.</param>
        /// <param name="baseFont">The font in use.</param>
        private void DrawEntitySymbol(object sender, DrawingContext context, Rectangle bounds, Font baseFont)
        {
            FlowImage image = (FlowImage)sender;
            Waypoint waypoint = image.Tag as Waypoint;
            if (waypoint != null)
            {
                // A tag may match both branches; the waypoint icon is drawn first and the airspace
                // drawn over it.
                SpotEntityRendering.DrawScaledWaypointIconInsideBounds(context, waypoint, bounds, PilotLogWaypoints.PlogChartRenderer);
            }

            AirspaceEntity airspace = image.Tag as AirspaceEntity;
            if (airspace != null)
            {
                // Shrinks the airspace sample by 15% on each side, e.g. a 100 px box becomes 70
                // px, so it sits clear of the image edges.
                bounds.Inflate((int)-(bounds.Width * 0.15), (int)-(bounds.Height * 0.15));

                ExampleMapImages.DrawExampleAirspace(context, airspace, bounds, false);
            }
        }

        /// <summary>
        /// Draw the document header
        /// </summary>
        /// <param name="result">Where to add the header to</param>
        /// <param name="header">The header data</param>
        private void AddHeader(StackFlow result, PilotLogHeader header)
        {
            var e = new FlowWrap();
            // Centred wrap lets the header cells flow onto more rows on narrow pages, keeping each
            // row centred.
            e.LayoutType = FlowWrapLayout.Center;
            e.GapEm = new SizeF(1f, 0.5f);

            // Header grid
            foreach (PilotLogHeaderEntry item in header.Entries)
            {
                var key = new FlowInline(item.Key)
                {
                    FontSizeMultiplier = 0.8f,
                };

                var value = new FlowLabel(item.Value);
                if (item.Warning)
                {
                    value.BackColor = SkyDemonColorTable.WarningCellBackColor;
                    value.ForeColor = SkyDemonColorTable.WarningCellForeColor;
                }

                // Key sits above its value with no gap, so each header entry reads as a single
                // cell.
                e.Add(new CompactStack(new FlowContentElement[] { key, value }) { Direction = CompactStackDirection.Vertical, GapEm = 0 });
            }

            result.Children.Add(e);
        }
    }
}
