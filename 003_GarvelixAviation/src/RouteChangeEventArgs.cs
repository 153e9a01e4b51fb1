using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the parameter of a single RouteChanged event.
    /// </summary>
    public class RouteChangeEventArgs : EventArgs
    {
        /// <summary>
        /// The journey that has changed.
        /// </summary>
        private Journey journey;

        /// <summary>
        /// What kind of change took place.
        /// </summary>
        private RouteChangeType changeType;

        /// <summary>
        /// Initializes a new RouteChangeEventArgs.
        /// </summary>
        /// <param name="journey">The changed route.</param>
        /// <param name="changeType">The type of change that took place.</param>
        internal RouteChangeEventArgs(Journey journey, RouteChangeType changeType)
        {
            // The constructor is internal, so only this assembly can raise route change notices.
            // Subscribers can read both values but cannot change them.
            this.journey = journey;
            this.changeType = changeType;
        }

        /// <summary>
        /// Gets the journey that has changed.
        /// </summary>
        public Journey Journey
        {
            get { return journey; }
        }

        /// <summary>
        /// Gets the type of change that occured.
        /// </summary>
        public RouteChangeType ChangeType
        {
            // Neither field is assigned anywhere but the constructor, so both values stay fixed
            // for the life of the event.
            get { return changeType; }
        }
    }
}
