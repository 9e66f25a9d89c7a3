using System;
using System.IO;
using System.Text;
using Eto.Forms;

namespace FenreDex.GraphEditor
{
    /// <summary>
    /// Panel that embeds a WebView showing a Plotly chart. A configuration
    /// change rebuilds the HTML into a temporary file and loads its URI.
    /// </summary>
    internal class ChartWebPanel : Panel
    {
        private readonly WebView _web;
        /// <summary>
        /// Path of the HTML file now shown; null after DeleteTemp, which makes SaveHtml return
        /// early until the next Reload.
        /// </summary>
        private string _tempHtmlPath;
        /// <summary>
        /// Set by DocumentLoaded and cleared at the start of Reload, so SavePng is ignored while a
        /// new page is still loading.
        /// </summary>
        private bool _pageReady;
        /// <summary>
        /// Target file chosen in SavePng; each completion or error handler reads and clears it, so
        /// a later stray message finds no path and writes nothing.
        /// </summary>
        private string _pendingPngPath;
        /// <summary>
        /// Collects base64 text between the png-export-start and png-export-end messages.
        /// </summary>
        private StringBuilder _pendingPngBase64;

        public ChartWebPanel()
        {
            _web = new WebView();
            _web.DocumentLoading += OnDocumentLoading;
            _web.DocumentLoaded += OnDocumentLoaded;
            Content = _web;
        }

        /// <summary>Loads or reloads the HTML built from the given config and data.</summary>
        public void Reload(GraphConfig config, double[] heelAngles)
        {
            // Cleared before the new URL is set so an export cannot be requested against the page
            // being replaced.
            _pageReady = false;
            // Each load writes a fresh file, so the previous one is removed first.
            DeleteTemp();

            string html;
            // A missing config or an empty angle array shows an explanatory page instead of a
            // chart; a builder exception is shown the same way with its message.
            if (config == null || heelAngles == null || heelAngles.Length == 0)
            {
                html = PlotlyHtmlBuilder.BuildError("No data", "Select one metric to display the graph.");
            }
            else
            {
                try
                {
                    html = PlotlyHtmlBuilder.Build(config, heelAngles, PlotlyResources.GetUri());
                }
                catch (Exception ex)
                {
                    html = PlotlyHtmlBuilder.BuildError("Errore nella costruzione del grafico", ex.Message);
                }
            }

            // The GUID in "N" format (32 hex digits, no dashes) gives each reload its own name,
            // such as sf_graph_ followed by 32 hex digits and .html, in the user's temp folder.
            _tempHtmlPath = Path.Combine(Path.GetTempPath(), $"sf_graph_{Guid.NewGuid():N}.html");
            File.WriteAllText(_tempHtmlPath, html, Encoding.UTF8);
            // The page is loaded by file URI; the DocumentLoaded event that follows sets
            // _pageReady again.
            _web.Url = new Uri(_tempHtmlPath);
        }

        /// <summary>
        /// Exports the chart as PNG. The page script sends the image data back
        /// through app:// navigations, which are handled in OnDocumentLoading.
        /// </summary>
        public void SavePng(int width, int height)
        {
            // There is nothing to render until DocumentLoaded has fired for the current page.
            if (!_pageReady) return;
            var dlg = new SaveFileDialog
            {
                FileName = $"Chart_{DateTime.Now:yyyyMMdd_HHmmss}.png",
                Filters = { new FileFilter("PNG image", "png") }
            };
            if (dlg.ShowDialog(this) != DialogResult.Ok) return;

            // Stored before the script runs because the reply arrives later, through
            // OnDocumentLoading.
            _pendingPngPath = dlg.FileName;
            // The page returns the image data to the WebView through app://png-export URLs.
            try
            {
                _web.ExecuteScript($"window.sf_requestPng({width},{height});");
            }
            catch
            {
                _pendingPngPath = null;
                MessageBox.Show(this,
                    "Export PNG non supportato su questa piattaforma.\nUsa la toolbar Plotly.",
                    MessageBoxType.Warning);
            }
        }

        public void SaveHtml()
        {
            // Needs a page written by Reload; the export is a byte copy of that temp file and
            // overwrites any existing target.
            if (string.IsNullOrEmpty(_tempHtmlPath) || !File.Exists(_tempHtmlPath)) return;
            var dlg = new SaveFileDialog
            {
                FileName = $"Chart_{DateTime.Now:yyyyMMdd_HHmmss}.html",
                Filters = { new FileFilter("HTML file", "html") }
            };
            if (dlg.ShowDialog(this) != DialogResult.Ok) return;
            File.Copy(_tempHtmlPath, dlg.FileName, overwrite: true);
        }

        protected override void OnUnLoad(EventArgs e)
        {
            base.OnUnLoad(e);
            // Removes the temp file when the control is unloaded; a later Reload creates a new
            // one.
            DeleteTemp();
        }

        // ----- Internals -----

        private void OnDocumentLoaded(object sender, WebViewLoadedEventArgs e)
        {
            _pageReady = true;
        }

        /// <summary>
        /// Navigations to the app scheme are cancelled so the page stays put, then dispatched on
        /// the host name. Other schemes, including the file URI set by Reload, pass through
        /// unchanged.
        /// </summary>
        private void OnDocumentLoading(object sender, WebViewLoadingEventArgs e)
        {
            var uri = e.Uri;
            if (uri == null) return;
            if (!string.Equals(uri.Scheme, "app", StringComparison.OrdinalIgnoreCase)) return;

            e.Cancel = true;
            if (string.Equals(uri.Host, "png-export", StringComparison.OrdinalIgnoreCase))
            {
                // Single-message reply: ok=1 with a data URL in "data", or an "error" text. The
                // path is taken and cleared first so the reply is handled only once.
                var path = _pendingPngPath;
                _pendingPngPath = null;
                if (string.IsNullOrWhiteSpace(path)) return;

                var ok = string.Equals(GetQueryParam(uri, "ok"), "1", StringComparison.Ordinal);
                if (!ok)
                {
                    var err = Uri.UnescapeDataString(GetQueryParam(uri, "error") ?? "Unknown error.");
                    MessageBox.Show(this, $"Unable to export PNG.\n{err}", MessageBoxType.Warning);
                    return;
                }

                var payload = Uri.UnescapeDataString(GetQueryParam(uri, "data") ?? string.Empty);
                if (!TryWritePngDataUrl(payload, path, out var writeError))
                    MessageBox.Show(this, $"Unable to save PNG file.\n{writeError}", MessageBoxType.Error);
            }
            else if (string.Equals(uri.Host, "png-export-start", StringComparison.OrdinalIgnoreCase))
            {
                // Starts a new buffer with an initial capacity of 1 << 20 characters and drops any
                // earlier partial payload.
                _pendingPngBase64 = new StringBuilder(1 << 20);
            }
            else if (string.Equals(uri.Host, "png-export-chunk", StringComparison.OrdinalIgnoreCase))
            {
                // A chunk that arrives without a preceding start still gets a buffer, so its data
                // is kept.
                if (_pendingPngBase64 == null)
                    _pendingPngBase64 = new StringBuilder(1 << 20);

                var chunk = Uri.UnescapeDataString(GetQueryParam(uri, "d") ?? string.Empty);
                if (!string.IsNullOrEmpty(chunk))
                    _pendingPngBase64.Append(chunk);
            }
            else if (string.Equals(uri.Host, "png-export-end", StringComparison.OrdinalIgnoreCase))
            {
                // Both pending fields are cleared before decoding, so a failed write leaves no
                // state behind for the next export.
                var path = _pendingPngPath;
                var payload = _pendingPngBase64?.ToString();
                _pendingPngPath = null;
                _pendingPngBase64 = null;
                if (string.IsNullOrWhiteSpace(path)) return;

                if (!TryWritePngBase64(payload, path, out var writeError))
                    MessageBox.Show(this, $"Unable to save PNG file.\n{writeError}", MessageBoxType.Error);
            }
            else if (string.Equals(uri.Host, "png-export-error", StringComparison.OrdinalIgnoreCase))
            {
                var err = Uri.UnescapeDataString(GetQueryParam(uri, "error") ?? "Unknown error.");
                _pendingPngPath = null;
                _pendingPngBase64 = null;
                MessageBox.Show(this, $"Unable to export PNG.\n{err}", MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// Deletion failures are swallowed and the path is forgotten anyway, so an undeletable file
        /// is left in place and not retried.
        /// </summary>
        private void DeleteTemp()
        {
            try
            {
                if (!string.IsNullOrEmpty(_tempHtmlPath) && File.Exists(_tempHtmlPath))
                    File.Delete(_tempHtmlPath);
            }
            catch { /* best-effort */ }
            _tempHtmlPath = null;
        }

        /// <summary>
        /// Returns the raw, still percent-encoded value of the first pair whose key matches
        /// case-insensitively; callers unescape it. For ?ok=1&amp;data=abc, key "OK" gives "1".
        /// Pairs without '=' or with an empty key (such as =x) are skipped, and a key not found
        /// gives null.
        /// </summary>
        private static string GetQueryParam(Uri uri, string key)
        {
            if (uri == null || string.IsNullOrEmpty(uri.Query) || string.IsNullOrEmpty(key))
                return null;
            var q = uri.Query;
            if (q.StartsWith("?")) q = q.Substring(1);
            foreach (var p in q.Split('&'))
            {
                var i = p.IndexOf('=');
                if (i <= 0) continue;
                var k = p.Substring(0, i);
                if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                    return p.Substring(i + 1);
            }
            return null;
        }

        /// <summary>
        /// Accepts only text starting with data:image/png;base64, in any case; the rest is
        /// base64-decoded and written. Any decode or I/O exception turns into the error message and
        /// a false result.
        /// </summary>
        private static bool TryWritePngDataUrl(string dataUrl, string filePath, out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(dataUrl))
            {
                error = "Empty image payload.";
                return false;
            }

            const string prefix = "data:image/png;base64,";
            if (!dataUrl.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                error = "Invalid PNG payload format.";
                return false;
            }

            try
            {
                var bytes = Convert.FromBase64String(dataUrl.Substring(prefix.Length));
                File.WriteAllBytes(filePath, bytes);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Works like TryWritePngDataUrl, but for bare base64 with no prefix, as put together from
        /// the chunk messages.
        /// </summary>
        private static bool TryWritePngBase64(string pngBase64, string filePath, out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(pngBase64))
            {
                error = "Empty image payload.";
                return false;
            }

            try
            {
                byte[] bytes = Convert.FromBase64String(pngBase64);
                File.WriteAllBytes(filePath, bytes);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
