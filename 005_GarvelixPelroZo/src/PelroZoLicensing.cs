/*
 * Reads and writes licence files in the same record layout as DeviceLogin: a header integer, then
 * records that are each a length-prefixed data block and its length-prefixed SHA-1 hash. Records
 * that fail the hash are dropped. PelroZoLicenseContainer loads such a stream or file without
 * throwing, indexes licences by product code and exposes the planning licence. PelroZoLicense is
 * one parsed record, with the type taken from the owner prefix. The product GUID constants shared
 * with DeviceLogin are defined here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Garvelix.PelroZo
{
	internal static class PelroZoLicensing
	{
		public const string PLANFILENAME = "license.skdl";
		/// <summary>
		/// The first 16 bytes hold the licence code, then the product code and the owner with a
		/// type prefix. Personal licences are written with no prefix, so they read back as
		/// Personal. The header value must match the one ReadLicensesCore checks.
		/// </summary>
		public static void WriteLicensesCore(IEnumerable<PelroZoLicense> licenses, Stream stream)
		{
			BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
			binaryWriter.Write(64236213);
			foreach (PelroZoLicense license in licenses)
			{
				using (MemoryStream tempStream = new MemoryStream())
				{
					byte[] effectiveContent;
					using (BinaryWriter tempWriter = new BinaryWriter(tempStream, Encoding.UTF8))
					{
						tempWriter.Write(license.LicenseCode.ToByteArray());
						tempWriter.Write(license.ProductCode.ToByteArray());
						if (license.Type == SkyDemonLicenseType.Device)
						{
							tempWriter.Write("FC|" + license.Owner);
						}
						else if (license.Type == SkyDemonLicenseType.Corporate)
						{
							tempWriter.Write("CP|" + license.Owner);
						}
						else if (license.Type == SkyDemonLicenseType.Evaluation)
						{
							tempWriter.Write("EVAL|" + license.Owner);
						}
						else
						{
							tempWriter.Write(license.Owner);
						}
						// Written as a UTC file time, the same as DeviceLogin.ValidTo, so either
						// reader can parse it.
						tempWriter.Write(license.DataEligibilityExpiration.ToFileTimeUtc());
					}
					effectiveContent = tempStream.ToArray();

					byte[] hashedTempBytes;
					{
						SHA1 sha1 = SHA1.Create();
						hashedTempBytes = sha1.ComputeHash(effectiveContent);
					}

					binaryWriter.Write(effectiveContent.Length);
					binaryWriter.Write(effectiveContent);
					binaryWriter.Write(hashedTempBytes.Length);
					binaryWriter.Write(hashedTempBytes);
				}
			}
		}

		/// <summary>
		/// Returns null on a wrong header and otherwise a list of every record whose hash matched.
		/// Disposing the BinaryReader also closes the stream that was passed in. A truncated record
		/// throws EndOfStreamException.
		/// </summary>
		public static List<PelroZoLicense> ReadLicensesCore(Stream stream)
		{
			using (BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8))
			{
				if (binaryReader.ReadInt32() != 64236213)
				{
					return null;
				}

				List<PelroZoLicense> licenses = new List<PelroZoLicense>();
				while (stream.Position < stream.Length)
				{
					int length = binaryReader.ReadInt32();
					byte[] content = binaryReader.ReadBytes(length);
					int lengthHash = binaryReader.ReadInt32();
					byte[] hash = binaryReader.ReadBytes(lengthHash);
					PelroZoLicense license = GetLicenseFromData(content, hash);
					if (license != null)
					{
						licenses.Add(license);
					}
				}
				return licenses;
			}
		}

		/// <summary>
		/// Returns null when the first 20 bytes of the stored hash differ from the SHA-1 of the
		/// data. Otherwise it parses the fields, taking the type from the text before the first '|'
		/// in the owner, as DeviceLogin does. For example, "FC|Example Club" gives Device and
		/// "Example Club".
		/// </summary>
		private static PelroZoLicense GetLicenseFromData(byte[] data, byte[] hash)
		{
			{
				SHA1 sha1 = SHA1.Create();
				byte[] hashedTempBytes = sha1.ComputeHash(data);

				for (int i = 0; i < hashedTempBytes.Length; ++i)
				{
					if (hashedTempBytes[i] != hash[i])
						return null;
				}
			}

			using (MemoryStream stream = new MemoryStream(data))
			{
				using (BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8))
				{
					byte[] licenseCodeBytes = binaryReader.ReadBytes(16);
					Guid licenseCode = new Guid(licenseCodeBytes);
					byte[] productCodeBytes = binaryReader.ReadBytes(16);
					Guid productCode = new Guid(productCodeBytes);
					string rawOwner = binaryReader.ReadString();
					DateTime expiry = DateTime.FromFileTimeUtc(binaryReader.ReadInt64());

					SkyDemonLicenseType licenseType = SkyDemonLicenseType.Personal;
					string owner = rawOwner;

					int prefixIndex = rawOwner.IndexOf('|');
					if (prefixIndex != -1)
					{
						string prefix = rawOwner.Substring(0, prefixIndex);
						owner = rawOwner.Substring(prefixIndex + 1);
						switch (prefix)
						{
							case "CP":
								licenseType = SkyDemonLicenseType.Corporate;
								break;
							case "FC":
								licenseType = SkyDemonLicenseType.Device;
								break;
							case "EVAL":
								licenseType = SkyDemonLicenseType.Evaluation;
								break;

							default:
								licenseType = SkyDemonLicenseType.Personal;
								break;
						}
					}

					PelroZoLicense license = new PelroZoLicense(licenseCode, productCode, licenseType, owner, expiry);
					return license;
				}
			}
		}

		/// <summary>
		/// Product codes; records keyed by LicensesUpdatedGuid carry a timestamp, not a real
		/// licence.
		/// </summary>
		public static readonly Guid LicensesUpdatedGuid = new Guid("540cdbd6-ce3d-41d9-89df-4db8e5b7d48e");
		public static readonly Guid PlateProductGuid = new Guid("D0EFBE3F-D347-4313-A983-865A0986E6F8");
		public static readonly Guid PlanningProductGuid = new Guid("c1b63f41-0451-47fd-875f-359d19522e20");
		public static readonly Guid NavigationProductGuid = new Guid("3b46a321-720a-48ac-a257-150dc71ca557");
		public static readonly Guid MobileSDProductGuid = new Guid("{E98A3B64-0013-4170-9134-7FD6F4669F79}");
		public static readonly Guid MobileMDProductGuid = new Guid("{a5c9a820-2017-4ad7-bf99-c6247df03fab}");
		public static readonly Guid UnregisteredProductLicenseGuid = new Guid("{B342C900-8189-4ca9-AD0D-7D8B98B1BB7A}");
	}

	/// <summary>
	/// Keeps the parsed list and a lookup by product code. When two records share a product code,
	/// the later one wins in the lookup, and enumeration goes over the lookup, so it yields one
	/// licence per product code.
	/// </summary>
	internal class PelroZoLicenseContainer : IEnumerable<PelroZoLicense>
	{
		internal List<PelroZoLicense> licensesRaw;
		private Dictionary<Guid, PelroZoLicense> licensesLookup;

		public PelroZoLicenseContainer()
		{
			licensesRaw = new List<PelroZoLicense>();
			licensesLookup = new Dictionary<Guid, PelroZoLicense>();
		}

		/// <summary>
		/// Exceptions are swallowed and the container is returned as far as it got; planningLicense
		/// is set only if every record was read and indexed.
		/// </summary>
		public static PelroZoLicenseContainer FromStream(Stream stream)
		{
			PelroZoLicenseContainer retVal = new PelroZoLicenseContainer();
			try
			{
				retVal.licensesRaw = PelroZoLicensing.ReadLicensesCore(stream);
				foreach (PelroZoLicense license in retVal.licensesRaw)
				{
					retVal.licensesLookup[license.ProductCode] = license;
				}
				retVal.FindStandardProductLicenses();
			}
			catch
			{
			}
			return retVal;
		}

		/// <summary>
		/// Null when no planning record was loaded.
		/// </summary>
		public PelroZoLicense PlanningLicense => this.planningLicense;

		/// <summary>
		/// Worded as DeviceLogin.FriendlyLicenseState; only for a container with a planning licence.
		/// </summary>
		public string FriendlyLicenseState
		{
			get
			{
				switch (this.planningLicense.Type)
				{
					case SkyDemonLicenseType.Personal:
						return "Licensed for use only by " + this.planningLicense.Owner;

					case SkyDemonLicenseType.Evaluation:
						return "Trial version for " + this.planningLicense.Owner;

					default:
						return "Licensed to " + this.planningLicense.Owner;
				}
			}
		}

		/// <summary>
		/// Caches the planning licence whether or not it has expired.
		/// </summary>
		private void FindStandardProductLicenses()
		{
			this.planningLicense = this.FindLicense(PelroZoLicensing.PlanningProductGuid);
		}

		/// <summary>
		/// A missing or unreadable file gives an empty container instead of an exception.
		/// </summary>
		public static PelroZoLicenseContainer FromFile(string licenseFile)
		{
			try
			{
				if (File.Exists(licenseFile))
				{
					using (FileStream inputStream = File.OpenRead(licenseFile))
					{
						return FromStream(inputStream);
					}
				}
			}
			catch
			{
			}
			return new PelroZoLicenseContainer();
		}

		/// <summary>
		/// Order follows the dictionary, not the order of the file.
		/// </summary>
		public IEnumerator<PelroZoLicense> GetEnumerator()
		{
			return licensesLookup.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return licensesLookup.Values.GetEnumerator();
		}

		/// <summary>
		/// Returns null both when the product has no record and when its record has expired.
		/// </summary>
		public PelroZoLicense FindValidLicense(Guid productCode)
		{
			if (licensesLookup.TryGetValue(productCode, out PelroZoLicense license))
			{
				if (license.DataEligibilityExpiration > DateTime.UtcNow)
				{
					return license;
				}
			}
			return null;
		}

		/// <summary>
		/// Ignores expiry, unlike FindValidLicense.
		/// </summary>
		public PelroZoLicense FindLicense(Guid productCode)
		{
			if (licensesLookup.TryGetValue(productCode, out PelroZoLicense license))
			{
				return license;
			}
			return null;
		}

		private PelroZoLicense planningLicense;
	}

	/// <summary>
	/// One licence record read from a licence stream.
	/// </summary>
	internal class PelroZoLicense
	{
		public PelroZoLicense(Guid licenseCode, Guid productCode, SkyDemonLicenseType type,
			string owner, DateTime dataEligibilityExpiration)
		{
			this.licenseCode = licenseCode;
			this.productCode = productCode;
			this.type = type;
			this.owner = owner;
			// SpecifyKind relabels the value as UTC without converting it, so comparisons with
			// DateTime.UtcNow treat the stored time as UTC; the setter keeps whatever kind it is
			// given.
			this.dataEligibilityExpiration = DateTime.SpecifyKind(dataEligibilityExpiration, DateTimeKind.Utc);
		}

		public Guid LicenseCode => this.licenseCode;

		public Guid ProductCode => this.productCode;

		public string Owner => this.owner;

		public SkyDemonLicenseType Type => this.type;

		public DateTime DataEligibilityExpiration
		{
			get
			{
				return this.dataEligibilityExpiration;
			}
			set
			{
				this.dataEligibilityExpiration = value;
			}
		}

		private Guid licenseCode;
		private Guid productCode;
		private SkyDemonLicenseType type;
		private string owner;
		private DateTime dataEligibilityExpiration;
	}
}
