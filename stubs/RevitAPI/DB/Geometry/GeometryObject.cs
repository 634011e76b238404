// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel
    {
        Undefined,
        Coarse,
        Medium,
        Fine,
    }

    public abstract class GeometryObject
    {
        // The points that bound the object (vertices, curve tessellations), for bounding boxes.
        internal virtual IEnumerable<XYZ> BoundingPoints()
        {
            Curve curve = this as Curve;
            return curve != null && curve.IsBound ? curve.Tessellate() : Enumerable.Empty<XYZ>();
        }

        // The object moved by the transform.
        internal virtual GeometryObject TransformedBy(Transform transform)
        {
            Curve curve = this as Curve;
            return curve != null ? curve.CreateTransformed(transform) : this;
        }
    }

    public class Options
    {
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            this.objects = objects.ToList();
        }

        internal GeometryElement GetTransformed(Transform transform) => new GeometryElement(objects.Select(o => o.TransformedBy(transform)));

        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Around(BoundingPoints());

        internal override IEnumerable<XYZ> BoundingPoints() => objects.SelectMany(o => o.BoundingPoints());

        internal override GeometryObject TransformedBy(Transform transform) => GetTransformed(transform);

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // The geometry of a symbol placed with a transform (a family instance, a link, ...).
    public class GeometryInstance : GeometryObject
    {
        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform, Element symbol)
        {
            SymbolGeometry = symbolGeometry;
            Transform = transform;
            Symbol = symbol;
        }

        public GeometryElement SymbolGeometry { get; }

        public Transform Transform { get; }

        public Element Symbol { get; }

        public GeometryElement GetInstanceGeometry() => SymbolGeometry.GetTransformed(Transform);

        public GeometryElement GetInstanceGeometry(Transform transform) => SymbolGeometry.GetTransformed(transform.Multiply(Transform));

        internal override IEnumerable<XYZ> BoundingPoints() => GetInstanceGeometry().BoundingPoints();

        internal override GeometryObject TransformedBy(Transform transform) => new GeometryInstance(SymbolGeometry, transform.Multiply(Transform), Symbol);
    }
}
