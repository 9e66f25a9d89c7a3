/*
 * Holds one model's detail as plain settable properties without JSON attributes, so Newtonsoft
 * binding matches keys to these names, ignoring case; Version is an integer and IsActive a flag.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;

namespace FenreDex.Library
{
    /// <summary>
    /// Dettaglio modello.
    /// </summary>
    public class ModelDetailDto
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public string Company { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Subtype { get; set; }

        public string Notes { get; set; }

        public string ThumbnailUrl { get; set; }

        public int Version { get; set; }
        public bool IsActive { get; set; }

        // JSON della dimensionalità / modello salvato
        public string ModelJson { get; set; }
    }
}
