using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.Piping
{
    public static class EnumerationHelper
    {
        /// <summary>
        /// Return a set of all non-empty solids in the given element, e.g. the list of solids representing the geometry for a given pipe segment
        /// </summary>
        public static IEnumerable<Solid> EnumerateSolids(
          this GeometryElement geometryElement)
        {
            // Flattens all top-level geometry objects; curves, points and other non-solid objects
            // add nothing.
            return geometryElement
              .SelectMany( g => g.EnumerateSolids() );
        }

        private static IEnumerable<Solid> EnumerateSolids(
          this GeometryObject geometryObject)
        {
            if (geometryObject is Solid)
            {
                // Solids of zero volume are empty and left out.
                if ((geometryObject as Solid).Volume > 0)
                    yield return geometryObject as Solid;
            }
            else if (geometryObject is GeometryInstance)
            {
                // Instance geometry is already transformed into model coordinates; nested
                // instances are followed recursively.
                foreach (var s in (geometryObject as GeometryInstance).GetInstanceGeometry()
                  .SelectMany( go => EnumerateSolids(go) ))
                {
                    yield return s;
                }
            }
        }
    }
}
