/*
 * Lays out the What's Here panel with an optional airspace strip of fixed width on the left. An
 * optional quick-track view goes across the top of the remaining area, and the menu fills what is
 * left. Appearing and disappearing events are passed to the menu, and they also start and stop the
 * quick-track view. Measurement and layout take space away in the same order (airspace width, then
 * quick-track height), so the two must stay in step.
 */
using Android.Views;
using System;
using System.Drawing;
using System.Linq;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Provides a specific layout for the WhatsHere vertical elements
	/// </summary>
	class WhatsHereScreenLayout : ViewGroup, Garvelix.PelroZo.UI.INavigationView
	{
		private readonly WhatsHereAirspace airspaceStack;
		private readonly WhatsHereMenu menu;
		private readonly Garvelix.PelroZo.Navigation.Instruments.QuickTrackView quickTrack;

		public WhatsHereScreenLayout(WhatsHereAirspace airspaceStack, WhatsHereMenu menu, Garvelix.PelroZo.Navigation.Instruments.QuickTrackView quickTrack) 
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			this.airspaceStack = airspaceStack;
			this.menu = menu;
			this.quickTrack = quickTrack;

			if (airspaceStack != null)
				this.AddView(airspaceStack);

			this.AddView(menu);

			if (quickTrack != null)
				this.AddView(quickTrack);
		}

		public void OnAppearing()
		{
			menu.OnAppearing();
			if (quickTrack != null)
				quickTrack.Start();
		}

		public void OnAppeared()
		{
			menu.OnAppeared();
		}

		public void OnDisappearing()
		{
			menu.OnDisappearing();
			if (quickTrack != null)
				quickTrack.Stop();
		}

		public void OnDisappeared()
		{
			menu.OnDisappeared();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int maxWidth = View.MeasureSpec.GetSize(widthMeasureSpec);
			int maxHeight = View.MeasureSpec.GetSize(heightMeasureSpec);

			if (airspaceStack != null)
			{
				// The airspace strip is limited to its fixed width and gets the parent's height
				// spec unchanged; that width is then removed from the menu's width.
				airspaceStack.Measure(MeasureSpec.MakeMeasureSpec(WhatsHereAirspace.WhatsHereAirspaceSize, MeasureSpecMode.AtMost), heightMeasureSpec);
				maxWidth -= WhatsHereAirspace.WhatsHereAirspaceSize;
			}

			if (quickTrack != null)
			{
				quickTrack.Measure(MeasureSpec.MakeMeasureSpec(maxWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(maxHeight, MeasureSpecMode.AtMost));
				// The quick-track height is removed before the menu is measured, so the menu only
				// gets the space below it.
				maxHeight -= quickTrack.MeasuredHeight;
			}

			menu.Measure(MeasureSpec.MakeMeasureSpec(maxWidth, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(maxHeight, MeasureSpecMode.AtMost));

			int width = menu.MeasuredWidth;
			if (airspaceStack != null)
				width += airspaceStack.MeasuredWidth;
			int height = menu.MeasuredHeight;
			if (quickTrack != null)
				height += quickTrack.MeasuredHeight;
			// Height is the menu plus quick-track stack, or the airspace strip if that is taller.
			if (airspaceStack != null)
				height = Math.Max(height, airspaceStack.MeasuredHeight);

			Size finalSize = new Size(width, height);
			// Size is kept at least 80 by 50 mm but no more than the parent allows; for example a
			// 300 px wide stack under a 1000 px limit is raised to 80 mm if that is larger.
			finalSize.Width = Math.Min(Math.Max(finalSize.Width, (int)ScaledRendering.MM(80.0f)), View.MeasureSpec.GetSize(widthMeasureSpec));
			finalSize.Height = Math.Min(Math.Max(finalSize.Height, (int)ScaledRendering.MM(50.0f)), View.MeasureSpec.GetSize(heightMeasureSpec));
			SetMeasuredDimension(finalSize.Width, finalSize.Height);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			Rectangle availableArea = new Rectangle(0, 0, right - left, bottom - top);

			if (airspaceStack != null)
			{
				// The strip gets the full height, and the area left for the other views moves to
				// its right.
				airspaceStack.Layout(new Rectangle(availableArea.X, availableArea.Y, WhatsHereAirspace.WhatsHereAirspaceSize, availableArea.Height));
				availableArea.X += WhatsHereAirspace.WhatsHereAirspaceSize;
				availableArea.Width -= WhatsHereAirspace.WhatsHereAirspaceSize;
			}

			if (quickTrack != null)
			{
				quickTrack.Layout(new Rectangle(availableArea.X, availableArea.Y, availableArea.Width, quickTrack.MeasuredHeight));
				availableArea.Y += quickTrack.MeasuredHeight;
				availableArea.Height -= quickTrack.MeasuredHeight;
			}

			// The menu takes whatever rectangle remains after the strip and the quick-track view.
			menu.Layout(availableArea);
		}
	}
}
