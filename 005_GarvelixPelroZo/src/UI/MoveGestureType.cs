namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// How a control pans: following the finger like a map (DragMap), sliding with it (Slide),
	/// or with a fluid flick as lists do (Flick).
	/// </summary>
	internal enum MoveGestureType
	{
		DragMap,
		Slide,
		Flick
	}
}
