// Part of the stand-in for the Android platform (Mono.Android), which can't be had here:
// java.lang.IllegalStateException, which the app catches.
namespace Java.Lang
{
	public class IllegalStateException : System.InvalidOperationException
	{
		public IllegalStateException()
		{
		}

		public IllegalStateException(string message) : base(message)
		{
		}
	}
}
