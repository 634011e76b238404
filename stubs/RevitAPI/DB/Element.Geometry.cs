// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // The geometry of an element: what it holds (forms, imports) or, for instances, the symbol's
    // geometry placed with the instance's transform.
    public partial class Element
    {
        internal virtual IEnumerable<GeometryObject> GeometryObjects() => geometry;

        // Empty for an element without geometry.
        public GeometryElement get_Geometry(Options options) => new GeometryElement(GeometryObjects());

        // The box around the geometry (or the location curve); null when there is neither.
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            IEnumerable<XYZ> points = GeometryObjects().SelectMany(g => g.BoundingPoints());
            LocationCurve curve = Location as LocationCurve;
            if (!points.Any() && curve != null)
                points = curve.Curve.Tessellate();
            return BoundingBoxXYZ.Around(points);
        }
    }
}
