using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Garvelix.PelroZo.UI
{
	#region PlaneProgressBar

	/// <summary>
	/// Progress bar displaying planning phase, with an aircraft moving along.
	/// </summary>
	internal class PlaneProgressBar : BasicViewWithChildSupport
	{
		readonly float aircraftSizePixels = ScaledRendering.MM(10);
		readonly float thickness = ScaledRendering.MMPrecise(1.8f);
		AircraftView aircraftView;
		float value;
		float lastAnimatedX;
		float lastAnimatedY;

		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="PlaneProgressBar"/>
		/// </summary>
		public PlaneProgressBar()
		{
			SetBackgroundColor(ColorUtility.Transparent);

			aircraftView = new AircraftView();
			AddView(aircraftView);
		}
		#endregion
		#region Accessors
		/// <summary>
		/// Set the value of the progress bar (0-1)
		/// </summary>
		public float Value
		{
			get
			{
				return value;
			}
			set
			{
				// Out-of-range input is clamped to 0 to 1 before the comparison below, so repeated
				// out-of-range sets do not restart the animation.
				value = Math.Max(value, 0f);
				value = Math.Min(value, 1f);

				if (value != this.value)
				{
					this.value = value;
					// Transfer the position of the aeroplane
					RectangleF newAircraftRect = GetAircraftBounds();

					// PerformLayout places the aircraft view at the left and vertically centred.
					// The animation is therefore expressed as an offset from that resting position
					// rather than in absolute coordinates.
					float needY = newAircraftRect.Y - (Bounds.Y + Bounds.Height / 2 - aircraftSizePixels / 2);

					newAircraftRect.Y = needY;

					// Animate the animating position to the new position
					Android.Views.Animations.TranslateAnimation ani = new Android.Views.Animations.TranslateAnimation(lastAnimatedX, newAircraftRect.X, lastAnimatedY, newAircraftRect.Y);
					ani.Duration = 200;
					// The animation end point is remembered so the next change animates on from
					// where the aircraft currently appears.
					lastAnimatedX = newAircraftRect.X;
					lastAnimatedY = newAircraftRect.Y;
					// FillAfter keeps the aircraft drawn at the end position once the 200 ms
					// animation finishes. Without it, the view would jump back to its laid-out
					// position.
					ani.FillAfter = true;
					aircraftView.StartAnimation(ani);
					
					// Calculate and transfer the track this minute on the route
					RectangleF routeBounds = GetRouteBounds();

					// Heading comes from two sample points on the same sine wave used by
					// CreateLine, with both axes scaled up tenfold. The second point is 10 units
					// further along x and its y is recomputed from that x.
					float timeOffsetPixelsX = routeBounds.Width * value * 10;
					float timeOffsetPixelsY = (float)Math.Sin(value * 360 * RenderingHelpers.DegreesToRadiansMultiplier) * -routeBounds.Height / 2 * 10;
					float nextTimeOffsetPixelsX = timeOffsetPixelsX + 10;
					float nextTimeOffsetPixelsY = (float)Math.Sin(nextTimeOffsetPixelsX / routeBounds.Width / 10 * 360 * RenderingHelpers.DegreesToRadiansMultiplier) * -routeBounds.Height / 2 * 10;

					// Changes smaller than half a degree are ignored by AircraftView.Track.
					aircraftView.Track = PolygonUtilities.GetAngleBetween(new PointF(timeOffsetPixelsX, timeOffsetPixelsY), new PointF(nextTimeOffsetPixelsX, nextTimeOffsetPixelsY));
				}
			}
		}

		RectangleF GetRouteBounds()
		{
			RectangleF retVal = Bounds;
			// The route is inset by half the aircraft size on every side so the symbol stays
			// inside the bounds at both ends and at the crests of the wave.
			retVal.Inflate(-aircraftSizePixels / 2, -aircraftSizePixels / 2);
			return retVal;
		}
		#endregion
		#region Drawing

		PointF[] CreateLine()
		{
			// Figure out usable bounds
			RectangleF routeBounds = GetRouteBounds();

			// Make sure there's room
			if (routeBounds.Width < ScaledRendering.MM(10) || routeBounds.Height < ScaledRendering.MM(2))
				return null;

			// Figure out how many points to use	
			int pointCount = Math.Max((int)Math.Ceiling(routeBounds.Width / ScaledRendering.MM(2.5f)), 2);
			PointF[] noFlyLine = new PointF[pointCount];
			for (int i = 0; i < pointCount; i++)
			{
				// Runs from 0 to 1 inclusive, so the line covers exactly one full sine period. It
				// starts and ends on the vertical centre, rises first (y decreases upward), then
				// falls.
				float timeFraction = (float)i / (pointCount - 1);
				noFlyLine[i] = new PointF(routeBounds.X + routeBounds.Width * timeFraction,
					routeBounds.Y + routeBounds.Height / 2 + (float)Math.Sin(timeFraction * 360 * RenderingHelpers.DegreesToRadiansMultiplier) * -routeBounds.Height / 2);
			}
			return noFlyLine;
		}

		/// <summary>
		/// Draw the window contents
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			PointF[] noFlyLine = CreateLine();
			if (noFlyLine == null)
				return;

			RouteSegmentDrawing routeSegmentDrawing = RouteSegmentDrawing.FromLine(noFlyLine, thickness, false);
			RouteDrawing.DrawRouteSegment(context, routeSegmentDrawing, RouteSegmentDrawingFlags.None, true);
			float pointSize = thickness * 0.8f;

			// The projection is passed to DrawTurningPoint only so the markers can be drawn. The
			// scale has no geographic meaning here.
			MercatorProjection projection = new MercatorProjection(96f)
		{
			Scale = 500000
		}; // Fake

			// Draw start and end
			PointF pt1 = noFlyLine[0];
			PointF pt2 = noFlyLine[noFlyLine.Length - 1];
			RouteDrawing.DrawTurningPoint(context, new RectangleF(pt1.X - pointSize, pt1.Y - pointSize, pointSize * 2, pointSize * 2), false, null, projection, false);
			RouteDrawing.DrawTurningPoint(context, new RectangleF(pt2.X - pointSize, pt2.Y - pointSize, pointSize * 2, pointSize * 2), false, null, projection, false);
		}
		#endregion
		#region Measurement

		/// <summary>
		/// Measure
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			return new SizeF(availableWidth, availableHeight);
		}
		#endregion
		#region Layout

		/// <summary>
		/// Arrange
		/// </summary>
		protected override void PerformLayout(Rectangle bounds)
		{
			// Get target aircraft position
			RectangleF aircraftRect = GetAircraftBounds();

			// Make it left aligned and centered
			aircraftRect.X = 0;
			aircraftRect.Y = bounds.Y + bounds.Height / 2 - aircraftSizePixels / 2;

			// Layout
			if (aircraftView != null)
				aircraftView.Layout(Rectangle.Round(aircraftRect));
		}

		RectangleF GetAircraftBounds()
		{
			PointF[] noFlyLine = CreateLine();
			if (noFlyLine == null)
				return RectangleF.Empty;
			float totalTrackLength = PolygonUtilities.MeasureLine(noFlyLine);
			// The aircraft position is measured along the polyline's length rather than by x, so
			// equal value steps give equal distance travelled along the curve.
			PolygonUtilities.LinePoint pt = PolygonUtilities.GetPointOnLine(noFlyLine, totalTrackLength * Value);
			return new RectangleF(pt.Location.X - aircraftSizePixels / 2, pt.Location.Y - aircraftSizePixels / 2, aircraftSizePixels, aircraftSizePixels);
		}
		#endregion
	}

	/// <summary>
	/// An aircraft symbol drawn at a given track.
	/// </summary>
	internal class AircraftView : BasicView
	{
		#region Member
		/// <summary>
		/// 90 degrees until the first Value change sets it.
		/// </summary>
		float track = 90;
		#endregion
		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="AircraftView"/>
		/// </summary>
		public AircraftView()
		{
			SetBackgroundColor(ColorUtility.Transparent);
		}
		#endregion
		#region Accessors
		/// <summary>
		/// The track of the aircraft in degrees
		/// </summary>
		public float Track
		{
			get
			{
				return track;
			}
			set
			{
				// Changes under half a degree are ignored to avoid redrawing for imperceptible
				// rotation.
				if (Math.Abs(value - track) >= 0.5f)
				{
					track = value;
					Invalidate();
				}
			}
		}
		#endregion
		#region Drawing

		/// <summary>
		/// Draw the window contents
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			Rectangle b = Bounds;
			AircraftDisplayOptions options = new AircraftDisplayOptions
			{
				ConstrainSize = false,
				SymbolSizeMM = (float)b.Height / (float)ScaledRendering.DotsPerInch * 25.4f * 0.9f
			};
			AircraftRendering.DrawPlanAircraft(context, AircraftSymbolType.SingleMotorProp, options,
				new PointF(b.X + b.Width * 0.55f, b.Y + b.Height / 2), track);
		}
		#endregion
		#region Measurement

		/// <summary>
		/// Measure
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			return new SizeF(availableWidth, availableHeight);
		}
		#endregion
	}
	#endregion
	#region RoundButton

	/// <summary>
	/// A round button
	/// </summary>
	internal class RoundButton : BasicView, GestureDetector.IOnGestureListener
	{
		#region Members
		Android.Graphics.Bitmap image;
		int size;
		int padding;
		bool hasBlueBackground = false;
		GestureDetector gestureDetector;
		#endregion
		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="RoundButton"/>
		/// </summary>
		/// <param name="image"></param>
		/// <param name="size"></param>
		public RoundButton(Android.Graphics.Bitmap image, int size, int padding)
		{
			this.image = image;
			this.size = size;
			this.padding = padding;

			SetBackgroundColor(ColorUtility.Transparent);
			// The gesture detector supplies single-tap and long-press callbacks from OnTouchEvent.
			gestureDetector = new GestureDetector(Context, this);
		}
		#endregion
		#region Implementation
		/// <summary>
		/// Called when the user taps
		/// </summary>
		protected override void OnTap(PointF point)
		{
			OnShortTap(EventArgs.Empty);
		}
		#endregion
		#region Accessors

		/// <summary>
		/// True if the button has a blue background
		/// </summary>
		public bool HasBlueBackground
		{
			get
			{
				return hasBlueBackground;
			}
			set
			{
				if (value != hasBlueBackground)
				{
					hasBlueBackground = value;
					// 229 out of 255 alpha, so the instrument colour is slightly translucent.
					SetBackgroundColor(value ? ColorUtility.FromArgb(229, SkyDemonColorTable.InstrumentBackColor1) : Color.Transparent);
				}
			}
		}

		
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				gestureDetector.Dispose();
				// The button owns the bitmap passed to its constructor and disposes it with
				// itself.
				image.Dispose();
			}

			base.Dispose(disposing);
		}


		#region Java Bindings
		/// <summary>
		/// Measure
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			return new SizeF(size, size);
		}

		/// <summary>
		/// Raised when short tap occurs
		/// </summary>
		public event EventHandler ShortTap;

		/// <summary>
		/// Raised when long tap occurs
		/// </summary>
		public event EventHandler LongTap;

		/// <summary>
		/// Called when short tap occurs
		/// </summary>
		protected virtual void OnShortTap(EventArgs e)
		{
			if (ShortTap != null)
				ShortTap(this, e);
		}

		/// <summary>
		/// Called when long tap occurs
		/// </summary>
		protected virtual void OnLongTap(EventArgs e)
		{
			if (LongTap != null)
				LongTap(this, e);
		}

		/// <summary>
		/// Called when a touch screen event occurs.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			// Touches are handled only by the gesture detector, so taps arrive through
			// OnSingleTapUp.
			return gestureDetector.OnTouchEvent(e);
		}

		/// <summary>
		/// This method is called from within the GestureDetector object to handle Touchscreen Press.
		/// </summary>
		public void OnShowPress(MotionEvent e)
		{
		}

		/// <summary>
		/// This method is called from within the GestureDetector object to handle Touchscreen Down.
		/// </summary>
		public bool OnDown(MotionEvent e)
		{
			// Returning true from OnDown is needed for GestureDetector to go on reporting
			// single-tap-up and long-press for the same gesture.
			return true;
		}

		/// <summary>
		/// This method is called from within the GestureDetector object to handle Touchscreen Fling.
		/// </summary>
		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			return false;
		}

		/// <summary>
		/// This method is called from within the GestureDetector object to handle Touchscreen Scroll.
		/// </summary>
		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return false;
		}

		/// <summary>
		/// This method is called from within the GestureDetector object to handle Touchscreen Single Tap Up.
		/// </summary>
		public bool OnSingleTapUp(MotionEvent e)
		{
			PlaySoundEffect(SoundEffects.Click);
			OnShortTap(EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// This method is called from within the GestureDetector object to handle Touchscreen Long Press.
		/// </summary>
		public void OnLongPress(MotionEvent e)
		{
			OnLongTap(EventArgs.Empty);
		}

		#endregion

		public RectangleF DrawingBounds
		{
			get
			{
				RectangleF b = Bounds;
				// The image is drawn inset by the padding on every side within the square reported
				// by Measure.
				b.Inflate(-padding, -padding);
				return b;
			}
		}

		#region Drawing

		/// <summary>
		/// Draw the button
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			// Bitmap filtering smooths the image when it is scaled into DrawingBounds.
			context.Paint.FilterBitmap = true;
			context.DrawImage(image, DrawingBounds);
			DrawForeground(context, DrawingBounds);
		}

		/// <summary>
		/// Draws over the image within DrawingBounds; nothing by default.
		/// </summary>
		protected virtual void DrawForeground(DrawingContext context, RectangleF bounds)
		{
		}
		#endregion
	}
	#endregion
	#region PelroZoStepper

	/// <summary>
	/// A stepper with two buttons for incrementing
	/// </summary>
	internal class PelroZoStepper : ViewGroup
	{
		#region Members
		SkdStepperButton minusButton;
		SkdStepperButton plusButton;
		double stepValue = 1;
		double minimumValue;
		double maximumValue = 100;
		double value;
		bool touchPlusButton;
		#endregion
		#region Event Handling
		/// <summary>
		/// Raised when <see cref="ValueChanged"/> occurs
		/// </summary>
		public event EventHandler ValueChanged;
		#endregion
		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="PelroZoStepper"/>
		/// </summary>
		public PelroZoStepper() : base(UserInterfaceHelpers.CurrentActivity)
		{
			minusButton = new SkdStepperButton(false);
			minusButton.Click += OnMinusButtonActivate;

			plusButton = new SkdStepperButton(true);
			plusButton.Click += OnPlusButtonActivate;

			AddView(minusButton);
			AddView(plusButton);

			// Disables the buttons that cannot act from the start, given the default range of 0 to
			// 100 and value 0.
			UpdateButtonAvailability();
		}

		void OnPlusButtonActivate(object sender, EventArgs e)
		{
			touchPlusButton = true;
			PerformIncrement();
		}

		void OnMinusButtonActivate(object sender, EventArgs e)
		{
			touchPlusButton = false;
			PerformIncrement();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion
		#region Event Handling
		/// <summary>
		/// Called when the value changes
		/// </summary>
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}
		#endregion
		#region Utility
		void PerformIncrement()
		{
			// The new value is clamped at the limit, so a step that would overshoot lands exactly
			// on the minimum or maximum.
			if (touchPlusButton)
				Value = Math.Min(Value + StepValue, MaximumValue);
			else
				Value = Math.Max(Value - StepValue, MinimumValue);
		}
		#endregion
		#region Base Class Overrides
		/// <summary>
		/// On Measure
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			SetMeasuredDimension(UIElementSize.StepperSize.Width, UIElementSize.StepperSize.Height);
		}

		/// <summary>
		/// On Layout
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// Do layout of children
			Rectangle bounds = new Rectangle(0, 0, r - l, b - t);

			int middle = bounds.Width / 2;

			// The minus button is one pixel wider than half, so it overlaps the plus button and no
			// gap appears when the width is odd.
			minusButton.Layout(new Rectangle(bounds.X, bounds.Y, middle + 1, bounds.Height));
			plusButton.Layout(new Rectangle(bounds.X + middle, bounds.Y, middle, bounds.Height));
		}
		#endregion
		#region Properties

		/// <summary>
		/// Step value
		/// </summary>
		public double StepValue
		{
			get
			{
				return stepValue;
			}
			set
			{
				stepValue = value;
			}
		}

		/// <summary>
		/// Get or set value
		/// </summary>
		public double MinimumValue
		{
			get
			{
				return minimumValue;
			}
			set
			{
				if (value != minimumValue)
				{
					minimumValue = value;
					// Raising the minimum pushes the maximum up if needed, so minimum ≤ maximum
					// always holds. Value itself is not clamped into the new range.
					maximumValue = Math.Max(maximumValue, minimumValue);
					UpdateButtonAvailability();
				}
			}
		}

		/// <summary>
		/// Get or set value
		/// </summary>
		public double MaximumValue
		{
			get
			{
				return maximumValue;
			}
			set
			{
				if (value != maximumValue)
				{
					maximumValue = value;
					// Lowering the maximum drags the minimum down to match, which keeps minimum ≤
					// maximum.
					minimumValue = Math.Min(minimumValue, maximumValue);
					UpdateButtonAvailability();
				}
			}
		}

		/// <summary>
		/// Value
		/// </summary>
		public double Value
		{
			get
			{
				return value;
			}
			set
			{
				// Setting Value directly is not clamped to the range. Only the buttons clamp.
				if (value != this.value)
				{
					this.value = value;
					UpdateButtonAvailability();
					OnValueChanged(EventArgs.Empty);
				}
			}
		}

		void UpdateButtonAvailability()
		{
			// A button is enabled only while a step in its direction could still change the value.
			minusButton.Enabled = Value > MinimumValue;
			plusButton.Enabled = Value < MaximumValue;
		}
		#endregion
	}

	/// <summary>
	/// A button that fires repeatedly when held
	/// </summary>
	internal class SkdStepperButton : SkdColorButton
	{
		#region Members
		bool plus;
		#endregion
		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="SkdStepperButton"/>
		/// </summary>
		public SkdStepperButton(bool plus)
		{
			this.plus = plus;
			// The button activates repeatedly while held, so each repeat performs one step.
			ActivationStyle = ButtonActivationStyle.RepeatActivate;
			Text = plus ? "+" : "-";
			SetColors(Color.FromArgb(183, 197, 223), Color.FromArgb(56, 124, 209), Color.FromArgb(9, 96, 202), Color.FromArgb(60, 196, 255), Color.FromArgb(199, 207, 221), Color.FromArgb(6, 73, 160), ColorUtility.White);
		}
		#endregion
		#region Base Class Overrides
		/// <summary>
		/// Create a path for the rounded corners
		/// </summary>
		protected override Android.Graphics.Path CreateRoundedRectangle(RectangleF bounds)
		{
			// Only the outer corners are rounded: the right side for plus and the left side for
			// minus. The inner corners where the two buttons meet use a radius of 1.
			if (plus)
				return bounds.CreateRoundedRectangle(1, UIElementSize.StandardPadding, UIElementSize.StandardPadding, 1);
			return bounds.CreateRoundedRectangle(UIElementSize.StandardPadding, 1, 1, UIElementSize.StandardPadding);
		}
		#endregion
	}

	#endregion

	#region SlidingViewTab
	/// <summary>
	/// A tab displayed in a <see cref="SlidingView"/>
	/// </summary>
	internal class SlidingViewTab
	{
		#region Members
		/// <summary>
		/// The <see cref="SlidingViewDelegate"/> object that configures the look of this tab's buttons.
		/// </summary>
		public SlidingViewDelegate Appearance;
		/// <summary>
		/// The content of this tab when seen in the <see cref="SlidingView"/>.
		/// </summary>
		Android.Views.View content;
		/// <summary>
		/// The <see cref="SlidingViewButton"/> of this tab.
		/// </summary>
		public SlidingViewButton Button;
		int idealWidthMM;
		#endregion
		#region Event Handling
		/// <summary>
		/// Raised when the tab's view is set. The handler should set the value of the <see cref="Content"/> property.
		/// </summary>
		public event EventHandler SetContent;
		/// <summary>
		/// Raised when the tab becomes visible or invisible.
		/// </summary>
		public event EventHandler VisibleChanged;
		/// <summary>
		/// Raised when the tab contents are about to be opened.
		/// </summary>
		public event EventHandler BeforeOpen;
		#endregion
		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="SlidingViewTab"/>.
		/// </summary>
		/// <param name="appearance">
		/// The <see cref="SlidingViewDelegate"/> that defines the appearance of this tab.
		/// </param>
		public SlidingViewTab(SlidingViewDelegate appearance)
		{
			Appearance = appearance;
			// Screens of 10 inches or more get wider tabs. Both defaults pass through the 30 to
			// 100 clamp in IdealWidthMM.
			if (ScaledRendering.MinimumScreenSizeInches >= 10)
				IdealWidthMM = 65;
			else
				IdealWidthMM = 56;
		}
		#endregion
		#region Public Properties

		/// <summary>
		/// The width of the button in MM.
		/// </summary>
		public int IdealWidthMM
		{
			get
			{
				return idealWidthMM;
			}
			set
			{
				// The width is clamped to 30 to 100 mm, so out-of-range values are silently
				// limited rather than rejected.
				value = Math.Max(value, 30);
				value = Math.Min(value, 100);
				if (value != idealWidthMM)
				{
					idealWidthMM = value;
				}
			}
		}
		#endregion
		#region Event Handling
		/// <summary>
		/// Raises the <see cref="VisibleChanged"/> event handler.
		/// </summary>
		protected virtual void OnVisibleChanged(EventArgs e)
		{
			if (VisibleChanged != null)
				VisibleChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="SetContent"/> event handler.
		/// </summary>
		protected virtual void OnSetContent(EventArgs e)
		{
			if (SetContent != null)
				SetContent(this, e);
		}

		/// <summary>
		/// Call the <see cref="BeforeOpen"/> event handler.
		/// </summary>
		protected internal virtual void OnBeforeOpen(EventArgs e)
		{
			if (BeforeOpen != null)
				BeforeOpen(this, e);
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Set the long form text of the button, and call <see cref="VisibleChanged"/> to cause a refresh.
		/// </summary>
		/// <param name="text">The text to display.</param>
		public void SetLongText(string text)
		{
			// VisibleChanged is raised even though visibility is unchanged, so listeners refresh
			// the new text.
			Appearance.LongText = text;
			OnVisibleChanged(EventArgs.Empty);
		}

		/// <summary>
		/// The content that defines the appearance of the tab when open.
		/// </summary>
		/// <remarks>
		/// This property cannot be set directly - the value can only be set in the <see cref="SetContent"/> handler. 
		/// This prevents the value changing while the tab is being used.
		/// </remarks>
		public Android.Views.View Content
		{
			get
			{
				// Content is created lazily on first read by raising SetContent. A handler that
				// leaves it unset makes this throw InvalidOperationException.
				if (content == null)
				{
					OnSetContent(EventArgs.Empty);
					if (content == null)
						throw new InvalidOperationException();
				}
				return content;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				// Content can be assigned only once. A second assignment throws
				// InvalidOperationException, and null throws ArgumentNullException.
				if (content != null)
					throw new InvalidOperationException();
				content = value;
			}
		}

		bool visible = true;
		/// <summary>
		/// Get or set whether the tab is visible
		/// </summary>
		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				if (value != visible)
				{
					visible = value;
					OnVisibleChanged(EventArgs.Empty);
				}
			}
		}
		#endregion
	}
	#endregion
}
