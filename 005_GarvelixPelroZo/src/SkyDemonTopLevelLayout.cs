/*
 * Arranges a full-screen map and the views around it inside one Android ViewGroup: a planning
 * toolbar, a radar strip along the bottom, an instrument strip with a start button, position and
 * traffic hosts, a direction indicator, a runway briefing, and warning and alert overlays. Callers
 * supply the views through the property setters and, once only, through SetNavigationViews.
 * Changing NavigationMode or a subview's display state runs SetSubviewVisibility and then
 * RequestLayout. OnLayout cuts the bounds from the top and bottom edges, lets the map fill the
 * rest and pass under the toolbar, places the overlays, and gives the map its usable area.
 */
using System;
using System.Drawing;
using System.Linq;
using AndroidX.Activity;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using Math = System.Math;
using Thread = System.Threading.Thread;
using PointF = System.Drawing.PointF;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo;

internal class SkyDemonTopLevelLayout : ViewGroup
{
    /// <summary>
    /// These are millimetre values, turned into pixels by ScaledRendering.MM. They are read only by
    /// the field initialisers, so changing them affects only layouts created afterwards.
    /// </summary>
    public static float DefaultPlanningVirtualRadarHeightMM = 28;
    public static float DefaultNavigationVirtualRadarHeightMM = 23;

    MapView mapView;
    VirtualRadarBase virtualRadarView;

    View planningToolbar;
    InstrumentStrip instruments;
    RoundButton startButton;
    WarningView warningView;
    AlertView alertView;

    InstrumentHostControl positionHost;

    InstrumentHostControl trafficHost;
    DirectionIndicatorHost directionIndicatorHost;

    AirfieldBrief runwayBriefingView;

    bool navigationMode;
    /// <summary>
    /// When true, the traffic host is laid out as a 50 mm square instead of matching the radar
    /// strip's height, and the radar strip keeps its full width.
    /// </summary>
    bool trafficHostExpanded;
        
    bool hasRoute;
    float desiredPlanningVirtualRadarHeightMM = DefaultPlanningVirtualRadarHeightMM;
    float desiredNavigationVirtualRadarHeightMM = DefaultNavigationVirtualRadarHeightMM;

    public SkyDemonTopLevelLayout(Context context, MapView mapView) : base(context)
    {
        this.mapView = mapView;
        // The map is the first child, so every view added later draws over it.
        AddView(mapView);
    }
        
    public MapView MapView
    {
        get { return mapView; }
    }

    public bool HasRoute
    {
        get { return hasRoute; }
        set
        {
            // HasRoute affects the radar height only in planning mode, so a new layout is needed
            // only there.
            if (value != hasRoute)
            {
                hasRoute = value;
                if (!NavigationMode)
                    RequestLayout();
            }
        }
    }

    public bool NavigationMode
    {
        get { return navigationMode; }
        set
        {
            if (value == navigationMode) return;
            // Entering navigation mode requires SetNavigationViews to have run first, because
            // SetSubviewVisibility and OnLayout read instruments.InstrumentOptions in that mode.
            // Leaving navigation mode has no such requirement.
            if (value && instruments == null)
                throw new ArgumentNullException(nameof(instruments));
            // Any mode change collapses an expanded traffic host.
            if (TrafficHost != null)
                trafficHostExpanded = false;
                
            navigationMode = value;
            SetSubviewVisibility();
            RequestLayout();
            AnimateInstrumentTransitions();
        }
    }

    public void SetNavigationViews(WarningView warningView, AlertView alertView, InstrumentStrip instrumentStrip, 
        InstrumentHostControl positionHost, DirectionIndicatorHost directionIndicatorHost, 
        AirfieldBrief runwayBriefingView, RoundButton startButton)
    {
        // A second call throws, because warningView has already been assigned by the first.
        if (this.warningView != null)
            throw new InvalidOperationException();
        if (instrumentStrip == null)
            throw new ArgumentNullException(nameof(instrumentStrip));
        this.warningView = warningView;
        this.alertView = alertView;
        instruments = instrumentStrip;
        this.positionHost = positionHost;
        this.directionIndicatorHost = directionIndicatorHost;
        this.runwayBriefingView = runwayBriefingView;
        this.startButton = startButton;
        // The views are added after the map, in this order, so later ones draw over earlier ones.
        AddView(directionIndicatorHost);
        AddView(warningView);
        AddView(alertView);
        AddView(instrumentStrip);
        AddView(positionHost);
        AddView(runwayBriefingView);
        AddView(startButton);
        // Warning, alert and instrument-option changes redo both visibility and layout. Direction
        // indicator changes only move that one host.
        warningView.DisplayChanged += OnDisplayChanged;
        alertView.DisplayChanged += OnDisplayChanged;
        directionIndicatorHost.DisplayChanged += OnDirectionIndicatorHostDisplayChanged;
        instrumentStrip.InstrumentOptions.OptionsChanged += OnDisplayChanged;
        runwayBriefingView.ShouldBeVisibleChanged += OnRunwayBriefingShouldBeVisibleChanged;
        SetSubviewVisibility();
        RequestLayout();
    }

    private void OnRunwayBriefingShouldBeVisibleChanged(object sender, EventArgs e)
    {
        SetSubviewVisibility();
    }

    /// <summary>
    /// Each child is measured with the parent's own specs, which gives PlanningToolbar its
    /// MeasuredHeight for OnLayout. The layout then claims the full spec size, whatever the
    /// children want.
    /// </summary>
    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
    {
        base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        for (int i = 0; i < ChildCount; i++)
        {
            View child = GetChildAt(i);
            MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
        }
        SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
    }

    void OnDirectionIndicatorHostDisplayChanged(object sender, EventArgs e)
    {
        LayoutDirectionIndicatorHost();
    }

    void OnDisplayChanged(object sender, EventArgs e)
    {
        SetSubviewVisibility();
        RequestLayout();
    }

    /// <summary>
    /// The scale factor is the old size divided by the new size, taken before the flag flips. After
    /// RequestLayout resizes the host, scaling from that factor back to 1 makes it grow or shrink
    /// from its old size. For example, expanding a 20 mm host to 50 mm starts at 0.4. Collapsing
    /// from 50 mm to a 23 mm strip starts at about 2.17. The pivot is the bottom-right corner,
    /// where PositionTrafficHostFromOrigin anchors the host.
    /// </summary>
    public void ToggleTrafficExpansion()
    {
        if (trafficHost == null)
            return;
        float start;
        if (!trafficHostExpanded)
            start = (float)TrafficHost.Width / (float)ScaledRendering.MM(50f);
        else
            start = (int)ScaledRendering.MM(50f) / (float)VirtualRadar.Height;

        trafficHostExpanded = !trafficHostExpanded;

        ScaleAnimation anim = new ScaleAnimation(start, 1f, start, 1f, 
            Dimension.RelativeToSelf, 1f, Dimension.RelativeToSelf, 1f) {Duration = 200};
        using (DecelerateInterpolator interpolator = new DecelerateInterpolator())
        {
            anim.Interpolator = interpolator;
            trafficHost.StartAnimation(anim);
        }
        RequestLayout();
    }

    void AnimateInstrumentTransitions()
    {
            
    }

    public InstrumentHostControl TrafficHost
    {
        get { return trafficHost; }
        set
        {
            // Visibility is applied before the new view is added. ViewGroup.AddView requests a
            // layout itself, so no explicit RequestLayout call is needed.
            if (value == trafficHost) return;
            if (trafficHost != null)
                RemoveView(trafficHost);
            trafficHost = value;
            SetSubviewVisibility();
            if (trafficHost != null)
                AddView(trafficHost);
        }
    }

    public View PlanningToolbar
    {
        get { return planningToolbar; }
        set
        {
            if (value == planningToolbar) return;
            if (planningToolbar != null)
                RemoveView(planningToolbar);
            planningToolbar = value;
            SetSubviewVisibility();
            if (planningToolbar != null)
                AddView(planningToolbar);
        }
    }

    /// <summary>
    /// Every view is null-checked, so this can run before SetNavigationViews. The instruments
    /// lookups are reached only in navigation mode, or when directionIndicatorHost or
    /// runwayBriefingView exist, and either condition means instruments has been set. The radar
    /// stays visible throughout planning mode; in navigation mode it shows only when en-route
    /// features are on.
    /// </summary>
    void SetSubviewVisibility()
    {
        if (PlanningToolbar != null)
            PlanningToolbar.Visibility = GetVisibility(!NavigationMode);
        if (instruments != null)
            instruments.Visibility = GetVisibility(NavigationMode);
        if (startButton != null)
            startButton.Visibility = GetVisibility(NavigationMode);
        if (warningView != null)
            warningView.Visibility = GetVisibility(warningView.ShouldDisplay);
        if (alertView != null)
            alertView.Visibility = GetVisibility(alertView.ShouldDisplay);
        if (positionHost != null)
            positionHost.Visibility = GetVisibility(NavigationMode);
        if (trafficHost != null)
            trafficHost.Visibility = GetVisibility(NavigationMode);
        if (directionIndicatorHost != null)
            directionIndicatorHost.Visibility = GetVisibility(NavigationMode && 
                                                              instruments.InstrumentOptions.ShowDirectionIndicator);
        if (VirtualRadar != null)
            VirtualRadar.Visibility = GetVisibility(!NavigationMode || instruments.InstrumentOptions.ShowEnrouteFeatures);
        if (runwayBriefingView != null)
            runwayBriefingView.Visibility = GetVisibility(NavigationMode && instruments.InstrumentOptions.ShowEnrouteFeatures);
    }

    /// <summary>
    /// Hidden views become Invisible rather than Gone, so they still take part in measuring and
    /// layout. Some are also placed just outside the visible area.
    /// </summary>
    ViewStates GetVisibility(bool visible)
    {
        return visible ? ViewStates.Visible : ViewStates.Invisible;
    }

    public VirtualRadarBase VirtualRadar
    {
        get { return virtualRadarView; }
        set
        {
            if (value == virtualRadarView)
                return;
            if (virtualRadarView != null)
                RemoveView(virtualRadarView);
            virtualRadarView = value;
            if (virtualRadarView != null)
                AddView(virtualRadarView); 
            SetSubviewVisibility();
        }
    }

    /// <summary>
    /// This is the height from the last layout, so it reads 0 before the first layout or when there
    /// is no radar.
    /// </summary>
    public int VirtualRadarHeight
    {
        get
        {
            if (VirtualRadar == null)
                return 0;
            return VirtualRadar.Height;
        }
    }

    public float DesiredPlanningVirtualRadarHeightMM
    {
        get
        {
            return desiredPlanningVirtualRadarHeightMM;
        }
        set
        {
            // The value is clamped to 15–100 mm, then rounded to an even millimetre count.
            // Math.Round rounds halves to even, so 37 gives 18.5, then 18, then 36, while 39 gives
            // 19.5, then 20, then 40. A layout is requested only in planning mode, the mode that
            // uses this height.
            value = Math.Max(value, 15);
            value = Math.Min(value, 100);
            value = (float)Math.Round(value / 2f) * 2;
            if (value != desiredPlanningVirtualRadarHeightMM)
            {
                desiredPlanningVirtualRadarHeightMM = value;
                if (!NavigationMode)
                    RequestLayout();
            }
        }
    }

    public float DesiredNavigationVirtualRadarHeightMM
    {
        get
        {
            return desiredNavigationVirtualRadarHeightMM;
        }
        set
        {
            // This is the same clamp-and-round as the planning height, with a 50 mm ceiling, and
            // it relayouts only in navigation mode.
            value = Math.Max(value, 15);
            value = Math.Min(value, 50);
            value = (float)Math.Round(value / 2f) * 2;
            if (value != desiredNavigationVirtualRadarHeightMM)
            {
                desiredNavigationVirtualRadarHeightMM = value;
                if (NavigationMode)
                    RequestLayout();
            }
        }
    }

    protected override void OnLayout(bool changed, int l, int t, int r, int b)
    {
        // Coordinates are local to this view. `bounds` shrinks as the top and bottom bands are
        // taken from it.
        Rectangle bounds = new Rectangle(0, 0, r - l, b - t);
        bool landscape = bounds.Width > bounds.Height;
        int usableTop = 0;

        if (PlanningToolbar != null)
        {
            // In navigation mode the toolbar is parked just above the top edge. In planning mode
            // it takes the top band, and usableTop records its height so the map can still extend
            // under it.
            if (NavigationMode)
                PlanningToolbar.Layout(new Rectangle(bounds.X, bounds.Y - PlanningToolbar.MeasuredHeight, bounds.Width, PlanningToolbar.MeasuredHeight));
            else
            {
                PlanningToolbar.Layout(new Rectangle(bounds.X, bounds.Y, bounds.Width, PlanningToolbar.MeasuredHeight));
                bounds.Y += PlanningToolbar.MeasuredHeight;
                bounds.Height -= PlanningToolbar.MeasuredHeight;
                usableTop += PlanningToolbar.MeasuredHeight;
            }
        }           

        int virtualRadarHeight;
            
        if (!NavigationMode)
        {
            // A full planning-height strip is used only when there is a route or the radar is a
            // track-log or ruler kind. Otherwise a minimal 15 mm strip is used.
            if (HasRoute || VirtualRadar is TrackLogVirtualRadar || VirtualRadar is MapRulerVirtualRadar)
                virtualRadarHeight = (int)ScaledRendering.MM(DesiredPlanningVirtualRadarHeightMM);
            else
                virtualRadarHeight = (int)ScaledRendering.MM(15);
        }
        else
            virtualRadarHeight = (int)ScaledRendering.MM(DesiredNavigationVirtualRadarHeightMM);

        // The strip is capped at 40% of the height left below the toolbar. For example, with 600
        // px remaining, a desired 440 px strip gets 240 px.
        virtualRadarHeight = Math.Min(virtualRadarHeight, (int)(bounds.Height * 0.4));

        if (VirtualRadar != null)
        {
            if (VirtualRadar.Visibility == ViewStates.Visible)
            {
                Rectangle vrBounds = new Rectangle(bounds.X, bounds.Bottom - virtualRadarHeight, bounds.Width, virtualRadarHeight);
                PositionTrafficHostFromOrigin(bounds.Right, bounds.Bottom, virtualRadarHeight);
                // A collapsed traffic host sits as a square of strip height at the strip's right
                // end, so the radar is narrowed by that square plus a 1 px gap. An expanded host
                // overlaps the strip instead.
                if (TrafficHost != null && NavigationMode && !trafficHostExpanded)
                    vrBounds.Width -= virtualRadarHeight + 1;
                    
                if (runwayBriefingView != null)
                {
                    // When it should be visible in navigation mode, the briefing takes its ideal
                    // width from the right end of the remaining strip. Otherwise it is parked just
                    // beyond the strip's right edge.
                    int idealWidth = AirfieldBrief.GetIdealWidth(vrBounds.Width, vrBounds.Height);
                    if (NavigationMode && runwayBriefingView.ShouldBeVisible)
                    {
                        runwayBriefingView.Layout(new Rectangle(vrBounds.Right - idealWidth, vrBounds.Y, idealWidth, vrBounds.Height));
                        vrBounds.Width -= idealWidth + 1;
                    }
                    else 
                        runwayBriefingView.Layout(new Rectangle(vrBounds.Right, vrBounds.Y, idealWidth, vrBounds.Height));
                }
                virtualRadarView.Layout(vrBounds);
                // The map loses the strip height plus a 1 px separator, but only when the radar is
                // visible.
                bounds.Height -= virtualRadarHeight + 1;
            }
            else if (TrafficHost != null)
                TrafficHost.Layout(Rectangle.Empty);
        }

        // The map's rectangle starts at the view's top edge, so it runs under the toolbar.
        // TopMargin tells the map how much of it the toolbar covers.
        mapView.TopMargin = usableTop;
        mapView.Layout(new Rectangle(bounds.X, bounds.Y - usableTop, bounds.Width, bounds.Height + usableTop));

        // The usable area is in map coordinates, starting below the toolbar. It is trimmed by each
        // overlay that follows and handed to the map at the end.
        Rectangle mapUsableArea = new Rectangle(0, usableTop, bounds.Width, bounds.Height - usableTop);
        // This reserves a gap on the right edge only: 6 mm on phones and 8 mm on other devices.
        int availableWidthGap = ScaledRendering.IsPhone ? (int)ScaledRendering.MM(6) : (int)ScaledRendering.MM(8);

        mapUsableArea.Width -= availableWidthGap;
        if (instruments != null && startButton != null)
            LayoutInstrumentsAndStartButton(bounds, landscape, ref mapUsableArea);

        if (positionHost != null)
        {
            Size hostSize;
            // A canvas-less DrawingContext is used here purely to measure the host.
            using (DrawingContext ctx = new DrawingContext((Android.Graphics.Canvas)null))
                hostSize = Size.Ceiling(positionHost.GetRequiredSize(bounds.Size, ctx));
            // The host is centred horizontally, at the top of the map in landscape or just below
            // the instrument strip in portrait. Outside navigation mode it is lifted by its own
            // height. Since positionHost is set only through SetNavigationViews, instruments is
            // non-null here.
            if (landscape)
                positionHost.Layout(new Rectangle((int)Math.Round(bounds.X + bounds.Width / 2d - hostSize.Width / 2), 
                    bounds.Y - (NavigationMode ? 0 : hostSize.Height), hostSize.Width, hostSize.Height));
            else
                positionHost.Layout(new Rectangle((int)Math.Round(bounds.X + bounds.Width / 2d - hostSize.Width / 2), 
                    instruments.Bottom - (NavigationMode ? 0 : hostSize.Height), hostSize.Width, hostSize.Height));
            mapUsableArea.Y += hostSize.Height;
            mapUsableArea.Height -= hostSize.Height;
        }

        if (directionIndicatorHost != null)
        {
            LayoutDirectionIndicatorHost();
            // Only the fixed-top and CCI styles take height from the usable area; the floating
            // style overlaps the map.
            if (instruments.InstrumentOptions.ShowDirectionIndicator)
                if (directionIndicatorHost.DisplayStyle == DirectionIndicatorDisplayStyle.FixedTop ||
                    directionIndicatorHost.DisplayStyle == DirectionIndicatorDisplayStyle.Cci)
                    mapUsableArea.Height -= directionIndicatorHost.Height;
        }

        if (warningView != null && warningView.ShouldDisplay)
        {
            float y1, y2;
            int warningViewWidth;
            int hitTestWidth = SlidingViewDelegate.GetThumbWidth();

            // The warning view moves within a band of 20–80% of the height in portrait and 15–85%
            // in landscape. For example, with height 1000 in portrait, y1 is 200 and y2 is 800.
            // Its width is the full width less the thumb zone on phones in portrait, 80% on other
            // portrait devices, and 60% in landscape.
            if (!landscape)
            {
                y1 = bounds.Y + bounds.Height * 0.2f;
                y2 = bounds.Y + bounds.Height * 0.8f;
                warningViewWidth = (int)(ScaledRendering.IsPhone ? bounds.Width - hitTestWidth : bounds.Width * 0.8f);
            }
            else
            {
                y1 = bounds.Y + bounds.Height * 0.15f;
                y2 = bounds.Y + bounds.Height * 0.85f;
                warningViewWidth = (int)(bounds.Width * 0.6f);
            }

            Size warningViewSize = Size.Ceiling(warningView.Measure(warningViewWidth, int.MaxValue));
            float midY = y1;

            // The view is centred at y1 by default. It moves down to y2 when the warning's
            // position projects into the top half of the map, so that it does not cover that
            // point.
            if (warningView.NavigationData.Position != EarthPosition.Unknown)
                if (mapView.Projection.WorldToLocal(warningView.NavigationData.Position).Y < mapView.Projection.ClientBounds.Height / 2f)
                    midY = y2;
            // This keeps the view's top edge from rising above the position host's bottom.
            if (positionHost != null)
                midY = Math.Max(midY, positionHost.Bottom + warningViewSize.Height / 2);
            
            Rectangle warningViewBounds = new Rectangle(bounds.X + bounds.Width / 2 - warningViewWidth / 2, (int)Math.Round(midY - warningViewSize.Height / 2d), warningViewWidth, warningViewSize.Height);
            // If the view would reach the thumb zone on the right, it is re-centred in the width
            // left of that zone. For example, with width 1000, thumb 100 and view 900, X moves
            // from 50 to 0, and the right edge moves from 950 to 900.
            if (warningViewBounds.Right >= bounds.Right - hitTestWidth)
                warningViewBounds.X = bounds.X + (bounds.Width - hitTestWidth) / 2 - warningViewWidth / 2;
            warningView.Layout(warningViewBounds);
        }

        if (alertView != null && alertView.ShouldDisplay)
        {
            // The alert is 60% of the width, measured for its height, and centred in the remaining
            // bounds.
            int alertViewWidth = (int)(bounds.Width * 0.6f);
            Size size = Size.Ceiling(alertView.Measure(alertViewWidth, int.MaxValue));
            alertView.Layout(new Rectangle((int)Math.Round(bounds.X + bounds.Width / 2d - size.Width / 2), (int)Math.Round(bounds.Y + bounds.Height / 2d - size.Height / 2), size.Width, size.Height));
        }

        // This is set last, after every overlay has trimmed the area.
        mapView.UsableArea = mapUsableArea;
    }

    void LayoutInstrumentsAndStartButton(Rectangle bounds, bool landscape, ref Rectangle mapUsableArea)
    {
        // The argument is true in portrait and false in landscape.
        Size instrumentStripSize = Size.Ceiling(instruments.MeasureStripSize(!landscape));

        if (landscape)
        {
            int buttonSize = instrumentStripSize.Width;
            startButton.HasBlueBackground = false;
            // In landscape the strip runs down the left edge with a square button of the strip's
            // width. Outside navigation mode, both are parked one strip-width to the left of the
            // bounds.
            int left = NavigationMode ? bounds.X : bounds.X - instrumentStripSize.Width;
            // For example, with a strip 400 px tall and an 80 px button, a height of 560 or more
            // fits the button above a centred strip. A height of 480 or more stacks the two from
            // the top. Anything less puts the button to the right of the strip.
            if (bounds.Height >= instrumentStripSize.Height + buttonSize * 2)
            {
                // just center the strip and place the button above it
                startButton.Layout(new Rectangle(left, bounds.Y, buttonSize, buttonSize));
                instruments.Layout(new Rectangle(left, bounds.Y + bounds.Height / 2 - instrumentStripSize.Height / 2, 
                    instrumentStripSize.Width, instrumentStripSize.Height));
            }
            else if (bounds.Height >= instrumentStripSize.Height + buttonSize)
            {
                // button above, along the top
                startButton.Layout(new Rectangle(left, bounds.Y, buttonSize, buttonSize));
                instruments.Layout(new Rectangle(left, bounds.Y + buttonSize, 
                    instrumentStripSize.Width, instrumentStripSize.Height));
            }
            else
            {
                // beside, at the top
                startButton.Layout(new Rectangle(bounds.X + instrumentStripSize.Width, bounds.Y, buttonSize, buttonSize));
                instruments.Layout(new Rectangle(left, bounds.Y, instrumentStripSize.Width, instrumentStripSize.Height));
            }
            mapUsableArea.X += instrumentStripSize.Width;
            mapUsableArea.Width -= instrumentStripSize.Width;
        }
        else
        {
            // Calculate whether there's room for the start button on the same row as the instruments.
            // If we're low on space and the start button will be only one instrument wide, we'll make it bigger, 
            // otherwise we'll start scaling down the strip itself which is undesirable - it will start cutting 
            // into the middle instrument (avgs/max).

            int hitTestWidth = instruments.InstrumentSize.Width;
            // For example, with width 1000, strip 800 and an instrument 120 wide and 100 tall:
            // 1000 is less than 800 + 270, so the button becomes 200/2.25 ≈ 88. That is raised to
            // the floor of one instrument height, 100, and then the same-row case below applies.
            if (bounds.Width < instrumentStripSize.Width + hitTestWidth * 2.25)
                hitTestWidth = (int)Math.Max((bounds.Width - instrumentStripSize.Width) / 2.25, instruments.InstrumentSize.Height);

            int yush = bounds.Y;
            // Outside navigation mode the row's y is negated, so it extends upward from above the
            // top edge instead of sitting just below it.
            int sign = NavigationMode ? 1 : -1;
            if (bounds.Width >= instrumentStripSize.Width + hitTestWidth * 2)
            {
                // Enough space for both on the same row
                startButton.Layout(new Rectangle(bounds.X, yush * sign, hitTestWidth, hitTestWidth));
                startButton.HasBlueBackground = false;
                instruments.Layout(new Rectangle(bounds.X + bounds.Width / 2 - instrumentStripSize.Width / 2, yush * sign, 
                    instrumentStripSize.Width, instrumentStripSize.Height));
            }
            else if (bounds.Width >= instrumentStripSize.Width + hitTestWidth)
            {
                // Enough space for both on same row, but the button will stretch from one edge to the other
                startButton.Layout(new Rectangle(bounds.X, yush * sign, hitTestWidth, hitTestWidth));
                startButton.HasBlueBackground = true;
                instruments.Layout(new Rectangle(bounds.X + hitTestWidth, yush * sign, 
                    bounds.Width - hitTestWidth, instrumentStripSize.Height));
            }
            else
            {
                // Start button on a new row
                instruments.Layout(new Rectangle(bounds.X, yush * sign, 
                    Math.Max(bounds.Width, instrumentStripSize.Width), instrumentStripSize.Height));
                // The button goes on a second row under the strip, or above it when the sign is
                // negative.
                startButton.Layout(new Rectangle(bounds.X, yush + instrumentStripSize.Height * sign, hitTestWidth, hitTestWidth));
                startButton.HasBlueBackground = false;
            }
            // Only the strip's height is removed from the usable area, even when the button takes
            // a second row.
            mapUsableArea.Y += instrumentStripSize.Height;
            mapUsableArea.Height -= instrumentStripSize.Height;
        }
    }

    void PositionTrafficHostFromOrigin(int x, int y, int virtualRadarHeight)
    {
        // The host is a square whose bottom-right corner is at (x, y). It is 50 mm when expanded,
        // otherwise the radar strip's height.
        if (TrafficHost != null)
        {
            int trafficHostSize = trafficHostExpanded ? (int)ScaledRendering.MM(50f) : virtualRadarHeight;
            TrafficHost.Layout(new Rectangle(x - trafficHostSize, y - trafficHostSize, trafficHostSize, trafficHostSize));
        }
    }

    public void LayoutDirectionIndicatorHost()
    {
        // Positions come from the map's current frame, so calls made between layouts use the frame
        // from the last layout.
        Rectangle frame = new Rectangle(mapView.Left, mapView.Top, mapView.Width, mapView.Height);
        Size dihSize;
        using (DrawingContext ctx = new DrawingContext((Android.Graphics.Canvas)null))
            dihSize = Size.Ceiling(directionIndicatorHost.GetRequiredSize(Size.Empty, ctx));

        // The fixed-top and CCI styles are centred horizontally on the map's bottom edge. They are
        // raised by their own height in navigation mode and sit just below the map otherwise.
        if (directionIndicatorHost.DisplayStyle == DirectionIndicatorDisplayStyle.FixedTop || 
		    directionIndicatorHost.DisplayStyle == DirectionIndicatorDisplayStyle.Cci)
            directionIndicatorHost.Layout(new Rectangle(frame.X + frame.Width / 2 - dihSize.Width/2, 
                frame.Bottom - (NavigationMode ? dihSize.Height : 0), dihSize.Width, dihSize.Height));
        else
        {
            // The floating style is centred on FloatingOrigin, clamped to 0..width and 0..height.
            // Near an edge, up to half the host can therefore lie outside the map.
            Point tmp = Point.Round(directionIndicatorHost.FloatingOrigin);
            tmp.X = Math.Max(Math.Min(tmp.X, frame.Width), 0);
            tmp.Y = Math.Max(Math.Min(tmp.Y, frame.Height), 0);

            directionIndicatorHost.Layout(new Rectangle(tmp.X - dihSize.Width/2, tmp.Y - dihSize.Height/2, 
                dihSize.Width, dihSize.Height));
        }
    }
}
