/*
 * Draws a control strip over the bottom centre of the map for a weather animation and lets touch
 * gestures drive it. DrawKey lays out a translucent panel with a progress bar, play/pause button,
 * time readout and close button. It stores their rectangles in fields that the tap, pan and
 * gesture-claim handlers later hit-test against, so nothing reacts until DrawKey has run at least
 * once. A pan that starts inside the panel pauses the time service and scrubs time sideways, and a
 * mostly vertical early movement switches to stepping the inspection altitude. Changes from the
 * atmospheric model or its time service only invalidate, which triggers a redraw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.Mapping.Managers;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Briefing
{
	internal class WeatherAnimationController : MapOverlay
	{
		#region Private fields

		/// <summary>
		/// Supplies the inspection level, the time service and the layer requirements; its events
		/// are subscribed in the constructor and unsubscribed in Dispose.
		/// </summary>
		private AtmosphericModelManager atmosphericModel;
		/// <summary>
		/// Rectangle of the whole panel from the last DrawKey. It decides whether a pan starts a
		/// drag and whether taps are claimed; it is empty until the first draw, so Contains is
		/// false before then.
		/// </summary>
		private Rectangle wholeBounds;
		private Rectangle playPauseButtonBounds;
		private Rectangle timeBounds;
		private Rectangle closeButtonBounds;
		/// <summary>
		/// Set when a pan starts, may change from InspectionTime to InspectionAltitude during the
		/// pan, and is reset to None when the pan stops.
		/// </summary>
		private DragMode dragMode;
		/// <summary>
		/// When an altitude drag ended; DrawKey keeps showing the level label for 1.5 seconds after
		/// this.
		/// </summary>
		private DateTime fingerReleaseTime;
		/// <summary>
		/// Becomes true once horizontal movement passes 10mm, which stops the current pan from
		/// switching to altitude mode.
		/// </summary>
		private bool dragLocked;
		/// <summary>
		/// Baseline for the current pan; the pan delta is applied against this value rather than
		/// added to the current time.
		/// </summary>
		private DateTime dragStartTime;
		/// <summary>
		/// Altitude baseline taken when a pan switches to altitude mode; the vertical delta is
		/// counted in 500 steps from here.
		/// </summary>
		private int dragStartAltitude;

		#endregion

		#region Constructor / Destructor / Dispose

		/// <summary>
		/// Constructs a WeatherAnimationController object that draws an
		/// overlay on the map allowing the user to control the animation.
		/// </summary>
		public WeatherAnimationController(AtmosphericModelManager atmosphericModel)
		{
			this.atmosphericModel = atmosphericModel;

			Visibility = MapOverlayVisibility.VisibleWhenNoTouch;

			Layer = 110;

			// Both events only invalidate; Dispose removes them, otherwise the model and time
			// service would keep calling Invalidate on a disposed overlay.
			atmosphericModel.InspectionDetailsChanged += OnDrawingDependentItemChanged;
			atmosphericModel.TimeService.TimeUpdated += OnDrawingDependentItemChanged;
		}

		/// <summary>
		/// Releases all resources used by the instance. Unhooks from the
		/// atmospheric model and the time service.
		/// </summary>
		public override void Dispose()
		{
			atmosphericModel.InspectionDetailsChanged -= OnDrawingDependentItemChanged;
			atmosphericModel.TimeService.TimeUpdated -= OnDrawingDependentItemChanged;

			base.Dispose();
		}

		#endregion

		#region Events

		/// <summary>
		/// Event raised when the close button is clicked/tapped
		/// </summary>
		public event EventHandler CloseClicked;

		/// <summary>
		/// Raises the CloseClicked event.
		/// </summary>
		protected virtual void OnCloseClicked(EventArgs e)
		{
			if (CloseClicked != null)
			{
				CloseClicked(this, e);
			}
		}

		/// <summary>
		/// Called when something changes that affects how we are drawn,
		/// invalidates, causing the map to redraw.
		/// </summary>
		void OnDrawingDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the key, used when we aren't drawn directly over the map
		/// and the hit testing needs to be set.
		/// </summary>
		protected internal override void DrawKey(OverlayRenderEventArgs e, FontCache mapFonts)
		{
			Rectangle bounds = GetMapUsableArea();

			using (Font timeFont = FontSizing.CreateReadingFont(SdFontSize.Large))
			{
				// Measures a fixed sample string so the panel width does not change as the
				// displayed digits change.
				Size timeTextSize = e.Context.MeasureText("23:59 Z", timeFont);

				// Buttons are square, at least the hit-test size, and grow to the time text height
				// if that is taller.
				int buttonSize = Math.Max(ScaledRendering.HitTestSize, timeTextSize.Height);

				// Worked example: buttonSize 40, text width 100 and padding 8 give 40 + 100 + 40 +
				// 16 = 196.
				int width = buttonSize + timeTextSize.Width + buttonSize;

				width += UIElementSize.StandardPadding * 2;

				int height = Math.Max(buttonSize, timeTextSize.Height);

				// Centred horizontally and flush with the bottom of the map client area.
				Rectangle innerBounds = new Rectangle(bounds.X + bounds.Width / 2 - width / 2, bounds.Bottom - height, width, height);

				bool debug = false;

				e.Context.DrawRectangle(innerBounds, new PelroZoSolidBrush(debug ? Color.FromArgb(160, 255, 0, 255) : Color.FromArgb(160, 0, 0, 0)), null);

				// The progress bar takes the top strip of the panel because DrawProgressBar cuts
				// the height down to 1mm.
				DrawProgressBar(e.Context, innerBounds);

				// Saved for hit testing in the gesture handlers.
				this.wholeBounds = innerBounds;

				if (dragMode == DragMode.InspectionAltitude || DateTime.UtcNow < fingerReleaseTime.AddSeconds(1.5)) // we only get a touch pan stopped event, this is sort of a hack.
				{
					using (Font infoFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
					{
						string text = "Wind at " + FormattingOptions.Default.FormatLevel(atmosphericModel.InspectionLevel, true, false, false);

						Size textSize = e.Context.MeasureText(text, infoFont);
						textSize.Width += UIElementSize.StandardPadding * 2;

						// The label sits directly above the panel, aligned to its left edge and
						// only as wide as the padded text.
						Rectangle textBounds = new Rectangle(innerBounds.X, innerBounds.Y - textSize.Height, textSize.Width, textSize.Height);

						e.Context.DrawRectangle(textBounds, new PelroZoSolidBrush(debug ? Color.FromArgb(160, 255, 0, 255) : Color.FromArgb(160, 0, 0, 0)), null);

						IndependentText.DrawOutlinedText(e.Context, text, infoFont, textBounds, TextHAlign.Center, TextVAlign.Middle, false, Color.White, Color.Black);
					}
				}

				// Padding is removed from both sides and the content is moved down half a
				// millimetre before the remaining strip is sliced.
				innerBounds.Inflate(-UIElementSize.StandardPadding, 0);

				innerBounds.Y += (int)ScaledRendering.MM(0.5f);

				// The strip is sliced left to right: play/pause, then time, then close. Each slice
				// advances X and shrinks Width, so the order of these steps sets the layout.
				playPauseButtonBounds = new Rectangle(innerBounds.X, innerBounds.Y, buttonSize, buttonSize);
				innerBounds.X += buttonSize;
				innerBounds.Width -= buttonSize;

				DrawPlayPauseButton(e.Context, playPauseButtonBounds);

				timeBounds = new Rectangle(innerBounds.X, innerBounds.Y, timeTextSize.Width, innerBounds.Height);
				innerBounds.X += timeTextSize.Width;
				innerBounds.Width -= timeTextSize.Width;

				DrawTime(e.Context, timeFont, timeBounds);

				closeButtonBounds = new Rectangle(innerBounds.X, innerBounds.Y, buttonSize, buttonSize);

				DrawCloseButton(e.Context, closeButtonBounds);
			}
		}

		/// <summary>
		/// Draws a 1mm bar in darker blue, lightens the part after the current wall-clock time,
		/// then places a yellow thumb at the inspection time. Both positions are ratios through the
		/// animation window.
		/// </summary>
		void DrawProgressBar(DrawingContext context, Rectangle bounds)
		{
			int progressHeight = (int)ScaledRendering.MM(1); // 1mm

			bounds.Height = progressHeight;

			context.DrawRectangle(bounds, new PelroZoSolidBrush(Color.FromArgb(69, 111, 177)), null);

			DateTime start = WeatherTimeService.GetAnimationStartTime();
			DateTime finish = WeatherTimeService.GetAnimationFinishTime();

			// Example: window 10:00–12:00 with now at 11:00 gives 0.5; a width of 200 then puts a
			// at X + 100.
			double ratio = ((DateTime.UtcNow - start).TotalMinutes) / ((finish - start).TotalMinutes);

			int a = bounds.X + (int)Math.Round(bounds.Width * ratio);

			// The lighter part is drawn only when the marker falls strictly inside the bar; before
			// the start or after the finish there is none.
			if (a > bounds.X && a < bounds.Right)
			{
				Rectangle ut = new Rectangle(a, bounds.Y, bounds.Right - a, bounds.Height);

				context.DrawRectangle(ut, new PelroZoSolidBrush(Color.FromArgb(113, 153, 207)), null);
			}

			int thumb = (int)ScaledRendering.MM(3); // 3mm

			// Placing the thumb over width minus thumb means ratio 1 puts the thumb's right edge
			// on the bar's right edge.
			int span = bounds.Width - thumb;

			ratio = ((atmosphericModel.TimeService.EffectiveInspectionTime - start).TotalMinutes) / ((finish - start).TotalMinutes);

			a = bounds.X + (int)Math.Round(span * ratio);

			Rectangle r = new Rectangle(a, bounds.Y, thumb, bounds.Height);

			// A thumb that overhangs an end is trimmed by the overhang, and one lying wholly
			// outside is not drawn. Example: thumb 12 starting 5 left of the bar becomes 7 wide;
			// an overhang of 12 or more returns early.
			if (r.X < bounds.X)
			{
				int g = bounds.X - r.X;

				if (g >= thumb)
				{
					return;
				}

				r.X += g;
				r.Width -= g;
			}
			if (r.Right > bounds.Right)
			{
				int g = r.Right - bounds.Right;

				if (g >= thumb)
				{
					return;
				}

				r.Width -= g;
			}

			// Corner radius is 40% of the bar height.
			using (var path = DrawingExtensions.CreateRoundedRectangle(r, r.Height * 0.4f))
			{
				context.DrawPath(path, new PelroZoSolidBrush(Color.Yellow), null);
			}
		}

		/// <summary>
		/// Called each time we're to draw, we just pass the layer requirements
		/// to the atmospheric model.
		/// </summary>
		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			// Nothing is painted here. The projection's clipping region is passed on as the
			// temporary region of the model's requirements.
			atmosphericModel.Requirements.SetTemporaryRegion(e.Projection.ClippingRegion);
		}

		void DrawCloseButton(DrawingContext context, Rectangle bounds)
		{
			// Shrinks the box by 10% on each side before building the cross.
			bounds.Inflate(-(int)(bounds.Width * 0.10), -(int)(bounds.Height * 0.10));

			PelroZoSolidBrush b = new PelroZoSolidBrush(Color.White);
			PelroZoPen p = new PelroZoPen(Color.Black);

			// Twelve points, given as fractions of the box, that trace an X shape.
			PointF[] points =
			{
				new PointF(bounds.X + bounds.Width * 0.32f, bounds.Y + bounds.Height * 0.24f),
				new PointF(bounds.X + bounds.Width * 0.50f, bounds.Y + bounds.Height * 0.41f),
				new PointF(bounds.X + bounds.Width * 0.67f, bounds.Y + bounds.Height * 0.24f),
				new PointF(bounds.X + bounds.Width * 0.76f, bounds.Y + bounds.Height * 0.32f),
				new PointF(bounds.X + bounds.Width * 0.59f, bounds.Y + bounds.Height * 0.50f),
				new PointF(bounds.X + bounds.Width * 0.76f, bounds.Y + bounds.Height * 0.67f),
				new PointF(bounds.X + bounds.Width * 0.67f, bounds.Y + bounds.Height * 0.76f),
				new PointF(bounds.X + bounds.Width * 0.50f, bounds.Y + bounds.Height * 0.59f),
				new PointF(bounds.X + bounds.Width * 0.32f, bounds.Y + bounds.Height * 0.76f),
				new PointF(bounds.X + bounds.Width * 0.24f, bounds.Y + bounds.Height * 0.67f),
				new PointF(bounds.X + bounds.Width * 0.41f, bounds.Y + bounds.Height * 0.50f),
				new PointF(bounds.X + bounds.Width * 0.24f, bounds.Y + bounds.Height * 0.32f)
			};

			context.DrawPolygon(points, b, p);
		}

		void DrawPlayPauseButton(DrawingContext context, Rectangle bounds)
		{
			PelroZoSolidBrush b = new PelroZoSolidBrush(Color.White);
			PelroZoPen p = new PelroZoPen(Color.Black);

			// Shows a play triangle when paused or not animating, which is when a tap would start
			// or resume; otherwise shows two pause bars.
			if (atmosphericModel.TimeService.Paused || !atmosphericModel.TimeService.IsAnimating)
			{
				PointF[] points =
				{
					new PointF(bounds.X + bounds.Width * 0.34f, bounds.Y + bounds.Height * 0.26f),
					new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.50f),
					new PointF(bounds.X + bounds.Width * 0.34f, bounds.Y + bounds.Height * 0.74f)
				};

				context.DrawPolygon(points, b, p);
			}
			else
			{
				context.DrawRectangle(Rectangle.Round(new RectangleF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.30f, bounds.Width * 0.1f, bounds.Height * 0.4f)), b, p);
				context.DrawRectangle(Rectangle.Round(new RectangleF(bounds.X + bounds.Width * 0.55f, bounds.Y + bounds.Height * 0.30f, bounds.Width * 0.1f, bounds.Height * 0.4f)), b, p);
			}
		}

		void DrawTime(DrawingContext context, Font font, Rectangle bounds)
		{
			string text = FormattingOptions.Default.FormatTime(atmosphericModel.TimeService.EffectiveInspectionTime, true);

			IndependentText.DrawOutlinedText(context, text, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, Color.White, Color.Black);
		}
		#endregion

		#region Gestures

		/// <summary>
		/// Ends a pan gesture existing, checks if the user finished dragging the
		/// inspection altitude.
		/// </summary>
		public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
			// The release time is recorded only for altitude drags, so the level label lingers
			// only after one of those.
			if (dragMode == DragMode.InspectionAltitude)
			{
				fingerReleaseTime = DateTime.UtcNow;
			}

			dragMode = DragMode.None;

			// Redraws so the label and thumb reflect the ended drag.
			Invalidate();

			base.TouchPanStopped(finalPoint, delta, velocity, numberOfTouches);
		}

		/// <summary>
		/// Touch point moved, drag the inspection time where, handles both
		/// time and altitude dragging.
		/// </summary>
		public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
			if (dragMode == DragMode.InspectionAltitude)
			{
				// One altitude step is 2mm when dragging down (positive Y) and 3mm when dragging
				// up.
				int increment = delta.Y > 0 ? (int)ScaledRendering.MM(2) : (int)ScaledRendering.MM(3); // 2 / 3 mm

				// Dividing by the negated increment makes an upward drag raise the altitude, and
				// integer division truncates toward zero. Example: increment 30px and delta.Y -95
				// give 3, so +1500; increment 20px and delta.Y 45 give -2, so -1000.
				int numIncrements = ((int)delta.Y) / -increment;

				int newAlt = dragStartAltitude + (numIncrements * 500);

				// Clamped to 500–24000, and the 500 floor is mapped to Surface rather than to an
				// altitude.
				newAlt = Math.Min(newAlt, 24000);
				newAlt = Math.Max(newAlt, 500);

				VerticalPosition newLevel = (newAlt == 500 ? VerticalPosition.Surface : VerticalPosition.Altitude(newAlt));

				// The model is updated only when the level actually changes, not on every move
				// within the same step.
				if (newLevel != atmosphericModel.InspectionLevel)
				{
					atmosphericModel.SetInspectionAltitudeNew(newLevel, true);
				}
			}
			else if (dragMode == DragMode.InspectionTime)
			{
				// Switches to altitude mode when vertical motion dominates, horizontal motion is
				// under 10mm and no lock is set. Resetting the time to dragStartTime undoes any
				// scrubbing done before the switch.
				if (Math.Abs(delta.Y) > Math.Abs(delta.X) &&
					Math.Abs(delta.X) < ScaledRendering.MM(10) &&
					!dragLocked) // 10mm
				{
					dragMode = DragMode.InspectionAltitude;
					dragStartAltitude = atmosphericModel.InspectionLevel.Value;
					atmosphericModel.TimeService.SetInspectionTime(dragStartTime);
				}
				else
				{
					if (Math.Abs(delta.X) > ScaledRendering.MM(10)) // 10mm
					{
						dragLocked = true;
					}

					// One 5-minute step per 2.5mm. Example: 2.5mm = 25px and delta.X 80 give 3, so
					// +15 minutes; leftward drags go back in time.
					int moveby = (int)delta.X / (int)ScaledRendering.MM(2.5f);

					DateTime newTime = dragStartTime.AddMinutes(moveby * 5); // 5 minute increments

					// The new time is sent only when it differs from the current one.
					if (newTime != atmosphericModel.TimeService.EffectiveInspectionTime)
					{
						atmosphericModel.TimeService.SetAnimationTime(newTime);
					}
				}
			}
			else
			{
				// Pans that did not start on the panel go to the base handling.
				base.TouchPanMoved(untransformedCurrentPoint, currentPoint, delta, numberOfTouches);
			}
		}

		public override void TouchPanStarted(PointF startPoint)
		{
			// A pan inside the panel starts time scrubbing from the current inspection time,
			// pauses playback and clears the lock.
			if (wholeBounds.Contains(Point.Round(startPoint)))
			{
				dragMode = DragMode.InspectionTime;
				dragStartTime = atmosphericModel.TimeService.EffectiveInspectionTime;
				atmosphericModel.TimeService.Pause();
				dragLocked = false;
			}
			else
			{
				dragMode = DragMode.None;
			}

			base.TouchPanStarted(startPoint);
		}

		public override void TouchTap(PointF point)
		{
			// Uses the button rectangles from the last DrawKey; taps elsewhere, including other
			// parts of the panel, go to the base handler.
			if (playPauseButtonBounds.Contains(Point.Round(point)))
			{
				OnPlayPauseButtonTap();
			}
			else if (closeButtonBounds.Contains(Point.Round(point)))
			{
				OnCloseClicked(EventArgs.Empty);
			}
			else
			{
				base.TouchTap(point);
			}
		}

		void OnPlayPauseButtonTap()
		{
			// Three states: if not animating, start; if paused, play; if playing, pause.
			if (!atmosphericModel.TimeService.IsAnimating)
			{
				atmosphericModel.TimeService.StartAnimating();
			}
			else
			{
				if (atmosphericModel.TimeService.Paused)
				{
					atmosphericModel.TimeService.Play();
				}
				else
				{
					atmosphericModel.TimeService.Pause();
				}
			}
		}

		/// <summary>
		/// Here we prevent gestures over the middle section of the ticker where its safe
		/// to do so to prevent the gesture from doing another action like opening the map
		/// menu
		/// </summary>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			// Claims taps and double taps anywhere inside the panel so the map does not act on
			// them; other gesture types and locations defer to the base.
			if (type == MapGestureType.DoubleTap)
			{
				if (wholeBounds.Contains(Point.Round(location)))
				{
					return true;
				}
			}

			if (type == MapGestureType.Tap)
			{
				if (wholeBounds.Contains(Point.Round(location)))
				{
					return true;
				}
			}

			return base.WouldLikeGesture(type, location, data);
		}
		#endregion

		#region Helpers

		Rectangle GetMapUsableArea()
		{
			return Map.ClientRectangle;
		}

		enum DragMode
		{
			None,
			InspectionAltitude,
			InspectionTime
		}

		#endregion
	}
}
