using Newtonsoft.Json;
using System;

namespace FenreDex.Library
{
    /// <summary>
    /// Modello usato per alimentare la UI (tabella / cards) quando carichi la lista modelli.
    /// </summary>
    public class ModelListItem
    {
        /// <summary>
        /// No JSON attributes here, so serialization uses these C# property names unchanged.
        /// </summary>
        public string Code { get; set; }
        public string Name { get; set; }

        public string Company { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Subtype { get; set; }

        public string Notes { get; set; }

        public string ThumbnailUrl { get; set; }  // URL (o path) dell’immagine

        public int Version { get; set; }
        public bool IsActive { get; set; }
    }

}
