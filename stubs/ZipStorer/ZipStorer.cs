// Replacement for ZipStorer (the single-file ZIP library by Jaime Olivares), which can't be had as a
// package here: the part the program uses, reading a ZIP file's central directory and extracting a
// stored or deflated entry, in its namespace and under its names, on System's DeflateStream.
using System.Collections.Generic;
using System.Text;

namespace System.IO.Compression
{
    public class ZipStorer : IDisposable
    {
        public enum Compression : ushort
        {
            Store = 0,
            Deflate = 8
        }

        public struct ZipFileEntry
        {
            public Compression Method;
            public string FilenameInZip;
            public uint FileSize;
            public uint CompressedSize;
            public uint HeaderOffset;
            public uint Crc32;
            public DateTime ModifyTime;
            public string Comment;

            public override string ToString()
            {
                return FilenameInZip;
            }
        }

        private Stream zipFileStream;
        private byte[] centralDirImage;

        private ZipStorer()
        {
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            // Only reading works in this stub, while the library's ZipStorer also opens archives
            // for writing and appending.
            if (access != FileAccess.Read)
                throw new NotSupportedException("Only reading is supported.");
            return Open(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read), access);
        }

        public static ZipStorer Open(Stream stream, FileAccess access)
        {
            if (!stream.CanSeek)
                throw new InvalidOperationException("Stream cannot seek");
            ZipStorer zip = new ZipStorer();
            zip.zipFileStream = stream;
            if (!zip.ReadFileInfo())
                throw new InvalidDataException("File is not a ZIP archive");
            return zip;
        }

        /// <summary>
        /// The entries listed in the central directory, in their order there.
        /// </summary>
        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> result = new List<ZipFileEntry>();
            for (int pointer = 0; pointer + 46 <= centralDirImage.Length; )
            {
                uint signature = BitConverter.ToUInt32(centralDirImage, pointer);
                if (signature != 0x02014b50)
                    break;

                ushort flags = BitConverter.ToUInt16(centralDirImage, pointer + 8);
                ushort method = BitConverter.ToUInt16(centralDirImage, pointer + 10);
                uint modifyTime = BitConverter.ToUInt32(centralDirImage, pointer + 12);
                uint crc32 = BitConverter.ToUInt32(centralDirImage, pointer + 16);
                uint compressedSize = BitConverter.ToUInt32(centralDirImage, pointer + 20);
                uint fileSize = BitConverter.ToUInt32(centralDirImage, pointer + 24);
                ushort filenameSize = BitConverter.ToUInt16(centralDirImage, pointer + 28);
                ushort extraSize = BitConverter.ToUInt16(centralDirImage, pointer + 30);
                ushort commentSize = BitConverter.ToUInt16(centralDirImage, pointer + 32);
                uint headerOffset = BitConverter.ToUInt32(centralDirImage, pointer + 42);

                // Bit 11 marks UTF-8 names; others are in the DOS code page, read here as ASCII.
                Encoding encoder = (flags & 0x800) != 0 ? Encoding.UTF8 : Encoding.ASCII;

                // Under ASCII, name bytes above 127 come out as question marks, while the library
                // decodes such names with code page 437.
                ZipFileEntry entry = new ZipFileEntry();
                entry.Method = (Compression)method;
                entry.FilenameInZip = encoder.GetString(centralDirImage, pointer + 46, filenameSize);
                entry.FileSize = fileSize;
                entry.CompressedSize = compressedSize;
                entry.HeaderOffset = headerOffset;
                entry.Crc32 = crc32;
                entry.ModifyTime = DosTimeToDateTime(modifyTime);
                if (commentSize > 0)
                    entry.Comment = encoder.GetString(centralDirImage, pointer + 46 + filenameSize + extraSize, commentSize);

                result.Add(entry);
                pointer += 46 + filenameSize + extraSize + commentSize;
            }
            return result;
        }

        /// <summary>
        /// Writes the entry's contents to the file, replacing it. False when the entry's method is
        /// neither stored nor deflated.
        /// </summary>
        public bool ExtractFile(ZipFileEntry zfe, string filename)
        {
            string path = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);
            if (Directory.Exists(filename))
                return true;

            bool result;
            using (Stream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
                result = ExtractFile(zfe, output);

            File.SetCreationTime(filename, zfe.ModifyTime);
            File.SetLastWriteTime(filename, zfe.ModifyTime);
            return result;
        }

        public bool ExtractFile(ZipFileEntry zfe, Stream stream)
        {
            if (!stream.CanWrite)
                throw new InvalidOperationException("Stream cannot be written");

            // The local header repeats the name and extra field, possibly with other lengths.
            byte[] signature = new byte[4];
            zipFileStream.Seek(zfe.HeaderOffset, SeekOrigin.Begin);
            ReadExactly(signature, 4);
            if (BitConverter.ToUInt32(signature, 0) != 0x04034b50)
                return false;

            byte[] lengths = new byte[4];
            zipFileStream.Seek(zfe.HeaderOffset + 26, SeekOrigin.Begin);
            ReadExactly(lengths, 4);
            long fileOffset = zfe.HeaderOffset + 30 + BitConverter.ToUInt16(lengths, 0) + BitConverter.ToUInt16(lengths, 2);

            Stream inStream;
            if (zfe.Method == Compression.Store)
                inStream = zipFileStream;
            else if (zfe.Method == Compression.Deflate)
                inStream = new DeflateStream(zipFileStream, CompressionMode.Decompress, true);
            else
                return false;

            byte[] buffer = new byte[16384];
            zipFileStream.Seek(fileOffset, SeekOrigin.Begin);
            uint bytesPending = zfe.FileSize;
            while (bytesPending > 0)
            {
                int bytesRead = inStream.Read(buffer, 0, (int)Math.Min(bytesPending, buffer.Length));
                if (bytesRead == 0)
                    throw new EndOfStreamException("The entry ends before its size.");
                stream.Write(buffer, 0, bytesRead);
                bytesPending -= (uint)bytesRead;
            }
            stream.Flush();

            if (zfe.Method == Compression.Deflate)
                inStream.Dispose();
            return true;
        }

        public void Close()
        {
            if (zipFileStream != null)
            {
                zipFileStream.Dispose();
                zipFileStream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = zipFileStream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
        }

        /// <summary>
        /// Finds the end-of-central-directory record from the end of the file (it may be followed
        /// by a comment of up to 64 KB) and reads the central directory it points to.
        /// </summary>
        private bool ReadFileInfo()
        {
            if (zipFileStream.Length < 22)
                return false;

            long limit = Math.Max(0, zipFileStream.Length - 22 - 65535);
            byte[] record = new byte[22];
            for (long offset = zipFileStream.Length - 22; offset >= limit; offset--)
            {
                zipFileStream.Seek(offset, SeekOrigin.Begin);
                ReadExactly(record, 4);
                if (BitConverter.ToUInt32(record, 0) != 0x06054b50)
                    continue;

                zipFileStream.Seek(offset, SeekOrigin.Begin);
                ReadExactly(record, 22);
                uint centralSize = BitConverter.ToUInt32(record, 12);
                uint centralDirOffset = BitConverter.ToUInt32(record, 16);
                if (centralDirOffset + (long)centralSize > offset)
                    return false;

                centralDirImage = new byte[centralSize];
                zipFileStream.Seek(centralDirOffset, SeekOrigin.Begin);
                ReadExactly(centralDirImage, (int)centralSize);
                return true;
            }
            return false;
        }

        private static DateTime DosTimeToDateTime(uint dt)
        {
            int year = (int)(dt >> 25) + 1980;
            int month = (int)(dt >> 21) & 15;
            int day = (int)(dt >> 16) & 31;
            int hours = (int)(dt >> 11) & 31;
            int minutes = (int)(dt >> 5) & 63;
            int seconds = (int)(dt & 31) * 2;
            if (month < 1 || month > 12 || day < 1 || day > 31 || hours > 23 || minutes > 59 || seconds > 59)
                return DateTime.Now;
            return new DateTime(year, month, day, hours, minutes, seconds);
        }
    }
}
