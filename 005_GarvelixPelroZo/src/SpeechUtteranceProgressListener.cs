/*
 * Passes text-to-speech progress to a SpeechQueue: both a finished utterance and a failed one end
 * the queue's current job, and a start does nothing.
 */
using Android.Speech.Tts;

namespace Garvelix.PelroZo
{
    class SpeechUtteranceProgressListener : UtteranceProgressListener
    {
        SpeechQueue speechQueue;

        public SpeechUtteranceProgressListener(SpeechQueue speechQueue) 
        {
            this.speechQueue = speechQueue;
        }

        public override void OnDone(string utteranceId)
        {
            speechQueue.FinishCurrentJob();
        }

        public override void OnStart(string utteranceId)
        {
        }

        public override void OnError(string utteranceId)
        {
            speechQueue.FinishCurrentJob();
        }
    }
}
