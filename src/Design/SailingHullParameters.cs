/*
 * Holds the inputs that define a sailing hull shape, with default values, plus static slots for a
 * surface and a parameter set that persist for the life of the process.
 */
using Rhino.Geometry;

namespace FenreDex.Design
{
    public class SailingHullParameters
    {
        public double LOA { get; set; } = 38800;      // default
        public double BOA { get; set; } = 13700;
        public double Bp { get; set; } = 0.6;     // Reference value "Vbb"
        public double D { get; set; } = 1500;
        public double SWp { get; set; } = 0.8;
        public double BKH { get; set; } = -200;   // Bow knuckle height
        public double SH { get; set; } = 300;     // Stern height
        /// <summary>
        /// The dialog's chine slider shows 1 - C, so 0.3 appears there as 0.70.
        /// </summary>
        public double C { get; set; } = 0.3;     // Chine
        public double F { get; set; } = 2600;
        public double Ba { get; set; } = 15;
        public int Columns { get; set; } = 7;
    }

    public static class SailingHullPreviewState
    {
        public static NurbsSurface LastSurface { get; set; }
        public static SailingHullParameters LastParameters { get; set; }
    }
}
