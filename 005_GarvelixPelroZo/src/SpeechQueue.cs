using System;
using System.Collections.Generic;
using System.Speech.Synthesis;
using Garvelix.Aviation;
using System.Media;
using System.IO;
using System.Threading;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Manages a queue of speech texts. Only one text is spoken at any one time;
    /// the rest of the queue is serialized to keep things sane.
    /// </summary>
    internal class SpeechQueue
    {
        #region Singleton Pattern

        /// <summary>
        /// Built eagerly with the type; Initialize must be called before any queued sound finishes,
        /// since completion goes through the host.
        /// </summary>
        public static readonly SpeechQueue Instance = new SpeechQueue();

        #endregion

        private List<SpeechItem> queue;
        private IDataManagerHost host;
        private SpeechSynthesizer synth;

        private SpeechQueue()
        {
            this.queue = new List<SpeechItem>();

            try
            {
                this.synth = new SpeechSynthesizer();
                this.synth.SpeakCompleted += OnSpeakCompleted;
                this.synth.SetOutputToDefaultAudioDevice();
                SetVoice(null);
            }
            catch
            {
                // Speech is unavailable
                this.synth = null;
            }
        }

        /// <summary>
        /// Enqueues a new job on the speech queue
        /// </summary>
        public void EnqueueSpeech(SpeechItem speech)
        {
            speech.queueTime = DateTime.UtcNow;
            bool newHead = false;
            lock (this.queue)
            {
                this.queue.Add(speech);
                // Speaking starts only when the queue was empty; otherwise completion of the
                // current job moves the queue along.
                if (this.queue.Count == 1)
                    newHead = true;
            }
            if (newHead)
                SpeakNextItem();
        }

        /// <summary>
        /// Starts speaking the item at the head of the queue
        /// </summary>
        private bool SpeakNextItem()
        {
            SpeechItem item;
            lock (this.queue)
            {
                // Sort the queue based on priority and then age
                this.queue.Sort(SpeechQueueSorter);

                // Kill any really stale jobs in the queue
                while (this.queue.Count != 0)
                {
                    // Use head because it's most relevant
                    SpeechItem candidate = this.queue[0];

                    // Only candidate for expiry
                    if (candidate.Priority != SpeechPriority.Normal && candidate.Priority != SpeechPriority.Low)
                        break;

                    // Not old enough to expire
                    if ((DateTime.UtcNow - candidate.queueTime).TotalMinutes < 1.0)
                        break;

                    // Dump and continue
                    this.queue.RemoveAt(0);
                }
            }
            item = CurrentItem;

            if (item == null)
                return false;

            return SpeakNextItemCore(item);
        }

        private bool SpeakNextItemCore(SpeechItem item)
        {
            // A sound plays first; its phrase is spoken afterwards from FinishSound.
            if (item.Sound != SkyDemonSound.None)
            {
                StartSound(item);
                return true;
            }
            if (item.Phrase != null && IsSpeechReady)
            {
                StartSpeaking(item);
                return true;
            }

            // Nothing can be played for this job, so move on to the next one
            FinishCurrentJob();
            return false;
        }

        private SpeechItem CurrentItem
        {
            get
            {
                lock (this.queue)
                    return (this.queue.Count == 0) ? null : (this.queue[0]);
            }
        }

        private void StartSound(SpeechItem item)
        {
            string filename = SoundService.GetSoundFile(item.Sound);
            // With no sound folder, or no file for the sound, there is nothing to play: the phrase
            // follows at once, so the item never stays at the head and holds up the queue.
            if (SoundService.SoundPath == null || filename == null)
            {
                FinishSound();
                return;
            }
            filename = Path.Combine(SoundService.SoundPath, filename);

            // PlaySync blocks, so the sound runs on its own thread.
            Thread processingThread = new Thread(PlaySoundCore);
            processingThread.Start(filename);
        }

        private void StartSpeaking(SpeechItem item)
        {
            try
            {
                PromptBuilder builder = new PromptBuilder();
                builder.AppendText(item.Phrase, item.Priority == SpeechPriority.High ? PromptEmphasis.Moderate : PromptEmphasis.None);

                // High-priority items are spoken faster and with moderate emphasis.
                synth.Rate = item.Priority == SpeechPriority.High ? 2 : 0;

                synth.SpeakAsync(builder);
            }
            catch (Exception x)
            {
                CrashReporter.LogException(x);
                // Skip
                FinishCurrentJob();
            }
        }

        /// <summary>
        /// Runs after the sound ends; the same item is still at the head, so its phrase is spoken
        /// now if there is one.
        /// </summary>
        internal void FinishSound()
        {
            SpeechItem item = CurrentItem;

            if (item != null)
            {
                if (item.Phrase != null && IsSpeechReady)
                {
                    StartSpeaking(item);
                    return;
                }
            }

            FinishCurrentJob();
        }

        internal void FinishCurrentJob()
        {
            // The current item is removed whether or not it was spoken.
            lock (this.queue)
            {
                if (this.queue.Count != 0)
                    this.queue.RemoveAt(0);
                if (this.queue.Count == 0)
                    return;
            }
            SpeakNextItem();
        }

        private int SpeechQueueSorter(SpeechItem x, SpeechItem y)
        {
            // Speak higher priorities first
            int result = x.Priority.CompareTo(y.Priority);
            if (result != 0)
                return result;
            // Speak older jobs first
            result = x.queueTime.CompareTo(y.queueTime);
            return result;
        }

        /// <summary>
        /// Gets the English voices that are supported on this system
        /// </summary>
        public IEnumerable<InstalledVoice> GetSupportedVoices()
        {
            // Gives no voices when speech is unavailable, because synth is then null.
            if (this.synth == null)
                yield break;
            foreach (InstalledVoice voice in this.synth.GetInstalledVoices())
            {
                // Only enabled voices whose culture language is English are returned.
                if (voice.Enabled && voice.VoiceInfo.Culture.TwoLetterISOLanguageName == "en")
                    yield return voice;
            }
        }

        /// <summary>
        /// Splits an Android voice name, such as "en-us-x-sfg#male_1-local", into the language
        /// its locale names ("English (United States)") and the rest ("x sfg male_1 local"), by
        /// which voices of one language are told apart.
        /// </summary>
        public void GetVoiceParts(string voiceName, out string language, out string name)
        {
            string[] parts = voiceName.Split(new char[] { '-', '#' }, StringSplitOptions.RemoveEmptyEntries);
            int localeParts = parts.Length > 1 && parts[1].Length == 2 ? 2 : 1;
            try
            {
                language = new System.Globalization.CultureInfo(string.Join("-", parts, 0, Math.Min(localeParts, parts.Length))).DisplayName;
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                language = parts.Length != 0 ? parts[0] : voiceName;
            }
            name = parts.Length > localeParts ? string.Join(" ", parts, localeParts, parts.Length - localeParts) : voiceName;
        }

        /// <summary>
        /// The name to show for a stored voice; no stored voice is the device's default one.
        /// </summary>
        public string GetVoiceName(string voiceName)
        {
            if (string.IsNullOrEmpty(voiceName))
                return "Default";
            string language;
            string name;
            GetVoiceParts(voiceName, out language, out name);
            return language + ", " + name;
        }

        /// <summary>
        /// Selects a voice by name, falling back to an adult female voice
        /// </summary>
        public void SetVoice(string windowsVoice)
        {
            try
            {
                if (windowsVoice != null && windowsVoice.Length != 0)
                {
                    try
                    {
                        this.synth.SelectVoice(windowsVoice);
                    }
                    catch
                    {
                        // An unknown voice name falls back to the default hints.
                        this.synth.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Adult);
                    }
                }
                else
                {
                    this.synth.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Adult);
                }
            }
            catch
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// Called when the synthesizer finishes speaking, to keep driving the queue onwards.
        /// </summary>
        private void OnSpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            // Runs for cancelled or failed speech as well, so the queue never stalls.
            FinishCurrentJob();
        }

        public bool IsSpeechReady => (this.synth != null);

        public void Initialize(IDataManagerHost host)
        {
            this.host = host;
        }

        private void PlaySoundCore(object obj)
        {
            string path = (string)obj;

            try
            {
                SoundPlayer player = new SoundPlayer(path);
                player.PlaySync();
            }
            catch
            {
                // Ignore
            }

            // Run either way
            this.host.EnqueueOperation(() => FinishSound());

        }
    }
}
