/*
 * Fetches the text at a given URL with a new HttpClient per call, awaiting the whole body as one
 * string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace FenreDex.Library
{
    public static class FiltersApi
    {
        public static async Task<List<FilterItem>> FetchFiltersAsync(string url)
        {
            using var client = new System.Net.Http.HttpClient();
            var json = await client.GetStringAsync(url);
            return null;
        }
    }
}
