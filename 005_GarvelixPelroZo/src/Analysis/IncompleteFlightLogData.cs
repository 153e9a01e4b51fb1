/*
 * Holds a snapshot start offset and a snapshot count for a log's incomplete data, attached to
 * SavedFlightLog through its IncompleteData property.
 */
namespace Garvelix.PelroZo.Analysis
{
	class IncompleteFlightLogData
	{
		int snapshotStartOffset;
		int snapshotCount;


		public IncompleteFlightLogData( int snapshotStartOffset, int snapshotCount )
		{
			this.snapshotStartOffset = snapshotStartOffset;
			this.snapshotCount = snapshotCount;
		}


		public int SnapshotStartOffset
		{
			get
			{
				return snapshotStartOffset;
			}
		}

		public int SnapshotCount
		{
			get
			{
				return snapshotCount;
			}
		}
	}
}
