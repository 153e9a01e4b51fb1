/*
 * Converts two message types, a transaction request and a transaction reply, to and from the
 * protocol buffer wire format using the SilentOrbit ProtocolParser helpers. Each class has static
 * readers for three framings: a whole stream or byte array read to its end, a message preceded by
 * a varint length prefix, and a caller-supplied byte count. All readers reset the scalar
 * properties to defaults, then loop over field keys, set the matching property, and skip unknown
 * fields. Serialize writes the fields in field-number order. SerializeLengthDelimited builds the
 * bytes first so it can write the length prefix that DeserializeLengthDelimited expects.
 */
using System;
using System.Collections.Generic;
using SilentOrbit.ProtocolBuffers;
using System.IO;
using System.Text;

namespace Galsavex
{
    /// <summary>
    /// Request message with four fields: type (field 1), payload length (field 2), file name (field
    /// 3) and fetch index (field 4). Every reader resets the three numeric properties to defaults
    /// first, so a field missing from the input keeps its default.
    /// </summary>
    [global::System.Serializable]
    public class PBDataTransactionRequest
    {
        public PBTransactionRequestType TransactionRequestType { get; set; }

        public int PayloadLength { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// When field 4 is absent from the input, the readers leave this at -1.
        /// </summary>
        public int FetchIndex { get; set; }

        /// <summary>
        /// Reads until the stream returns end-of-stream, so the stream must contain only this
        /// message.
        /// </summary>
        public static PBDataTransactionRequest Deserialize(Stream stream)
        {
            var instance = new PBDataTransactionRequest();
            Deserialize(stream, instance);
            return instance;
        }

        /// <summary>
        /// Expects a varint length prefix followed by exactly that many message bytes.
        /// </summary>
        public static PBDataTransactionRequest DeserializeLengthDelimited(Stream stream)
        {
            var instance = new PBDataTransactionRequest();
            DeserializeLengthDelimited(stream, instance);
            return instance;
        }

        /// <summary>
        /// Reads exactly length bytes from the current position, with no prefix.
        /// </summary>
        public static PBDataTransactionRequest DeserializeLength(Stream stream, int length)
        {
            var instance = new PBDataTransactionRequest();
            DeserializeLength(stream, length, instance);
            return instance;
        }

        /// <summary>
        /// An empty buffer yields an instance holding only the defaults: Unknown type,
        /// PayloadLength 0, FetchIndex -1 and a null Filename.
        /// </summary>
        public static PBDataTransactionRequest Deserialize(byte[] buffer)
        {
            var instance = new PBDataTransactionRequest();
            using (var ms = new MemoryStream(buffer))
                Deserialize(ms, instance);
            return instance;
        }

        /// <summary>
        /// Fills a caller-supplied instance. Because the reader does not reset Filename, a reused
        /// instance keeps its old name if the buffer lacks field 3.
        /// </summary>
        public static PBDataTransactionRequest Deserialize(byte[] buffer, PBDataTransactionRequest instance)
        {
            using (var ms = new MemoryStream(buffer))
                Deserialize(ms, instance);
            return instance;
        }

        public static PBDataTransactionRequest Deserialize(Stream stream, PBDataTransactionRequest instance)
        {
            // Resets happen before the loop, so an absent field reads as its default rather than
            // as a value left from earlier. Filename is not reset here.
            instance.TransactionRequestType = PBTransactionRequestType.TransactionType_Unknown;
            instance.PayloadLength = 0;
            instance.FetchIndex = -1;
            while (true)
            {
                // This variant has no length bound, so end-of-stream is the normal end of the
                // message and not an error.
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                    break;

                // Each case is a one-byte key equal to field number times 8 plus wire type, for
                // example 8 = field 1 varint and 26 = field 3 length-delimited (3*8+2). A field
                // that repeats overwrites the earlier value, so the last one wins.
                switch (keyByte)
                {
                    case 8:
                        // The raw number is cast without checking, so a value with no named enum
                        // member is still stored.
                        instance.TransactionRequestType = (PBTransactionRequestType) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 16:
                        // The cast from ulong to int keeps only the low 32 bits in an unchecked
                        // context, so large or negative-encoded values wrap around.
                        instance.PayloadLength = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 26:
                        instance.Filename = ProtocolParser.ReadString(stream);
                        continue;
                    case 32:
                        // A serialized -1 arrives as 18446744073709551615. Casting to int keeps
                        // the low 32 bits (0xFFFFFFFF), which gives back -1.
                        instance.FetchIndex = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                }

                // Any other byte reaches this point: a higher field number, a multi-byte key, or a
                // known field number with an unexpected wire type such as 9. ReadKey finishes
                // decoding the key from that first byte.
                var key = ProtocolParser.ReadKey((byte) keyByte, stream);
                // Field number 0 never appears in valid protobuf, so it means the reader has lost
                // its place in the stream.
                if (key.Field == 0U)
                    throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
                // The field is skipped according to its wire type, so newer senders can add fields
                // without breaking this reader.
                ProtocolParser.SkipKey(stream, key);
            }

            return instance;
        }

        public static PBDataTransactionRequest DeserializeLengthDelimited(Stream stream, PBDataTransactionRequest instance)
        {
            instance.TransactionRequestType = PBTransactionRequestType.TransactionType_Unknown;
            instance.PayloadLength = 0;
            instance.FetchIndex = -1;
            // The prefix gives the body size. The end offset is computed from stream.Position, so
            // the stream must support Position.
            long length = (long) ProtocolParser.ReadUInt32(stream);
            long position = stream.Position;
            long maxLimit = position + length;
            while (true)
            {
                // Landing exactly on the limit ends the message. Passing it means a value ran
                // across the declared boundary, which is an error.
                if (stream.Position >= maxLimit)
                {
                    if (stream.Position == maxLimit)
                        break;
                    throw new ProtocolBufferException("Read past max limit");
                }

                int keyByte = stream.ReadByte();
                // Running out of data before the declared length is reached is an error here,
                // unlike in the unbounded Deserialize.
                if (keyByte == -1)
                    throw new EndOfStreamException();

                switch (keyByte)
                {
                    case 8:
                        instance.TransactionRequestType = (PBTransactionRequestType) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 16:
                        instance.PayloadLength = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 26:
                        instance.Filename = ProtocolParser.ReadString(stream);
                        continue;
                    case 32:
                        instance.FetchIndex = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                }

                var key = ProtocolParser.ReadKey((byte) keyByte, stream);
                if (key.Field == 0U)
                    throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
                ProtocolParser.SkipKey(stream, key);
            }

            return instance;
        }

        public static PBDataTransactionRequest DeserializeLength(Stream stream, int length, PBDataTransactionRequest instance)
        {
            instance.TransactionRequestType = PBTransactionRequestType.TransactionType_Unknown;
            instance.PayloadLength = 0;
            instance.FetchIndex = -1;
            // For example, at position 10 with length 5 the reader stops at offset 15. A value
            // crossing offset 15 throws.
            long position = stream.Position;
            long maxLimit = position + (long) length;
            while (true)
            {
                if (stream.Position >= maxLimit)
                {
                    if (stream.Position == maxLimit)
                        break;
                    throw new ProtocolBufferException("Read past max limit");
                }

                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                    throw new EndOfStreamException();

                switch (keyByte)
                {
                    case 8:
                        instance.TransactionRequestType = (PBTransactionRequestType) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 16:
                        instance.PayloadLength = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 26:
                        instance.Filename = ProtocolParser.ReadString(stream);
                        continue;
                    case 32:
                        instance.FetchIndex = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                }

                var key = ProtocolParser.ReadKey((byte) keyByte, stream);
                if (key.Field == 0U)
                    throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
                ProtocolParser.SkipKey(stream, key);
            }

            return instance;
        }

        /// <summary>
        /// Writes fields in the order 1, 2, 3, 4 as tagged values without an outer length; readers
        /// accept them in any order.
        /// </summary>
        public static void Serialize(Stream stream, PBDataTransactionRequest instance)
        {
            var memoryStream = ProtocolParser.Stack.Pop();
            // A zero type is omitted. On read, a missing field 1 becomes TransactionType_Unknown.
            if ((int)instance.TransactionRequestType != 0)
            {
                stream.WriteByte(8);
                ProtocolParser.WriteUInt64(stream, (ulong) instance.TransactionRequestType);
            }
            // PayloadLength is always written, even when it is 0.
            stream.WriteByte(16);
            ProtocolParser.WriteUInt64(stream,  (ulong) instance.PayloadLength);
            if (instance.Filename != null)
            {
                stream.WriteByte(26);
                // WriteBytes writes a length prefix and then the UTF-8 bytes. An empty string is
                // still sent with length 0, while a null Filename is left out entirely.
                ProtocolParser.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Filename));
            }
            // FetchIndex is always written. A negative value such as -1 becomes a 64-bit unsigned
            // value, and the int cast in the readers turns it back to -1.
            stream.WriteByte(32);
            ProtocolParser.WriteUInt64(stream, (ulong) instance.FetchIndex);
            ProtocolParser.Stack.Push(memoryStream);
        }

        public static byte[] SerializeToBytes(PBDataTransactionRequest instance)
        {
            using (var ms = new MemoryStream())
            {
                Serialize(ms, instance);
                // ToArray copies out only the bytes written, so the result is exactly the encoded
                // message.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The whole message is encoded first because its byte count must be known before the
        /// prefix. WriteUInt32 writes the prefix that ReadUInt32 in DeserializeLengthDelimited
        /// reads.
        /// </summary>
        public static void SerializeLengthDelimited(Stream stream, PBDataTransactionRequest instance)
        {
            byte[] buffer = SerializeToBytes(instance);
            ProtocolParser.WriteUInt32(stream, (uint) buffer.Length);
            stream.Write(buffer, 0, buffer.Length);
        }
    }

    /// <summary>
    /// Reply message with three fields: type (field 1), payload length (field 2) and file name
    /// (field 3). It has no fetch index, and its readers and writers follow the same patterns as
    /// the request.
    /// </summary>
    [global::System.Serializable]
    public class PBDataTransactionReply
    {
        public PBTransactionReplyType TransactionReplyType { get; set; }

        public int PayloadLength { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// Reads until end-of-stream, so nothing else may follow the reply in the stream.
        /// </summary>
        public static PBDataTransactionReply Deserialize(Stream stream)
        {
            var instance = new PBDataTransactionReply();
            Deserialize(stream, instance);
            return instance;
        }

        public static PBDataTransactionReply DeserializeLengthDelimited(Stream stream)
        {
            var instance = new PBDataTransactionReply();
            DeserializeLengthDelimited(stream, instance);
            return instance;
        }

        public static PBDataTransactionReply DeserializeLength(Stream stream, int length)
        {
            var instance = new PBDataTransactionReply();
            DeserializeLength(stream, length, instance);
            return instance;
        }

        /// <summary>
        /// An empty buffer gives TransactionReplyType_Unknown, PayloadLength 0 and a null Filename.
        /// </summary>
        public static PBDataTransactionReply Deserialize(byte[] buffer)
        {
            var instance = new PBDataTransactionReply();
            using (var ms = new MemoryStream(buffer))
                Deserialize(ms, instance);
            return instance;
        }

        /// <summary>
        /// Filename is not cleared first, so a reused instance keeps its previous name when field 3
        /// is absent.
        /// </summary>
        public static PBDataTransactionReply Deserialize(byte[] buffer, PBDataTransactionReply instance)
        {
            using (var ms = new MemoryStream(buffer))
                Deserialize(ms, instance);
            return instance;
        }

        /// <summary>
        /// Only keys 8, 16 and 26 are decoded directly. A key of 32 is skipped like any other
        /// unknown field, so a request's field 4 is ignored here.
        /// </summary>
        public static PBDataTransactionReply Deserialize(Stream stream, PBDataTransactionReply instance)
        {
            // Only the type and payload length are reset. Filename keeps whatever the instance
            // already held.
            instance.TransactionReplyType = PBTransactionReplyType.TransactionReplyType_Unknown;
            instance.PayloadLength = 0;
            while (true)
            {
                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                    break;

                switch (keyByte)
                {
                    case 8:
                        instance.TransactionReplyType = (PBTransactionReplyType) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 16:
                        // Like the request, the int cast keeps the low 32 bits of the decoded
                        // varint.
                        instance.PayloadLength = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 26:
                        instance.Filename = ProtocolParser.ReadString(stream);
                        continue;
                }

                // Unknown or multi-byte keys are decoded here and then skipped by wire type.
                var key = ProtocolParser.ReadKey((byte) keyByte, stream);
                if (key.Field == 0U)
                    throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
                ProtocolParser.SkipKey(stream, key);
            }

            return instance;
        }

        /// <summary>
        /// The varint prefix sets the end offset. Reaching it exactly ends the message, and any
        /// read past it throws.
        /// </summary>
        public static PBDataTransactionReply DeserializeLengthDelimited(Stream stream, PBDataTransactionReply instance)
        {
            instance.TransactionReplyType = PBTransactionReplyType.TransactionReplyType_Unknown;
            instance.PayloadLength = 0;
            long length = (long) ProtocolParser.ReadUInt32(stream);
            long position = stream.Position;
            long maxLimit = position + length;
            while (true)
            {
                if (stream.Position >= maxLimit)
                {
                    if (stream.Position == maxLimit)
                        break;
                    throw new ProtocolBufferException("Read past max limit");
                }

                int keyByte = stream.ReadByte();
                // End-of-stream inside the declared length throws instead of returning a partial
                // reply.
                if (keyByte == -1)
                    throw new EndOfStreamException();

                switch (keyByte)
                {
                    case 8:
                        instance.TransactionReplyType = (PBTransactionReplyType) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 16:
                        instance.PayloadLength = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 26:
                        instance.Filename = ProtocolParser.ReadString(stream);
                        continue;
                }

                var key = ProtocolParser.ReadKey((byte) keyByte, stream);
                if (key.Field == 0U)
                    throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
                ProtocolParser.SkipKey(stream, key);
            }

            return instance;
        }

        /// <summary>
        /// The caller supplies the byte count, and reading starts at the current Position with no
        /// prefix.
        /// </summary>
        public static PBDataTransactionReply DeserializeLength(Stream stream, int length, PBDataTransactionReply instance)
        {
            instance.TransactionReplyType = PBTransactionReplyType.TransactionReplyType_Unknown;
            instance.PayloadLength = 0;
            long position = stream.Position;
            long maxLimit = position + (long) length;
            while (true)
            {
                if (stream.Position >= maxLimit)
                {
                    if (stream.Position == maxLimit)
                        break;
                    throw new ProtocolBufferException("Read past max limit");
                }

                int keyByte = stream.ReadByte();
                if (keyByte == -1)
                    throw new EndOfStreamException();

                switch (keyByte)
                {
                    case 8:
                        instance.TransactionReplyType = (PBTransactionReplyType) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 16:
                        instance.PayloadLength = (int) ProtocolParser.ReadUInt64(stream);
                        continue;
                    case 26:
                        instance.Filename = ProtocolParser.ReadString(stream);
                        continue;
                }

                var key = ProtocolParser.ReadKey((byte) keyByte, stream);
                if (key.Field == 0U)
                    throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
                ProtocolParser.SkipKey(stream, key);
            }

            return instance;
        }

        /// <summary>
        /// Writes field 1 only when it is nonzero, always writes field 2, and writes field 3 only
        /// when Filename is not null.
        /// </summary>
        public static void Serialize(Stream stream, PBDataTransactionReply instance)
        {
            var memoryStream = ProtocolParser.Stack.Pop();
            if ((int)instance.TransactionReplyType != 0)
            {
                stream.WriteByte(8);
                ProtocolParser.WriteUInt64(stream, (ulong) instance.TransactionReplyType);
            }
            // Payload length is always written, so even a default reply has at least two bytes:
            // key 16 and a zero varint.
            stream.WriteByte(16);
            ProtocolParser.WriteUInt64(stream,  (ulong) instance.PayloadLength);
            if (instance.Filename != null)
            {
                stream.WriteByte(26);
                ProtocolParser.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Filename));
            }
            ProtocolParser.Stack.Push(memoryStream);
        }

        public static byte[] SerializeToBytes(PBDataTransactionReply instance)
        {
            using (var ms = new MemoryStream())
            {
                // The temporary MemoryStream holds only this reply's fields, so ToArray returns
                // exactly the encoded message.
                Serialize(ms, instance);
                return ms.ToArray();
            }
        }

        public static void SerializeLengthDelimited(Stream stream, PBDataTransactionReply instance)
        {
            // The reply is encoded into a buffer first so its length can be written before it as
            // the prefix that DeserializeLengthDelimited expects.
            byte[] buffer = SerializeToBytes(instance);
            ProtocolParser.WriteUInt32(stream, (uint) buffer.Length);
            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
