/*
 * Two modes for a TAF/METAR settings screen: List and Bulletin.
 */
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Briefing;

internal enum TafMetarSettingsScreenSituation
	{
		List,
		Bulletin
	}
