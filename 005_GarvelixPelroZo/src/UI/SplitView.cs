/*
 * Lays out a full-size main view, a column of tab buttons down its right edge, and a panel that
 * slides in from the right to show the selected tab's content. SplitView owns the tab list, the
 * selected tab and a clamped projection value, which is how far the panel has come in. Its measure
 * and layout passes place every child from that projection, so changing it and requesting layout
 * moves the panel and the selected button together. Each SlidingViewButton turns taps and pans
 * into TogglePopup, PanStarted, PanMoved and PanStopped calls on its SplitView. Opening and
 * dismissing run matching translate animations on the button and on the SlidingViewHost. The
 * host's animation-end callback reports back through NotifyAnimationEnd, which clears the
 * selection only when the last motion was a close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Transitions;
using Android.Views;
using Android.Views.Animations;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.UI
{
	#region class SplitView
	internal class SplitView: ViewGroup
	{
		#region Member Variables

		/// <summary>
		/// Fills the whole bounds and is drawn beneath the buttons and the panel.
		/// </summary>
		private View mainView;

		/// <summary>
		/// Order here is the top-to-bottom order of the button column; it is independent of the
		/// child view order used for drawing.
		/// </summary>
		private List<SlidingViewTab> tabs;

		/// <summary>
		/// Pixels by which the panel's left edge sits further left than the projection. It also
		/// lowers the projection's upper limit to size minus overlap. With a 300 px panel, the
		/// projection tops out at 294 and the panel's left edge lands at right − 300, fully shown.
		/// </summary>
		private int slidingViewOverlap = 6;
		/// <summary>
		/// Always kept in the range 0 to size minus overlap by the SlidingViewProjection setter.
		/// </summary>
		private int slidingViewProjection;

		private int marginTop;
		private int marginBottom;

		/// <summary>
		/// Written by OnMeasure and read by OnLayout, so layout uses the spacing chosen in the last
		/// measure pass.
		/// </summary>
		private int buttonSpacing;

		/// <summary>
		/// True while a pan or animation is opening the panel and false while it is closing.
		/// NotifyAnimationEnd uses it to decide whether a finished animation should deselect the
		/// tab.
		/// </summary>
		private bool opening;

		private SlidingViewTab selectedTab;

		/// <summary>
		/// The single panel shared by all tabs; the selected tab's content is moved into it on
		/// selection.
		/// </summary>
		private SlidingViewHost slidingViewHost;

		#endregion

		#region Events

		public event EventHandler SelectedTabChanged;

		#endregion

		#region Constructors

		/// <summary>
		/// The host is added before any tab button and starts invisible; SelectedTab re-adds it
		/// later so it draws above the buttons.
		/// </summary>
		public SplitView(Context context): base(context)
		{
			this.tabs = new List<SlidingViewTab>();

			this.slidingViewHost = new SlidingViewHost(context, this);
			this.slidingViewHost.Visibility = ViewStates.Invisible;
			this.AddView(this.slidingViewHost);
		}

		public SplitView(Context context, View mainView): this(context)
		{
			this.MainView = mainView;
		}

		#endregion

		#region Event Handling

		protected virtual void OnSelectedTabChanged(EventArgs e)
		{
			this.SelectedTabChanged?.Invoke(this, e);
		}

		#endregion

		#region Public Properties

		public static bool AllowFloating
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Places an extra view inside the tab's button, below its label; the button grows to fit
		/// it.
		/// </summary>
		public void SetHostedView(SlidingViewTab tab, BasicView view)
		{
			tab.Button.SetHostedView(view);			
			this.RequestLayout();
		}

		public int MarginTop
		{
			get
			{
				return this.marginTop;
			}
			set
			{
				if(value != this.marginTop)
				{
					this.marginTop = value;
					// Posted rather than run at once, so the relayout of every button happens on a
					// later pass of the view's message queue.
					this.Post(() => this.RequestAllLayout());
				}
			}
		}

		public int MarginBottom
		{
			get
			{
				return this.marginBottom;
			}
			set
			{
				if(value != this.marginBottom)
				{
					this.marginBottom = value;					
					this.Post(() => this.RequestAllLayout());
				}
			}
		}

		/// <summary>
		/// Buttons are re-requested one by one because the margins and visibility change how the
		/// whole column is measured, not just the parent.
		/// </summary>
		private void RequestAllLayout()
		{
			foreach(SlidingViewTab tab in this.tabs)
			{
				tab.Button.RequestLayout();
			}

			this.RequestLayout();
		}

		/// <summary>
		/// Starting a pan on a tab that is not selected selects it with the panel fully in and
		/// marks the gesture as opening. Panning the already-selected tab marks it as closing.
		/// </summary>
		public void PanStarted(SlidingViewTab tab)
		{
			if(this.SelectedTab != tab)
			{
				this.SlidingViewProjection = 0;
				this.SelectedTab = tab;
				this.opening = true;
				return;
			}
			else
			{
				this.opening = false;
			}
		}

		/// <summary>
		/// translation is the total movement since the pan began, in screen pixels, not a per-event
		/// step.
		/// </summary>
		public void PanMoved(PointF translation)
		{
			if(this.SelectedTab != null)
			{
				int slidingViewSize = this.GetSlidingViewSize(this.SelectedTab);

				// When opening, a leftward drag has negative X, so a drag of −120 gives a
				// projection of 120. When closing, the drag starts from a full panel, so on a 300
				// px panel a rightward drag of 100 gives 200.
				float slidingViewProjection = opening ? -translation.X : slidingViewSize - translation.X;

				// Same clamp as the property setter, applied before the int cast.
				slidingViewProjection = Math.Min(slidingViewProjection, slidingViewSize - this.slidingViewOverlap);
				slidingViewProjection = Math.Max(slidingViewProjection, 0);

				this.SlidingViewProjection = (int)slidingViewProjection;
			}
		}

		/// <summary>
		/// A release with the panel fully out, at its clamped maximum, leaves it where it is.
		/// Otherwise the release either finishes opening or slides the panel back.
		/// </summary>
		public void PanStopped(PointF velocity)
		{
			if(this.SelectedTab == null)
				return;

			int slidingViewSize = this.GetSlidingViewSize(this.SelectedTab);

			if(this.SlidingViewProjection < slidingViewSize - this.slidingViewOverlap)
			{
				if(this.opening)
				{
					// Only a leftward release at 150 or more in X completes an opening drag;
					// anything slower slides the panel back in.
					if(velocity.X <= -150)
						this.AnimateOpen();
					else
						this.DismissViewController(this.SelectedTab);
				}
				else
				{
					// A closing drag released short of fully open always dismisses, whatever the
					// velocity.
					this.DismissViewController(this.SelectedTab);
				}
			}
		}

		/// <summary>
		/// Each tab gets a new button whose child view is appended, so the insert index only
		/// affects the column order. The VisibleChanged subscription is undone in RemoveTab.
		/// </summary>
		public void InsertTab(SlidingViewTab tab, int index)
		{
			this.tabs.Insert(index, tab);
			tab.Button = new SlidingViewButton(this.Context, this, tab);
			this.AddView(tab.Button);

			this.RequestLayout();

			tab.VisibleChanged += this.OnTabVisibleChanged;
		}

		public void AddTab(SlidingViewTab tab)
		{
			this.InsertTab(tab, this.tabs.Count);
		}

		/// <summary>
		/// Deselecting first fires the disappearing events while the tab's content is still in the
		/// host.
		/// </summary>
		public void RemoveTab(SlidingViewTab tab)
		{
			if (this.SelectedTab == tab)
				this.SelectedTab = null;

			this.tabs.Remove(tab);
			this.RemoveView(tab.Button);
			this.RequestLayout();

			tab.VisibleChanged -= this.OnTabVisibleChanged;
		}

		/// <summary>
		/// Hiding the selected tab closes the panel at once, without animation; the SelectedTab
		/// setter already requests layout, so nothing more is needed. Any other visibility change
		/// relays out the column.
		/// </summary>
		private void OnTabVisibleChanged(object sender, EventArgs e)
		{
			SlidingViewTab tab = (SlidingViewTab)sender;

			if(this.SelectedTab == tab && !tab.Visible)
			{
				this.SelectedTab = null;
				return;
			}

			// BeginDelayedTransition with ChangeBounds exists from API level 19. It animates the
			// buttons from their old bounds to the ones the following layout assigns.
			if((int)Build.VERSION.SdkInt >= 19)
				TransitionManager.BeginDelayedTransition(this, new ChangeBounds());

			this.RequestAllLayout();
		}

		/// <summary>
		/// Switching tabs is ordered so the old content gets its disappearing and disappeared
		/// events around its removal, and the new content gets appearing and appeared around its
		/// insertion. SelectedTabChanged fires last, after both. Assigning the current value does
		/// nothing.
		/// </summary>
		public SlidingViewTab SelectedTab
		{
			get
			{
				return this.selectedTab;
			}
			set
			{
				if(value != this.selectedTab)
				{
					if(this.selectedTab != null)
					{
						NavigationController.FireDisappearing2(this.selectedTab.Content);

						this.slidingViewHost.HostedView = null;
						this.slidingViewHost.Visibility = ViewStates.Invisible;

						NavigationController.FireDisappeared(this.selectedTab.Content);
					}

					this.selectedTab = value;
					
					if(this.selectedTab != null)
					{
						this.selectedTab.OnBeforeOpen(EventArgs.Empty);

						NavigationController.FireAppearing2(this.selectedTab.Content);

						// Removing and re-adding moves the host to the end of the child list, so
						// it draws above every button and the main view.
						this.RemoveView(this.slidingViewHost);
						this.AddView(this.slidingViewHost);

						this.slidingViewHost.HostedView = this.selectedTab.Content;
						this.RequestLayout();
						this.slidingViewHost.Visibility = ViewStates.Visible;

						NavigationController.FireAppeared(this.selectedTab.Content);
					}

					this.OnSelectedTabChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Called on a tap: a tap on the open tab closes it, and a tap on any other tab opens that
		/// one, replacing the current selection.
		/// </summary>
		public void TogglePopup(SlidingViewTab tab)
		{
			if(this.SelectedTab == tab)
				this.DismissViewController(tab);
			else
				this.PopupViewController(tab);
		}

		/// <summary>
		/// Ignored unless tab is the selected one. Both animations start at the current visual
		/// offset and run to zero while the projection drops to 0, so the panel visibly slides out
		/// to its closed layout position. Deselection waits for the host's animation end.
		/// </summary>
		public void DismissViewController(SlidingViewTab tab)
		{
			if(tab != this.SelectedTab)
			{
				return;
			}

			SlidingViewButton button = tab.Button;

			this.opening = false;

			TranslateAnimation anim = new TranslateAnimation(Dimension.Absolute, -this.SlidingViewProjection, Dimension.Absolute, 0, Dimension.Absolute, 0, Dimension.Absolute, 0);
			anim.Duration = 200;
			anim.Interpolator = new DecelerateInterpolator();
			button.StartAnimation(anim);

			// A second animation instance is built for the host so each view runs its own; the
			// offsets are identical so both move in step.
			anim = new TranslateAnimation(Dimension.Absolute, -this.SlidingViewProjection, Dimension.Absolute, 0, Dimension.Absolute, 0, Dimension.Absolute, 0);
			anim.Duration = 200;
			anim.Interpolator = new DecelerateInterpolator();
			this.slidingViewHost.StartAnimation(anim);

			this.SlidingViewProjection = 0;			
		}

		/// <summary>
		/// Always starts from a fully hidden panel, even if the tab was already partly out.
		/// </summary>
		public void PopupViewController(SlidingViewTab tab)
		{
			this.SelectedTab = tab;
			this.SlidingViewProjection = 0;

			this.AnimateOpen();
		}

		/// <summary>
		/// Animates from the current projection to fully open, scaling the duration by the distance
		/// left to travel. Throws InvalidOperationException when nothing is selected.
		/// </summary>
		private void AnimateOpen()
		{
			if(this.SelectedTab == null)
				throw new InvalidOperationException();

			this.opening = true;

			int slidingViewSize = this.GetSlidingViewSize(this.SelectedTab);
			// POPINTIME is in seconds. With a 300 px panel already 150 px out, 0.3 × (1 − 150/300)
			// = 0.15 s, which becomes a 150 ms animation below.
			float totalTime = (float)SplitView.POPINTIME * (1 - (float)this.SlidingViewProjection/slidingViewSize);

			SlidingViewButton button = this.SelectedTab.Button;			

			// The projection is set to full after the animation starts, so the layout jumps to the
			// open position. The animation's starting offset of size minus projection makes the
			// views appear to start from where they were.
			TranslateAnimation anim = new TranslateAnimation(Dimension.Absolute, slidingViewSize-this.SlidingViewProjection, Dimension.Absolute, 0, Dimension.Absolute, 0, Dimension.Absolute, 0);
			anim.Duration = (long)(int)(totalTime * 1000);
			anim.Interpolator = new DecelerateInterpolator();
			button.StartAnimation(anim);

			anim = new TranslateAnimation(Dimension.Absolute, slidingViewSize-this.SlidingViewProjection, Dimension.Absolute, 0, Dimension.Absolute, 0, Dimension.Absolute, 0);
			anim.Duration = (long)(int)(totalTime * 1000);
			anim.Interpolator = new DecelerateInterpolator();
			this.slidingViewHost.StartAnimation(anim);

			// The setter clamps this to size minus overlap.
			this.SlidingViewProjection = slidingViewSize;
		}

		/// <summary>
		/// Called from SlidingViewHost.OnAnimationEnd for both opening and closing animations; only
		/// the closing ones lead to deselection.
		/// </summary>
		internal void NotifyAnimationEnd()
		{
			if(!this.opening)
			{
				this.SelectedTab = null;
				this.SlidingViewProjection = 0;
			}
		}

		/// <summary>
		/// Takes the tab's ideal width in millimetres, capped so at least 15 mm of the main view
		/// stays uncovered. An 80 mm ideal width on a 70 mm wide view gives 55 mm, in pixels.
		/// </summary>
		public int GetSlidingViewSize(SlidingViewTab tab)
		{
			return Math.Min((int)Garvelix.PelroZo.Drawing.ScaledRendering.MM(tab.IdealWidthMM), this.Width - (int)Garvelix.PelroZo.Drawing.ScaledRendering.MM(15));
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Changing this only requests layout; OnLayout reads it to place the panel and the
		/// selected button. With no selected tab, the upper limit is negative and the value always
		/// becomes 0.
		/// </summary>
		private int SlidingViewProjection
		{
			get
			{
				return this.slidingViewProjection;
			}
			set
			{
				int slidingViewSize = this.SelectedTab != null ? this.GetSlidingViewSize(this.SelectedTab) : 0;
				value = Math.Min(value, slidingViewSize - this.slidingViewOverlap);

				value = Math.Max(value, 0);

				if(value != this.slidingViewProjection)
				{
					this.slidingViewProjection = value;
					this.RequestLayout();
				}
			}
		}

		/// <summary>
		/// The old main view is removed from the children before the new one is added; setting null
		/// just removes it.
		/// </summary>
		public View MainView
		{
			get
			{
				return this.mainView;
			}
			set
			{
				if(value != this.mainView)
				{
					if(this.mainView != null)
						this.RemoveView(this.mainView);

					this.mainView = value;

					if(this.mainView != null)
					{
						this.AddView(this.mainView);
						this.RequestLayout();
					}
				}
			}
		}
		#endregion

		#region Rendering

		/// <summary>
		/// Applies one abbreviation level and padding to every button and measures it. Only visible
		/// buttons contribute to the size array, the total height and the count, and each adds one
		/// spacing to the total.
		/// </summary>
		private SizeF[] MeasureButtons(int abbreviationLevel, float spacing, float horizontalPadding, out float totalHeight, out int visibleButtonCount)
		{
			SizeF[] sizes = new SizeF[this.tabs.Count];

			totalHeight = 0;
			visibleButtonCount = 0;

			for(int i=0;i<this.tabs.Count;i++)
			{
				SlidingViewButton button = this.tabs[i].Button;
				button.abbreviationLevel = abbreviationLevel;
				button.horizontalPadding = (int)horizontalPadding;

				button.Measure(MeasureSpec.GetSize(999), MeasureSpec.GetSize(999));				
					
				if(this.tabs[i].Visible)
				{											
					sizes[i] = new SizeF(button.MeasuredWidth, button.MeasuredHeight);
					totalHeight += sizes[i].Height + spacing;
					visibleButtonCount++;
				}
			}

			return sizes;
		}

		/// <summary>
		/// Measures the panel no wider than the selected tab's panel size and the main view at the
		/// full size. It then picks the least abbreviation and padding that let the visible buttons
		/// fit in the height between the margins. The buttons themselves are measured only through
		/// MeasureButtons.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			for(int i=0;i<this.ChildCount;i++)
			{
				View child = this.GetChildAt(i);
				if(child == this.slidingViewHost)
				{
					int slidingViewWidth = this.SelectedTab != null ? this.GetSlidingViewSize(this.SelectedTab) : 0;
					this.MeasureChild(this.slidingViewHost, MeasureSpec.MakeMeasureSpec(slidingViewWidth, MeasureSpecMode.AtMost), heightMeasureSpec);
				}
				else if(child is SlidingViewButton)
				{
					
				}
				else
				{
					this.MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
				}
			}

			// If the margins exceed the height, the button fitting is skipped; base.OnMeasure has
			// already set a measured size.
			height = height - this.marginTop - this.marginBottom;
			if(height < 0)
				return;

			// See how big they are!
			float totalHeight;
			// Buttons start at the widest padding and are only narrowed if they do not fit.
			float horizontalPadding = SlidingViewButton.DEFAULTHORIZONTALPADDING;
			this.buttonSpacing = 0;
			int abbreviationLevel = 0;
			int visibleButtonCount;
			
			// The first attempt uses full text, default padding and no spacing.
			this.MeasureButtons(abbreviationLevel, this.buttonSpacing, horizontalPadding, out totalHeight, out visibleButtonCount);

			if(totalHeight > height)
			{
				//Layout with abbreviations
				abbreviationLevel++;
				this.MeasureButtons(abbreviationLevel, this.buttonSpacing, horizontalPadding, out totalHeight, out visibleButtonCount);

				// Overflow in pixels still to be removed after switching to short text.
				float heightToSort = totalHeight - height;
				while(heightToSort > 0 && this.buttonSpacing > 0 && this.tabs.Count > 1) // Can't have spacing if there's only one tab!
				{
					this.buttonSpacing--;
					heightToSort -= visibleButtonCount - 1;
				}
				// Button height includes twice the horizontal padding, so each pixel of padding
				// removed saves two pixels per visible button. With 4 visible buttons and 20 px
				// over, three steps give 20 → 12 → 4 → −4. Padding never goes below
				// StandardPadding.
				while(heightToSort > 0 && horizontalPadding > UIElementSize.StandardPadding)
				{
					horizontalPadding--;
					heightToSort -= visibleButtonCount * 2;
				}
				// If shrinking padding was not enough, the buttons drop to single-letter labels.
				if(heightToSort > 0)
					abbreviationLevel++;
				
				this.MeasureButtons(abbreviationLevel, this.buttonSpacing, horizontalPadding, out totalHeight, out visibleButtonCount);
			}
			
			// Always reports the full width and height it was offered, whatever the buttons need.
			this.SetMeasuredDimension(width, MeasureSpec.GetSize(heightMeasureSpec));
		}

		/// <summary>
		/// The main view fills the bounds. The panel's left edge is at right − projection − overlap
		/// when a tab is selected; otherwise it sits just past the right edge. The visible buttons
		/// form a vertically centred column against the right edge.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Rectangle bounds = new Rectangle(0, 0, r-l, b-t);

			if(this.mainView != null)
				this.mainView.Layout(bounds);

			int slidingViewWidth = this.SelectedTab != null ? this.GetSlidingViewSize(this.SelectedTab) : 0;

			// The selected layout is the only one that uses the overlap; an unselected panel is
			// pushed entirely off the right side.
			if(this.selectedTab != null)
				this.slidingViewHost.Layout(new Rectangle(bounds.Right - this.SlidingViewProjection - this.slidingViewOverlap, bounds.Top, slidingViewWidth, bounds.Height));
			else
				this.slidingViewHost.Layout(new Rectangle(bounds.Right, bounds.Top, slidingViewWidth, bounds.Height));

			// Calculate total measured height of all buttons
			int totalHeight = 0;
			foreach(SlidingViewTab tab in this.tabs)
			{
				if(tab.Visible)
					totalHeight += tab.Button.MeasuredHeight + this.buttonSpacing;
			}
			// Removes the spacing added after the last button so centring uses the true column
			// height.
			totalHeight -= this.buttonSpacing;

			// Position buttons
			int heightWithMargins = bounds.Height - this.marginTop - this.marginBottom;
			// Centres the column within the band between the margins. With height 1000, margins
			// 100 and 50, and a 300 px column, the band is 850 and the first button starts at 100
			// + 425 − 150 = 375.
			int y = bounds.Y + this.marginTop + heightWithMargins/2 - totalHeight/2;
			for(int i=0;i<this.tabs.Count;i++)
			{
				SlidingViewButton button = this.tabs[i].Button;

				if(this.tabs[i].Visible)
				{
					SizeF measuredSize = new Size(button.MeasuredWidth, button.MeasuredHeight);
				
					// The selected button is placed just left of the panel's reach, so it moves
					// with the projection during drags and animations.
					if(this.tabs[i] == this.SelectedTab)
						button.Layout(new Rectangle((int)(bounds.Right - this.SlidingViewProjection - measuredSize.Width), (int)y, (int)measuredSize.Width, (int)measuredSize.Height));
					else
						button.Layout(new Rectangle((int)(bounds.Right - measuredSize.Width), (int)y, (int)measuredSize.Width, (int)measuredSize.Height));

					y += (int)(measuredSize.Height + this.buttonSpacing);
				}
				else
				{
					// Hidden buttons are parked just off the right edge at the band's vertical
					// centre. When one becomes visible, its bounds change from there into the
					// column.
					button.Layout(new Rectangle((int)bounds.Right, (int)(bounds.Y + this.marginTop + heightWithMargins/2 - button.MeasuredHeight/2), button.MeasuredWidth, button.MeasuredHeight));
				}
			}
		}

		#endregion

		#region Constants

		/// <summary>
		/// Seconds for a full open; AnimateOpen scales it down when the panel is already partly
		/// out.
		/// </summary>
		private const double POPINTIME = 0.3;
		private const double POPOUTTIME = 0.2;

		#endregion
	}
	#endregion

	#region class SlidingViewButton
	/// <summary>
	/// One tab's button in the right-hand column. It draws a rounded tab with a gradient fill and
	/// the tab's label, hosts an optional extra view below the label, and forwards its gestures to
	/// the owning SplitView.
	/// </summary>
	internal class SlidingViewButton: TouchableView
	{
		#region Constants
		/// <summary>
		/// Half a millimetre in pixels, used both as the drop shadow radius and as the inset that
		/// leaves room for it.
		/// </summary>
		private static readonly int SHADOWSIZE = (int)ScaledRendering.MM(0.5f);

		/// <summary>
		/// SplitView.OnMeasure lowers horizontalPadding from this value towards StandardPadding
		/// when the column is too tall.
		/// </summary>
		public static readonly int DEFAULTHORIZONTALPADDING = UIElementSize.StandardPadding * 3;
		public static readonly int VERTICALPADDING = UIElementSize.StandardPadding * 2;
		#endregion

		#region Member variables
		private SplitView slidingViewHost;
		private SlidingViewTab tab;
		private SlidingViewDelegate slidingDelegate;
		private BasicView hostedView;

		private System.Drawing.Font font;

		private PointF dragStartPoint;

		/// <summary>
		/// Set by SplitView.MeasureButtons before each measure. 0 uses LongText, 1 uses ShortText
		/// when there is one, and 2 uses the first character of LongText.
		/// </summary>
		public int abbreviationLevel;
		public int horizontalPadding;

		/// <summary>
		/// Chosen in OnMeasure and reused by Draw, so the drawn label matches the measured one.
		/// </summary>
		private string effectiveText;

		#endregion

		#region Constructors
		public SlidingViewButton(Context context, SplitView slidingViewHost, SlidingViewTab tab): base(context)
		{
			this.slidingViewHost = slidingViewHost;
			this.tab = tab;
			// The tab's Appearance must be a SlidingViewDelegate, or this cast throws
			// InvalidCastException.
			this.slidingDelegate = (SlidingViewDelegate)tab.Appearance;

			// A software layer lets the shadow layer set in Draw apply to a filled path, which
			// hardware-accelerated canvases do not render on every Android version.
			this.SetLayerType(LayerType.Software, null);
			this.Alpha = 0.95f;

			this.font = FontSizing.CreateReadingFont(SdFontSize.Medium);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Replaces any earlier hosted view; the button's height grows by the hosted view's height
		/// on the next measure.
		/// </summary>
		internal void SetHostedView(BasicView view)
		{
			if(view != this.hostedView)
			{
				if(this.hostedView != null)
					this.RemoveView(this.hostedView);

				this.hostedView = view;

				if(this.hostedView != null)
					this.AddView(this.hostedView);

				this.RequestLayout();
			}
		}

		/// <summary>
		/// Fills the tab shape with a left-to-right gradient and a drop shadow, outlines it, then
		/// draws the label centred in the area above any hosted view.
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			base.Draw(context);

			// Inset by the shadow on the left, top and bottom but running to the right edge, where
			// the button meets the screen side.
			RectangleF bounds = new RectangleF(SHADOWSIZE, SHADOWSIZE, this.Width - SHADOWSIZE, this.Height - SHADOWSIZE*2);
			
			float cornerRadius = UIElementSize.StandardPadding * 2;

			using(Path path = this.CreatePath(bounds, cornerRadius))
			{				
				using(LinearGradient brush = DrawingExtensions.CreateLinearGradient(new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Y), new Color[] { this.slidingDelegate.Color1, this.slidingDelegate.Color4 }, new float[] { 0f, 1f }))
				{
					context.Paint.SetShader(brush);
					context.Paint.SetStyle(Paint.Style.Fill);
					context.Paint.Color = Android.Graphics.Color.White;
					context.Paint.SetShadowLayer(SHADOWSIZE, -SHADOWSIZE*0, SHADOWSIZE*0, Android.Graphics.Color.Black);
							
					context.Canvas.DrawPath(path, context.Paint);

					context.Paint.ClearShadowLayer();
					context.Paint.SetShader(null);
				}
			}

			int penSize = ScaledRendering.ThinPenSize;
			bounds.Inflate(-penSize/2, -penSize/2);
			// After the half-pen inset on every side, the width is grown by a full pen so the
			// outline's right side stays past the button edge.
			bounds.Width += penSize;

			using(Path path = this.CreatePath(bounds, cornerRadius))
			{
				context.DrawPath(path, null, new SkyDemonPen(this.slidingDelegate.OutlineColor, penSize));
			}

			// The label is centred in the space left above the hosted view.
			if(this.hostedView != null)
			{
				// Trim so as not to overlap subview
				bounds.Height -= (this.hostedView.MeasuredHeight - ScaledRendering.MM(0));
			}

			SizeF textSize = context.MeasureText(this.effectiveText, this.font);
			
			context.Paint.SetShadowLayer(2, 0, 0, Android.Graphics.Color.Black);
			
			context.DrawRotatedLabel( this.effectiveText, this.font, new PointF(bounds.X + bounds.Width/2, bounds.Y + bounds.Height/2), textSize, 180.0f, TextHAlign.Center, TextVAlign.Middle, this.slidingDelegate.TextColor, ColorUtility.Transparent, false);
			
			context.Paint.ClearShadowLayer();
		}

		/// <summary>
		/// Builds a shape that is square on the right and has a left side bulging out as a circular
		/// arc. The arc goes through the points cornerRadius in from the left at the top and
		/// bottom, and just touches the left edge at mid-height.
		/// </summary>
		private Path CreatePath(RectangleF bounds, float cornerRadius)
		{
			Path path = new Path();

			path.MoveTo(new PointF(bounds.Right, bounds.Bottom));
			path.LineTo(new PointF(bounds.X + cornerRadius, bounds.Bottom));

			float radius = cornerRadius;
			// Radius of the circle whose chord is the bounds height and whose bulge is
			// cornerRadius. For height 100 and radius 10, 10000/80 + 5 gives 130, with the centre
			// 130 px in from the left, so the chord sits 120 from the centre with half-length 50.
			float offset = (bounds.Height * bounds.Height) / (8 * radius) + (radius/2);

			PointF center = new PointF(bounds.X + offset, bounds.Y + bounds.Height/2);
            float startAngle = PolygonUtilities.GetAngleBetween(center, new PointF(bounds.X + cornerRadius, bounds.Bottom));
            float sweepAngle = PolygonUtilities.GetAngleBetween(center, new PointF(bounds.X + cornerRadius, bounds.Top));

			// The rectangle is the full circle's bounding box; the −90 converts the angle from
			// GetAngleBetween into the start angle ArcTo uses.
			using(RectF rectF = new RectF(center.X-offset, center.Y-offset, center.X+offset, center.Y+offset))
				path.ArcTo(rectF, startAngle-90, (sweepAngle-startAngle), false);

			path.LineTo(new PointF(bounds.X + cornerRadius, bounds.Top));
			path.LineTo(new PointF(bounds.Right, bounds.Top));
			path.Close();

			return path;
		}

		#endregion

		#region Public properties
		public SlidingViewTab Tab
		{
			get
			{
				return this.tab;
			}
		}
		#endregion


		#region Touch interactions
		/// <summary>
		/// Picks the label text for the current abbreviation level and sizes the button from it.
		/// The width comes from the text's height and the height from the text's width plus twice
		/// horizontalPadding. Minimums are the thumb width and the hit-test size; the shadow and
		/// any hosted view plus 1 mm are added to the height.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			this.effectiveText = this.slidingDelegate.LongText;

			if(this.abbreviationLevel == 1 && this.slidingDelegate.ShortText != null)
				this.effectiveText = this.slidingDelegate.ShortText;
			else if(this.abbreviationLevel == 2)
				this.effectiveText = this.slidingDelegate.LongText.Substring(0, 1);

			Size textSize = IndependentText.MeasureText(this.effectiveText, this.font);

			// Width and height are swapped relative to the text; this is why padding changes in
			// SplitView.OnMeasure are counted against height.
			SizeF measuredSize = new Size(textSize.Height + VERTICALPADDING * 2 + SHADOWSIZE, textSize.Width + this.horizontalPadding*2);

			// Ensure minimum width and height
			measuredSize.Width = Math.Max(measuredSize.Width, SlidingViewDelegate.GetThumbWidth());
			measuredSize.Height = Math.Max(measuredSize.Height, ScaledRendering.HitTestSize);

			measuredSize.Height += SHADOWSIZE*2;

			if(this.hostedView != null)
			{
				this.hostedView.Measure(widthMeasureSpec, heightMeasureSpec);
				measuredSize.Height += this.hostedView.MeasuredHeight + (int)ScaledRendering.MM(1);
			}

			this.SetMeasuredDimension((int)measuredSize.Width, (int)measuredSize.Height);
		}

		/// <summary>
		/// The hosted view is centred horizontally with its bottom 3 mm above the button's bottom
		/// edge.
		/// </summary>
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			Rectangle bounds = new Rectangle(0, 0, right-left, bottom-top);

			if(this.hostedView != null)
				this.hostedView.Layout(new Rectangle(this.Bounds.Width/2 - this.hostedView.MeasuredWidth/2, this.Bounds.Height - this.hostedView.MeasuredHeight - (int)ScaledRendering.MM(3), this.hostedView.MeasuredWidth, this.hostedView.MeasuredHeight));
		}

		/// <summary>
		/// Returns the point in screen coordinates, not parent ones. The button moves while being
		/// dragged, so only screen coordinates give a stable reference for the drag.
		/// </summary>
		private PointF TransformCoordinatesToParent(PointF c)
		{
			int[] loc = new int[2];
			this.GetLocationOnScreen(loc);

			c.X += loc[0];
			c.Y += loc[1];

			return c;
		}

		/// <summary>
		/// SplitView is told first so the selection and direction are set before any PanMoved
		/// arrives.
		/// </summary>
		public override void TouchPanStarted(PointF startPoint)
		{
			this.slidingViewHost.PanStarted(this.tab);
			this.dragStartPoint = this.TransformCoordinatesToParent(startPoint);
		}

		public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
			currentPoint = this.TransformCoordinatesToParent(currentPoint);
			// The incoming delta is replaced by the total screen-space offset since the pan
			// started, which is what PanMoved expects.
			delta = new PointF(currentPoint.X - this.dragStartPoint.X, currentPoint.Y - this.dragStartPoint.Y);

			this.slidingViewHost.PanMoved(delta);
		}

		public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
			this.slidingViewHost.PanStopped(velocity);
		}

		public override void TouchTap(PointF point)
		{
			this.slidingViewHost.TogglePopup(this.tab);
		}

		public override bool WouldLikeGesture(Mapping.MapGestureType type, PointF location, object data)
		{
			// Only touch and tap for this control
			return(type == Mapping.MapGestureType.Tap || type == Mapping.MapGestureType.Touch);
		}
		#endregion
	}
	#endregion

	#region class SlidingViewHost
	/// <summary>
	/// The sliding panel. It draws a shadow fade and a one-pixel black border on its left side,
	/// hosts one content view to their right, and reports the end of its animations to the
	/// SplitView.
	/// </summary>
	internal class SlidingViewHost: ViewGroup
	{
		private SplitView splitView;

		private View hostedView;

		/// <summary>
		/// Pixels reserved on the left for the shadow gradient; the hosted view is measured and
		/// placed after it and the border.
		/// </summary>
		private int shadowSize = 6;
		private int borderSize = 1;

		private Color borderColor = ColorUtility.Black;
		private Color shadowColor = ColorUtility.FromArgb(100, 0, 0, 0);

		public SlidingViewHost(Context context, SplitView splitView): base(context)
		{
			this.splitView = splitView;

			// ViewGroups skip their own drawing by default; this makes the Draw override run.
			this.SetWillNotDraw(false);
		}

		public SlidingViewHost(Context context, SplitView splitView, View hostedView): this(context, splitView)
		{
			this.HostedView = hostedView;
		}

		/// <summary>
		/// Fires when either the open or the dismiss translate animation on this host finishes.
		/// </summary>
		protected override void OnAnimationEnd()
		{
			base.OnAnimationEnd();

			this.splitView.NotifyAnimationEnd();
		}

		public override void Draw(Android.Graphics.Canvas canvas)
		{
			base.Draw(canvas);

			using(DrawingContext context = new DrawingContext(canvas))
			{
				RectangleF bounds = new RectangleF(0, 0, this.Width, this.Height);

				// Fades from transparent at the far left to the shadow colour next to the border.
				context.DrawHorizontalGradient(new RectangleF(bounds.X, bounds.Y, shadowSize, bounds.Height), new Color[] { ColorUtility.FromArgb(0, this.shadowColor), this.shadowColor }, new float[] { 0f, 1f });

				bounds.X += shadowSize;
				bounds.Width -= shadowSize;

				// The half-pixel offset centres the one-pixel line on a pixel column.
				context.DrawLine(new SkyDemonPen(ColorUtility.Black), new PointF(bounds.X + 0.5f, bounds.Y), new PointF(bounds.X + 0.5f, bounds.Bottom));
				bounds.X += 1;
				bounds.Width -= 1;

				// With no content, the area right of the border is filled black.
				if(this.HostedView == null)
				{
					context.DrawRectangle(bounds, new SkyDemonSolidBrush(Drawing.ColorUtility.Black), null);
				}
			}
		}

		/// <summary>
		/// Setting a new view removes the previous one from this host first; setting the same view
		/// does nothing.
		/// </summary>
		public View HostedView
		{
			get
			{
				return this.hostedView;
			}
			set
			{
				if(value != this.hostedView)
				{
					if(this.hostedView != null)
						this.RemoveView(this.hostedView);

					this.hostedView = value;

					if(this.hostedView != null)
						this.AddView(this.hostedView);

					this.RequestLayout();
				}
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int width = MeasureSpec.GetSize(widthMeasureSpec);

			if(this.HostedView != null)
			{
				// The hosted view may be no wider than the host minus the shadow and border strip.
				this.MeasureChild(this.HostedView, MeasureSpec.MakeMeasureSpec(width - borderSize - shadowSize, MeasureSpecMode.AtMost), heightMeasureSpec);
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Rectangle bounds = new Rectangle(0, 0, r-l, b-t);

			if(this.HostedView != null)
			{
				// Shifts the content right of the shadow and border, matching the width removed in
				// OnMeasure.
				bounds.X += this.shadowSize + this.borderSize;
				bounds.Width -= this.shadowSize + this.borderSize;

				this.hostedView.Layout(bounds);
			}
		}
	}
	#endregion	
}
