/*
 * Defines AircraftSymbolType, naming seven aircraft kinds from Aeroplane to Balloon, used to
 * choose an aircraft symbol.
 */
using Android.Graphics;
using Garvelix.Aviation;
using Garvelix.PelroZo.Animation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	public enum AircraftSymbolType
	{
		Aeroplane, Helicopter, Glider, Microlight, Airliner, FastJet, Balloon
	}
}
