/*
 * Holds the header fields of one chart file as ReadHeadersOrNullFromStream decodes them, plus the
 * Filename and HeaderSize that the reader adds; ToString shows the Name.
 */
using System;

namespace Garvelix.Aviation.Loaders
{
	public class SkyDataHeaders
	{

        public string Filename{ get; set; }

        public int MajorFormat{ get; set; }

        public int FormatVersion{ get; set; }

        public int Country{ get; set; }

		/// <summary>
		/// The name of the part
		/// </summary>
		public string Name{ get; set; }

		/// <summary>
		/// The name of the category
		/// </summary>
		public string Category{ get; set; }

		public int Part { get; set; }

		public DateTime Produced { get; set; }

		public DateTime ValidFrom { get; set; }

		public DateTime ValidTo { get; set; }

        public SkyDataQuality Quality { get; set; }

        public int Size { get; set; }

		public Guid ProductCode { get; set; }

		/// <summary>
		/// Set to the stream position right after the last header field is read, so it counts the
		/// header bytes when reading began at position zero.
		/// </summary>
		public int HeaderSize{ get; set; }

		public override string ToString()
		{
            return this.Name;
		}

	}
}
