/*
 * How a waypoint finder closes after use: not at all, as a modal, or by popping. DirectToScreen
 * opens its finder with Modal.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Math = System.Math;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI;

internal enum WaypointFinderDismissType
	{
		None,
		Modal,
		Pop
	}
