using System;
using System.Drawing;
using System.Threading;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace GarvelixPelroZo.Tests.Setup
{
    // The X display of the run (xvfb-run), opened once when the tests load. Mono's System.Drawing opens
    // it on first use and keeps the connection; now and then (about one full run in six) that first
    // connection fails and the next one succeeds, and the failure would stay in ScaledRendering's type
    // initializer for every test after it.
    static class XDisplay
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Open()
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    Graphics.FromHwnd(IntPtr.Zero).Dispose();
                    return;
                }
                catch (NotSupportedException) when (attempt < 5)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
