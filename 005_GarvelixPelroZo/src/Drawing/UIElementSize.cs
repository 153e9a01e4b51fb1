/*
 * Gives sizes of interface elements in device pixels. Each property picks a physical size in
 * millimetres from the ScaledRendering device flags, converts it with ScaledRendering.MM at the
 * current reported DPI and casts the result to int. Nothing is cached, so a change to the flags or
 * to the DPI shows on the next read.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// User interface size constants
	/// </summary>
	static class UIElementSize
	{
        /// <summary>
        /// Uses the minimum touch-target size from ScaledRendering unchanged.
        /// </summary>
        public static int GeorefButtonSize
        {
            get
            {
                return ScaledRendering.HitTestSize;
            }
        }

        public static int HsiSize
        {
            get
            {
                // IsPhone is tested first, so a device flagged both phone and large gets 35 mm; at
                // 96 DPI, MM(35) rounds 132.28 to 132 pixels.
                if (ScaledRendering.IsPhone)
                    return (int)ScaledRendering.MM(35);
                else if (!ScaledRendering.IsLargeDevice)
                    return (int)ScaledRendering.MM(40);
                else
                    return (int)ScaledRendering.MM(50);
            }
        }

        public static Size ButtonSize
        {
            get
            {
                // At 96 DPI the large-device size of 25 by 8 mm gives 94 by 30 pixels after
                // rounding.
                if (!ScaledRendering.IsLargeDevice)
                    return new Size((int)ScaledRendering.MM(22), (int)ScaledRendering.MM(6));
                else
                    return new Size((int)ScaledRendering.MM(25), (int)ScaledRendering.MM(8));
            }
        }

        public static Size StepperSize
        {
            get
            {
                if (!ScaledRendering.IsLargeDevice)
                    return new Size((int)ScaledRendering.MM(15), (int)ScaledRendering.MM(5));
                else
                    return new Size((int)ScaledRendering.MM(20), (int)ScaledRendering.MM(6));
            }
        }

        public static int NorthIndicatorSize
        {
            get
            {
                if (!ScaledRendering.IsLargeDevice)
                    return (int)ScaledRendering.MM(6);
                else
                    return (int)ScaledRendering.MM(10);
            }
        }

        public static int StandardPadding
        {
            get
            {
                // Unlike HsiSize, IsLargeDevice wins over IsPhone here; at 96 DPI the three cases
                // give 4, 2 and 3 pixels in order.
                if (ScaledRendering.IsLargeDevice)
                    return (int)ScaledRendering.MM(1f);
                else if (ScaledRendering.IsPhone)
                    return (int)ScaledRendering.MM(0.5f);
                else
                    return (int)ScaledRendering.MM(0.75f);
            }
        }

        public static int TafMetarWeatherIconSize
        {
            get
            {
                if (!ScaledRendering.IsLargeDevice)
                    return (int)ScaledRendering.MM(12f);
                else
                    return (int)ScaledRendering.MM(14f);
            }
        }

        public static int SpinningOrbSize
        {
            get
            {
                if (!ScaledRendering.IsLargeDevice)
                    return (int)ScaledRendering.MM(12f);
                else
                    return (int)ScaledRendering.MM(15f);
            }
        }
    }
}
