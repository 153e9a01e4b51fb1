using System;
using System.Collections.Generic;

namespace Garvelix.Aviation;

/// <summary>Represents an ICAO entity (aerodrome, FIR, FIS, TMA or CLR area)</summary>
public class IcaoEntity
{
	/// <summary>Cache of ICAO entities by identifier.</summary>
	private static Dictionary<string, IcaoEntity> icaoEntities;

	/// <summary>Initializes class <see cref="IcaoEntity"/>.</summary>
	static IcaoEntity() => icaoEntities = new Dictionary<string, IcaoEntity>();

	/// <summary>The identifier, which is a 4-digit number or character code.</summary>
	private string identifier;

	private IcaoEntity(string identifier)
	{
		// Calls to IsValidIdentifier with null throw as well; this check names the argument of the
		// constructor.
		if (identifier == null) throw new ArgumentNullException("identifier");
		if (!IsValidIdentifier(identifier))
			throw new ArgumentException("Invalid identifier specified: " + identifier, "identifier");
		this.identifier = identifier.ToUpperInvariant();
	}

	/// <summary>Creates an ICAO entity from a binary representation.</summary>
	/// <param name="bytes">Bytes to read from.</param>
	/// <param name="offset">Offset to start at.</param>
	/// <returns>An ICAO entity.</returns>
	public static IcaoEntity FromBytes(byte[] bytes, int offset)
	{
		// Three little-endian bytes hold four 6-bit codes, 24 bits in all, with the first
		// character in the lowest six bits.
		uint u = (uint) (((uint) bytes[offset]) | (((uint) bytes[offset+1]) << 8) | (((uint) bytes[offset+2]) << 16));
		uint q1 = (u & 0x3F);
		uint q2 = (u & 0xFC0) >> 6;
		uint q3 = (u & 0x3F000) >> 12;
		// The mask 0xFC0000 keeps bits 18 to 23, so q4 is at most 63 and the cast to byte never
		// loses bits.
		uint q4 = (u & 0xFC0000) >> 18;
		string identifier = new string(new char[] { ByteToCharacter((byte) q1), ByteToCharacter((byte) q2), ByteToCharacter((byte) q3), ByteToCharacter((byte) q4) });
		return GetIcaoEntity(identifier);
	}

	/// <summary>Writes the entity to a binary representation.</summary>
	/// <param name="bytes">Array of bytes to write to.</param>
	/// <param name="offset">Offset to start at.</param>
	public void ToBytes(byte[] bytes, int offset)
	{
		byte q1 = CharacterToByte(identifier[0]);
		byte q2 = CharacterToByte(identifier[1]);
		byte q3 = CharacterToByte(identifier[2]);
		byte q4 = CharacterToByte(identifier[3]);
		// Each code needs six bits, so the four shifts of 0, 6, 12 and 18 fill exactly 24 bits
		// without overlap.
		uint u = 0; // (Unsigned 32-bit integer is easier to work with)
		u |= q1;
		u |= (uint) (q2 << 6);
		u |= (uint) (q3 << 12);
		u |= (uint) (q4 << 18);

		bytes[offset] = (byte) u;
		bytes[offset+1] = (byte) (u >> 8);
		bytes[offset+2] = (byte) (u >> 16);
	}

	/// <summary>Writes the entity to a binary representation.</summary>
	/// <returns>The binary data, 3 bytes.</returns>
	public byte[] ToBytes()
	{
		byte[] o = new byte[3];
		ToBytes(o, 0);
		return o;
	}

	// Converts a byte value to a "dose ID character", used to unpack ICAO entities from bytes
	private static char ByteToCharacter(byte b)
	{
		// Codes 0 to 25 map to 'A' to 'Z' and 26 to 35 to '0' to '9'; 36 gives '$' and anything
		// higher gives '?'.
		if (b >= 0 && b <= 25) return (char) (b + 65);
		if (b >= 26 && b <= 36) return (char) (b + 22);
		return '?';
	}

	/// <summary>
	/// Inverse of ByteToCharacter: '0' (48) becomes 26 and 'A' (65) becomes 0. Any other character
	/// becomes 63, which reads back as '?' and is then rejected by GetIcaoEntity.
	/// </summary>
	private static byte CharacterToByte(char c) => (byte) ((c >= '0' && c <= '9') ? (c - 22) : ((c >= 'A' && c <= 'Z') ? (c - 65) : 63));

	/// <summary>Checks if an identifier is a valid ICAO entity identifier.</summary>
	/// <param name="identifier">Identifier to check.</param>
	/// <returns>True if valid, otherwise false.</returns>
	public static bool IsValidIdentifier(string identifier)
	{
		if (identifier == null) throw new ArgumentNullException("identifier");
		if (identifier.Length != 4) return false;
		for (int i = 0; i < identifier.Length; i++)
		{
			// char.IsLetter and char.IsNumber also accept non-ASCII letters and digits, which
			// CharacterToByte stores as 63 and cannot read back.
			if (!char.IsLetter(identifier, i) && !char.IsNumber(identifier, i)) return false;
		}
		return true;
	}

	/// <summary>Gets a ICAO entity for a specific identifier.</summary>
	/// <param name="identifier">Identifier. Must be a four-letter code, for instance, LIRF.</param>
	/// <returns>A ICAO entity.</returns>
	public static IcaoEntity GetIcaoEntity(string identifier)
	{
		// Upper-casing before the lookup makes "lirf" and "LIRF" share one cached instance, so
		// callers can compare entities by reference.
		identifier = identifier.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

		// The lock makes the check and the insert one step, so two threads never create different
		// instances for the same code.
		lock (icaoEntities)
		{
			if (icaoEntities.TryGetValue(identifier, out IcaoEntity o)) return o;
			o = new IcaoEntity(identifier);
			icaoEntities[o.Identifier] = o;
			return o;
		}
	}

	/// <summary>Gets the ICAO identifier.</summary>
	public string Identifier => identifier;

	/// <summary>String representation of ICAO entity. Returns identifier.</summary>
	/// <returns>An identifier.</returns>
	public override string ToString() => Identifier;
}
