/*
 * Loads geometry from a .3dm, .obj, .stl or .fbx file and places it in a Rhino document as one new
 * block definition plus one instance of it. ImportFileAsBlock validates the path and picks a
 * reader by extension. Each reader fills two parallel lists, geometry and attributes, with copies
 * whose layer indices are remapped to the target document. The definition is then added under a
 * name made unique in the target, based at the origin, and the instance is inserted by moving the
 * origin to the requested point.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FenreDex
{
    public static class BlockImportUtil
    {
        /// <summary>
        /// Importa da file generico come istanza di blocco nel target documento.
        /// </summary>
        public static Guid ImportFileAsBlock(Rhino.RhinoDoc targetDoc, string filePath, string blockName, Point3d insertionPoint)
        {
            // All argument checks run before the target document is touched, so a bad path leaves
            // it unchanged.
            if (targetDoc == null) throw new ArgumentNullException(nameof(targetDoc));
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("filePath nullo o vuoto.", nameof(filePath));
            if (!File.Exists(filePath)) throw new FileNotFoundException("File non trovato.", filePath);

            // A path with no extension, such as "model", gives an empty string and is rejected;
            // lowering the case lets ".OBJ" or ".Stl" match below.
            var ext = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(ext)) throw new NotSupportedException("Impossibile determinare l'estensione del file.");
            ext = ext.ToLowerInvariant();

            // The two lists stay in step by index: attributes[i] belongs to geometries[i], so both
            // readers add to them together or skip the object entirely.
            var geometries = new List<GeometryBase>();
            var attributes = new List<ObjectAttributes>();

            if (ext == ".3dm")
            {
                ReadFrom3dm(targetDoc, filePath, geometries, attributes);
            }
            else if (ext == ".obj" || ext == ".stl" || ext == ".fbx")
            {
                ReadViaHeadlessImport(targetDoc, filePath, geometries, attributes);
            }
            else
            {
                throw new NotSupportedException($"Formato non supportato: {ext}. Supportati: .3dm, .obj, .stl, .fbx");
            }

            // This check runs before the definition is added, so a file with nothing usable leaves
            // no empty block behind.
            if (geometries.Count == 0) throw new InvalidOperationException("Il file non contiene geometria importabile.");

            // nome unico
            var uniqueName = GetUniqueBlockName(targetDoc, blockName);

            // Aggiunge la definizione al target document
            var idefIndex = targetDoc.InstanceDefinitions.Add(uniqueName, "Imported from " + Path.GetFileName(filePath),
                                                             Point3d.Origin, geometries, attributes);
            // A negative index means Add could not create the definition, and nothing has been
            // inserted yet at this point.
            if (idefIndex < 0) throw new InvalidOperationException("Creazione della definizione del blocco fallita.");

            // Inserisce l'istanza
            var xf = Transform.Translation(insertionPoint - Point3d.Origin);
            // The definition's base point is Point3d.Origin, so translating by insertionPoint
            // minus origin puts the block's origin at the requested point; for insertionPoint (10,
            // 5, 0) the vector is (10, 5, 0).
            var instanceId = targetDoc.Objects.AddInstanceObject(idefIndex, xf);
            if (instanceId == Guid.Empty) throw new InvalidOperationException("Inserimento dell'istanza del blocco fallito.");

            targetDoc.Views.Redraw();
            return instanceId;
        }

        private static void ReadFrom3dm(RhinoDoc targetDoc, string filePath, List<GeometryBase> geometries, List<ObjectAttributes> attributes)
        {
            // The using declaration disposes the File3dm when the method returns, which is why
            // each geometry and attribute set is duplicated before being kept.
            using var f3dm = File3dm.Read(filePath);
            if (f3dm == null) throw new InvalidOperationException("Impossibile leggere il file 3dm.");

            foreach (var obj in f3dm.Objects)
            {
                if (obj == null) continue;
                if (obj.Geometry == null) continue;

                // duplica la geometria
                GeometryBase g = obj.Geometry.Duplicate();
                if (g == null) continue;

                // attributi: File3dmObject.Attributes è proprietà
                ObjectAttributes attr = obj.Attributes != null ? obj.Attributes.Duplicate() : new ObjectAttributes();
                // layer e materiale: gli indici del file sorgente non valgono nel documento di destinazione
                attr.LayerIndex = TargetLayerIndex(targetDoc, f3dm.AllLayers.FindIndex(attr.LayerIndex));
                attr.MaterialIndex = -1;

                geometries.Add(g);
                attributes.Add(attr);
            }
        }

        // Fallback per obj/stl/fbx: crea RhinoDoc headless, importa e raccoglie geometria
        private static void ReadViaHeadlessImport(RhinoDoc targetDoc, string filePath, List<GeometryBase> geometries, List<ObjectAttributes> attributes)
        {
            RhinoDoc headless = null;
            try
            {
                // The import goes into a temporary document, so the target receives only the block
                // and not loose imported objects.
                headless = RhinoDoc.CreateHeadless(null);
                if (headless == null) throw new InvalidOperationException("Impossibile creare RhinoDoc headless.");

                // Import nel doc headless
                if (!headless.Import(filePath)) throw new InvalidOperationException("Import fallito: " + Path.GetFileName(filePath));

                foreach (var ro in headless.Objects)
                {
                    if (ro == null) continue;
                    var rgeom = ro.Geometry;
                    if (rgeom == null) continue;
                    var g = rgeom.Duplicate();
                    if (g == null) continue;
                    var attr = ro.Attributes != null ? ro.Attributes.Duplicate() : new ObjectAttributes();
                    // layer e materiale: gli indici del doc headless non valgono nel documento di destinazione
                    attr.LayerIndex = TargetLayerIndex(targetDoc, headless.Layers.FindIndex(attr.LayerIndex));
                    attr.MaterialIndex = -1;
                    geometries.Add(g);
                    attributes.Add(attr);
                }
            }
            finally
            {
                // This runs even when Import or a duplication throws, so the temporary document is
                // released in every case.
                if (headless != null) headless.Dispose();
            }
        }

        // Layer del documento di destinazione con il nome del layer sorgente (creato se manca); altrimenti il layer corrente
        private static int TargetLayerIndex(RhinoDoc targetDoc, Layer sourceLayer)
        {
            // Objects with no resolvable source layer, or whose layer has no name, go on the
            // target's current layer.
            if (sourceLayer == null || string.IsNullOrEmpty(sourceLayer.Name)) return targetDoc.Layers.CurrentLayerIndex;
            var layer = targetDoc.Layers.FindName(sourceLayer.Name);
            // Layers are matched by name only, and a newly created layer copies just the name and
            // colour; a negative result from Add falls back to the current layer on the next line.
            int index = layer != null ? layer.Index : targetDoc.Layers.Add(new Layer { Name = sourceLayer.Name, Color = sourceLayer.Color });
            return index >= 0 ? index : targetDoc.Layers.CurrentLayerIndex;
        }

        private static string GetUniqueBlockName(RhinoDoc doc, string baseName)
        {
            // With baseName "Door" and blocks "Door" and "Door_1" already present, the loop tests
            // "Door", then "Door_1", and returns "Door_2"; a blank baseName starts from
            // "ImportedBlock".
            var candidate = string.IsNullOrWhiteSpace(baseName) ? "ImportedBlock" : baseName;
            var name = candidate;
            var i = 1;
            while (doc.InstanceDefinitions.Find(name, true) != null)
            {
                name = candidate + "_" + i;
                i++;
            }
            return name;
        }
    }
}
