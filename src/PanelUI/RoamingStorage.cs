/*
 * Writes text, raw bytes or JSON into a company and application folder under the user's roaming
 * application data directory, creating that folder on every call. SaveJson serializes with
 * Newtonsoft.Json and goes through SaveText, and each save returns the full path written.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace FenreDex.PanelUI
{
    public static class RoamingStorage
    {
        /// <summary>
        /// A null company or app adds an empty segment, so files land one folder higher.
        /// </summary>
        public static string GetRoamingBase(string company, string app)
        {
            var baseDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                company ?? string.Empty,
                app ?? string.Empty);

            Directory.CreateDirectory(baseDir);
            return baseDir;
        }

        /// <summary>
        /// Overwrites any existing file; null text writes an empty file.
        /// </summary>
        public static string SaveText(string company, string app, string fileName, string text)
        {
            var full = Path.Combine(GetRoamingBase(company, app), fileName);
            File.WriteAllText(full, text ?? string.Empty, new UTF8Encoding(false)); // UTF-8 no BOM
            return full;
        }

        public static string SaveBytes(string company, string app, string fileName, byte[] data)
        {
            var full = Path.Combine(GetRoamingBase(company, app), fileName);
            File.WriteAllBytes(full, data ?? Array.Empty<byte>());
            return full;
        }

        public static string SaveJson<T>(string company, string app, string fileName, T payload, bool indented = true)
        {
            var json = JsonConvert.SerializeObject(payload, indented ? Formatting.Indented : Formatting.None);
            return SaveText(company, app, fileName, json);
        }
    }
}
