/*
 * A view that draws nothing of its own: Draw hands its context to the owning
 * WindParticleAnimation. Touches are never consumed, so they pass on to other views.
 */
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Android.Graphics;
using Android.Views;

namespace Garvelix.PelroZo.Briefing
{
	internal class WindParticleAnimationView : BasicView
	{
		private WindParticleAnimation parent;

		public WindParticleAnimationView(WindParticleAnimation parent)
		{
			this.parent = parent;
			Clickable = false;
			SetLayerType(Android.Views.LayerType.Hardware, null);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return false;
		}

		protected override void Draw(DrawingContext context)
		{
			parent.DrawInternal(context);
		}
	}
}
