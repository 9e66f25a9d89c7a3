/*
 * Holds a named Rhino 3D point with a settable flooded flag.
 */
using Rhino;
using Rhino.Geometry;

namespace FenreDex
{
    public class DownfloodingPt
    {
        public string Name { get; set; }
        public Point3d Point { get; set; }
        /// <summary>
        /// Starts false until a caller sets it.
        /// </summary>
        public bool isFlooded { get; set; }
    }
}
