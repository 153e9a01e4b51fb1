/*
 * Pairs two EarthPosition endpoints as a value with its own equality: segments match only when
 * both endpoints match in order, and equal segments hash alike.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    struct LinearSegment
    {
        public EarthPosition Position1;
        public EarthPosition Position2;

        public LinearSegment(EarthPosition position1, EarthPosition position2)
        {
            this.Position1 = position1;
            this.Position2 = position2;
        }

        public override bool Equals(object obj)
        {
            if (obj is LinearSegment)
                return (LinearSegment)obj == this;

            // Any object that is not a LinearSegment goes to ValueType's own comparison.
            return base.Equals(obj);
        }

        /// <summary>
        /// Order matters, so A-to-B does not equal B-to-A.
        /// </summary>
        public static bool operator ==(LinearSegment left, LinearSegment right)
        {
            if (left.Position1 == right.Position1 &&
                left.Position2 == right.Position2)
                return true;

            return false;
        }

        public static bool operator !=(LinearSegment left, LinearSegment right)
        {
            return !(left == right);
        }

        /// <summary>
        /// XOR is symmetric, so reversed segments share a hash, and equal endpoint hashes give 0.
        /// </summary>
        public override int GetHashCode()
        {
            return
                Position1.GetHashCode() ^
                Position2.GetHashCode();
        }
    }
}
