using System.Collections.Generic;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Further published information about an aerodrome, in sections of key/value entries. The
	/// aerodrome data files carry none, so an aerodrome's metadata is empty.
	/// </summary>
	public class AerodromeMetadata
	{
		public static readonly AerodromeMetadata Empty = new AerodromeMetadata(new AerodromeMetadataSection[0]);

		public AerodromeMetadata(IList<AerodromeMetadataSection> sections)
		{
			Sections = sections;
		}

		public IList<AerodromeMetadataSection> Sections { get; }

		public bool IsEmpty
		{
			get { return Sections.Count == 0; }
		}
	}

	/// <summary>What a metadata section is for.</summary>
	public enum AerodromeMetadataSectionPurpose
	{
		/// <summary>General information, shown with the aerodrome's administrative details.</summary>
		Information,
		/// <summary>The declared distances (TORA, TODA, ASDA, LDA) of the runway end named by the header.</summary>
		RunwayDistances
	}

	public class AerodromeMetadataSection
	{
		public AerodromeMetadataSection(AerodromeMetadataSectionPurpose purpose, string header, IList<AerodromeMetadataEntry> entries)
		{
			Purpose = purpose;
			Header = header;
			Entries = entries;
		}

		public AerodromeMetadataSectionPurpose Purpose { get; }

		public string Header { get; }

		public IList<AerodromeMetadataEntry> Entries { get; }
	}

	/// <summary>One entry of a metadata section; an empty key marks free text.</summary>
	public class AerodromeMetadataEntry
	{
		public AerodromeMetadataEntry(string key, string value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; }

		public string Value { get; }
	}
}
