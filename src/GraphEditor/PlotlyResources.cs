using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FenreDex.GraphEditor
{
    /// <summary>
    /// Gestisce l'estrazione della risorsa Plotly embedded in file temporaneo.
    /// Il file viene creato una volta e riusato — l'utente non
    /// vede nulla e non deve configurare nessun percorso.
    /// </summary>
    internal static class PlotlyResources
    {
        /// <summary>
        /// This sits under the per-user temp folder, so every run and process shares one extracted
        /// copy.
        /// </summary>
        static readonly string OutputDir = Path.Combine(Path.GetTempPath(), "Swordfish", "plotly");
        /// <summary>
        /// The resource lookup matches by this suffix, and the versioned name means a new version
        /// extracts to a separate file.
        /// </summary>
        const string PlotlyFileName = "plotly-3.3.0.min.js";

        /// <summary>
        /// Estrae plotly.min.js dalla risorsa embedded nella cartella
        /// temporanea dell'utente (se non ancora presente) e restituisce
        /// il percorso completo del file.
        /// </summary>
        public static string EnsureOnDisk()
        {
            // The resource must be embedded in the assembly that contains this class.
            var asm = Assembly.GetExecutingAssembly();

            // Cerca la risorsa per suffisso (il DefaultNamespace del progetto
            // compone il nome della risorsa)
            string resourceName = asm.GetManifestResourceNames()
                                            .FirstOrDefault(n => n.EndsWith(PlotlyFileName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new FileNotFoundException("Risorsa embedded Plotly non trovata nell'assembly: " + PlotlyFileName);

            // Does nothing if the folder already exists; needed before File.Create, which fails
            // when the folder is missing.
            Directory.CreateDirectory(OutputDir);
            string outputPath = Path.Combine(OutputDir, PlotlyFileName);

            // Estrai solo se il file non esiste o è vuoto
            if (File.Exists(outputPath) && new FileInfo(outputPath).Length > 0)
                return outputPath;

            using (Stream stream = asm.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException("Impossibile aprire lo stream della risorsa: " + resourceName))
            using (FileStream fs = File.Create(outputPath))
            {
                stream.CopyTo(fs);
            }

            return outputPath;
        }


        /// <summary>
        /// Returns the file:// URI of the extracted Plotly file, ready to be
        /// injected into the Plotly HTML template as the JS source.
        /// </summary>
        public static Uri GetUri() => new Uri(EnsureOnDisk());
    }
}
