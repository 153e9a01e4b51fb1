namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// The direction of a swipe raised by TouchableView and GestureAwareControl.
	/// </summary>
	internal enum SwipeDirection
	{
		Left,
		Right,
		Up,
		Down
	}
}
