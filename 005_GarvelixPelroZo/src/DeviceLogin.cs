/*
 * Holds the device's sign-in token, licensee and product licences, and reads and writes them in a
 * binary format. The stream is a fixed header integer followed by records, each made of a
 * length-prefixed data block and a length-prefixed SHA-1 hash of that block. A data block is 16
 * bytes of token or marker, a 16-byte product GUID, a length-prefixed string and an expiry stored
 * as a UTC file time. The planning record carries the sign-in token and a "PREFIX|licensee" name.
 * The plate GUID in the first 16 bytes marks plate licences, and a pseudo record keyed by
 * LicensesUpdatedGuid carries LicensesLastUpdated. Serialize writes what Deserialize reads back.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;

namespace Garvelix.PelroZo
{
	class DeviceLogin
	{
		/// <summary>
		/// Single throws unless the licences contain exactly one record with the planning product
		/// GUID, so every DeviceLogin has a SubscriptionLicense.
		/// </summary>
		public DeviceLogin(
			Guid authenticationToken, string licensedTo, SkyDemonLicenseType licenseType,
			IEnumerable<ProductLicense> licenses, DateTime licensesLastUpdated
		)
		{
			this.AuthenticationToken = authenticationToken;
			this.LicensedTo = licensedTo;
			this.LicenseType = licenseType;
			this.Licenses = licenses;
			this.LicensesLastUpdated = licensesLastUpdated;
			this.SubscriptionLicense = this.Licenses.Where(
				l => l.ProductGuid == PelroZoLicensing.PlanningProductGuid).Single();
		}

		/// <summary>
		/// Device and Corporate licences both use the default wording.
		/// </summary>
		public string FriendlyLicenseState
		{
			get
			{
				switch (this.LicenseType)
				{
					case SkyDemonLicenseType.Personal:
						return "Licensed for use only by " + this.LicensedTo;

					case SkyDemonLicenseType.Evaluation:
						return "Trial version for " + this.LicensedTo;

					default:
						return "Licensed to " + this.LicensedTo;
				}
			}
		}

		/// <summary>
		/// The license that confers all the non-plate functionality the user has bought.
		/// </summary>
		public ProductLicense SubscriptionLicense { get; private set; }

		/// <summary>
		/// The collection of plate packages for which non-expired licenses are available
		/// on this device.
		/// </summary>
		public IEnumerable<ProductLicense> CurrentPlateProducts
		{
			// The query is lazy, so expiry is checked against the clock each time the result is
			// enumerated, not when the property is read.
			get
			{
				return this.Licenses.Where(
					l => l.ProductType == ProductType.Plates && l.ValidTo > DateTime.UtcNow);
			}
		}

		public Guid AuthenticationToken { get; private set; }
		public string LicensedTo { get; private set; }
		public SkyDemonLicenseType LicenseType { get; private set; }
		public IEnumerable<ProductLicense> Licenses { get; private set; }
		public DateTime LicensesLastUpdated { get; private set; }

		/// <summary>
		/// A wrong header throws FormatException. Records whose hash does not match are skipped
		/// without error. If no valid planning record is found, FormatException is thrown. If
		/// several planning records are valid, the last one supplies the token and licensee, and
		/// the constructor's Single then throws.
		/// </summary>
		public static DeviceLogin Deserialize(Stream stream)
		{
			BinaryReader streamReader = new BinaryReader(stream, Encoding.UTF8);

			if (streamReader.ReadInt32() != 64236213)
			{
				throw new FormatException();
			}

			Guid authenticationToken = Guid.Empty;

			SkyDemonLicenseType licenseType = SkyDemonLicenseType.Personal;
			string licensedTo = String.Empty;
			DateTime lastUpdated = DateTime.MinValue;

			List<ProductLicense> licenses = new List<ProductLicense>();

			// The loop relies on Position and Length, so the stream must be seekable. A record cut
			// off before its length field ends with an EndOfStreamException from ReadInt32.
			while (stream.Position < stream.Length)
			{
				int length1 = streamReader.ReadInt32();
				byte[] payload1 = streamReader.ReadBytes(length1);
				int length2 = streamReader.ReadInt32();
				byte[] payload2 = streamReader.ReadBytes(length2);

				Guid authToken;
				ProductLicense license = DeserializeLicense(payload1, payload2, out authToken);
				if (license != null)
				{
					if (license.ProductGuid == PelroZoLicensing.LicensesUpdatedGuid)
					{
						// The ValidTo value of this pseudo license is the time licenses were last updated
						lastUpdated = license.ValidTo;
						// The pseudo record is kept out of Licenses; Serialize adds it back from
						// LicensesLastUpdated.
						continue;
					}

					licenses.Add(license);

					if (license.ProductGuid == PelroZoLicensing.PlanningProductGuid)
					{
						authenticationToken = authToken;
						ParseLicenseTypeAndTo(license.ProductName, out licenseType, out licensedTo);
					}
				}
			}

			if (authenticationToken == Guid.Empty ||
				licensedTo.Length == 0)
			{
				// Can't have a subscription license without a login
				throw new FormatException();
			}

			return new DeviceLogin(authenticationToken, licensedTo, licenseType, licenses, lastUpdated);
		}

		/// <summary>
		/// Splits at the first '|' only, so the licensee part may itself contain '|'. For example,
		/// "EVAL|Example Club" gives Evaluation and "Example Club". A name with no '|' is used
		/// whole as Personal. An unknown prefix, including the empty one in "|Example Club", still
		/// gives Personal, with the prefix removed.
		/// </summary>
		private static void ParseLicenseTypeAndTo(
			string productName, out SkyDemonLicenseType licenseType, out string licensedTo)
		{
			licenseType = SkyDemonLicenseType.Personal;
			licensedTo = productName;

			int index = productName.IndexOf('|');

			if (index != -1)
			{
				string prefix = productName.Substring(0, index);

				licensedTo = productName.Substring(index + 1);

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
		}

		/// <summary>
		/// Only as many bytes as SHA-1 produces (20) are compared, and any mismatch returns null
		/// without reading the block. The first 16 bytes come back through the out parameter
		/// whether they hold a sign-in token, the plate marker or zeros.
		/// </summary>
		private static ProductLicense DeserializeLicense(byte[] data, byte[] hash, out Guid authenticationToken)
		{
			authenticationToken = Guid.Empty;
			{
				// Verify hash

				SHA1 sha1 = SHA1.Create();

				byte[] hashed = sha1.ComputeHash(data);

				for (int i = 0; i < hashed.Length; ++i)
				{
					if (hashed[i] != hash[i])
						return null;
				}
			}

			using (MemoryStream licenseStream = new MemoryStream(data))
			{
				using (BinaryReader licenseReader = new BinaryReader(licenseStream, Encoding.UTF8))
				{
					// Deserialize auth token
					authenticationToken = new Guid(licenseReader.ReadBytes(16));
					Guid productCode = new Guid(licenseReader.ReadBytes(16));

					string productName = licenseReader.ReadString();
					DateTime validTo = DateTime.FromFileTimeUtc(licenseReader.ReadInt64());

					// Plates are recognised only by the plate GUID in the token slot, which is
					// what Serialize writes there for plate licences.
					var productType = authenticationToken ==
						PelroZoLicensing.PlateProductGuid ? ProductType.Plates : ProductType.Unspecified;

					return new ProductLicense(productName, productCode, productType, validTo);
				}
			}
		}

		/// <summary>
		/// Records are written in Licenses order, followed by the LicensesLastUpdated pseudo
		/// record, each with its own SHA-1 hash. The header value must match the one Deserialize
		/// checks.
		/// </summary>
		public void Serialize(Stream stream)
		{
			BinaryWriter streamWriter = new BinaryWriter(stream, Encoding.UTF8);

			streamWriter.Write(64236213);

			var items = new List<ProductLicense>(this.Licenses);

			// DateTime.MinValue is what Deserialize uses when no pseudo record exists, so skipping
			// the record here keeps a round trip unchanged.
			if (this.LicensesLastUpdated != DateTime.MinValue)
			{
				// Append a ProductLicense to preserve the LicensesLastUpdated value
				items.Add(new ProductLicense(
					String.Empty, PelroZoLicensing.LicensesUpdatedGuid,
					ProductType.Unspecified, this.LicensesLastUpdated));
			}

			foreach (ProductLicense license in items)
			{
				using (MemoryStream licenseData = new MemoryStream())
				{
					byte[] data;

					using (BinaryWriter licenseWriter = new BinaryWriter(licenseData, Encoding.UTF8))
					{
						// The token slot holds the sign-in token for the planning licence, the
						// plate GUID for plate licences and sixteen zero bytes for anything else;
						// DeserializeLicense derives the product type from this slot.
						if (license.ProductGuid == PelroZoLicensing.PlanningProductGuid)
						{
							licenseWriter.Write(this.AuthenticationToken.ToByteArray());
						}
						else if (license.ProductType == ProductType.Plates)
						{
							licenseWriter.Write(PelroZoLicensing.PlateProductGuid.ToByteArray());
						}
						else
						{
							licenseWriter.Write(new byte[16]);
						}

						licenseWriter.Write(license.ProductGuid.ToByteArray());

						if (license.ProductGuid == PelroZoLicensing.PlanningProductGuid)
						{
							// The planning name is rebuilt from LicenseType and LicensedTo, not
							// from ProductName, so a Personal login writes "|licensee", which
							// ParseLicenseTypeAndTo reads back as Personal.
							licenseWriter.Write(this.GetPrefixFromLicenseType(this.LicenseType) + "|" + this.LicensedTo);
						}
						else
						{
							licenseWriter.Write(license.ProductName);
						}

						licenseWriter.Write(license.ValidTo.ToFileTimeUtc());
					}

					data = licenseData.ToArray();

					// Hash data to ensure it has not been tampered with - not intended to be
					// resilient against particular attacks, lightweight protection against
					// accidental data change or ad-hoc tampering.

					byte[] hash;

					{
						SHA1 sha1 = SHA1.Create();

						hash = sha1.ComputeHash(data);
					}

					streamWriter.Write(data.Length);
					streamWriter.Write(data);
					streamWriter.Write(hash.Length);
					streamWriter.Write(hash);
				}
			}
		}

		/// <summary>
		/// Personal and any other type map to an empty prefix.
		/// </summary>
		private string GetPrefixFromLicenseType(SkyDemonLicenseType licenseType)
		{
			switch (licenseType)
			{
				case SkyDemonLicenseType.Device:
					return "FC";
				case SkyDemonLicenseType.Corporate:
					return "CP";
				case SkyDemonLicenseType.Evaluation:
					return "EVAL";

				default:
					break;
			}

			return String.Empty;
		}

		/// <summary>
		/// Returns the first licence for the product code that has not yet expired, or null if
		/// there is none.
		/// </summary>
		public ProductLicense FindValidLicense(Guid productCode)
		{
		    return this.Licenses
		        .Where(l => l.ProductGuid == productCode && l.ValidTo > DateTime.UtcNow)
		        .FirstOrDefault();
        }
	}

	/// <summary>
	/// An immutable licence entry: display name, product GUID, type and UTC expiry.
	/// </summary>
	internal class ProductLicense
	{
		public ProductLicense(
			string productName, Guid productGuid, ProductType productType, DateTime validTo)
		{
			this.ProductName = productName;
			this.ProductGuid = productGuid;
			this.ProductType = productType;
			this.ValidTo = validTo;
		}

		public string ProductName { get; private set; }
		public Guid ProductGuid { get; private set; }
		public ProductType ProductType { get; private set; }

		public DateTime ValidTo { get; private set; }
	}
}
