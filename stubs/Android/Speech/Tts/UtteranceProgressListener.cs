// Part of the stand-in for the Android platform (Mono.Android): the text-to-speech callbacks and voice
// the app names. The stand-in has no speech engine, so no utterance is ever reported.
namespace Android.Speech.Tts
{
	public abstract class UtteranceProgressListener : Java.Lang.Object
	{
		public abstract void OnStart(string utteranceId);

		public abstract void OnDone(string utteranceId);

		public abstract void OnError(string utteranceId);
	}

	public sealed class Voice : Java.Lang.Object
	{
		Voice()
		{
		}

		public string Name { get; private set; }
	}
}
