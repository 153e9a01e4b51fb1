using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Pluggable alternative to the overlay's own bubbles. The base class filters out every
	/// airfield and draws nothing.
	/// </summary>
	internal abstract class AirfieldHighlighter
	{
		/// <summary>
		/// Occurs when any property (other than those on MapOverlay) changes, that
		/// may directly impact rendering. For example, changing a predicate, sort order, etc.
		/// </summary>
		public event EventHandler Changed;

		protected AirfieldHighlighter()
		{
		}

		protected virtual void OnChanged(EventArgs e)
		{
			if (Changed != null) Changed(this, e);
		}

		/// <summary>
		/// Called once per frame with matching arrays, before any filter or draw calls.
		/// </summary>
		public virtual void BeforeRenderPass(Aerodrome[] airfields, AirfieldLiveData[] liveDatas)
		{
		}

		/// <summary>
		/// Return null to hide the airfield. Any other value is passed back as data to
		/// DrawSpeechBubble.
		/// </summary>
		public virtual object AirfieldPassesFilter(Aerodrome airfield, AirfieldLiveData liveData)
		{
			return null;
		}

		/// <summary>
		/// The returned rectangle becomes the tap target. Returning Rectangle.Empty makes the
		/// airfield untappable.
		/// </summary>
		public virtual Rectangle DrawSpeechBubble(DrawingContext context, PointF point, Font font, AirfieldLiveData liveData, float scale, object data)
		{
			return Rectangle.Empty;
		}
	}
}
