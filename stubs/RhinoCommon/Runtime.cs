// Stand-in for Rhino (RhinoCommon): namespace Rhino.Runtime. Written from the callers in src/, not from
// RhinoCommon's code.
using System.Runtime.InteropServices;

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        /// <summary>Host-settable; light mode by default.</summary>
        public static bool RunningInDarkMode { get; set; }
        public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    }
}
