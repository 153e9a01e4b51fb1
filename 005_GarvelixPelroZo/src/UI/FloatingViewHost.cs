using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Garvelix.PelroZo.Drawing;
using Android.Views.Animations;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Used to host a view on a temporary basis, and display it as a popover
    /// </summary>
    internal class FloatingViewHost : ViewGroup
    {
        /// <summary>
        /// The view we are hosting
        /// </summary>
        View hostedView;

        /// <summary>
        /// The view that was passed in as the justify view, used for layout
        /// </summary>
        View justifyView;

        /// <summary>
        /// The bounds of the area we will justify the view around
        /// </summary>
        System.Drawing.Rectangle justifyBounds;

        /// <summary>
        /// Stores the bounds of the hosted view
        /// </summary>
        System.Drawing.Rectangle layoutBounds;

        /// <summary>
        /// Stores the bounds of the anchor arrow
        /// </summary>
        System.Drawing.Rectangle arrowBounds;

        /// <summary>
        /// Stores the direction of the anchor arrow
        /// </summary>
        FocusSearchDirection arrowDirection = (FocusSearchDirection)(-1);

        /// <summary>
        /// Private field for DrawBorder
        /// </summary>
        bool drawBorder;

        /// <summary>
        /// Event raised when the view is closed
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Creates a new instance of the FloatingViewHost class
        /// </summary>
        /// <param name="hostedView">The view to host in this floating view area</param>
        /// <param name="justifyView">The view to justify the position of this view around</param>
        /// <param name="justifyBounds">The bounds of the area we will justify the view around</param>
        public FloatingViewHost(Context context, View hostedView, View justifyView, System.Drawing.Rectangle justifyBounds)
            : base(context)
        {
            // Store the parameters
            this.hostedView = hostedView;
            this.justifyView = justifyView;
            this.justifyBounds = justifyBounds;

            // Setup the host 
            this.SetBackgroundColor(ColorUtility.FromArgb(64, 0, 0, 0).ToAndroidColor());

            // Setup the hosted view
            hostedView.Visibility = ViewStates.Invisible;
            // The hosted view starts invisible and is only shown by AnimateAndFocus, after the
            // first layout has chosen the arrow direction, so it never flashes in an unplaced
            // position.
            this.AddView(hostedView);

            // Run the inset code, but no need to display it
            Garvelix.PelroZo.UI.NavigationController.SetInPopover(hostedView, true);
        }

        /// <summary>
        /// Gets the view we are hosting
        /// </summary>
        public View HostedView
        {
            get { return hostedView; }
        }

        /// <summary>
        /// Gets or sets the DrawBorder
        /// </summary>
        bool DrawBorder
        {
            get
            {
                return drawBorder;
            }
            set
            {
                if (value != drawBorder)
                {
                    drawBorder = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Raises the Closed event
        /// </summary>
        /// <param name="e">Event arguemnts</param>
        protected virtual void OnClosed(EventArgs e)
        {
            // Stop the window adjusting for the soft input
            UserInterfaceHelpers.CurrentActivity.Window.SetSoftInputMode(SoftInput.AdjustNothing);

            // Raise the event
            if (Closed != null)
                Closed(this, e);
        }

        /// <summary>
        /// Draws the contents of the ViewGroup
        /// </summary>
        /// <param name="canvas">A Canvas object used to draw</param>
        public override void Draw(Android.Graphics.Canvas canvas)
        {
            // This rectangle is unused; drawing goes by layoutBounds and arrowBounds, which
            // OnLayout sets.
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, Width, Height);
            using (DrawingContext dc = new DrawingContext(canvas))
            {
                // Work out the colors to use
                PelroZoBrush brush = new PelroZoSolidBrush(PelroZoColorTable.ToolbarColor);

                // Draw the border
                if (DrawBorder)
                {
                    // The border is the hosted view's bounds grown by BorderSize on each side,
                    // drawn as a rounded rectangle behind the child, so it shows as a frame of
                    // toolbar colour around it.
                    System.Drawing.Rectangle borderBounds = this.layoutBounds;
                    borderBounds.Inflate(BorderSize, BorderSize);
                    using (Android.Graphics.Path path = ((System.Drawing.RectangleF)borderBounds).CreateRoundedRectangle(BorderSize * 1.5f))
                        dc.DrawPath(path, brush, null);
                }

                // The arrow is a triangle inside arrowBounds whose tip points at the justify area.
                // The direction names the side of the popover the arrow sits on, seen from the
                // justify area, so Down means the popover is above and the tip points down.
                switch (arrowDirection)
                {
                    case FocusSearchDirection.Down:
                        // Draw arrow
                        dc.DrawPolygon(new System.Drawing.PointF[] 
                    { 
                        new System.Drawing.PointF(this.arrowBounds.X, this.arrowBounds.Y), 
                        new System.Drawing.PointF(this.arrowBounds.Right, this.arrowBounds.Y), 
                        new System.Drawing.PointF(this.arrowBounds.X + this.arrowBounds.Width / 2, this.arrowBounds.Bottom) }
                    , brush, null);
                        break;
                    case FocusSearchDirection.Up:
                        // Draw arrow
                        dc.DrawPolygon(new System.Drawing.PointF[] 
                    { 
                        new System.Drawing.PointF(this.arrowBounds.X, this.arrowBounds.Bottom), 
                        new System.Drawing.PointF(this.arrowBounds.X + this.arrowBounds.Width / 2, this.arrowBounds.Y), 
                        new System.Drawing.PointF(this.arrowBounds.Right, this.arrowBounds.Bottom) }
                    , brush, null);
                        break;
                    case FocusSearchDirection.Right:
                        dc.DrawPolygon(new System.Drawing.PointF[] 
                    { 
                        new System.Drawing.PointF(this.arrowBounds.X, this.arrowBounds.Y), 
                        new System.Drawing.PointF(this.arrowBounds.Right, this.arrowBounds.Y + this.arrowBounds.Height / 2), 
                        new System.Drawing.PointF(this.arrowBounds.X, this.arrowBounds.Bottom) }
                    , brush, null);
                        break;
                    case FocusSearchDirection.Left:
                        dc.DrawPolygon(new System.Drawing.PointF[] 
                    { 
                        new System.Drawing.PointF(this.arrowBounds.Right, this.arrowBounds.Bottom), 
                        new System.Drawing.PointF(this.arrowBounds.X, this.arrowBounds.Y + this.arrowBounds.Height / 2), 
                        new System.Drawing.PointF(this.arrowBounds.Right, this.arrowBounds.Top) }
                    , brush, null);
                        break;
                }
            }

            // The base draw runs last so that the children paint over the border and arrow.
            base.Draw(canvas);
        }

        /// <summary>
        /// Handles the touch event
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Any press that reaches the host itself, outside the hosted view or not consumed by
            // it, dismisses the popover.
            if (e.Action == MotionEventActions.Down)
            {
                this.Close();
                return true;
            }

            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Closes this floating view (removes it from its parent view)
        /// </summary>
        public void Close()
        {
            // Closing when there is no ViewGroup parent does nothing and raises no Closed event,
            // so a second Close after removal is harmless.
            if (Parent is ViewGroup parent)
            {
                try
                {
                    // Failures while removing are swallowed so that Closed is still raised.
                    parent.RemoveView(this);
                }
                catch
                {
                }

                OnClosed(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sizes the Child
        /// According to the specific Measurement Criteria.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Measure the whole view
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // Get our desired bounds
            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int height = MeasureSpec.GetSize(heightMeasureSpec);
            System.Drawing.Rectangle justifyBounds = GetJustifyBounds();

            // Work out how much space we have available
            int spaceAbove, spaceBelow;
            int spaceLeft, spaceRight;
            DetermineAvailableSpace(justifyBounds, width, height, out spaceAbove, out spaceBelow, out spaceLeft, out spaceRight);

            // Check the minimum viable
            int minimum = (int)ScaledRendering.MM(100);
            // The minimum is 100 mm, reduced to what fits across the host after both borders. For
            // example, a 60 mm wide host with a 0.75 mm border gives a 58.5 mm minimum.
            minimum = Math.Min(minimum, width - BorderSize * 2);

            // Now, measure the hosted view
            int hostedWidth, hostedHeight;

            // If the arrow is already defined, then we know our orientation
            if (Enum.IsDefined(typeof(FocusSearchDirection), arrowDirection))
            {
                // Once OnLayout has chosen a direction, later measure passes keep that orientation
                // rather than re-choosing it.
                switch (arrowDirection)
                {
                    case FocusSearchDirection.Down:
                        hostedWidth = spaceAbove - BorderSize * 2;
                        break;
                    case FocusSearchDirection.Right:
                        hostedWidth = height - BorderSize * 2;
                        break;

                    case FocusSearchDirection.Up:
                        hostedWidth = spaceBelow - BorderSize * 2;
                        break;
                    case FocusSearchDirection.Left:
                        hostedWidth = height - BorderSize * 2;
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }
            else
            {
                // If we can project sideways, then do that
                if (this.CanProjectSideways() && ((spaceLeft - BorderSize * 2) >= minimum || (spaceRight - BorderSize * 2) >= minimum))
                    hostedWidth = height - BorderSize * 2;
                else
                    hostedWidth = Math.Max(spaceAbove, spaceBelow) - BorderSize * 2;
            }

            // The spec built from hostedHeight is passed as the width spec and the one built from
            // hostedWidth as the height spec, so the minimum caps the measured width and the
            // computed space caps the height.
            hostedHeight = minimum;
            hostedView.Measure
            (
                MeasureSpec.MakeMeasureSpec(hostedHeight, MeasureSpecMode.AtMost),
                MeasureSpec.MakeMeasureSpec(hostedWidth, MeasureSpecMode.AtMost)
            );

            // The host always takes the whole size it was offered.
            SetMeasuredDimension(width, height);
        }

        /// <summary>
        /// Determines the available space around the popover
        /// </summary>
        /// <param name="justifyBounds">The justification area bounds</param>
        /// <param name="width">The host width</param>
        /// <param name="height">The host height</param>
        /// <param name="spaceAbove">Returns the amount of space above justifyBounds</param>
        /// <param name="spaceBelow">Returns the amount of space below justifyBounds</param>
        /// <param name="spaceLeft">Returns the amount of space left of justifyBounds</param>
        /// <param name="spaceRight">Returns the amount of space right of justifyBounds</param>
        private void DetermineAvailableSpace(System.Drawing.Rectangle justifyBounds, int width, int height, out int spaceAbove, out int spaceBelow, out int spaceLeft, out int spaceRight)
        {
            // Each space is the gap between the justify area and that edge of the host, less the
            // arrow depth and two borders, and never below zero. For example, a justify top at 30
            // mm with a 2 mm arrow and 0.75 mm border leaves 26.5 mm above.
            spaceAbove = Math.Max(justifyBounds.Y - ArrowSize.Height - BorderSize * 2, 0);
            spaceBelow = Math.Max(height - justifyBounds.Bottom - ArrowSize.Height - BorderSize * 2, 0);
            spaceLeft = Math.Max(justifyBounds.X - ArrowSize.Height - BorderSize * 2, 0);
            spaceRight = Math.Max(width - justifyBounds.Right - ArrowSize.Height - BorderSize * 2, 0);
        }

        /// <summary>
        /// Gets the justification bounds of the justify view in the current coordinate space
        /// </summary>
        /// <returns>Returns the bounds</returns>
        private System.Drawing.Rectangle GetJustifyBounds()
        {
            try
            {
                // justifyBounds is relative to the justify view. Adding that view's screen
                // position and subtracting the host's turns it into host coordinates.
                System.Drawing.Rectangle justifyBounds = this.justifyBounds;
                int[] loc = new int[2];

                justifyView.GetLocationOnScreen(loc);
                justifyBounds.X += loc[0];
                justifyBounds.Y += loc[1];

                this.GetLocationOnScreen(loc);
                justifyBounds.X -= loc[0];
                justifyBounds.Y -= loc[1];

                return justifyBounds;
            }
            catch
            {
                // If the justify view cannot be located, the popover closes on the next message
                // loop pass rather than in the middle of a measure or layout. A small placeholder
                // rectangle lets the current pass finish.
                Post(delegate ()
                {
                    Close();
                });

                return new System.Drawing.Rectangle(0, 0, 10, 10);
            }
        }

        /// <summary>
        /// Determines if you can project the view off the sides of the justify bounds
        /// </summary>
        /// <returns>Returns true or false</returns>
        private bool CanProjectSideways()
        {
            System.Drawing.Rectangle justifyBounds = this.justifyBounds;

            try
            {
                int[] loc = new int[2];
                justifyView.GetLocationOnScreen(loc);
                justifyBounds.X += loc[0];
                justifyBounds.Y += loc[1];
            }
            catch
            {
                // Not critical
            }

            // Sideways placement is refused when the justify area's bottom, in screen terms, is
            // within 25 mm of the top of the screen.
            if (justifyBounds.Bottom < ScaledRendering.MM(25))
                return false;

            return true;
        }

        /// <summary>
        /// Layouts the Child
        /// According to the specific Measurement Criteria.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, r - l, b - t);
            System.Drawing.Rectangle justifyBounds = GetJustifyBounds();

            // Work out how much space we have available
            int spaceAbove, spaceBelow;
            int spaceLeft, spaceRight;
            DetermineAvailableSpace(justifyBounds, Width, Height, out spaceAbove, out spaceBelow, out spaceLeft, out spaceRight);

            // If the direction is not defined
            if (!Enum.IsDefined(typeof(FocusSearchDirection), arrowDirection))
            {
                // Past the width?
                if (this.CanProjectSideways() && (spaceLeft >= hostedView.MeasuredWidth || spaceRight >= hostedView.MeasuredWidth))
                {
                    // Place on the side
                    if (spaceLeft >= hostedView.MeasuredWidth)
                        arrowDirection = FocusSearchDirection.Right;
                    else if (spaceRight >= hostedView.MeasuredWidth)
                        arrowDirection = FocusSearchDirection.Left;

                    // Does it fit below or above?
                    else if (spaceBelow >= hostedView.MeasuredHeight)
                        arrowDirection = FocusSearchDirection.Up;
                    else if (spaceAbove >= hostedView.MeasuredHeight)
                        arrowDirection = FocusSearchDirection.Down;

                    // Let it fall flat
                    else
                        arrowDirection = (FocusSearchDirection)(-1);
                }
                else
                {
                    // Place below or above, depending which is bigger
                    if (spaceBelow >= hostedView.MeasuredHeight || spaceBelow > spaceAbove)
                        arrowDirection = FocusSearchDirection.Up;
                    else
                        arrowDirection = FocusSearchDirection.Down;
                }
            }

            // Layout the view as normal now
            switch (this.arrowDirection)
            {
                case FocusSearchDirection.Up:
                    {
                        int x = justifyBounds.X + (justifyBounds.Width / 2) - (hostedView.MeasuredWidth / 2);
                        // The popover is centred under the justify area, then clamped to keep a
                        // border's width from both edges of the host.
                        x = Math.Max(Math.Min(x, bounds.Right - hostedView.MeasuredWidth - BorderSize), bounds.X + BorderSize);

                        this.layoutBounds = new System.Drawing.Rectangle
                        (
                            x,
                            justifyBounds.Bottom + ArrowSize.Height + BorderSize,
                            hostedView.MeasuredWidth,
                            hostedView.MeasuredHeight
                        );

                        this.arrowBounds = new System.Drawing.Rectangle
                        (
                            justifyBounds.X + justifyBounds.Width / 2 - ArrowSize.Width / 2,
                            justifyBounds.Bottom,
                            ArrowSize.Width,
                            ArrowSize.Height
                        );

                        // The arrow is clamped to the popover's border so it never hangs past the
                        // frame's ends when the justify area is near a screen edge.
                        this.arrowBounds.X = Math.Max(Math.Min(this.arrowBounds.X, this.layoutBounds.Right + BorderSize - ArrowSize.Width), this.layoutBounds.X - BorderSize);
                    }
                    break;

                case FocusSearchDirection.Down:
                    {
                        int x = justifyBounds.X + (justifyBounds.Width / 2) - (hostedView.MeasuredWidth / 2);
                        x = Math.Max(Math.Min(x, bounds.Right - hostedView.MeasuredWidth - BorderSize), bounds.X + BorderSize);

                        this.layoutBounds = new System.Drawing.Rectangle
                        (
                            x,
                            justifyBounds.Top - hostedView.MeasuredHeight - ArrowSize.Height - BorderSize,
                            hostedView.MeasuredWidth,
                            hostedView.MeasuredHeight
                        );

                        this.arrowBounds = new System.Drawing.Rectangle
                        (
                            justifyBounds.X + justifyBounds.Width / 2 - ArrowSize.Width / 2,
                            justifyBounds.Top - ArrowSize.Height,
                            ArrowSize.Width,
                            ArrowSize.Height
                        );

                        this.arrowBounds.X = Math.Max(Math.Min(this.arrowBounds.X, this.layoutBounds.Right + BorderSize - ArrowSize.Width), this.layoutBounds.X - BorderSize);
                    }
                    break;

                case FocusSearchDirection.Right:
                    {
                        int y = justifyBounds.Y + (justifyBounds.Height / 2) - (hostedView.MeasuredHeight / 2);
                        y = Math.Max(Math.Min(y, bounds.Bottom - hostedView.MeasuredHeight - BorderSize), bounds.Y + BorderSize);

                        this.layoutBounds = new System.Drawing.Rectangle
                        (
                            justifyBounds.X - hostedView.MeasuredWidth - ArrowSize.Height - BorderSize,
                            y,
                            hostedView.MeasuredWidth,
                            hostedView.MeasuredHeight
                        );

                        // For sideways arrows, the width and height of ArrowSize swap, so the
                        // arrow stays 2 mm deep and 4 mm across in both orientations.
                        this.arrowBounds = new System.Drawing.Rectangle
                        (
                            justifyBounds.X - ArrowSize.Height,
                            justifyBounds.Y + justifyBounds.Height / 2 - ArrowSize.Width / 2,
                            ArrowSize.Height,
                            ArrowSize.Width
                        );
                    }
                    break;

                case FocusSearchDirection.Left:
                    {
                        int y = justifyBounds.Y + (justifyBounds.Height / 2) - (hostedView.MeasuredHeight / 2);
                        y = Math.Max(Math.Min(y, bounds.Bottom - hostedView.MeasuredHeight - BorderSize), bounds.Y + BorderSize);

                        this.layoutBounds = new System.Drawing.Rectangle
                        (
                            justifyBounds.Right + ArrowSize.Height + BorderSize,
                            y,
                            hostedView.MeasuredWidth,
                            hostedView.MeasuredHeight
                        );

                        this.arrowBounds = new System.Drawing.Rectangle
                        (
                            justifyBounds.Right,
                            justifyBounds.Y + justifyBounds.Height / 2 - ArrowSize.Width / 2,
                            ArrowSize.Height,
                            ArrowSize.Width
                        );
                    }
                    break;

                default:
                    // With no direction, the child is laid out with empty bounds and no arrow is
                    // drawn.
                    this.layoutBounds = System.Drawing.Rectangle.Empty;
                    break;
            }

            hostedView.Layout(this.layoutBounds);
        }

        /// <summary>
        /// The arrow is 4 mm across and 2 mm deep, and the border is 0.75 mm. These are computed
        /// once, from the scaling in force when the class is first used.
        /// </summary>
        static System.Drawing.Size ArrowSize = new System.Drawing.Size((int)Garvelix.PelroZo.Drawing.ScaledRendering.MM(4), (int)Garvelix.PelroZo.Drawing.ScaledRendering.MM(2));
        static int BorderSize = (int)Garvelix.PelroZo.Drawing.ScaledRendering.MM(0.75f);

        /// <summary>
        /// Notifies us the child got a back down
        /// </summary>
        internal bool NotifyChildBackDown()
        {
            // A back press is consumed here and acted on only when the key is released.
            return true;
        }
        /// <summary>
        /// Notifies us the child got a back up
        /// </summary>
        internal bool NotifyChildBackUp()
        {
            this.Close();
            return true;
        }

        /// <summary>
        /// Highlights the view
        /// </summary>
        public void AnimateAndFocus()
        {
            // While the popover is open, the window pans for the soft keyboard. OnClosed sets it
            // back to AdjustNothing.
            UserInterfaceHelpers.CurrentActivity.Window.SetSoftInputMode(SoftInput.AdjustPan);

            // Setup an alpha animation
            AlphaAnimation alphaAnimation = new AlphaAnimation(0.0f, 1.0f) { Duration = NavigationController.AnimationDuration };
            this.StartAnimation(alphaAnimation);

            // This work is posted so that it runs after layout has set arrowDirection, which
            // decides the slide direction.
            this.Post(delegate ()
            {
                // Depending on our layout direction, setup the animation
                TranslateAnimation translateAnimation = null;
                NavigationController navigationController = hostedView as NavigationController;
                switch (arrowDirection)
                {
                    case FocusSearchDirection.Up:
                        // The content slides in from the justify area's side: it starts one own
                        // height or width away and moves to its laid-out place.
                        translateAnimation = new TranslateAnimation(Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, -1.0f, Dimension.RelativeToSelf, 0.0f);
                        break;
                    case FocusSearchDirection.Down:
                        translateAnimation = new TranslateAnimation(Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 1.0f, Dimension.RelativeToSelf, 0.0f);
                        break;
                    case FocusSearchDirection.Left:
                        translateAnimation = new TranslateAnimation(Dimension.RelativeToSelf, -1.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f);
                        break;
                    case FocusSearchDirection.Right:
                        translateAnimation = new TranslateAnimation(Dimension.RelativeToSelf, 1.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f, Dimension.RelativeToSelf, 0.0f);
                        break;
                }

                // Make the view visible
                this.hostedView.Visibility = ViewStates.Visible;

                // Should we run the animation?
                if (translateAnimation != null && navigationController != null)
                {
                    translateAnimation.Duration = NavigationController.AnimationDuration;
                    translateAnimation.Interpolator = new DecelerateInterpolator();
                    navigationController.DisplayingView.StartAnimation(translateAnimation);

                    // Draw our border now
                    translateAnimation.AnimationEnd += delegate (object o, Animation.AnimationEndEventArgs e)
                    {
                        // The border is held back until the slide ends, so the frame does not sit
                        // still while the content moves into it.
                        DrawBorder = true;
                    };
                }
                else
                {
                    DrawBorder = true;
                }


            });

            // hacky protection against someone trying to scroll on this control...
            RequestFocus(FocusSearchDirection.Down);
        }
    }
}
