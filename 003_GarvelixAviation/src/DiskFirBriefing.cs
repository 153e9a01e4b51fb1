/*
 * Loads a FIR briefing from a file whose name carries the FIR identifier, and keeps the file open
 * so NOTAM text can be read later and the validity time can be rewritten in place. Deserialize
 * reads the header layout that FirBriefing.Serialize writes, then passes this briefing to each
 * Notam.Deserialize. CreateStringParts later seeks back into the same stream when text is needed.
 * Locking on the stream serializes every read and write, and Dispose closes it.
 */
using System;
using System.IO;
using System.Text;

namespace Garvelix.Aviation
{
    public class DiskFirBriefing : FirBriefing, IDisposable
    {
        FileStream stream;

        DiskFirBriefing(FileStream stream, IcaoEntity fir, DateTime validAt, DateTime lastDatabaseChanged)
            : base(fir, validAt, lastDatabaseChanged)
        {
            this.stream = stream;
        }

        public FileStream Stream { get { return this.stream; } }

        public void Dispose()
        {
            stream.Dispose();
        }

        public static DiskFirBriefing Deserialize(string file)
        {
            try
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
                // Characters 6 to 9 of the file name, without its extension, are taken as the FIR
                // identifier; a shorter name throws, and the method then returns null.
                IcaoEntity fir = IcaoEntity.GetIcaoEntity(fileNameWithoutExtension.Substring(6, 4));
                // FileShare.Read lets other readers open the file but blocks writers while this
                // briefing holds it.
                FileStream stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

                int version = 1;
                int firNotamCount = reader.ReadInt32();
                // A negative first integer is a version marker followed by the real count, so -2
                // means version 2; any other value is the count of a version 1 file.
                if (firNotamCount < 0)
                {
                    version = -firNotamCount;
                    firNotamCount = reader.ReadInt32();
                }

                DateTime validAt = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
                DateTime lastDatabaseChanged = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);

                DiskFirBriefing briefing = new DiskFirBriefing(stream, fir, validAt, lastDatabaseChanged);

                briefing.Notams = new Notam[firNotamCount];

                for (int i = 0; i < firNotamCount; i++)
                {
                    Notam notam = Notam.Deserialize(reader, version, briefing);
                    briefing.Notams[i] = notam;
                }
                return briefing;
            }
            catch { return null; }
        }

        public override void UpdateValidAt(DateTime validAt)
        {
            base.UpdateValidAt(validAt);
            // The base update has already run, and file errors are swallowed, so the in-memory
            // time changes even when the file keeps the old value.
            lock (stream)
            {
                try
                {
                    // Neither this writer nor the readers here are disposed, because disposing a
                    // BinaryReader or BinaryWriter also closes the stream the briefing keeps open.
                    BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                    // Byte 8 follows the version marker and count that Serialize writes for any
                    // version other than 1; a version 1 file has only the count, so byte 4.
                    stream.Seek(0, SeekOrigin.Begin);
                    int firstInt = new BinaryReader(stream, Encoding.UTF8).ReadInt32();
                    stream.Seek(firstInt < 0 ? sizeof(int)*2 : sizeof(int), SeekOrigin.Begin);
                    writer.Write(validAt.ToFileTimeUtc());
                    writer.Flush();
                }
                catch { }
            }
        }

        /// <summary>
        /// Seeks to briefingOffset and reads two length-prefixed strings, item D and then item E;
        /// any failure yields two empty strings instead of an exception.
        /// </summary>
        internal NotamDelayLoadedParts CreateStringParts(int briefingOffset)
        {
            lock (stream)
            {
                try
                {
                    BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
                    stream.Seek(briefingOffset, SeekOrigin.Begin);
                    string itemD = reader.ReadString();
                    string itemE = reader.ReadString();
                    return new NotamDelayLoadedParts() { ItemD = itemD, ItemE = itemE };

                }
                catch
                {
                    return new NotamDelayLoadedParts() { ItemD = string.Empty, ItemE = string.Empty };
                }
            }
        }
    }

    class NotamDelayLoadedParts
    {
        public string ItemD { get; set; }
        public string ItemE { get; set; }
    }
}
