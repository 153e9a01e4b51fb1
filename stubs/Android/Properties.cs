// Part of the stand-in for the Android platform: the launcher (stubs/Launcher) drives the stand-in's
// activity host and window, which are internal.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Launcher")]
