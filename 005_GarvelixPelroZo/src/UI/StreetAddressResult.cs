using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Represents one result from a street address search.
	/// </summary>
	internal class StreetAddressResult
	{
		/// <summary>
		/// A position that EarthPosition.IsValid rejects throws ArgumentException. The description
		/// is stored as given and may be empty.
		/// </summary>
		public StreetAddressResult(EarthPosition position, string description)
		{
			if (!EarthPosition.IsValid(position))
				throw new ArgumentException("position");

			Position = position;
			Description = description;
		}

		public EarthPosition Position { get; private set; }
		public String Description { get; private set; }
	}
}
