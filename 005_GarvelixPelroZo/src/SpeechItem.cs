/*
 * One entry in the speech queue: an optional sound to play first, a phrase to speak, and a
 * priority used for ordering. The queue stamps queueTime when the item is enqueued. That time
 * breaks ties between equal priorities and drives the one-minute expiry of Normal and Low items.
 */
using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Simple container for items in the speech queue.
    /// </summary>
    internal class SpeechItem
    {
        private SkyDemonSound sound;
        private string phrase;
        private SpeechPriority priority;

        /// <summary>
        /// Internal and writable so the queue can stamp it. It stays at its default until the item
        /// is enqueued.
        /// </summary>
        internal DateTime queueTime;

        public SpeechItem(SkyDemonSound sound, string phrase, SpeechPriority priority)
        {
            this.sound = sound;
            this.phrase = phrase;
            this.priority = priority;
        }

        /// <summary>
        /// No sound is played, only the phrase.
        /// </summary>
        public SpeechItem(string phrase, SpeechPriority priority)
            : this(SkyDemonSound.None, phrase, priority)
        {
        }

        /// <summary>
        /// Defaults to Normal priority, which makes the item eligible for expiry once it is a
        /// minute old.
        /// </summary>
        public SpeechItem(string phrase)
            : this(phrase, SpeechPriority.Normal)
        {
        }

        public SkyDemonSound Sound
        {
            get { return this.sound; }
            set { this.sound = value; }
        }
        
        public string Phrase
        {
            get { return this.phrase; }
            set { this.phrase = value; }
        }

        /// <summary>
        /// Fixed at construction, unlike Sound and Phrase, so the queue's ordering of an item
        /// cannot change after it is created.
        /// </summary>
        public SpeechPriority Priority
        {
            get { return this.priority; }
        }
        
        public object Tag { get; set; }
    }
}
