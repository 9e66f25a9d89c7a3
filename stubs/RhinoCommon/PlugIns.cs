// Stand-in for Rhino (RhinoCommon): namespace Rhino.PlugIns. Written from the callers in src/ and the
// host's needs (tests, example), not from RhinoCommon's code.
using System.Collections.Generic;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

    public abstract class PlugIn
    {
        static readonly List<PlugIn> s_loaded = new List<PlugIn>();

        /// <summary>Host-side: the plug-ins loaded through <see cref="HostLoad"/>.</summary>
        public static IReadOnlyList<PlugIn> LoadedPlugIns => s_loaded;

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        protected virtual void OnShutdown() { }

        /// <summary>Host-side: loads the plug-in as Rhino does: calls OnLoad and hands back its code and message.</summary>
        public static LoadReturnCode HostLoad(PlugIn plugIn, out string message)
        {
            message = "";
            if (!s_loaded.Contains(plugIn)) s_loaded.Add(plugIn);
            return plugIn.OnLoad(ref message);
        }

        /// <summary>Host-side: Rhino closing: calls OnShutdown.</summary>
        public void HostShutdown()
        {
            s_loaded.Remove(this);
            OnShutdown();
        }
    }
}
