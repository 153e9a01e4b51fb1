/*
 * Holds one boolean option that is true by default; the setter only writes when the value changes.
 */
namespace Garvelix.PelroZo.Analysis
{
	public class FlightLoggingOptions
	{
		private bool cloudBasedLogs = true;

		public FlightLoggingOptions()
		{
		}

		public bool CloudBasedLogs
		{
			get
			{
				return this.cloudBasedLogs;
			}
			set
			{
				if (value != this.cloudBasedLogs)
				{
					this.cloudBasedLogs = value;
				}
			}
		}
	}
}
