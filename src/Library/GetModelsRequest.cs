/*
 * Describes the JSON body of a paged model query: a sort key, metadata and format filter lists
 * that start empty, and a window of 20 items from offset 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FenreDex.Library
{
    public class GetModelsRequest
    {
        [JsonProperty("sort")]
        public string Sort { get; set; }

        [JsonProperty("metadata")]
        public List<string> Metadata { get; set; } = new List<string>();

        [JsonProperty("format")]
        public List<string> Format { get; set; } = new List<string>();

        [JsonProperty("skip")]
        public int Skip { get; set; } = 0;

        [JsonProperty("limit")]
        public int Limit { get; set; } = 20;
    }
}
