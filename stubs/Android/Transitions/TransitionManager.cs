// Part of the stand-in for the Android platform (Mono.Android): Android.Transitions. A delayed transition
// animates the next layout change; the stand-in makes the change at once.
using Android.Views;

namespace Android.Transitions
{
	public class Transition : Java.Lang.Object
	{
	}

	public class ChangeBounds : Transition
	{
	}

	public static class TransitionManager
	{
		public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition)
		{
		}
	}
}
