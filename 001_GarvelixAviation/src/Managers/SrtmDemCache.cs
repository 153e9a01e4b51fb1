/*
 * Holds one row's run of 16-bit samples, with its row, starting column and length.
 */
using System;

namespace Garvelix.Aviation.Managers
{
	class SrtmDemCache
	{
		public int YPos;
		public int StartXPos;
		public int XLength;
		public Int16[] Data;
	}
}
