namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a class that represents a NOTAM. Implicit NOTAMs are represented implicitly, but some NOTAMs
	/// can reference specific airspaces, ranges, and so forth. These need NotamRepresentation objects.
	/// </summary>
	public abstract class NotamRepresentation
	{
		private Notam notam;

		/// <summary>
		/// This is internal, so only this assembly can add kinds of representation. The NOTAM may
		/// be null, as with NotamSelfRepresentation.
		/// </summary>
		internal NotamRepresentation(Notam notam)
		{
			this.notam = notam;
		}

		public Notam Notam
		{
			get { return notam; }
		}

		public abstract string Description
		{
			get;
		}
	}
}
