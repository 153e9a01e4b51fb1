/*
 * Holds the NOTAMs for one FIR together with two UTC timestamps, and reads and writes them in a
 * binary layout. The layout is an optional negative version marker, the NOTAM count, the valid-at
 * and last-database-changed times as Int64 file times, and then each NOTAM. Serialize and
 * Deserialize mirror each other, and DiskFirBriefing reads the same header from a file.
 */
using System;
using System.IO;

namespace Garvelix.Aviation
{
    public class FirBriefing
    {
        IcaoEntity fir;
        Notam[] notams;
        DateTime lastDatabaseChanged;
        private DateTime validAt;

        public FirBriefing(IcaoEntity fir, DateTime validAt, DateTime lastDatabaseChanged)
        {
            this.fir = fir;
            this.validAt = validAt;
            this.lastDatabaseChanged = lastDatabaseChanged;
        }

        public IcaoEntity Fir { get { return fir; } }
        public DateTime ValidAt { get { return validAt; } }
        public virtual void UpdateValidAt(DateTime validAt)
        {
            this.validAt = validAt;
        }

        public Notam[] Notams
        {
            get { return notams; }
            set { notams = value; }
        }

        public DateTime LastDatabaseChanged
        {
            get { return lastDatabaseChanged; }
        }

        public void UpdateLastDatabaseChanged(DateTime lastDatabaseChanged)
        {
            this.lastDatabaseChanged = lastDatabaseChanged;
        }

        public void Serialize(BinaryWriter writer, int version)
        {
            // Version 1 writes no marker; any other version is written negated first, so version 3
            // starts with -3, and a reader that sees a negative integer knows the count follows
            // it.
            if (version != 1) writer.Write(-version);
            writer.Write(Notams.Length);

            writer.Write(ValidAt.ToFileTimeUtc());
            writer.Write(LastDatabaseChanged.ToFileTimeUtc());

            foreach (Notam notam in Notams)
                notam.Serialize(writer, version);
        }

        public static FirBriefing Deserialize(IcaoEntity fir, BinaryReader reader, bool headersOnly)
        {
            int version = 1;
            int firNotamCount = reader.ReadInt32();
            if (firNotamCount < 0)
            {
                version = -firNotamCount;
                firNotamCount = reader.ReadInt32();
            }

            DateTime validAt = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
            DateTime lastDatabaseChanged = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
            FirBriefing briefing = new FirBriefing(fir, validAt, lastDatabaseChanged);

            // With headersOnly the NOTAMs are not read, so Notams stays null and the reader is
            // left just after the two timestamps.
            if (headersOnly)
                return briefing;

            Notam[] notams = new Notam[firNotamCount];

            for (int i = 0; i < firNotamCount; i++)
            {
                // Unlike the disk-backed loader, this passes no briefing to Notam.Deserialize.
                Notam notam = Notam.Deserialize(reader, version, null);
                notams[i] = notam;
            }
            briefing.notams = notams;
            return briefing;        
        }
    }
}
