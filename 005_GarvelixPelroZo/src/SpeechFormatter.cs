/*
 * Declares one phrase builder per kind of spoken value and exposes a single shared instance for
 * announcements. Current is always the English formatter, and SupportsLanguage accepts only "en".
 */
using System;

using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Provides localized text to speech inflections for numbers and the like that need to be spoken.
    /// </summary>
    internal abstract class SpeechFormatter
    {
        /// <summary>
        /// Created once when the class is first used. Every caller shares this one instance.
        /// </summary>
        public static readonly SpeechFormatter Current = new EnglishSpeechFormatter();

        public abstract string Language { get; }

        public abstract string FormatTrafficType(Garvelix.Aviation.AircraftSymbolType type);

        public abstract string FormatDirectionCategory(Garvelix.Mapping.DirectionCategory dc);

        public abstract string FormatSpeed(double speedKt);

        public abstract string FormatSpeedUnits(Garvelix.Aviation.SpeedType speedType);

        public abstract string FormatBearingIntoClockReading(double bearing);

        public abstract string FormatRelativeLevel(float feetAbove);

        public abstract string FormatAheadDistance(double distanceNm, double closeThresholdNm);

        public abstract string FormatDistance(double distanceNm, double closeThresholdNm);

        public abstract string FormatDistanceUnits(DistanceType distanceType, double howMany);

        public abstract string FormatRunwayIdentifier(string identifier);

        public static bool SupportsLanguage(string language)
        {
            // The comparison is case-insensitive with the invariant culture, so "EN" passes. Null,
            // or a regional tag such as "en-GB", compares unequal and returns false.
            return (StringComparer.InvariantCultureIgnoreCase.Compare(language, "en") == 0);
        }
    }
}
