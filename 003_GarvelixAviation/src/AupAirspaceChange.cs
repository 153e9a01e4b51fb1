/*
 * Holds one airspace activation or deactivation: an identifier, a validity window and vertical
 * limits, with text forms for display and a compact binary form. Serialize and Deserialize must be
 * given the same epoch, because times are written as whole minutes after it, so whoever owns the
 * list of changes supplies the reference date for both directions. The change type is not written,
 * so every deserialized change comes back as an activation.
 */
using System;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AupAirspaceChange
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AupAirspaceChange"/> class.
		/// </summary>
		/// <param name="airspaceIdentifier">The unique identifier of the airspace affected by this change. In UK, this is the part in square brackets.</param>
		/// <param name="changeType">Type of the change.</param>
		/// <param name="start">The start time for validity.</param>
		/// <param name="finish">The end time for validity.</param>
		/// <param name="bottom">The lower limit.</param>
		/// <param name="top">The upper limit.</param>
		public AupAirspaceChange(string airspaceIdentifier, AupAirspaceChangeType changeType, DateTime start, DateTime finish, VerticalPosition bottom, VerticalPosition top)
		{
			this.airspaceIdentifier = airspaceIdentifier;
			this.changeType = changeType;
			this.start = start;
			this.finish = finish;
			this.bottom = bottom;
			this.top = top;
		}


		private string airspaceIdentifier;
		public string AirspaceIdentifier { get { return airspaceIdentifier; } }

		private AupAirspaceChangeType changeType;

		private DateTime start;
		public DateTime Start { get { return start; } }

		/// <summary>
		/// Finish is the only value that can change after construction.
		/// </summary>
		private DateTime finish;
		public DateTime Finish 
		{ 
			get { return finish; }
			set { finish = value; }
		}

		private VerticalPosition bottom;
		public VerticalPosition Bottom { get { return bottom; } }

		private VerticalPosition top;
		public VerticalPosition Top { get { return top; } }

		public override string ToString()
		{
			// Any change type other than Activation prints as "deactivated".
			return AirspaceIdentifier + " " + (changeType == AupAirspaceChangeType.Activation ? "activated" : "deactivated") + " from " + start.ToString() + "-" + finish.ToString() + ", " + bottom.ToString() + "-" + top.ToString();
		}

		/// <summary>
		/// Neither the constructor nor Deserialize assigns this, so it stays null until set from
		/// outside.
		/// </summary>
		public AirspaceEntity ResolvedAirspace;


        public string GetFriendlyEffective()
        {
            var result = FormattingOptions.Default.FormatDateTime(Start);
            // When finish falls on the same calendar date as start, only its time is shown, so the
            // range reads as a date-time followed by a time; otherwise both ends carry a date.
            var end = Finish.Date == Start.Date ? FormattingOptions.Default.FormatTime(Finish) : FormattingOptions.Default.FormatDateTime(Finish);
            result += " - " + end;
            return result;
        }


        internal void Serialize(BinaryWriter writer, DateTime epoch)
        {
            writer.Write(AirspaceIdentifier);
            // The int cast drops fractional minutes, so a time 90.7 minutes after the epoch is
            // stored as 90 and seconds do not survive a round trip.
            var startMins = (int)(Start - epoch).TotalMinutes;
            var finishMins = (int)(Finish - epoch).TotalMinutes;
            // A ushort holds at most 65535 minutes, about 45.5 days after the epoch; later times
            // throw instead of wrapping.
            if (startMins > ushort.MaxValue || finishMins > ushort.MaxValue)
                throw new InvalidOperationException();
            writer.Write((ushort)startMins);
            writer.Write((ushort)finishMins);
            writer.Write(Bottom.ToShort());
            writer.Write(Top.ToShort());
        }


        internal static AupAirspaceChange Deserialize(BinaryReader reader, DateTime epoch)
        {
            var id = reader.ReadString();
            // Reads fields in the order Serialize writes them: identifier, start, finish, bottom,
            // top, each limit as a 16-bit value.
            var start = epoch + TimeSpan.FromMinutes(reader.ReadUInt16());
            var finish = epoch + TimeSpan.FromMinutes(reader.ReadUInt16());
            var bottom = VerticalPosition.FromShort(reader.ReadUInt16());
            var top = VerticalPosition.FromShort(reader.ReadUInt16());
            return new AupAirspaceChange(id, AupAirspaceChangeType.Activation, start, finish, bottom, top);
        }
	}
}
