/*
 * Gives a view of one end of a Runway and packs an end's supplementary lighting into one integer.
 * RunwayEnd keeps only the runway and a far flag, and every identifier, threshold, elevation and
 * displacement it reads or writes goes to the matching base or far member of that runway. So two
 * RunwayEnd objects for the same end share state and compare equal. Bearings and displaced
 * positions come from the runway's two thresholds, with a fallback from the end's identifier
 * through the aerodrome loader. RunwayEndLighting is a value type whose bits hold approach length,
 * intensity and two light flags.
 */
using System;
using System.Globalization;
using Garvelix.Mapping;
using Garvelix.Aviation.Loaders;
using System.Diagnostics.CodeAnalysis;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Holds information on whether an airfield has supplementary lighting (see Doc 8169, Chapter 4, Section 4.6.2)
    /// </summary>
    public struct RunwayEndLighting
    {
        /// <summary>
        /// Bits 0-9 hold the approach lighting length, bits 10-11 the intensity, bit 12 centreline
        /// lights and bit 13 touchdown zone lights. Bit 14 marks data as given even when nothing
        /// else is set, and zero means not specified.
        /// </summary>
        uint value;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification="Non-critical")]
        internal RunwayEndLighting(uint value)
        {
            this.value = value;
        }

        /// <summary>
        /// A zero value reads "Not Specified" and a value with only the specified marker reads
        /// "None". Otherwise the parts are joined with the current culture's list separator; for
        /// example, length 900 with centreline lights and no intensity reads "900m, centreline"
        /// where that separator is a comma.
        /// </summary>
        public override string ToString()
        {
            if (IsEmpty)
                return "Not Specified";
            string retVal = string.Empty;
            if (ApproachLightingLength != 0)
                retVal += ApproachLightingLength + "m";
            retVal = AddSummary(retVal, ApproachLightingIntensity == 0 ? string.Empty : ApproachLightingIntensity + " intensity");
            if (HasCentrelineLights)
                retVal = AddSummary(retVal, "centreline");
            if (HasTouchdownZoneLights)
                retVal = AddSummary(retVal, "touchdown zone");
            if (retVal.Length == 0)
                retVal = "None";
            return retVal;
        }

        /// <summary>
        /// Skips a null or empty part, and adds the separator and a space only between parts.
        /// </summary>
        string AddSummary(string s, string value)
        {
            if (value == null || value.Length == 0)
                return s;
            if (s.Length > 0)
                s += CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
            s += value;
            return s;
        }

        /// <summary>
        /// Left at its default of zero, so it reports IsEmpty.
        /// </summary>
        public static RunwayEndLighting NotSpecified;

        public bool IsEmpty
        {
            get { return value == 0; }
            // Setting true clears every bit. Setting false only adds bit 14, so a blank value
            // becomes specified-but-none while any existing bits stay.
            set
            {
                if (value)
                    this.value = 0;
                else
                    this.value |= ((uint)1 << 14);
            }
        }

        internal uint Value
        {
            get { return value; }
        }

        /// <summary>
        /// Held in bits 0-9, so lengths run from 0 to 1023.
        /// </summary>
        public ushort ApproachLightingLength
        {
            get
            {
                return (ushort)(value & 0x3FF);
            }
            set
            {
                this.value &= ~(uint)0x3FF;
                this.value |= value;
            }
        }

        public LightingIntensity ApproachLightingIntensity
        {
            get { return (LightingIntensity)((byte)((((int)value) >> 10) & 0x3)); }
            set
            {
                this.value &= ~((uint)0x3 << 10);
                this.value |= ((uint)((byte)value) << 10);
            }
        }

        public bool HasCentrelineLights
        {
            get { return ((value >> 12) & 0x1) == 1; }
            set
            {
                if (value) this.value |= ((uint)1 << 12);
                else this.value &= ~((uint)1 << 12);
            }
        }

        public bool HasTouchdownZoneLights
        {
            get { return ((byte)((value >> 13) & 0x1) == 1); }
            set
            {
                if (value) this.value |= ((uint)1 << 13);
                else this.value &= ~((uint)1 << 13);
            }
        }
    }

    public class RunwayEnd
    {
        Runway runway;
        bool far;

        /// <summary>
        /// The runway is taken without a check; OppositeEnd is the member that tests it for null.
        /// </summary>
        public RunwayEnd(Runway runway, bool far)
        {
            this.runway = runway;
            this.far = far;
        }

        /// <summary>
        /// Two digits give tens of degrees and a third letter is ignored, so "09" gives 90 and
        /// "27L" gives 270. Any other form, such as "9" or "H1", gives -1.
        /// </summary>
        public static int ParseRunwayIdentifierToMagneticDirection(string identifier)
        {
            if (identifier.Length == 2 && Char.IsNumber(identifier, 0) && Char.IsNumber(identifier, 1))
                return int.Parse(identifier, CultureInfo.InvariantCulture) * 10;
            else if (identifier.Length == 3 && Char.IsNumber(identifier, 0) && Char.IsNumber(identifier, 1) && Char.IsLetter(identifier, 2))
                return int.Parse(identifier.Substring(0, 2), CultureInfo.InvariantCulture) * 10;
            else
                return -1;
        }

        public bool Far
        {
            get { return far; }
        }

        /// <summary>
        /// Hashes the runway by reference identity and flips the low bit for the far end, matching
        /// the == operator's reference comparison of runways.
        /// </summary>
        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(runway) ^ (far ? 1 : 0);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a RunwayEnd falls back to reference equality.
            if (obj is RunwayEnd) return ((RunwayEnd)obj) == this; else return base.Equals(obj);
        }

        /// <summary>
        /// Two non-null ends are equal when they share the same runway object and the same end;
        /// otherwise they are equal only when both are null.
        /// </summary>
        public static bool operator ==(RunwayEnd val1, RunwayEnd val2)
        {
            if ((object)val1 != null && (object)val2 != null)
                return (object)val1.runway == (object)val2.runway && val1.far == val2.far;
            else
                return (object)val1 == (object)val2;
        }

        public static bool operator !=(RunwayEnd val1, RunwayEnd val2)
        {
            return !(val1 == val2);
        }

        /// <summary>Gets the true bearing of this runway end in degrees, calculating it from the base and far thresholds if present in the database.</summary>
        public double GetTrueBearing()
        {
            if (EarthPosition.IsValid(runway.BaseThresholdPosition) && EarthPosition.IsValid(runway.FarThresholdPosition))
			{
				if (far)
					return GreatCircle.CalculateHeading(runway.FarThresholdPosition, runway.BaseThresholdPosition);
				else
					return GreatCircle.CalculateHeading(runway.BaseThresholdPosition, runway.FarThresholdPosition);
			}

			// Without both thresholds, the bearing comes from the loader's alignment for this
			// end's identifier with no position known; TrueBearing gives NaN in this case instead.
			return AerodromeLoader.ConvertRunwayIdentifierToAlignment(Identifier, EarthPosition.Unknown);
		}

        public RunwayEnd OppositeEnd
        {
            get
            {
                if (runway == null)
                    throw new InvalidOperationException();
                if (far)
                    return runway.BaseEnd;
                else
                    return runway.FarEnd;
            }
        }

        public ushort ThresholdDisplacement
        {
            get
            {
                return (far ? runway.FarThresholdDisplacement : runway.BaseThresholdDisplacement);
            }
            set
            {
                if (far)
                    runway.FarThresholdDisplacement = value;
                else
                    runway.BaseThresholdDisplacement = value;
            }
        }

        /// <summary>Gets or sets the displacement from the runway end to the stated runway in metres, converting between this and the runway's internal measurements.</summary>
        public float ThresholdDisplacementMetres
        {
            get
            {
                // The runway stores tenths of a metre, so 455 reads as 45.5 m and setting 45.5
                // writes 455.
                return (far ? runway.FarThresholdDisplacement : runway.BaseThresholdDisplacement) / 10.0f;
            }
            set
            {
                if (far)
                    runway.FarThresholdDisplacement = (ushort)Math.Round(value * 10.0f);
                else
                    runway.BaseThresholdDisplacement = (ushort)Math.Round(value * 10.0f);
            }
        }

        public EarthPosition DisplacedThresholdPosition
        {
            get
            {
                // Gives no position when the threshold is unknown or not displaced. Otherwise it
                // steps back from the threshold, against this end's bearing, by the displacement
                // converted to nautical miles.
                if (ThresholdPosition == EarthPosition.Unknown || ThresholdDisplacement == 0)
                    return EarthPosition.Unknown;

                double bearing = GetTrueBearing();
                EarthPosition newPos = GreatCircle.CalculatePosition(
                    ThresholdPosition, bearing - 180, ThresholdDisplacementMetres / 1852f);
                return newPos;
            }
        }

        public string Identifier
        {
            get
            {
                return far ? runway.FarIdentifier : runway.BaseIdentifier;
            }
        }

        /// <summary>
        /// The physical end before any displaced threshold, taken from Runway.BaseEndPosition or
        /// FarEndPosition; it is Unknown unless both thresholds are valid.
        /// </summary>
        public EarthPosition EndPosition
        {
            get
            {
                return far ? runway.FarEndPosition : runway.BaseEndPosition;
            }
        }

        /// <summary>
        /// Writes go straight to the runway, so every other RunwayEnd for this end sees them.
        /// </summary>
        public EarthPosition ThresholdPosition
        {
            get
            {
                return far ? runway.FarThresholdPosition : runway.BaseThresholdPosition;
            }
            set
            {
                if (far)
                    runway.FarThresholdPosition = value;
                else
                    runway.BaseThresholdPosition = value;
            }
        }

        public float ThresholdElevation
        {
            get { return far ? runway.FarThresholdElevation : runway.BaseThresholdElevation; }
            set
            {
                if (far)
                    runway.FarThresholdElevation = value;
                else
                    runway.BaseThresholdElevation = value;
            }
        }

        public float TrueBearing
        {
            get
            {
                if (EarthPosition.IsValid(runway.BaseThresholdPosition) && EarthPosition.IsValid(runway.FarThresholdPosition))
                {
                    if (far)
                        return (float)GreatCircle.CalculateHeading(runway.FarThresholdPosition, runway.BaseThresholdPosition);
                    else
                        return (float)GreatCircle.CalculateHeading(runway.BaseThresholdPosition, runway.FarThresholdPosition);
                }
                else
                    return float.NaN;
            }
        }

        /// <summary>
        /// The metadata section holding this runway end's declared distances, or null.
        /// </summary>
        public AerodromeMetadataSection GetDistancesMetadataSection(AerodromeMetadata metadata)
        {
            // Returns the first section meant for runway distances whose header exactly matches
            // this end's identifier, such as "27L".
            foreach (var section in metadata.Sections)
            {
                if (section.Purpose == AerodromeMetadataSectionPurpose.RunwayDistances && section.Header == Identifier)
                    return section;
            }
            return null;
        }

        public Runway Runway
        {
            get
            {
                return runway;
            }
        }

        public override string ToString()
        {
            return Identifier;
        }
    }
}
