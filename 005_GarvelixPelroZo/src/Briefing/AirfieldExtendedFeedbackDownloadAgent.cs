/*
 * Builds the binary request and parses the binary reply for extended airfield feedback within the
 * bulletin download framework. ProduceRequest keeps only the airfields the downloader says need
 * updating, and writes a position and a 3-byte version for each. HandleResponse reads one record
 * per position. It collects new or empty entries, marks unchanged ones current, hands the batch to
 * the manager, and saves the cache when anything changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldExtendedFeedbackDownloadAgent : BulletinDownloadAgent
	{
		private AirfieldExtendedFeedbackDownloader service;
		public AirfieldExtendedFeedbackDownloadAgent(AirfieldExtendedFeedbackDownloader service)
		{
			this.service = service;
		}

		public override void HandleResponse(byte[] response, object state)
		{
			List<AirfieldLiveExtendedData> entriesToUpdate = new List<AirfieldLiveExtendedData>();
            bool needToSerialize = false;

			using (MemoryStream stream = new MemoryStream(response))
			{
				BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
				
				// Each record holds an 8-byte position, a 1-byte row version and a 4-byte length.
				// Length 0 means an empty entry and 1 means unchanged; a larger length is followed
				// by that many bytes of zip-compressed XML.
				while (stream.Position < stream.Length)
				{
					EarthPosition pos = EarthPosition.ConvertFromLong(reader.ReadInt64());
					byte rowVersion = reader.ReadByte();
					int length = reader.ReadInt32();
					if (length == 0)
					{
                        // Empty entry
						entriesToUpdate.Add(AirfieldLiveExtendedData.CreateEmpty(pos, DateTime.UtcNow, rowVersion));
					}
					else if (length == 1)
					{
                        // Null entry - version unchanged
						service.Manager.SetEntryCurrent(pos, rowVersion);
						needToSerialize = true;
					}
                    else
                    {
                        using (MemoryStream stringStream = new MemoryStream(InternetConnectivity.UncompressDataZipFormat(reader.ReadBytes(length))))
                        {
                            XmlReader xmlReader = XmlReader.Create(stringStream, new XmlReaderSettings() { IgnoreWhitespace = true });
                            // Skipping here is safe for the stream because ReadBytes has already
                            // consumed the payload, so the next record still starts in the right
                            // place.
                            if (!xmlReader.ReadToFollowing("AirfieldData"))
                                continue;

                            AirfieldLiveExtendedData downloaded = AirfieldLiveExtendedDataManager.DeserializeEntryFromXml(xmlReader);
                            downloaded.SetEntryCurrent(rowVersion);
                            entriesToUpdate.Add(downloaded);
                        }
					}
				}
			}

            // Replace the model entries with the new ones.
			if (service.Manager.AddReplacementEntries(entriesToUpdate))
				needToSerialize = true;

            // If there was any change, then re-serialize the loaded package
            if (needToSerialize)
                service.Serialize();
		}
		public override BulletinRequest ProduceRequest(object state)
		{
            // State handed in as a List<Aerodrome> is filtered in place below. Otherwise the
            // interested list is copied first, so the removals do not touch the downloader's own
            // list.
            List<Aerodrome> interestedAirfields = state as List<Aerodrome>;
            if (null == interestedAirfields)
                interestedAirfields = new List<Aerodrome>(service.InterestedAirfields);

            // The loop runs backwards so RemoveAt does not shift the indices that are still to be
            // visited.
            for (int i = interestedAirfields.Count - 1; i >= 0; --i)
			{
				if (!service.AirfieldNeedsUpdating(interestedAirfields[i]))
				{
					interestedAirfields.RemoveAt(i);
				}
			}

			if (interestedAirfields.Count == 0)
			{
				return null;
			}

			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				foreach (Aerodrome airfield in interestedAirfields)
				{
					writer.Write(EarthPosition.ConvertToLong(airfield.Position));
					// The 3-byte version uses all zeros for no local data and 0,0,1 for confirmed
					// empty. Otherwise it holds the owner's last update time in minutes.
					byte[] v = new byte[3];
                    AirfieldLiveExtendedData entry = service.Manager.FindLiveData(airfield.Position);
                    if (null == entry)
                    {
                        // Client has no info. Send zeros.
                        v = new byte[] { 0, 0, 0 };
                    }
                    else if (entry.IsEmpty)
                    {
                        // Did we confirm that the feedback does not exist on the server?
                        v = new byte[] { 0, 0, 1 };
                    }
                    else
                    {
                        // Use the last updated time as the row version.
                        BulletinDownloadManager.CopyMinutesToBuffer(v, BulletinDownloadManager.ConvertDateTimeToMinutes(entry.LastUpdatedByOwner), 0);
                    }

					writer.Write(v);
				}
                writer.Flush();

                // Every remaining airfield writes 8 + 3 bytes, so the stream is non-empty once the
                // list has at least one entry.
                if (0 != stream.Length)
                {
                    BulletinRequest request = new BulletinRequest(stream.ToArray());
                    request.State = interestedAirfields;
                    return request;
                }
                else
                    return null;
			}
		}

		public override byte ResponsePackageType
		{
			get { return 9; }
		}
		public override byte RequestPackageType
		{
			get { return 10; }
		}
	}
}
