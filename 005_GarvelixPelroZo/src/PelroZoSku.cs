/*
 * Enumerations of SKU variants, with None included, and of the hardware types the application
 * distinguishes.
 */
namespace Garvelix.PelroZo
{
	internal enum PelroZoSku
	{
		None,
		Plan,
		Mobile,
		MobileSD,
		MobileMD,
	}

	internal enum PelroZoHardwareType
	{
		MobileSD,
		MobileMD,
		GenericMobileDevice,
		PC,
	}
}
