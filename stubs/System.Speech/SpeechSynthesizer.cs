// A plain stand-in for System.Speech.Synthesis (Windows SAPI), which Mono's runtime does not have: there is
// no speech engine here, so creating a SpeechSynthesizer throws PlatformNotSupportedException, which the
// speech queue takes as "speech is unavailable". The other members are the ones the program calls.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace System.Speech.Synthesis
{
	public enum PromptEmphasis
	{
		None,
		Moderate
	}

	public enum VoiceGender
	{
		Female
	}

	public enum VoiceAge
	{
		Adult
	}

	public class PromptBuilder
	{
		public void AppendText(string textToSpeak, PromptEmphasis emphasis)
		{
		}
	}

	public class VoiceInfo
	{
		VoiceInfo()
		{
		}

		public CultureInfo Culture { get; }

		public string Name { get; }
	}

	public class InstalledVoice
	{
		InstalledVoice()
		{
		}

		public bool Enabled { get; }

		public VoiceInfo VoiceInfo { get; }
	}

	public class SpeakCompletedEventArgs : EventArgs
	{
		SpeakCompletedEventArgs()
		{
		}
	}

	public class SpeechSynthesizer : IDisposable
	{
		public SpeechSynthesizer()
		{
			throw new PlatformNotSupportedException("No speech synthesizer is available.");
		}

		public event EventHandler<SpeakCompletedEventArgs> SpeakCompleted;

		public int Rate { get; set; }

		public void SetOutputToDefaultAudioDevice()
		{
		}

		public void SpeakAsync(PromptBuilder promptBuilder)
		{
		}

		public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
		{
			return new ReadOnlyCollection<InstalledVoice>(new InstalledVoice[0]);
		}

		public void SelectVoice(string name)
		{
		}

		public void SelectVoiceByHints(VoiceGender gender, VoiceAge age)
		{
		}

		public void Dispose()
		{
		}
	}
}
