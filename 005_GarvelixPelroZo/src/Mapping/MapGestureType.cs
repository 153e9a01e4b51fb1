namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The kinds of touch gesture that the map and its overlays pass on to a gesture recipient.
	/// </summary>
	internal enum MapGestureType
	{
		Tap,
		DoubleTap,
		LongPress,
		DoubleLongPress,
		Pan,
		Swipe,
		Pinch,
		Touch,
		TouchHold,
		TapObject,
		AlternativePan,
		PanStart,
		PinchStart,
		DragStart,
		TouchPanStart,
		TouchPanBegins,
		Rotate,
		ZoomStart,
		ZoomEnd,
	}
}
