/*
 * Converts two message types to and from the Protocol Buffers wire format with the SilentOrbit
 * ProtocolParser helpers. The first is a sample of float readings, each paired with a boolean
 * flag, plus two integer time fields. The second is a waypoint record with strings, enums,
 * integers, a float and a nested PBDataGeoPoint. Each type has three readers that share one
 * field-dispatch loop and differ only in where they stop: at end of stream, after a varint length
 * prefix, or after a length the caller gives. Single-byte keys are matched directly, while longer
 * or unknown keys go through ProtocolParser.ReadKey. Writers emit fields in field-number order and
 * borrow a scratch MemoryStream from ProtocolParser.Stack, pushing it back at the end.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::SilentOrbit.ProtocolBuffers;
namespace Galsavex
{
  /// <summary>
  /// Carries fields 1–18: two varint integers, then eight flag/float pairs in which each varint
  /// bool flag comes just before its fixed32 float. Serialize writes every property, including
  /// false flags and zero values.
  /// </summary>
  [global::System.Serializable]
    public class PBDataADAHRS {
    /// <summary>
    /// Field 1, a varint. On write a negative value is widened to ulong and becomes a ten-byte
    /// varint; on read the (int) cast keeps only the low 32 bits, so -1 becomes 0xFFFFFFFFFFFFFFFF
    /// on the wire and comes back as -1.
    /// </summary>
    public int Timestamp { get; set; }
    public int Milliseconds { get; set; }
    public bool PitchValid { get; set; }
    public float PitchDeg { get; set; }
    public bool RollValid { get; set; }
    public float RollDeg { get; set; }
    public bool HeadingValid { get; set; }
    public float HeadingDegm { get; set; }
    public bool LateralAccelValid { get; set; }
    public float LateralAccelG { get; set; }
    public bool AltPresValid { get; set; }
    public float AltPresMslM { get; set; }
    public bool AltIndValid { get; set; }
    public float AltIndMslM { get; set; }
    public bool AirspeedTrueValid { get; set; }
    /// <summary>
    /// Field 16. Its key (16 &lt;&lt; 3 | 5 = 133) is above 127, so it takes the two varint bytes
    /// 133, 1 on the wire and is matched in the ReadKey fallback rather than the single-byte
    /// switch; fields 17 and 18 are handled the same way.
    /// </summary>
    public float AirspeedTrueKts { get; set; }
    public bool AirspeedIndValid { get; set; }
    public float AirspeedIndKts { get; set; }
    #region Standard Message TypeLogic methods
    /// <summary>
    /// Reads a message that runs to the end of the stream into a new instance, so fields absent
    /// from the input keep their C# defaults.
    /// </summary>
    public static PBDataADAHRS Deserialize(global::System.IO.Stream stream)
    {
      PBDataADAHRS instance = new PBDataADAHRS();
      PBDataADAHRS.Deserialize(stream, instance);
      return instance;
    }
    
    /// <summary>
    /// Expects a varint byte count before the message body; the instance overload below does the
    /// limit checks.
    /// </summary>
    public static PBDataADAHRS DeserializeLengthDelimited(global::System.IO.Stream stream)
    {
      PBDataADAHRS instance = new PBDataADAHRS();
      PBDataADAHRS.DeserializeLengthDelimited(stream, instance);
      return instance;
    }
    
    /// <summary>
    /// Reads exactly length bytes of message body, with no prefix expected on the stream.
    /// </summary>
    public static PBDataADAHRS DeserializeLength(global::System.IO.Stream stream, int length)
    {
      PBDataADAHRS instance = new PBDataADAHRS();
      PBDataADAHRS.DeserializeLength(stream, length, instance);
      return instance;
    }
    /// <summary>
    /// Wraps the whole array in a MemoryStream, so the message is taken to end at the last byte of
    /// the buffer.
    /// </summary>
    public static PBDataADAHRS Deserialize(byte[] buffer)
    {
      PBDataADAHRS instance = new PBDataADAHRS();
      using (global::System.IO.MemoryStream ms = new global::System.IO.MemoryStream(buffer))
        PBDataADAHRS.Deserialize(ms, instance);
      return instance;
    }
    /// <summary>
    /// Merges into an existing instance; this reader resets no property, so fields missing from the
    /// buffer keep the values they already had.
    /// </summary>
    public static PBDataADAHRS Deserialize(byte[] buffer, PBDataADAHRS instance)
    {
      using (global::System.IO.MemoryStream ms = new global::System.IO.MemoryStream(buffer))
        return PBDataADAHRS.Deserialize(ms, instance);
    }
    
    /// <summary>
    /// Reads keys until ReadByte returns -1, so it consumes the rest of the stream. Each known
    /// single-byte key is matched directly; for example 37 = field 4 &lt;&lt; 3 | wire type 5
    /// (fixed32), so PitchDeg is read as four little-endian bytes by ReadSingle.
    /// </summary>
    public static PBDataADAHRS Deserialize(global::System.IO.Stream stream, PBDataADAHRS instance)
    {
      // Used only for ReadSingle. It is not disposed, because disposing a BinaryReader would also
      // close the caller's stream.
      global::System.IO.BinaryReader binaryReader = new global::System.IO.BinaryReader(stream);
      while (true)
      {
        int key = stream.ReadByte();
        switch (key)
        {
          // End of stream is the normal way out for this unbounded reader; the bounded readers
          // treat it as an error.
          case -1:
            return instance;
          // Key 8 = field 1, wire type 0 (varint); 16 and 24 follow the same pattern for fields 2
          // and 3.
          case 8:
            
            instance.Timestamp = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 16:
            
            instance.Milliseconds = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 24:
            
            instance.PitchValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 37:
            
            instance.PitchDeg = binaryReader.ReadSingle();
            continue;
          case 40:
            
            instance.RollValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 53:
            
            instance.RollDeg = binaryReader.ReadSingle();
            continue;
          case 56:
            
            instance.HeadingValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 69:
            
            instance.HeadingDegm = binaryReader.ReadSingle();
            continue;
          case 72:
            
            instance.LateralAccelValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 85:
            
            instance.LateralAccelG = binaryReader.ReadSingle();
            continue;
          case 88:
            
            instance.AltPresValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 101:
            
            instance.AltPresMslM = binaryReader.ReadSingle();
            continue;
          case 104:
            
            instance.AltIndValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 117:
            
            instance.AltIndMslM = binaryReader.ReadSingle();
            continue;
          case 120:
            
            instance.AirspeedTrueValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          // Any other byte is the first byte of a key that may span several bytes or belong to an
          // unknown field. ReadKey continues decoding from it: bytes 133, 1 give 5 + 1·128 = 133,
          // which is field 16 with wire type 5.
          default:
          {
            pb::Key keyframe = pb::ProtocolParser.ReadKey((byte)key, stream);
            switch (keyframe.Field)
            {
              // Field number 0 is never valid in Protocol Buffers, so reaching it means the stream
              // is misaligned or corrupt.
              case 0:
                throw new pb::ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
              case 16:
                // Field 16 is assigned only when it arrives with the Fixed32 wire type, which is
                // the type that holds a float.
                if(keyframe.WireType != pb::Wire.Fixed32)
                  continue;
                instance.AirspeedTrueKts = binaryReader.ReadSingle();
                continue;
              case 17:
                if(keyframe.WireType != pb::Wire.Varint)
                  continue;
                instance.AirspeedIndValid = pb::ProtocolParser.ReadBool(stream);
                continue;
              case 18:
                if(keyframe.WireType != pb::Wire.Fixed32)
                  continue;
                instance.AirspeedIndKts = binaryReader.ReadSingle();
                continue;
            }
            // Unknown fields are skipped according to their wire type, so messages that carry
            // extra field numbers still parse.
            pb::ProtocolParser.SkipKey(stream, keyframe);
            continue;
          }
        }
      }
    }
    
    /// <summary>
    /// Reads a varint length prefix and turns it into an absolute Position limit, so the stream
    /// must support Position. Landing exactly on the limit ends the message, and overshooting it
    /// throws. Example: a one-byte prefix of 5 read at Position 10 leaves Position at 11, which
    /// gives a limit of 16.
    /// </summary>
    public static PBDataADAHRS DeserializeLengthDelimited(global::System.IO.Stream stream, PBDataADAHRS instance)
    {
      global::System.IO.BinaryReader binaryReader = new global::System.IO.BinaryReader(stream);
      long limit = pb::ProtocolParser.ReadUInt32(stream);
      // Added after the prefix has been read, so the limit counts only body bytes.
      limit += stream.Position;
      while (true)
      {
        if (stream.Position >= limit)
        {
          if (stream.Position == limit)
            break;
          else
            throw new pb::ProtocolBufferException("Read past max limit");
        }
        int key = stream.ReadByte();
        switch (key)
        {
          case -1:
            // Running out of data before the limit means the prefix promised more bytes than the
            // stream holds.
            throw new global::System.IO.EndOfStreamException();
          case 8:
            
            instance.Timestamp = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 16:
            
            instance.Milliseconds = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 24:
            
            instance.PitchValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 37:
            
            instance.PitchDeg = binaryReader.ReadSingle();
            continue;
          case 40:
            
            instance.RollValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 53:
            
            instance.RollDeg = binaryReader.ReadSingle();
            continue;
          case 56:
            
            instance.HeadingValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 69:
            
            instance.HeadingDegm = binaryReader.ReadSingle();
            continue;
          case 72:
            
            instance.LateralAccelValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 85:
            
            instance.LateralAccelG = binaryReader.ReadSingle();
            continue;
          case 88:
            
            instance.AltPresValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 101:
            
            instance.AltPresMslM = binaryReader.ReadSingle();
            continue;
          case 104:
            
            instance.AltIndValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 117:
            
            instance.AltIndMslM = binaryReader.ReadSingle();
            continue;
          case 120:
            
            instance.AirspeedTrueValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          default:
          {
            pb::Key keyframe = pb::ProtocolParser.ReadKey((byte)key, stream);
            switch (keyframe.Field)
            {
              case 0:
                throw new pb::ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
              case 16:
                if(keyframe.WireType != pb::Wire.Fixed32)
                  continue;
                instance.AirspeedTrueKts = binaryReader.ReadSingle();
                continue;
              case 17:
                if(keyframe.WireType != pb::Wire.Varint)
                  continue;
                instance.AirspeedIndValid = pb::ProtocolParser.ReadBool(stream);
                continue;
              case 18:
                if(keyframe.WireType != pb::Wire.Fixed32)
                  continue;
                instance.AirspeedIndKts = binaryReader.ReadSingle();
                continue;
            }
            pb::ProtocolParser.SkipKey(stream, keyframe);
            continue;
          }
        }
      }
      // Reached only through the break, when Position equals the limit exactly.
      return instance;
    }
    
    /// <summary>
    /// Same loop as the prefixed reader, but the limit comes from the current Position plus the
    /// caller's length.
    /// </summary>
    public static PBDataADAHRS DeserializeLength(global::System.IO.Stream stream, int length, PBDataADAHRS instance)
    {
      global::System.IO.BinaryReader binaryReader = new global::System.IO.BinaryReader(stream);
      // With length 0 the first check finds Position equal to limit and returns the instance
      // untouched.
      long limit = stream.Position + length;
      while (true)
      {
        if (stream.Position >= limit)
        {
          if (stream.Position == limit)
            break;
          else
            throw new pb::ProtocolBufferException("Read past max limit");
        }
        int key = stream.ReadByte();
        switch (key)
        {
          case -1:
            throw new global::System.IO.EndOfStreamException();
          case 8:
            
            instance.Timestamp = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 16:
            
            instance.Milliseconds = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 24:
            
            instance.PitchValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 37:
            
            instance.PitchDeg = binaryReader.ReadSingle();
            continue;
          case 40:
            
            instance.RollValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 53:
            
            instance.RollDeg = binaryReader.ReadSingle();
            continue;
          case 56:
            
            instance.HeadingValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 69:
            
            instance.HeadingDegm = binaryReader.ReadSingle();
            continue;
          case 72:
            
            instance.LateralAccelValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 85:
            
            instance.LateralAccelG = binaryReader.ReadSingle();
            continue;
          case 88:
            
            instance.AltPresValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 101:
            
            instance.AltPresMslM = binaryReader.ReadSingle();
            continue;
          case 104:
            
            instance.AltIndValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          case 117:
            
            instance.AltIndMslM = binaryReader.ReadSingle();
            continue;
          case 120:
            
            instance.AirspeedTrueValid = pb::ProtocolParser.ReadBool(stream);
            continue;
          default:
          {
            pb::Key keyframe = pb::ProtocolParser.ReadKey((byte)key, stream);
            switch (keyframe.Field)
            {
              case 0:
                throw new pb::ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
              case 16:
                if(keyframe.WireType != pb::Wire.Fixed32)
                  continue;
                instance.AirspeedTrueKts = binaryReader.ReadSingle();
                continue;
              case 17:
                if(keyframe.WireType != pb::Wire.Varint)
                  continue;
                instance.AirspeedIndValid = pb::ProtocolParser.ReadBool(stream);
                continue;
              case 18:
                if(keyframe.WireType != pb::Wire.Fixed32)
                  continue;
                instance.AirspeedIndKts = binaryReader.ReadSingle();
                continue;
            }
            pb::ProtocolParser.SkipKey(stream, keyframe);
            continue;
          }
        }
      }
      return instance;
    }
    /// <summary>
    /// Writes all 18 fields, each as its precomputed key byte or bytes followed by the value.
    /// Timestamp and Milliseconds pass through a ulong cast, so negative values become ten-byte
    /// varints.
    /// </summary>
    public static void Serialize(global::System.IO.Stream stream, PBDataADAHRS instance)
    {
      // Writes each float as four little-endian bytes, which is the fixed32 layout. It is left
      // undisposed so the caller's stream stays open.
      global::System.IO.BinaryWriter binaryWriter = new global::System.IO.BinaryWriter(stream);
      // This pooled scratch stream is pushed back at the end so the pool stays balanced; this
      // message has no nested fields, so nothing is written into it.
      global::System.IO.MemoryStream ms = pb::ProtocolParser.Stack.Pop();
      
      stream.WriteByte(8);
      pb::ProtocolParser.WriteUInt64(stream, (ulong) instance.Timestamp);
      
      stream.WriteByte(16);
      pb::ProtocolParser.WriteUInt64(stream, (ulong) instance.Milliseconds);
      
      stream.WriteByte(24);
      pb::ProtocolParser.WriteBool(stream, instance.PitchValid);
      
      stream.WriteByte(37);
      binaryWriter.Write(instance.PitchDeg);
      
      stream.WriteByte(40);
      pb::ProtocolParser.WriteBool(stream, instance.RollValid);
      
      stream.WriteByte(53);
      binaryWriter.Write(instance.RollDeg);
      
      stream.WriteByte(56);
      pb::ProtocolParser.WriteBool(stream, instance.HeadingValid);
      
      stream.WriteByte(69);
      binaryWriter.Write(instance.HeadingDegm);
      
      stream.WriteByte(72);
      pb::ProtocolParser.WriteBool(stream, instance.LateralAccelValid);
      
      stream.WriteByte(85);
      binaryWriter.Write(instance.LateralAccelG);
      
      stream.WriteByte(88);
      pb::ProtocolParser.WriteBool(stream, instance.AltPresValid);
      
      stream.WriteByte(101);
      binaryWriter.Write(instance.AltPresMslM);
      
      stream.WriteByte(104);
      pb::ProtocolParser.WriteBool(stream, instance.AltIndValid);
      
      stream.WriteByte(117);
      binaryWriter.Write(instance.AltIndMslM);
      
      stream.WriteByte(120);
      pb::ProtocolParser.WriteBool(stream, instance.AirspeedTrueValid);
      
      // Field 16's key 133 written as the varint bytes 0x85 0x01; the 136 and 149 pairs below are
      // fields 17 (varint) and 18 (fixed32), encoded the same way.
      stream.WriteByte(133);
      stream.WriteByte(1);
      binaryWriter.Write(instance.AirspeedTrueKts);
      
      stream.WriteByte(136);
      stream.WriteByte(1);
      pb::ProtocolParser.WriteBool(stream, instance.AirspeedIndValid);
      
      stream.WriteByte(149);
      stream.WriteByte(1);
      binaryWriter.Write(instance.AirspeedIndKts);
      pb::ProtocolParser.Stack.Push(ms);
    }
    
    /// <summary>
    /// Serializes into a fresh MemoryStream, and ToArray copies out exactly the bytes that were
    /// written.
    /// </summary>
    public static byte[] SerializeToBytes(PBDataADAHRS instance)
    {
      using (global::System.IO.MemoryStream ms = new global::System.IO.MemoryStream())
      {
        PBDataADAHRS.Serialize(ms, instance);
        return ms.ToArray();
      }
    }
    
    /// <summary>
    /// Serializes to an array first because the varint length prefix must be known before the body
    /// is written. The output is what DeserializeLengthDelimited expects.
    /// </summary>
    public static void SerializeLengthDelimited(global::System.IO.Stream stream, PBDataADAHRS instance)
    {
      byte[] buffer = PBDataADAHRS.SerializeToBytes(instance);
      pb::ProtocolParser.WriteUInt32(stream, ((uint) (buffer.Length)));
      stream.Write(buffer, 0, buffer.Length);
    }
    #endregion
    
  }
  
  /// <summary>
  /// Waypoint message. Fields 1 (Ident) and 4 (Name) are UTF-8 strings, field 2 is a nested
  /// PBDataGeoPoint, fields 3 and 7 are enums that are left out on write when at their default,
  /// fields 5 and 6 are varint integers and field 8 is a fixed32 float.
  /// </summary>
  [global::System.Serializable]
    public class PBDataFplWpt {
    public string Ident { get; set; }
    public PBDataGeoPoint Geo { get; set; }
    /// <summary>
    /// Set to WptType_Unknown at the start of every read. The writer omits exactly that value, so a
    /// missing field 3 comes back as WptType_Unknown.
    /// </summary>
    public PBWptType WaypointType { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Field 5, always written. Negative values round-trip through the ulong and int casts in the
    /// same way as the integers above.
    /// </summary>
    public int Elevation { get; set; }
    public int XingAlt { get; set; }
    public PBXingConstraintType XingConstraint { get; set; }
    public float XingAlongTrkoffset { get; set; }
    #region Standard Message TypeLogic methods
    public static PBDataFplWpt Deserialize(global::System.IO.Stream stream)
    {
      PBDataFplWpt instance = new PBDataFplWpt();
      PBDataFplWpt.Deserialize(stream, instance);
      return instance;
    }
    
    public static PBDataFplWpt DeserializeLengthDelimited(global::System.IO.Stream stream)
    {
      PBDataFplWpt instance = new PBDataFplWpt();
      PBDataFplWpt.DeserializeLengthDelimited(stream, instance);
      return instance;
    }
    
    public static PBDataFplWpt DeserializeLength(global::System.IO.Stream stream, int length)
    {
      PBDataFplWpt instance = new PBDataFplWpt();
      PBDataFplWpt.DeserializeLength(stream, length, instance);
      return instance;
    }
    public static PBDataFplWpt Deserialize(byte[] buffer)
    {
      PBDataFplWpt instance = new PBDataFplWpt();
      using (global::System.IO.MemoryStream ms = new global::System.IO.MemoryStream(buffer))
        PBDataFplWpt.Deserialize(ms, instance);
      return instance;
    }
    public static PBDataFplWpt Deserialize(byte[] buffer, PBDataFplWpt instance)
    {
      using (global::System.IO.MemoryStream ms = new global::System.IO.MemoryStream(buffer))
        return PBDataFplWpt.Deserialize(ms, instance);
    }
    
    /// <summary>
    /// Resets the two enum properties first, so a missing field reads as its default even when
    /// merging into a reused instance. Other properties are not reset and keep any earlier values.
    /// </summary>
    public static PBDataFplWpt Deserialize(global::System.IO.Stream stream, PBDataFplWpt instance)
    {
      global::System.IO.BinaryReader binaryReader = new global::System.IO.BinaryReader(stream);
      instance.WaypointType = PBWptType.WptType_Unknown;
      instance.XingConstraint = PBXingConstraintType.XingConstraintType_None;
      while (true)
      {
        int key = stream.ReadByte();
        switch (key)
        {
          case -1:
            return instance;
          // Key 10 = field 1, wire type 2 (length-delimited): a varint byte count followed by
          // UTF-8 bytes.
          case 10:
            
            instance.Ident = pb::ProtocolParser.ReadString(stream);
            continue;
          // Field 2 is a nested message with its own length prefix. A second occurrence merges
          // into the existing Geo instead of replacing it.
          case 18:
            if (instance.Geo == null)
              instance.Geo = PBDataGeoPoint.DeserializeLengthDelimited(stream);
            else
              PBDataGeoPoint.DeserializeLengthDelimited(stream, instance.Geo);
            continue;
          case 24:
            
            // The varint is cast straight to the enum, so a number with no named member is kept as
            // that numeric value.
            instance.WaypointType = (PBWptType) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 34:
            
            instance.Name = pb::ProtocolParser.ReadString(stream);
            continue;
          case 40:
            
            instance.Elevation = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 48:
            
            instance.XingAlt = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 56:
            
            instance.XingConstraint = (PBXingConstraintType) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 69:
            
            instance.XingAlongTrkoffset = binaryReader.ReadSingle();
            continue;
          // Single-byte keys cover only fields 1–8 here; anything else goes through ReadKey and is
          // skipped unless its field number is 0.
          default:
          {
            pb::Key keyframe = pb::ProtocolParser.ReadKey((byte)key, stream);
            switch (keyframe.Field)
            {
              case 0:
                throw new pb::ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
            }
            pb::ProtocolParser.SkipKey(stream, keyframe);
            continue;
          }
        }
      }
    }
    
    /// <summary>
    /// Same defaults-then-loop as the unbounded reader, but bounded by a varint length prefix. The
    /// nested Geo read consumes its own prefix and body, so it advances Position within this limit.
    /// </summary>
    public static PBDataFplWpt DeserializeLengthDelimited(global::System.IO.Stream stream, PBDataFplWpt instance)
    {
      global::System.IO.BinaryReader binaryReader = new global::System.IO.BinaryReader(stream);
      instance.WaypointType = PBWptType.WptType_Unknown;
      instance.XingConstraint = PBXingConstraintType.XingConstraintType_None;
      long limit = pb::ProtocolParser.ReadUInt32(stream);
      limit += stream.Position;
      while (true)
      {
        if (stream.Position >= limit)
        {
          if (stream.Position == limit)
            break;
          else
            throw new pb::ProtocolBufferException("Read past max limit");
        }
        int key = stream.ReadByte();
        switch (key)
        {
          case -1:
            // Hitting end of stream inside the promised length is reported as truncation, not as a
            // normal end.
            throw new global::System.IO.EndOfStreamException();
          case 10:
            
            instance.Ident = pb::ProtocolParser.ReadString(stream);
            continue;
          case 18:
            if (instance.Geo == null)
              instance.Geo = PBDataGeoPoint.DeserializeLengthDelimited(stream);
            else
              PBDataGeoPoint.DeserializeLengthDelimited(stream, instance.Geo);
            continue;
          case 24:
            
            instance.WaypointType = (PBWptType) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 34:
            
            instance.Name = pb::ProtocolParser.ReadString(stream);
            continue;
          case 40:
            
            instance.Elevation = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 48:
            
            instance.XingAlt = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 56:
            
            instance.XingConstraint = (PBXingConstraintType) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 69:
            
            instance.XingAlongTrkoffset = binaryReader.ReadSingle();
            continue;
          default:
          {
            pb::Key keyframe = pb::ProtocolParser.ReadKey((byte)key, stream);
            switch (keyframe.Field)
            {
              case 0:
                throw new pb::ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
            }
            pb::ProtocolParser.SkipKey(stream, keyframe);
            continue;
          }
        }
      }
      return instance;
    }
    
    /// <summary>
    /// Variant in which the caller gives the length; Geo is still read with its own length prefix.
    /// </summary>
    public static PBDataFplWpt DeserializeLength(global::System.IO.Stream stream, int length, PBDataFplWpt instance)
    {
      global::System.IO.BinaryReader binaryReader = new global::System.IO.BinaryReader(stream);
      instance.WaypointType = PBWptType.WptType_Unknown;
      instance.XingConstraint = PBXingConstraintType.XingConstraintType_None;
      // Uses the Position after the defaults are set, which has not moved, so the limit covers
      // exactly length bytes from here.
      long limit = stream.Position + length;
      while (true)
      {
        if (stream.Position >= limit)
        {
          if (stream.Position == limit)
            break;
          else
            throw new pb::ProtocolBufferException("Read past max limit");
        }
        int key = stream.ReadByte();
        switch (key)
        {
          case -1:
            throw new global::System.IO.EndOfStreamException();
          case 10:
            
            instance.Ident = pb::ProtocolParser.ReadString(stream);
            continue;
          case 18:
            if (instance.Geo == null)
              instance.Geo = PBDataGeoPoint.DeserializeLengthDelimited(stream);
            else
              PBDataGeoPoint.DeserializeLengthDelimited(stream, instance.Geo);
            continue;
          case 24:
            
            instance.WaypointType = (PBWptType) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 34:
            
            instance.Name = pb::ProtocolParser.ReadString(stream);
            continue;
          case 40:
            
            instance.Elevation = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 48:
            
            instance.XingAlt = (int) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 56:
            
            instance.XingConstraint = (PBXingConstraintType) pb::ProtocolParser.ReadUInt64(stream);
            continue;
          case 69:
            
            instance.XingAlongTrkoffset = binaryReader.ReadSingle();
            continue;
          default:
          {
            pb::Key keyframe = pb::ProtocolParser.ReadKey((byte)key, stream);
            switch (keyframe.Field)
            {
              case 0:
                throw new pb::ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
            }
            pb::ProtocolParser.SkipKey(stream, keyframe);
            continue;
          }
        }
      }
      return instance;
    }
    /// <summary>
    /// Strings and Geo are written only when non-null, and the enums only when they differ from
    /// their defaults. Elevation, XingAlt and XingAlongTrkoffset are always written.
    /// </summary>
    public static void Serialize(global::System.IO.Stream stream, PBDataFplWpt instance)
    {
      global::System.IO.BinaryWriter binaryWriter = new global::System.IO.BinaryWriter(stream);
      global::System.IO.MemoryStream ms = pb::ProtocolParser.Stack.Pop();
      // instance.Ident
      if (instance.Ident != null)
      {
        stream.WriteByte(10);
        // Encoded as UTF-8, and WriteBytes prefixes the byte count, so a multi-byte character
        // counts as several bytes rather than one char.
        pb::ProtocolParser.WriteBytes(stream, global::System.Text.Encoding.UTF8.GetBytes(instance.Ident));
      }
      // instance.Geo
      if (instance.Geo != null)
      {
        // Geo is serialized into the pooled scratch stream first, because its byte length has to
        // be written before its body.
        stream.WriteByte(18);
        // Clears any bytes an earlier user left in the pooled stream, so the length reflects only
        // this Geo.
        ms.SetLength(0);
        PBDataGeoPoint.Serialize(ms, instance.Geo);
        uint msLen = (uint) ms.Length;
        pb::ProtocolParser.WriteUInt32(stream, msLen);
        // GetBuffer returns the underlying array, which can be longer than the content, so only
        // msLen bytes are copied out.
        stream.Write(ms.GetBuffer(), 0, (int) msLen);
      }
      // Skipping the default keeps output shorter; every reader here restores WptType_Unknown when
      // field 3 is absent.
      if(instance.WaypointType != PBWptType.WptType_Unknown)
      {
        
        stream.WriteByte(24);
        pb::ProtocolParser.WriteUInt64(stream, (ulong) instance.WaypointType);
      }
      
      // instance.Name
      if (instance.Name != null)
      {
        stream.WriteByte(34);
        pb::ProtocolParser.WriteBytes(stream, global::System.Text.Encoding.UTF8.GetBytes(instance.Name));
      }
      
      stream.WriteByte(40);
      pb::ProtocolParser.WriteUInt64(stream, (ulong) instance.Elevation);
      
      stream.WriteByte(48);
      pb::ProtocolParser.WriteUInt64(stream, (ulong) instance.XingAlt);
      // Same rule for field 7: XingConstraintType_None is omitted, and every reader here presets
      // it before reading.
      if(instance.XingConstraint != PBXingConstraintType.XingConstraintType_None)
      {
        
        stream.WriteByte(56);
        pb::ProtocolParser.WriteUInt64(stream, (ulong) instance.XingConstraint);
      }
      
      // Key 69 = field 8, wire type 5 (fixed32), written as four little-endian bytes.
      stream.WriteByte(69);
      binaryWriter.Write(instance.XingAlongTrkoffset);
      // Returns the scratch stream to the pool; there must be one Push for each Pop.
      pb::ProtocolParser.Stack.Push(ms);
    }
    
    /// <summary>
    /// Serializes into a fresh MemoryStream, and ToArray copies out exactly the bytes that were
    /// written.
    /// </summary>
    public static byte[] SerializeToBytes(PBDataFplWpt instance)
    {
      using (global::System.IO.MemoryStream ms = new global::System.IO.MemoryStream())
      {
        PBDataFplWpt.Serialize(ms, instance);
        return ms.ToArray();
      }
    }
    
    /// <summary>
    /// Builds the body as an array first so its length can be written as the varint prefix that
    /// DeserializeLengthDelimited reads back.
    /// </summary>
    public static void SerializeLengthDelimited(global::System.IO.Stream stream, PBDataFplWpt instance)
    {
      byte[] buffer = PBDataFplWpt.SerializeToBytes(instance);
      pb::ProtocolParser.WriteUInt32(stream, ((uint) (buffer.Length)));
      stream.Write(buffer, 0, buffer.Length);
    }
    #endregion
    
  }
  
}

#endregion
