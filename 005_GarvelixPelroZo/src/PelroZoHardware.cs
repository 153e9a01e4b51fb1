/*
 * Reports the hardware type, which is computed once on first read and then cached. The detection
 * shown always yields PC.
 */
namespace Garvelix.PelroZo
{
	internal static class PelroZoHardware
	{
		public static PelroZoHardwareType HardwareType
		{
			get
			{
				// Minus one is outside the enum's declared values, so here it marks "not computed
				// yet".
				if (hardwareType == (PelroZoHardwareType) (- 1))
				{
					hardwareType = GetHardwareType();
				}
				return hardwareType;
			}
		}

		private static PelroZoHardwareType hardwareType = (PelroZoHardwareType) (- 1);
		
		private static PelroZoHardwareType GetHardwareType()
		{
            return PelroZoHardwareType.PC;
        }
	}
}
