/*
 * Holds one load case: a name, a weight and a CG point that starts as Point3d.Unset until it is
 * set.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.UI;

using Eto;
using Eto.Drawing;
using Eto.Forms;

namespace FenreDex
{
    public class SFLoadCase
    {
        // list of attributes
        public string Name = "Load Case example";
        public double Weight; // kg
        public Point3d CG = Point3d.Unset;
    }
}
