using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Type of visual reporting (VR) point.
	/// </summary>
	public enum VisualReportingPointType
	{
		/// <summary>
		/// Visual Reporting Point
		/// </summary>
		[System.ComponentModel.Description("Visual Reporting Point")]
		VisualReportingPoint,
		/// <summary>
		/// Disused Airfield.
		/// </summary>
		[System.ComponentModel.Description("Disused Airfield")]
		DisusedAirfield,
		/// <summary>
		/// Mandatory VFR Reporting Point
		/// </summary>
		[System.ComponentModel.Description("Mandatory VFR Reporting Point")]
		Mandatory,
		/// <summary>
		/// Helicopter Reporting Point
		/// </summary>
		[System.ComponentModel.Description("Helicopter Reporting Point")]
		HelicopterReportingPoint,
		/// <summary>
		/// Airways Reporting Point
		/// </summary>
		[System.ComponentModel.Description("Airways Reporting Point")]
		AirwaysReportingPoint,
		/// <summary>
		/// Glider Turning Point
		/// </summary>
		[System.ComponentModel.Description("Glider Turning Point")]
		GliderTurningPoint
	}
}
