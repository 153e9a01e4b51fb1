using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Xunit;

namespace GarvelixPelroZo.Tests.Setup
{
    // The queue that warnings are spoken through. There is no speech engine here (System.Speech is a
    // stand-in), so phrases are passed over and the queue's order shows through its sounds.
    public class SpeechQueueTests
    {
        class Host : IDataManagerHost
        {
            public readonly BlockingCollection<Action> Operations = new BlockingCollection<Action>();
            public void EnqueueOperation(Action operation) { Operations.Add(operation); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(Garvelix.Aviation.Loaders.ChartFileEmbeddedFile file) { return true; }
        }

        static List<SpeechItem> Queue()
        {
            return (List<SpeechItem>)typeof(SpeechQueue).GetField("queue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SpeechQueue.Instance);
        }

        // Runs the end of the sound that is playing, as the UI thread would.
        static void SoundEnds(Host host)
        {
            Action finished;
            Assert.True(host.Operations.TryTake(out finished, 10000));
            finished();
        }

        static void WithHost(string soundPath, Action<Host> test)
        {
            var field = typeof(SpeechQueue).GetField("host", BindingFlags.Instance | BindingFlags.NonPublic);
            object previousHost = field.GetValue(SpeechQueue.Instance);
            string previousPath = SoundService.SoundPath;
            var host = new Host();
            // The queue is the process's: sounds that other tests' main activities queued wait for
            // an end that went to their finished activity, and are cleared.
            Queue().Clear();
            SpeechQueue.Instance.Initialize(host);
            SoundService.SoundPath = soundPath;
            try
            {
                test(host);
            }
            finally
            {
                SoundService.SoundPath = previousPath;
                field.SetValue(SpeechQueue.Instance, previousHost);
            }
        }

        [Fact]
        public void WaitingWarningsGoByPriorityThenAgeAndStaleOnesAreDropped()
        {
            WithHost(Path.GetTempPath(), host =>
            {
                var first = new SpeechItem(SkyDemonSound.AlarmNonUrgent, null, SpeechPriority.Normal);
                SpeechQueue.Instance.EnqueueSpeech(first);
                var low = new SpeechItem(SkyDemonSound.Information, "Traffic", SpeechPriority.Low);
                var normal = new SpeechItem(SkyDemonSound.Information, "New me-tar received", SpeechPriority.Normal);
                var high = new SpeechItem(SkyDemonSound.AlarmUrgent, null, SpeechPriority.High);
                SpeechQueue.Instance.EnqueueSpeech(low);
                SpeechQueue.Instance.EnqueueSpeech(normal);
                SpeechQueue.Instance.EnqueueSpeech(high);
                // The first sound is still playing: the others wait behind it.
                Assert.Equal(new[] { first, low, normal, high }, Queue());

                SoundEnds(host);
                Assert.Equal(new[] { high, normal, low }, Queue());

                // A normal item that waited over a minute is dropped; a low one is not yet old.
                normal.queueTime = DateTime.UtcNow.AddMinutes(-2);
                SoundEnds(host);
                Assert.Equal(new[] { low }, Queue());

                // Its phrase can't be spoken without an engine, so the queue empties.
                SoundEnds(host);
                Assert.Empty(Queue());
            });
        }

        [Fact]
        public void AWarningSoundWithNoSoundFolderDoesNotHoldUpTheWarningsAfterIt()
        {
            WithHost(null, host =>
            {
                SpeechQueue.Instance.EnqueueSpeech(new SpeechItem(SkyDemonSound.AlarmUrgent, null, SpeechPriority.Normal));
                Assert.Empty(Queue());
                SpeechQueue.Instance.EnqueueSpeech(new SpeechItem("Entered Runway 2 7", SpeechPriority.Normal));
                Assert.Empty(Queue());
                Assert.Empty(host.Operations);
            });
        }
    }
}
