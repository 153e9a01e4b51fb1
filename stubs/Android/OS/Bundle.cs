// Part of the stand-in for the Android platform (Mono.Android): Android.OS.Bundle, the saved state
// handed to OnCreate and OnSaveInstanceState, and the small OS interfaces the app names.
namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
		public Bundle()
		{
		}
	}

	public interface IBinder
	{
	}

	public interface IParcelable
	{
	}

	internal sealed class Binder : Java.Lang.Object, IBinder
	{
	}
}
