/*
 * Holds one compartment's solid geometry, its section curves and a flag marking it damaged.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace FenreDex
{
    public class Compartment
    {
        public Brep BrepGeo { get; set; }
        public List<Curve> Sections { get; set; } = new List<Curve>();
        public bool isDamaged { get; set; }
    }
}
