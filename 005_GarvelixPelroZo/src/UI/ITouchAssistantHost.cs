using System.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI;

/// <summary>
/// Host for touch handling that picks which object receives a gesture.
/// </summary>
internal interface ITouchAssistantHost
	{
		/// <summary>
		/// Determines the gesture recipient.
		/// </summary>
		/// <returns>The gesture recipient.</returns>
		/// <param name="gestureType">Gesture type.</param>
		/// <param name="untransformedLocation">Untransformed location.</param>
		/// <param name="location">Location.</param>
		/// <param name="data">Data that the platform might need to take into account.</param>
		ITouchRecipient DetermineGestureRecipient(MapGestureType gestureType, PointF untransformedLocation, PointF location, object data);

		/// <summary>
		/// Called when the onTouch method has determined a new position for a touch coordinate, so that coordinate transformation
		/// can be applied.
		/// </summary>
		/// <param name="location">Position to be transformed.</param>
		void OnTransformTouchCoordinates(ref PointF location);
	}
