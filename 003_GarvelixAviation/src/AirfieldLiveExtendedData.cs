using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>Meta-data for a single airfield event.</summary>
	public class AirfieldEvent
	{
		private string name;
		private DateTime dateFrom, dateTo;
		private string url;

		public AirfieldEvent(string name, DateTime dateFrom, DateTime dateTo, string url)
		{
			this.name = name;
			this.dateFrom = dateFrom;
			this.dateTo = dateTo;
			this.url = url;
		}

		public string Name{get{return name;}}
		public DateTime DateFrom{get{return dateFrom;}}
		public DateTime DateTo{get{return dateTo;}}
		public string Url{get{return url;}}
	}

	public class AirfieldLiveExtendedData
	{
		/// <summary>Position of the airfield that owns this data.</summary>
		private EarthPosition airfieldPosition;

		/// <summary>Cached aerodrome link for AirfieldPosition.</summary>
		private Aerodrome aerodrome;

		/// <summary>True if the aerodrome has been cached.</summary>
		private bool cachedAerodrome = false;

		/// <summary>Time at which the organization that owns the data last updated the server's copy of this data.</summary>
		private DateTime lastUpdatedByOwner;

		/// <summary>Time at which this data was downloaded.</summary>
		private DateTime lastDownloaded;

		/// <summary>The warning message shown to users.</summary>
		private string warning;

		/// <summary>Unread notes.</summary>
		private byte unreadNotes;

		/// <summary>List of events where this airfield will be active that should be notified to the user.</summary>
		private List<AirfieldEvent> events;

		public AirfieldLiveExtendedData(EarthPosition airfieldPosition, DateTime lastUpdatedByOwner, DateTime lastDownloaded, string warning, byte unreadNotes)
		{
			this.airfieldPosition = airfieldPosition;
			this.lastUpdatedByOwner = lastUpdatedByOwner;
			this.lastDownloaded = lastDownloaded;
			this.warning = warning;
			this.unreadNotes = unreadNotes;
		}

		/// <summary>Basic constructor for serialization.</summary>
		private AirfieldLiveExtendedData()
		{
		}

		/// <summary>Creates an empty live data structure with no content.</summary>
		public static AirfieldLiveExtendedData CreateEmpty(EarthPosition airfieldPosition, DateTime lastDownloaded, byte unreadNotes)
		{
			// lastUpdatedByOwner stays at MinValue here, so IsEmpty is true for entries created
			// this way.
			var result = new AirfieldLiveExtendedData{airfieldPosition = airfieldPosition, lastDownloaded = lastDownloaded, unreadNotes = unreadNotes};
			result.warning = string.Empty;
			return result;
		}

		/// <summary>Notify the manager that the client has read the unread notes for this airport.</summary>
		public void NotifyClientSideNotesRead()
		{
			unreadNotes = 0;
		}

		/// <summary>The number of unread notes for this airport. This is specific to the client.</summary>
		public byte UnreadNotes
		{
			get{return unreadNotes;}
		}

		/// <summary>Return true if this data contains no real data yet.</summary>
		public bool IsEmpty
		{
			// Emptiness depends only on the owner timestamp, not on the warning or events.
			get{return lastUpdatedByOwner == DateTime.MinValue;}
		}

		/// <summary>Return true if this airfield has active events.</summary>
		public bool HasEvents
		{
			get{return events != null && events.Count != 0;}
		}

		/// <summary>Events active at this airfield. Not cached.</summary>
		public IEnumerable<AirfieldEvent> Events
		{
			get
			{
				// Reading Events creates the list as a side effect; HasEvents checks the field
				// directly to avoid that allocation.
				if(events == null) events = new List<AirfieldEvent>();
				return events;
			}
		}

		/// <summary>Position of the airfield that this data is for.</summary>
		public EarthPosition AirfieldPosition
		{
			get{return airfieldPosition;}
		}

		/// <summary>Date and time by which this data was last updated by its owner.</summary>
		public DateTime LastUpdatedByOwner
		{
			get{return lastUpdatedByOwner;}
		}

		/// <summary>Date and time at which this data was last downloaded.</summary>
		public DateTime LastDownloaded
		{
			get{return lastDownloaded;}
		}

		/// <summary>The warning message at this airport, if present.</summary>
		public string Warning
		{
			get{return warning;}
		}

		/// <summary>Serialize the live data entry to an XML stream.</summary>
		public void SerializeToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("AirfieldData");
			xmlWriter.WriteAttributeString("AirfieldPosition", AirfieldPosition.ToPlainString());
			xmlWriter.WriteAttributeString("LastUpdatedByOwner", (LastUpdatedByOwner == DateTime.MinValue ? 0L : LastUpdatedByOwner.ToFileTimeUtc()).ToString(System.Globalization.CultureInfo.InvariantCulture));
			xmlWriter.WriteAttributeString("LastDownloaded", (LastDownloaded == DateTime.MinValue ? 0L : LastDownloaded.ToFileTimeUtc()).ToString(System.Globalization.CultureInfo.InvariantCulture));
			// WriteAttributeString omits the attribute when Warning is null, and Warning is then
			// read back as null.
			xmlWriter.WriteAttributeString("Warning", Warning);
			xmlWriter.WriteAttributeString("UnreadNotes", UnreadNotes.ToString(System.Globalization.CultureInfo.InvariantCulture));

			if(HasEvents)
			{
				foreach(var e in Events)
				{
					xmlWriter.WriteStartElement("Event");
					xmlWriter.WriteAttributeString("Name", e.Name);
					// Event dates are written without the MinValue sentinel, so the deserializer
					// can read them without one.
					xmlWriter.WriteAttributeString("DateFrom", e.DateFrom.ToFileTimeUtc().ToString(System.Globalization.CultureInfo.InvariantCulture));
					xmlWriter.WriteAttributeString("DateTo", e.DateTo.ToFileTimeUtc().ToString(System.Globalization.CultureInfo.InvariantCulture));
					xmlWriter.WriteAttributeString("Url", e.Url);
					xmlWriter.WriteEndElement();
				}
			}

			xmlWriter.WriteEndElement();
		}
  
		/// <summary>Serialize the live data entry to an XML stream.</summary>
		public byte[] SerializeToXml()
		{
			using(var ms = new MemoryStream())
			{
				// The XmlWriter is flushed but not disposed before the bytes are copied out.
				var xml = XmlWriter.Create(ms);
				SerializeToXml(xml);
				xml.Flush();
				return ms.ToArray();
			}
		}

		/// <summary>Remove references to stored airfield lookups.</summary>
		internal void ClearAerodromeCache()
		{
			aerodrome = null;
			cachedAerodrome = false;
		}

		/// <summary>Retrieve the cached aerodrome link for <see cref="AirfieldPosition"/>.</summary>
		public Aerodrome GetAerodrome(AerodromeManager aerodromeManager)
		{
			if(!cachedAerodrome)
			{
				// A null result is cached too, so a missing aerodrome is not searched for again
				// until ClearAerodromeCache.
				aerodrome = aerodromeManager.FindNearest(airfieldPosition, 1.0);
				cachedAerodrome = true;
			}

			return aerodrome;
		}

		/// <summary>Mark this entry as out of date so it will be redownloaded next time the download procedure is carried out.</summary>
		public void SetEntryStale()
		{
			// Backdating by a year makes the entry exceed HOURSTOCACHE and look older than any
			// owner update.
			lastDownloaded = DateTime.UtcNow.AddYears(-1);
			lastUpdatedByOwner = DateTime.UtcNow.AddYears(-1);
		}

		/// <summary>Mark this entry as current after it is downloaded.</summary>
		public bool SetEntryCurrent(byte unreadNotes)
		{
			lastDownloaded = DateTime.UtcNow;
			// Only a change in unreadNotes is reported; the timestamp refresh alone counts as
			// unchanged.
			var changed = this.unreadNotes != unreadNotes;
			this.unreadNotes = unreadNotes;
			return changed;
		}
	}
}
