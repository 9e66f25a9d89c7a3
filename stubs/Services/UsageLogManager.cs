// Stand-in for the maker's usage-logging service (FenreDex.Telemetry): it keeps each event in memory
// and sends nothing. Written from the callers in src/, not from the maker's code.
using System;
using System.Collections.Generic;

namespace FenreDex.Telemetry
{
    public static class UsageLogManager
    {
        private static readonly object _lock = new object();

        public static List<(string Name, Dictionary<string, string> Props)> Events { get; } = new List<(string, Dictionary<string, string>)>();

        public static bool SessionOpen { get; private set; }

        public static void Initialize() { lock (_lock) SessionOpen = true; }

        public static void EndSession() { lock (_lock) SessionOpen = false; }

        public static void AddEvent(string name, Dictionary<string, string> props = null)
        {
            lock (_lock) Events.Add((name, props));
        }

        public static void AddClick(string adGuid) => AddEvent("Ad Click", new Dictionary<string, string> { ["guid"] = adGuid });

        public static void AddImpression(string adGuid) => AddEvent("Ad Impression", new Dictionary<string, string> { ["guid"] = adGuid });
    }
}
