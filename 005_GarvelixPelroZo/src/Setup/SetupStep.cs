/*
 * Setup stages: none, login, first-time setup and chart selection.
 */
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Setup;

internal enum SetupStep
	{
		None,
		Login,
		FirstTime,
		ChartSelection
	}
