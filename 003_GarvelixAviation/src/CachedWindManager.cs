/*
 * Supplies wind for each sampled point of a simulated flight, and fetches from the data supply
 * only when the point index or level has moved far enough from the last fetch. A lookup reported
 * as broken sets a flag that stays set. A lookup that finds no wind without being broken falls
 * back to the surface wind.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
    class CachedWindManager {

        private IFlightModelDataSupply dataSupply;
        private bool brokenData;
        private int lastPositionIndex;
        private VerticalPosition lastLevel;
        private Velocity lastRetrievedWind = Velocity.Invalid;

        public CachedWindManager(IFlightModelDataSupply dataSupply) {
            this.dataSupply = dataSupply;
        }

        public bool BrokenData {
            get { return brokenData; }
        }

        public Velocity GetEffectiveWind(RhumbLineLeg leg, DateTime time, EarthPosition position, VerticalPosition level, int positionIndex) {
            if (position == EarthPosition.Unknown) {
                throw new InvalidOperationException();
            }
            // The cached wind is reused when the indices differ by less than 10 and the levels by
            // at most 2000. After a fetch at index 20, index 29 reuses it, but index 30 fetches
            // again.
            if (lastRetrievedWind != Velocity.Invalid && Math.Abs(positionIndex - lastPositionIndex) < 10 && Math.Abs(level.GetAltitude(0) - lastLevel.GetAltitude(0)) <= 2000) {
                return lastRetrievedWind;
            }
            bool isBroken;
            var result = dataSupply.GetWind(time, position, level, leg, out isBroken);
            if (isBroken) {
                brokenData = true;
            }
            //if we didn't find wind at the desired level, just use the surface wind
            if (result == Velocity.Invalid && !isBroken) {
                bool dummy;
                result = dataSupply.GetWind(time, position, VerticalPosition.Surface, leg, out dummy);
            }
            lastPositionIndex = positionIndex;
            lastLevel = level;
            // A missing wind is cached as Invalid, so the next call fetches again, while this
            // caller receives Empty instead.
            lastRetrievedWind = result;
            return result == Velocity.Invalid ? Velocity.Empty : result;
        }
    }
}
