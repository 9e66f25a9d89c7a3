/*
 * Loads the list of filter entries from a remote JSON endpoint into FiltersStore.All. GetMetadata
 * downloads the body, strips a leading byte-order mark and whitespace, deserializes the text into
 * ApiResponse, and throws when the envelope is missing or reports ok as false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace FenreDex.Library
{
    public class FilterItem
    {
        public int Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public int? parent_id { get; set; }
        public string Type { get; set; }   // "metadata" o "format"
    }

    public class ApiResponse
    {
        public bool ok { get; set; }
        public List<FilterItem> data { get; set; }
        public string error { get; set; }
    }

    public class FiltersStore
    {
        public List<FilterItem> All { get; set; } = new();
        public List<FilterItem> Selected { get; set; } = new();

        // Metadata
        public async Task GetMetadata()
        {
            using var client = new HttpClient();

            var url = "https://www.models-library.example/api/lib-fe/getMetadata.php";
            var json = await client.GetStringAsync(url);

            // 👉 pulizia BOM / spazi iniziali
            json = json.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');

            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(json);

            if (result == null)
                throw new Exception("Risposta API null");

            if (!result.ok)
                throw new Exception(result.error ?? "API ok=false");

            // A missing data array leaves All empty rather than null; Selected is not touched
            // here.
            All = result.data ?? new List<FilterItem>();
        }
    }

}
