namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Magnetic declination model record.
	/// </summary>
	struct MagneticDeclinationModelData
	{
        /// <summary>
        /// One record of the magnetic model. Field1 through Field6 keep the order in which the
        /// record's values are read.
        /// </summary>
        public int Field1;
        public int Field2;
        public float Field3;
        public float Field4;
        public float Field5;
        public float Field6;
        /// <summary>
        /// Kept as text, unparsed.
        /// </summary>
        public string Irat;
        /// <summary>
        /// Line of the source this record came from, kept so that a bad record can be reported by
        /// position.
        /// </summary>
        public int LineNumber;
	}

	/// <summary>
	/// Indicates a warning about WMM results.
	/// </summary>
	public enum MagneticDeclinationWarning
	{
		/// <summary>
		/// Normal result.
		/// </summary>
		None,
		/// <summary>
		/// Weak field, declination may be unreliable.
		/// </summary>
		WeakForce,
		/// <summary>
		/// Very weak field, declination may be unreliable.
		/// </summary>
		VeryWeakForce,
		/// <summary>
		/// Magnetic pole position, declination may be unreliable.
		/// </summary>
		Pole,
	}
}
