using System;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Graphical NOTAM policy regarding NOTAM geometry.
	/// </summary>
	public enum GraphicalNotamOriginalAction
	{
		/// <summary>
		/// Hide the original area of effect entirely.
		/// </summary>
		HideOriginal,
		/// <summary>
		/// Show the original area of effect as a standard geographical shape.
		/// </summary>
		ShowOriginal,
		/// <summary>
		/// Show the original area of effect as outline only.
		/// </summary>
		ShowOutlineOnly,
	}

	/// <summary>
	/// Information about a NOTAM which has been hidden in the graphical NOTAM manager.
	/// </summary>
	public struct HiddenNotamRecord
	{
		/// <summary>
		/// Unique identifier.
		/// </summary>
		public NotamIdentifier Identifier;

		/// <summary>
		/// Entity intended to reinstate the NOTAM once it is outside the FIR briefing window.
		/// </summary>
		public IcaoEntity SourceFirBriefing;

		/// <summary>
		/// Truncated effective time of the NOTAM.
		/// </summary>
		public DateTime Effective;
	}
}
