/*
 * A test variant of PowerFlarm that feeds a fixed block of NMEA-style sentences into the base
 * class's buffer on every one-second tick. The base is built with a new ButterflyConnect and the
 * given aircraft and warning services.
 */
namespace Garvelix.PelroZo.IO.PowerFlarm
{
	/// <summary>
	/// Special version of PowerFlarm that overrides various aspects for test purposes
	/// </summary>
	class FlarmTest : PowerFlarm
	{
		public FlarmTest(Navigation.OtherAircraftService otherAircraftService, Navigation.WarningService warningService)
			: base(new ButterflyConnect(), otherAircraftService, warningService)
		{}

		internal void SendTestData()
		{
			// The whole block is appended on every call, so the same position and traffic reports
			// repeat each tick. Each sentence ends in CRLF.
			AppendBuffer("$PAWRT,FF3460,0,1,0,0,0,0,*40\r\n" +
			             "$PFLAA,1,4500,,8789,1,FF1210!Mode-C,,,,,0*27\r\n" +
			             "$PFLAU,0,1,1,1,0,,0,,*63\r\n" +
			             "$GPGGA,075537,5223.531,N,00127.456,W,1,08,1.1,94.8,M,47.4,M,,*6B\r\n" +
			             "$GPGSA,A,3,25,12,32,14,29,24,02,31,00,00,00,00,2.08,1.11,1.75*07\r\n" +
			             "$GPRMC,075537,A,5223.531,N,00127.456,W,0.000,0,040816,,,A*76\r\n" +
			             "$PFLAA,1,-13948,-28598,8873,1,400A33!G-CELA,153,,222,,8*73\r\n" +
			             "$PFLAA,1,-32403,21043,4789,1,405457!G-EUUW,141,,191,,8*30\r\n" +
			             "$PFLAA,1,24148,-35801,9406,1,400F4C!G-LSAE,156,,231,,8*3B\r\n" +
			             "$PFLAA,1,41176,-38397,5810,1,400FF3!G-FDZB,142,,200,,8*3F\r\n" +
			             "$PFLAA,1,70388,0,9642,1,4CA569!EI-DWD,311,,200,,8*19\r\n" +
			             "$PFLAA,1,4500,,8789,1,FF1210!Mode-C,,,,,0*27\r\n" +
			             "$PFLAU,0,1,1,1,0,,0,,*63\r\n"
			            );
		}

		/// <summary>
		/// Does not call the base implementation, so only the test data is sent each second.
		/// </summary>
		public override void OneSecondTimer()
		{
			SendTestData();
		}
	}
}
