/*
 * Shows a map with a heatmap overlay built from a composite log file, and lets the user share a
 * rendered image of the heatmap on show. OnAppearing builds the map view, overlay and aviation
 * renderer on demand and hooks up their events, and OnDisappeared disposes them so that the next
 * appearance builds them again. The overlay's ShowingHeatmapChanged event drives the title text
 * and whether Share is enabled. Sharing renders the base map off-screen with the same culling and
 * chart setup as the live view, draws the heatmap bitmap over it, and adds a statistics table and
 * a footer. The result goes out as a PNG attachment through an Android chooser.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Android.Content;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using Bitmap = Android.Graphics.Bitmap;
using TableCell = Garvelix.PelroZo.Drawing.TableCell;

namespace Garvelix.PelroZo.Analysis
{
    /// <summary>
    /// Screen which shows a heatmap of flight paths on a map.
    /// </summary>
    internal class HeatmapScreen : DisplayViewGroup
    {
        private ApplicationEnvironment environment;
        private LogCompositeFile compositeFile;
        private MapView mapView;
        /// <summary>
        /// Null until OnAppearing first runs. SetTitle checks for null because the constructor
        /// calls it before any overlay exists.
        /// </summary>
        private HeatmapOverlay overlay;
        private AviationMapRenderer mapRenderer;
        /// <summary>
        /// Created once and shared by the live renderer and by every off-screen renderer built for
        /// sharing, through OnConfigureRenderer; its SeaColor also sets the map view background.
        /// </summary>
        private HeatmapChartRenderer chartRenderer;
        /// <summary>
        /// Starts disabled. OnShowingHeatmapChanged enables it only while the overlay shows a
        /// heatmap, and OnShare relies on that.
        /// </summary>
        private TableViewButton shareButton;

        public HeatmapScreen(ApplicationEnvironment environment, LogCompositeFile compositeFile)
        {
            this.environment = environment;
            this.compositeFile = compositeFile;
            // At this point the overlay is still null, so only the base title is set.
            SetTitle();
            this.chartRenderer = new HeatmapChartRenderer();
            this.shareButton = new TableViewButton("Share", OnShare) { Enabled = false };
            this.RightButton = this.shareButton;
        }

        private void OnShare(object sender, EventArgs e)
        {
            string message = "My SkyDemon Heatmap";
            // Passes the overlay's current heatmap, which is non-null whenever the Share button is
            // enabled.
            var bitmap = CreateShareableBitmapFromHeatmap(this.overlay.ShowingHeatmap);
            var intent = new Intent("android.intent.action.SEND_MULTIPLE");
            intent.SetType("*/*");
            intent.PutExtra("android.intent.extra.TEXT", message);
            byte[] imageBytes;
            using (var imageStream = new MemoryStream())
            {
                // Android ignores the quality argument for lossless PNG, so the whole bitmap is
                // encoded as it stands.
                bitmap.Compress(Bitmap.CompressFormat.Png!, 95, imageStream);
                imageBytes = imageStream.ToArray();
            }
            // Once the bytes are copied out the bitmap is no longer needed; only the byte array
            // goes on to the temporary file.
            bitmap.Dispose();
            var attachments = new List<IParcelable>();
            EmailUtilities.AttachTemporaryFile(attachments, "heatmap.png", "image/png", imageBytes);
            intent.PutParcelableArrayListExtra("android.intent.extra.STREAM", attachments);
            this.environment.Interface.StartActivity(Intent.CreateChooser(intent, "Share"));
        }

        private Bitmap CreateShareableBitmapFromHeatmap(HeatmapResult heatmap)
        {
            // Size.Ceiling rounds the fractional client bounds up, so 1079.4 × 1919.2 becomes 1080
            // × 1920 and the image covers the whole projection.
            var size = Size.Ceiling(overlay.ShowingHeatmap.Projection.ClientBounds.Size);
            return ExampleMapImages.CreateExampleImage(size.Width, size.Height, delegate(DrawingContext context, Rectangle bounds)
            {
                // A separate renderer, with the same culling handler as the live view, draws the
                // base map into the image without touching the on-screen map.
                var headlessRenderer = new MapRenderer(environment.DataManager.MapData);
                headlessRenderer.ShouldCullEntity += OnShouldCullEntity;
                Rectangle tableBounds;
                // Wraps the off-screen renderer so that OnConfigureRenderer applies the heatmap
                // chart renderer and turns terrain off, as on screen. It is disposed straight
                // after its single render.
                using (var renderer = new AviationMapRenderer(headlessRenderer, environment.DataManager, null,
                    environment.Options.MappingOptions, environment.Options.NotamMappingOptions,
                    environment.TerrainTileDiskCache,
                    true))
                {
                    renderer.Configure += this.OnConfigureRenderer;
                    // Rendering with the heatmap's own projection makes the base map line up with
                    // the heatmap bitmap drawn next.
                    headlessRenderer.Render(context, new MapRenderJob(heatmap.Projection, MapRenderJobFlags.Printing, Size.Empty));
                }
                // The heatmap bitmap is drawn over the base map across the full image bounds.
                context.DrawImage(heatmap.Bitmap, bounds);

                // Images at least ScaledRendering.MM(100f) wide get the XLarge reading font;
                // narrower ones use Size3.
                using (var readingFont = FontSizing.CreateReadingFont(bounds.Width >= ScaledRendering.MM(100f) ? SdFontSize.XLarge : SdFontSize.Size3))
                {
                    // Two rows: the headers, then the values for flight count, total distance in
                    // the user's units, and the file's period.
                    var graphicsTable = new GraphicsTable(
                        new[] 
                        {
                            new TableRow(CreateHeaderCell("Flights"), CreateHeaderCell("Distance (" + FormattingOptions.Default.GetDistanceUnits() + ")"), CreateHeaderCell("Period")),
                            new TableRow(CreateValueCell(heatmap.FlightCount.ToString("n0")), CreateValueCell(FormattingOptions.Default.FormatDistance(heatmap.TotalDistance, false)), CreateValueCell(heatmap.File.FriendlyPeriod))
                        },
                        UIElementSize.StandardPadding * 2, 0);
                        
                    // Only the first two value cells get a divider, which separates the three
                    // columns; the last cell has none.
                    graphicsTable.Rows[1].Cells[0].CustomDraw = this.CustomDrawDivider;
                    graphicsTable.Rows[1].Cells[1].CustomDraw = this.CustomDrawDivider;
                    // Measuring with Int32.MaxValue puts no width limit on the table.
                    var tableSize = graphicsTable.Measure(context, readingFont, Int32.MaxValue);
                    // Anchors the table to the image's bottom-left corner.
                    tableBounds = new Rectangle(bounds.X, bounds.Bottom - tableSize.Height, tableSize.Width, tableSize.Height);
                    // A black backing with alpha 160 of 255 keeps the white text readable over the
                    // map.
                    var translucentBrush = new SkyDemonSolidBrush(Color.FromArgb(160, 0, 0, 0));
                    context.DrawRectangle(tableBounds, brush: translucentBrush);
                    graphicsTable.Draw(context, readingFont, tableBounds);
                }

                using (var tinyFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
                {
                    string footerText = "Created by SkyDemon";
                    Size textSize = context.MeasureText(footerText, tinyFont);
                    textSize.Width += UIElementSize.StandardPadding * 2;
                    textSize.Height += UIElementSize.StandardPadding * 2;
                    // When the space right of the table is narrower than the footer, bounds is
                    // shortened by the table's height so the footer sits above the table. Example:
                    // bounds right 1080, table right 700, leaving 380; a 400-wide footer moves up.
                    if (bounds.Right - tableBounds.Right < textSize.Width)
                    {
                        bounds.Height -= tableBounds.Height;
                    }
                    // Bottom-right corner of the bounds, which may have been shortened.
                    Rectangle footerBounds = new Rectangle(bounds.Right - textSize.Width, bounds.Bottom - textSize.Height, textSize.Width, textSize.Height);
                    context.DrawText(footerText, tinyFont, footerBounds, TextHAlign.Center, TextVAlign.Middle, false, Color.White);
                } 
            });
        }

        /// <summary>
        /// Draws a vertical white line on the cell's right edge, half the cell's height and
        /// centred. Example: Y 100, height 40 gives dividerHeight 20 and a line from y 110 to 130.
        /// </summary>
        private void CustomDrawDivider(TableCell sender, DrawingContext graphics, Rectangle bounds, Font font, int horizontalPadding, int verticalPadding)
        {
            int dividerHeight = (int)(bounds.Height * 0.5);
            graphics.DrawLine(new SkyDemonPen(Color.White), new Point(bounds.Right, bounds.Y + bounds.Height / 2 - dividerHeight / 2), new Point(bounds.Right, bounds.Y + bounds.Height / 2 + dividerHeight / 2));
        }

        private TableCell CreateHeaderCell(string text)
        {
            // Translucent white, so headers look fainter than the values under them.
            return new TableCell(text) { ForeColor = Color.FromArgb(160, 255, 255, 255) };
        }

        private TableCell CreateValueCell(string text)
        {
            // Values draw at 1.4 times the font size so they stand out from the headers.
            return new TableCell(text) { ForeColor = Color.White, FontSizeMultiplier = 1.4f };
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // mapView is null on the first appearance and after OnDisappeared, so the full setup
            // runs in both cases but not when the view still exists.
            if (this.mapView == null)
            {
                this.mapView = new MapView()
                {
                    MinScale = 50000,
                    MaxScale = 10000000
                };
                this.mapView.SetBackgroundColor(this.chartRenderer.SeaColor);
                this.mapView.Projection.CentrePoint = this.compositeFile.InitialPosition;
                this.mapView.Projection.Scale = 1000000;
                this.mapView.MapData = this.environment.DataManager.MapData;
                this.overlay = new HeatmapOverlay(this.compositeFile);
                this.overlay.ShowingHeatmapChanged += this.OnShowingHeatmapChanged;
                this.mapView.AddOverlay(this.overlay);
                // The same culling handler as the shared image, so both show the same entities.
                this.mapView.Renderer.ShouldCullEntity += this.OnShouldCullEntity;
                this.mapView.Renderer.AfterRender += this.OnAfterRender;
                this.mapView.RenderAhead += this.OnRenderAhead;
                // Wraps the map view's renderer and is kept in a field so that OnDisappeared can
                // dispose it.
                this.mapRenderer = new AviationMapRenderer(this.mapView.Renderer, this.environment.DataManager, 
                    this.environment, this.environment.Options.MappingOptions,
                    this.environment.Options.NotamMappingOptions, this.environment.TerrainTileDiskCache, true);
                this.mapRenderer.Configure += this.OnConfigureRenderer;
                this.mapView.MapCommand += this.OnMapCommand;
                this.mapView.LayersToolbar.Visibility = Android.Views.ViewStates.Gone;
                this.Content = this.mapView;
            }
        }

        private void OnRenderAhead(object sender, MapRenderAheadEventArgs e)
        {
            // The clone's size is read before it is enlarged, so PixelSize stays at the current
            // client size. The ahead projection then spans three times the width and height from
            // origin 0,0; for example, 1080 × 1920 becomes 3240 × 5760.
            var aheadProjection = this.mapView.Projection.Clone();
            e.PixelSize = new System.Drawing.Size((int)Math.Ceiling(aheadProjection.ClientBounds.Width), (int)Math.Ceiling(aheadProjection.ClientBounds.Height));
            aheadProjection.ClientBounds = new System.Drawing.RectangleF(0, 0, aheadProjection.ClientBounds.Width * 3, aheadProjection.ClientBounds.Height * 3);
            e.AheadProjection = aheadProjection;
        }

        private void OnAfterRender(object sender, AfterRenderEventArgs e)
        {
            // After each render, the visible clipping region and scale are passed to the geography
            // loader.
            this.environment.SelectiveGeographyLoader.AdviseMapClippingRegion(e.Projection.ClippingRegion, e.Projection.Scale);
        }

        private void OnMapCommand(object sender, MapCommandEventArgs e)
        {
            // Only the two fixed-zoom commands are handled; any other command is ignored here.
            if (e.Command == MapCommands.ZoomInFixed)
            {
                Planning.PlanningShellFunctions.ZoomInFixed(this.mapView, null);
            }
            else if (e.Command == MapCommands.ZoomOutFixed)
            {
                Planning.PlanningShellFunctions.ZoomOutFixed(this.mapView, null);
            }
        }

        private void SetTitle()
        {
            // The title is rebuilt from the base text each time, so the statistics suffix is never
            // appended twice.
            this.Title = "Personal Heatmap";
            if (this.overlay != null && this.overlay.ShowingHeatmap != null)
            {
                this.Title += " (" + this.overlay.ShowingHeatmap.FlightCount.ToString() + " flights, " + FormattingOptions.Default.FormatDistance(this.overlay.ShowingHeatmap.TotalDistance) +")";
            }
        }

        private void OnShowingHeatmapChanged(object sender, EventArgs e)
        {
            SetTitle();
            // Sharing needs a heatmap, so the button follows whether one is on show.
            this.shareButton.Enabled = this.overlay.ShowingHeatmap != null;
        }

        private void OnShouldCullEntity(object sender, EntityCullEventArgs e)
        {
            // These entity types are hidden on both the live map and the shared image. The handler
            // only ever sets ShouldCull to true and never clears it.
            if (e.Entity is Road || e.Entity is Railway || e.Entity is Obstruction || e.Entity is UserWaypoint || e.Entity is AirwaySection
                || e.Entity is RadioAid || e.Entity is NotamDefaultAirspace || e.Entity is Garvelix.Aviation.Managers.MaximumElevationFigureEntity)
            {
                e.ShouldCull = true;
            }
            // Of the airspace types, only restricted and danger areas are culled; all other types
            // still draw.
            if (e.Entity is AirspaceEntity airspace)
            {
                var type = airspace.Type;
                if (type == AirspaceType.RestrictedArea || type == AirspaceType.DangerArea)
                {
                    e.ShouldCull = true;
                }
            }
        }

        private void OnConfigureRenderer(object sender, AviationMapRendererConfigureEventArgs e)
        {
            e.ChartRenderer = this.chartRenderer;
            // Terrain is turned off for every renderer this handler configures, live or
            // off-screen.
            e.TerrainRenderingEnabled = false;
        }

        public override void OnDisappeared()
        {
            if (this.mapView != null)
            {
                // Content is detached before disposal so the view group never holds a disposed
                // map. Setting mapView to null lets OnAppearing build a new
                // one.
                this.Content = null;
                this.mapView.Dispose();
                // The aviation renderer wraps the disposed view's renderer, so it is disposed too
                // and rebuilt with the next view.
                this.mapRenderer.Dispose();
                this.mapView = null;
                this.mapRenderer = null;
            }
            base.OnDisappeared();
        }
    }
}
