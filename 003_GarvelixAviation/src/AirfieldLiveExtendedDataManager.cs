using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>Maintains data of additional live data concerning airfields.</summary>
	public class AirfieldLiveExtendedDataManager
	{
		/// <summary>Number of hours before an extended data entry becomes too old and is removed.</summary>
		public const int HOURSTOCACHE = 48;

		/// <summary>Collection of all data entries that are in the manager.</summary>
		private List<AirfieldLiveExtendedData> entries;

		/// <summary>Create an empty AirfieldLiveExtendedDataManager.</summary>
		public AirfieldLiveExtendedDataManager()
		{
			entries = new List<AirfieldLiveExtendedData>();
		}

		/// <summary>Raised when the data content of the manager changes.</summary>
		public event EventHandler DataChanged;

		/// <summary>Raise the DataChanged event.</summary>
		protected virtual void OnDataChanged(EventArgs e)
		{
			if(DataChanged != null) DataChanged(this, e);
		}

		/// <summary>Remove all entries that are outside of the cache range (i.e., older than HOURSTOCACHE hours).</summary>
		public bool TrimOldEntries()
		{
			var changed = false;

			// Iterate backwards so RemoveAt does not shift entries that are still to be checked.
			for(var i=entries.Count-1; i>=0; i--)
			{
				// An entry whose LastDownloaded is DateTime.MinValue is always older than the
				// limit and is removed here.
				if((DateTime.UtcNow-entries[i].LastDownloaded).TotalHours > HOURSTOCACHE)
				{
					entries.RemoveAt(i);
					changed = true;
				}
			}

			// DataChanged is raised once per trim, and only when something was actually removed.
			if(changed) OnDataChanged(EventArgs.Empty);
			return changed;
		}

		/// <summary>Remove all references to cached airfield lookups.</summary>
		public void ClearAerodromeCaches()
		{
			foreach(var data in entries)
				data.ClearAerodromeCache();
		}

		/// <summary>Add a collection of entries to the manager, overwriting elements of the same airfield if they are present.</summary>
		public bool AddReplacementEntries(IEnumerable<AirfieldLiveExtendedData> replacementEntries)
		{
			var modified = false;

			foreach(var data in replacementEntries)
			{
				// Airfields are matched by proximity, not by identity, so a replacement at a
				// slightly different position still overwrites the old entry.
				var existing = FindLiveData(data.AirfieldPosition);
				if(existing != null)
					entries.Remove(existing);

				// Modified becomes true for any non-empty input, even when the new entry equals
				// the old one.
				entries.Add(data);
				modified = true;
			}

			if(modified) OnDataChanged(EventArgs.Empty);
			return modified;
		}

		/// <summary>Find the live data structure corresponding to an airport at the given position.</summary>
		public AirfieldLiveExtendedData FindLiveData(EarthPosition position)
		{
			foreach(var e in entries)
			{
				// The cheap 0.1 degree box test rejects most entries before the great-circle
				// distance is computed.
				if(Math.Abs(e.AirfieldPosition.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
					Math.Abs(e.AirfieldPosition.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
					GreatCircle.CalculateDistance(e.AirfieldPosition, position) <= 0.5)
				{
					return e;
				}
			}

			return null;
		}

		/// <summary>All data contained in the manager.</summary>
		public IEnumerable<AirfieldLiveExtendedData> Data
		{
			// This returns the live list, so callers see later changes and must not enumerate it
			// while the manager is being modified.
			get{return entries;}
		}

		/// <summary>Serialize all data contained in the manager to an XML stream.</summary>
		public void Serialize(Stream stream)
		{
			var writer = XmlWriter.Create(stream);
			writer.WriteStartElement("AirfieldDataList");

			foreach(var data in entries)
				data.SerializeToXml(writer);

			writer.WriteEndElement();
			// The writer is flushed but never closed, so the caller keeps ownership of the stream.
			writer.Flush();
		}

		/// <summary>Deserialize all data in the given XML stream.</summary>
		public static IEnumerable<AirfieldLiveExtendedData> DeserializeFromXml(Stream xml)
		{
			var list = new List<AirfieldLiveExtendedData>();

			var reader = XmlReader.Create(xml, new XmlReaderSettings{IgnoreWhitespace=true});
			// A stream with no AirfieldDataList element yields an empty list rather than an error.
			if(!reader.ReadToFollowing("AirfieldDataList"))
				return list;

			while(reader.Read())
			{
				if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldDataList")
				{
					break;
				}
				else if(reader.NodeType == XmlNodeType.Element && reader.Name == "AirfieldData")
				{
					// Entries older than 48 hours are dropped on load, the same age limit that
					// TrimOldEntries applies.
					var data = (AirfieldLiveExtendedData)DeserializeEntryFromXml(reader);

					//remove entries that have been cached for a long time
					if((DateTime.UtcNow-data.LastDownloaded).TotalHours > 48)
						data = null;

					if(data != null) list.Add(data);
				}
			}

			return list;
		}

		/// <summary>Deserialize a single entry from its XML format.</summary>
		public static AirfieldLiveExtendedData DeserializeEntryFromXml(XmlReader reader)
		{
			var airfieldPosition = EarthPosition.Parse(reader.GetAttribute("AirfieldPosition"));

			var lastUpdatedByOwnerLong = long.Parse(reader.GetAttribute("LastUpdatedByOwner"), System.Globalization.CultureInfo.InvariantCulture);
			// A stored zero means "never" and maps back to DateTime.MinValue, matching how
			// SerializeToXml writes MinValue.
			var lastUpdatedByOwner = lastUpdatedByOwnerLong == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(lastUpdatedByOwnerLong);

			var lastDownloadedLong = long.Parse(reader.GetAttribute("LastDownloaded"), System.Globalization.CultureInfo.InvariantCulture);
			var lastDownloaded = lastDownloadedLong == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(lastDownloadedLong);

			var warning = reader.GetAttribute("Warning");
			// The UnreadNotes attribute is optional and defaults to zero when absent.
			var unreadNotes = reader.GetAttribute("UnreadNotes") != null ? byte.Parse(reader.GetAttribute("UnreadNotes"), System.Globalization.CultureInfo.InvariantCulture) : (byte)0;

			var data = new AirfieldLiveExtendedData(airfieldPosition, lastUpdatedByOwner, lastDownloaded, warning, unreadNotes);

			// An empty element has no end tag, so reading on past it would consume following
			// siblings.
			if(!reader.IsEmptyElement)
			{
				while(reader.Read())
				{
					if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldData")
					{
						break;
					}
					else if(reader.NodeType == XmlNodeType.Element && reader.Name == "Event")
					{
						var ev = DeserializeEvent(reader);
						// The cast relies on Events being backed by a List, which its getter
						// creates on first access.
						if(ev != null) ((List<AirfieldEvent>)data.Events).Add(ev);
					}
				}
			}

			return data;
		}

		/// <summary>Deserialize an event entry from its XML format.</summary>
		private static AirfieldEvent DeserializeEvent(XmlReader reader)
		{
			var name = reader.GetAttribute("Name");
			// Event dates have no zero sentinel, so every event must carry real file times.
			var dateFrom = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("DateFrom"), System.Globalization.CultureInfo.InvariantCulture));
			var dateTo = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("DateTo"), System.Globalization.CultureInfo.InvariantCulture));
			var url = reader.GetAttribute("Url");

			return new AirfieldEvent(name, dateFrom, dateTo, url);
		}

		/// <summary>Update an entry as stale.</summary>
		public bool SetEntryStale(EarthPosition airfieldPosition)
		{
			var data = FindLiveData(airfieldPosition);
			if(data != null)
			{
				data.SetEntryStale();
				return true;
			}

			return false;
		}

		/// <summary>Update an entry as current.</summary>
		public bool SetEntryCurrent(EarthPosition airfieldPosition, byte unreadNotes)
		{
			var data = FindLiveData(airfieldPosition);
			if(data != null)
				return data.SetEntryCurrent(unreadNotes);

			return false;
		}

		/// <summary>Notify the data manager that the client has read the extended data for the given airfield.</summary>
		public bool NotifyClientSideNotesRead(Aerodrome airfield)
		{
			var result = FindLiveData(airfield.Position);
			if(result != null && result.UnreadNotes != 0)
			{
				result.NotifyClientSideNotesRead();
				OnDataChanged(EventArgs.Empty);
				return true;
			}

			return false;
		}
	}
}
