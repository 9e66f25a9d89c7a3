// Stand-in for the maker's ad service (FenreDex.Adv): there is no ad server here, so no ad is ever
// served. Written from the callers in src/, not from the maker's code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Eto.Forms;

namespace FenreDex.Adv
{
    public static class Adv_Main
    {
        public class AdvItem
        {
            public Eto.Drawing.Image Image { get; set; }
            public string Tooltip { get; set; }
            public string Url { get; set; }
            public string Guid { get; set; }
        }

        // Opens an http(s) address with the shell; anything else, or a failure, is ignored.
        public static void OpenUrlSafe(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) return;
            try { Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true }); }
            catch { }
        }
    }

    // The embedded fallback ads: this build embeds none.
    public class EmbeddedAdvFallbackProvider
    {
        public EmbeddedAdvFallbackProvider(Assembly assembly) { }

        public List<Adv_Main.AdvItem> Items { get; } = new List<Adv_Main.AdvItem>();
    }

    public class AdvService : IDisposable
    {
        // No ad server here: the answer is the fallback's items (none).
        public Task<List<Adv_Main.AdvItem>> LoadSlotsFromApiAsync(string apiUrl, int timeoutSeconds, EmbeddedAdvFallbackProvider fallback, string context)
        {
            return Task.FromResult(new List<Adv_Main.AdvItem>(fallback?.Items ?? new List<Adv_Main.AdvItem>()));
        }

        public void Dispose() { }
    }

    // Keeps the items it is given and hands them round; null when it has none.
    public class AdvCreditsBanner
    {
        private readonly object _lock = new object();
        private List<Adv_Main.AdvItem> _items = new List<Adv_Main.AdvItem>();
        private int _next;

        public void SetItems(List<Adv_Main.AdvItem> items)
        {
            lock (_lock) { _items = new List<Adv_Main.AdvItem>(items ?? new List<Adv_Main.AdvItem>()); _next = 0; }
        }

        public Adv_Main.AdvItem PopNext()
        {
            lock (_lock)
            {
                if (_items.Count == 0) return null;
                var item = _items[_next % _items.Count];
                _next = (_next + 1) % _items.Count;
                return item;
            }
        }
    }

    // An empty panel that keeps its items (nothing is shown: no ads here).
    public class AdvRotatorPanel : Panel
    {
        public AdvRotatorPanel(int intervalSeconds, string context)
        {
            IntervalSeconds = intervalSeconds;
            Context = context;
        }

        public int IntervalSeconds { get; }
        public string Context { get; }
        public List<Adv_Main.AdvItem> Items { get; private set; } = new List<Adv_Main.AdvItem>();

        public void SetItems(List<Adv_Main.AdvItem> items)
        {
            Items = new List<Adv_Main.AdvItem>(items ?? new List<Adv_Main.AdvItem>());
        }
    }
}
