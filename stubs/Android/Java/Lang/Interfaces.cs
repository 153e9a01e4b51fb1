// Part of the stand-in for the Android platform (Mono.Android), which can't be had here:
// the java.lang interfaces the app implements or receives.
namespace Java.Lang
{
	public interface IRunnable
	{
		void Run();
	}

	public interface ICharSequence
	{
	}
}
