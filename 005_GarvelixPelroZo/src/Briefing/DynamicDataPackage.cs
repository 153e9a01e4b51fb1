/*
 * Parses a downloaded dynamic data package: a fixed leading Int32, then a sequence of sections,
 * each made of a one-byte id and an Int32 length. Only section 0 is read, as airspace. Its
 * entities are rebuilt as DynamicDataAirspace objects carrying plate or TFR timing data parsed
 * from their PhoneContact field. The SHA-256 of the whole byte array becomes the package's
 * identity, which the download agent sends back with its next request.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	class DynamicDataPackage
	{
		/// <summary>
		/// SHA-256 of the complete input, leading value included, so identical downloads give
		/// identical hashes.
		/// </summary>
		private byte[] hashBytes;

		/// <summary>
		/// Stays null when the package has no section with id 0.
		/// </summary>
		public EntityPackage<AirspaceEntity> Airspace;

		private DynamicDataPackage(byte[] hashBytes)
		{
			this.hashBytes = hashBytes;
		}

		/// <summary>
		/// Returns null instead of throwing, both on a wrong leading value and on any exception
		/// while reading or deserializing.
		/// </summary>
		public static DynamicDataPackage FromBytes(byte[] data)
		{
			try
			{
				using (MemoryStream ms = new MemoryStream(data))
				{
					var reader = new BinaryReader(ms, Encoding.UTF8);

					int magicValue = reader.ReadInt32();

					if (magicValue != 0x165978F8)
					{
						// Not a valid package.
						return null;
					}

					byte[] hashBytes;

					using (var hasher = SHA256.Create())
					{
						hashBytes = hasher.ComputeHash(data);
					}

					var package = new DynamicDataPackage(hashBytes);

					while (reader.BaseStream.Position < reader.BaseStream.Length)
					{
						byte id = reader.ReadByte();
						int length = reader.ReadInt32();

						switch (id)
						{
							case 0: // Airspace
								package.Airspace = DeserializeAirspace(reader.ReadBytes(length));
								break;

							default:
								// Unknown section ids are skipped by their length, so a package
								// with extra section types still loads its airspace.
								reader.BaseStream.Seek(length, SeekOrigin.Current);
								break;
						}
					}

					return package;
				}
			}
			catch
			{
				// Not a valid package.
				return null;
			}
		}

		private static EntityPackage<AirspaceEntity> DeserializeAirspace(byte[] binaryAirspace)
		{
			EntityPackage<AirspaceEntity> airspaceRaw;

			using (MemoryStream ms = new MemoryStream(binaryAirspace))
			{
				airspaceRaw = AirspaceLoader.LoadBinaryData(ms);
			}

			AirspaceEntity[] airspaces = new AirspaceEntity[airspaceRaw.Entities.Count];

			for (int i = 0; i < airspaces.Length; i++)
			{
				AirspaceEntity raw = airspaceRaw.Entities[i];

				// Extract dynamic data.

				DynamicDataBase data;

				// PhoneContact holds pipe-separated fields: an integer, start and end times as
				// Windows file times, then optionally a kind and its value. For example "12|s|e"
				// gives a plate with id 12, and "0|s|e|TFR|X" gives TFR data with NOTAM id X.
				string[] phoneContact = raw.PhoneContact.Split('|');
				DateTime startTime = DateTime.FromFileTimeUtc(Int64.Parse(phoneContact[1], CultureInfo.InvariantCulture));
				DateTime endTime = DateTime.FromFileTimeUtc(Int64.Parse(phoneContact[2], CultureInfo.InvariantCulture));

				// Three fields means there is no kind, so field 0 is taken as the plate id; when a
				// kind is present, field 0 is not used.
				if (phoneContact.Length == 3)
				{
					// Default to plate.
					data = new PlateDynamicData(Int32.Parse(phoneContact[0], CultureInfo.InvariantCulture), startTime, endTime);
				}
				else
				{
					switch (phoneContact[3])
					{
						case "PLATE":
							data = new PlateDynamicData(Int32.Parse(phoneContact[4], CultureInfo.InvariantCulture), startTime, endTime);
							break;

						case "TFR":
							data = new TfrDynamicData(phoneContact[4], startTime, endTime);
							break;

						default:
							// Unknown, so default to plate.
							data = new PlateDynamicData(0, startTime, endTime);
							break;
					}
				}

				// Copy the rest of the values exactly.

				airspaces[i] = new DynamicDataAirspace(data, raw.Type, raw.Classification, raw.Active, raw.Applicability, raw.Name, raw.Identifier, raw.SubType, raw.RadioContact, string.Empty, raw.Notes, raw.Geometry, raw.VerticalGeometry);
			}

			return new EntityPackage<AirspaceEntity>(airspaces);
		}

		public byte[] HashBytes => hashBytes;
	}
}
