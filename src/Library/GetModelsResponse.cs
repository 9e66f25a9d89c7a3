/*
 * Maps the JSON reply of a paged model query, with Newtonsoft attributes binding snake_case keys
 * such as upload_date and original_img_name. GetModelsResponse carries the success flag, the
 * total, the echoed skip and limit, the count and the ModelItem list. That list starts empty, so a
 * reply with no items key still gives an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenreDex.Library
{
    public class ModelItem
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("guid")]
        public string Guid { get; set; }

        /// <summary>
        /// UploadDate stays a raw string; no date parsing happens on deserialization.
        /// </summary>
        [JsonProperty("upload_date")]
        public string UploadDate { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("downloads")]
        public int Downloads { get; set; }

        [JsonProperty("company")]
        public int Company { get; set; }

        [JsonProperty("original_img_name")]
        public string OriginalImgName { get; set; }
    }

    public class GetModelsResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("skip")]
        public int Skip { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("items")]
        public List<ModelItem> Items { get; set; } = new List<ModelItem>();
    }
}
