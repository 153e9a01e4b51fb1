// Part of the stand-in for the Android platform (Mono.Android): Android.Util.ComplexUnitType, the units of
// a dimension. The launcher's window is a medium-density screen, where one dip or sp is one pixel.
namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
	}
}
