using System;
using System.Linq;
using Garvelix.PelroZo.Drawing;
using Android.Views;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Derive from this class to create a button which has basic button behaviour and visuals. Most behaviour and
    /// visuals are minimal, so that subclasses can focus on making these fit with the Sky Demon style.
    /// </summary>
    /// <remarks>Derived buttons must be the topmost element in the panel for hit-testing to work properly.</remarks>
    abstract class BasicButton : BasicView
    {
        /// <summary>
        /// Create new button instance.
        /// </summary>
        protected BasicButton()
            : base(false)
        {
            this.SetBackgroundColor(ColorUtility.Transparent);
            this.SetLayerType(LayerType.Software, null);
        }

		#region LongPress

		/// <summary>
		/// Created on first use, so buttons that never press and hold own no timer. The first tick
		/// comes 500 ms after press-down.
		/// </summary>
		IndependentTimer RepeatTimer
		{
			get
			{
				if (repeatTimer == null)
				{
					repeatTimer = new IndependentTimer(TimeSpan.FromMilliseconds(500));
					repeatTimer.Tick += OnRepeatTimerTick;
				}
				return repeatTimer;
			}
		}

        /// <summary>
        /// The LongPress event allows a long press to be handled independently of simple button clicking behavior.
        /// You will likely also want to set the <see cref="ActivationStyle"/> to
        /// <see cref="ButtonActivationStyle.SimpleWithLongPress"/>.
        /// </summary>
        public event EventHandler LongPress;

        /// <summary>
        /// Raise <see cref="LongPress"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLongPress( EventArgs e )
        {
            if ( LongPress != null )
            {
                LongPress( this, e );
            }
        }

        #endregion

        #region Activation

        ButtonActivationStyle activationStyle;
        
        /// <summary>
        /// Access or set <see cref="ButtonActivationStyle"/> for this button. Defaults to <see cref="ButtonActivationStyle.Simple"/>.
        /// </summary>
        public ButtonActivationStyle ActivationStyle
        {
            get
            {
                return activationStyle;
            }
            set
            {
                if ( value != activationStyle )
                {
                    activationStyle = value;
                    // Clears any press in progress, which also stops the repeat timer, so a
                    // pending tick cannot act under the new style.
                    IsPressed = false;
                }
            }
        }

        #endregion

        #region Visible state

        bool isPressed;

        bool waitingForInitialRepeat;
        int incrementCount;
        IndependentTimer repeatTimer = null;
        /// <summary>
        /// In long-press mode one tick ends the press and raises LongPress, so the release that
        /// follows does not also click. In repeat mode each tick clicks and shortens the interval
        /// as the hold goes on.
        /// </summary>
        void OnRepeatTimerTick( object sender, EventArgs e )
        {
            // Once any tick has fired, a release is no longer a simple click.
            waitingForInitialRepeat = false;
            if ( activationStyle == ButtonActivationStyle.SimpleWithLongPress )
            {
                IsPressed = false;
                OnLongPress( EventArgs.Empty );
                return;
            }

            if ( activationStyle == ButtonActivationStyle.RepeatActivate )
            {
                // Stopped and restarted so a changed interval takes effect from this tick.
                RepeatTimer.Stop();
                incrementCount++;
                // Interval schedule: 500 ms before the first repeat, 300 ms from the 1st tick,
                // then 200 ms at the 4th, 100 at the 15th, 75 at the 25th, 50 at the 40th, and 30
                // ms from the 80th tick onward.
                if ( incrementCount == 1 )
                {
                    RepeatTimer.Interval = TimeSpan.FromMilliseconds( 300 );
                }
                else if ( incrementCount == 4 )
                {
                    RepeatTimer.Interval = TimeSpan.FromMilliseconds( 200 );
                }
                else if ( incrementCount == 15 )
                {
                    RepeatTimer.Interval = TimeSpan.FromMilliseconds( 100 );
                }
                else if ( incrementCount == 25 )
                {
                    RepeatTimer.Interval = TimeSpan.FromMilliseconds( 75 );
                }
                else if ( incrementCount == 40 )
                {
                    RepeatTimer.Interval = TimeSpan.FromMilliseconds( 50 );
                }
                else if ( incrementCount == 80 )
                {
                    RepeatTimer.Interval = TimeSpan.FromMilliseconds( 30 );
                }
                RepeatTimer.Start();
                PerformClick();
            }
        }

        /// <summary>
        /// Access or set whether this button is currently pressed.
        /// </summary>
        protected virtual bool IsPressed
        {
            get
            {
                return isPressed;
            }

            set
            {
                if ( value != isPressed )
                {
                    isPressed = value;
                    Invalidate();

                    // Pressing always re-arms the initial-repeat flag and resets the timer to 500
                    // ms, so every hold starts at the slowest rate.
                    if ( value == true )
                    {
                        waitingForInitialRepeat = true;
                        if ( activationStyle == ButtonActivationStyle.SimpleWithLongPress || 
                            activationStyle == ButtonActivationStyle.RepeatActivate )
                        {
                            RepeatTimer.Interval = TimeSpan.FromMilliseconds( 500 );
                            RepeatTimer.Start();
                        }
                        if ( activationStyle == ButtonActivationStyle.RepeatActivate )
                        {
                            incrementCount = 0;
                            // Repeat buttons act at once on press-down. Release adds no click.
                            PerformClick();
                        }
                    }
                    else if ( repeatTimer != null )
                    {
                        repeatTimer.Stop();
                    }
                }
            }
        }

        #endregion

        #region User Interaction

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Touches on a disabled button are consumed, so they do not reach views beneath it.
            if (!Enabled)
                return true;

            if (e.Action == MotionEventActions.Down)
            {
                IsPressed = true;
                try
                {
                    // Failures from taking focus are swallowed so the press still registers.
                    RequestFocusFromTouch();
                }
                catch
                {
                }
                return true;
            }
            // Cancel releases the press like Up, but only Up can click.
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                if (IsPressed)
                {
                    IsPressed = false;

                    // Repeaters do not raise clicked events when the button is released
                    if (activationStyle == ButtonActivationStyle.Simple || activationStyle == ButtonActivationStyle.SimpleWithLongPress)
                    {
                        // A simple click fires only if no timer tick came first; after a long
                        // press the release does nothing more.
                        if (waitingForInitialRepeat && e.Action == MotionEventActions.Up)
                            PerformClick();
                    }
                }
                return true;
            }
            if (e.Action == MotionEventActions.Move && IsPressed)
            {
                // Bounds is compared with view-local touch coordinates, so this assumes the view
                // sits at its own origin. Dragging out cancels without a click, and moving back in
                // does not re-press.
                if (!this.Bounds.Contains((int)e.GetX(), (int)e.GetY()))
                {
                    // User has dragged outside - cancel the press
                    IsPressed = false;
                }
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Set or access whether the button is currently enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (value != base.Enabled)
                {
                    base.Enabled = value;
                    // Disabling mid-press drops the press and stops the timer.
                    if (!value)
                        IsPressed = false;
                }
            }
        }

        #endregion

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( repeatTimer != null )
                {
                    repeatTimer.Dispose();
                }
            }

            base.Dispose( disposing );
        }
    }
}
