// Stand-in for the maker's version service: it always refuses (ok == false), so the plug-in's
// OnLoad stops at its version check. Written from the caller in src/, not from the maker's code.
namespace FenreDex.Telemetry
{
    public class VersionCheckResponse
    {
        public bool ok { get; set; }
        public bool has_newer_public_version { get; set; }
        public string latest_public_version { get; set; }
    }

    public static class VersionChecker
    {
        public static VersionCheckResponse TryGetVersionInfo(string version)
        {
            return new VersionCheckResponse { ok = false };
        }
    }
}
