// Part of the stand-in for the Android platform: the launcher (stubs/Launcher) drives the stand-in's
// activity host and window, which are internal; the tests start activities through the same host.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Launcher")]
[assembly: InternalsVisibleTo("Tests")]
