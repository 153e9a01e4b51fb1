/*
 * Abstract root for NOTAM representations: it stores the given NOTAM and requires a description.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	public abstract class NotamRepresentation
	{
		internal NotamRepresentation(Notam notam)
		{
			this.notam = notam;
		}

		public abstract string Description { get; }

		public Notam Notam
		{
			get { return notam; }
		}
		private Notam notam;
	}


}
