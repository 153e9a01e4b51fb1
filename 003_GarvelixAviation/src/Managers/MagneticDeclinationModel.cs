using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Used by the <see cref="PropertiesSerializer"/> to deserialise the xml from a wmm.xml COF file.
	/// </summary>
	internal class MagneticDeclinationModel
	{
		/// <summary>
		/// Starts with an empty list so a file that declares no coefficient entries leaves Data
		/// empty rather than null.
		/// </summary>
		public MagneticDeclinationModel()
		{
			Data = new List<MagneticDeclinationModelData>();
		}

		/// <summary>
		/// The data for the model with the coefficients for the calculation.
		/// </summary>
		public List<MagneticDeclinationModelData> Data { get; set; }

		public string Name { get; set; }

		public float Epoch { get; set; }

		/// <summary>
		/// Max1, Max2 and Max3 are filled from the file as they stand; nothing shown reads them.
		/// </summary>
		public int Max1 { get; set; }
		public int Max2 { get; set; }
		public int Max3 { get; set; }

		public float YearMin { get; set; }

		public float YearMax { get; set; }

		public float AltMin { get; set; }

		public float AltMax { get; set; }

		public int Offset { get; set; }
	}

}
