// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // A triangle mesh: vertices and index triples.
    public class Mesh : GeometryObject
    {
        private readonly List<XYZ> vertices;
        private readonly List<int[]> triangles;

        internal Mesh(IList<XYZ> vertices, IList<int[]> triangles, ElementId materialElementId)
        {
            this.vertices = vertices.ToList();
            this.triangles = triangles.ToList();
            MaterialElementId = materialElementId ?? ElementId.InvalidElementId;
        }

        public IList<XYZ> Vertices => vertices.ToList();

        public int NumTriangles => triangles.Count;

        public ElementId MaterialElementId { get; }

        public MeshTriangle get_Triangle(int index) => new MeshTriangle(this, triangles[index]);

        public Mesh get_Transformed(Transform transform) => new Mesh(vertices.Select(transform.OfPoint).ToList(), triangles, MaterialElementId);

        internal override IEnumerable<XYZ> BoundingPoints() => vertices;

        internal override GeometryObject TransformedBy(Transform transform) => get_Transformed(transform);
    }

    public class MeshTriangle
    {
        private readonly Mesh mesh;
        private readonly int[] indices;

        internal MeshTriangle(Mesh mesh, int[] indices)
        {
            this.mesh = mesh;
            this.indices = indices;
        }

        public int get_Index(int index) => indices[index];
    }

    public class Edge : GeometryObject
    {
        private readonly Curve curve;

        internal Edge(Curve curve)
        {
            this.curve = curve;
        }

        public Curve AsCurve() => curve.Clone();
    }

    // A face with a polygonal boundary (its outer loop).
    public class Face : GeometryObject
    {
        internal readonly List<XYZ> boundary;

        internal Face(IList<XYZ> boundary, ElementId materialElementId)
        {
            this.boundary = boundary.ToList();
            MaterialElementId = materialElementId ?? ElementId.InvalidElementId;
        }

        public ElementId MaterialElementId { get; }

        // The element the face belongs to (when it is an element's face).
        internal ElementId OwnerId { get; set; }

        /// <summary>
        /// This stub always builds a reference, whereas in Revit a face's Reference is null unless
        /// the geometry was read with Options.ComputeReferences set.
        /// </summary>
        public Reference Reference => new Reference(OwnerId ?? ElementId.InvalidElementId, ElementId.InvalidElementId, null) { GeometryObject = this };

        internal double Area
        {
            get
            {
                XYZ sum = XYZ.Zero;
                for (int i = 0; i < boundary.Count; i++)
                    sum = sum.Add(boundary[i].CrossProduct(boundary[(i + 1) % boundary.Count]));
                return sum.GetLength() / 2.0;
            }
        }

        // A fan of triangles over the boundary (the boundaries here are convex or star shaped).
        public Mesh Triangulate()
        {
            var triangles = new List<int[]>();
            for (int i = 1; i + 1 < boundary.Count; i++)
                triangles.Add(new[] { 0, i, i + 1 });
            return new Mesh(boundary, triangles, MaterialElementId);
        }

        /// <summary>
        /// This stub ignores the level of detail, so every value gives the same triangle fan, while
        /// Revit uses the value, from 0 to 1, to set how fine the mesh is.
        /// </summary>
        public Mesh Triangulate(double levelOfDetail) => Triangulate();

        internal virtual Face TransformedFace(Transform transform) => new Face(boundary.Select(transform.OfPoint).ToList(), MaterialElementId) { OwnerId = OwnerId };

        internal override IEnumerable<XYZ> BoundingPoints() => boundary;

        internal override GeometryObject TransformedBy(Transform transform) => TransformedFace(transform);
    }

    public class PlanarFace : Face
    {
        internal PlanarFace(IList<XYZ> boundary, ElementId materialElementId) : base(boundary, materialElementId)
        {
        }

        public XYZ FaceNormal
        {
            get
            {
                XYZ sum = XYZ.Zero;
                for (int i = 0; i < boundary.Count; i++)
                    sum = sum.Add(boundary[i].CrossProduct(boundary[(i + 1) % boundary.Count]));
                return sum.Normalize();
            }
        }

        internal override Face TransformedFace(Transform transform) => new PlanarFace(boundary.Select(transform.OfPoint).ToList(), MaterialElementId) { OwnerId = OwnerId };
    }

    // A closed solid bounded by planar faces whose boundaries run counterclockwise seen from outside.
    public class Solid : GeometryObject
    {
        private readonly List<Face> faces;

        internal Solid(IEnumerable<Face> faces)
        {
            this.faces = faces.ToList();
        }

        public FaceArray Faces
        {
            get
            {
                var array = new FaceArray();
                foreach (Face face in faces)
                    array.Append(face);
                return array;
            }
        }

        public double SurfaceArea => faces.Sum(f => f.Area);

        // By the divergence theorem over the faces' triangle fans.
        public double Volume
        {
            get
            {
                double volume = 0.0;
                foreach (Face face in faces)
                    for (int i = 1; i + 1 < face.boundary.Count; i++)
                        volume += face.boundary[0].TripleProduct(face.boundary[i], face.boundary[i + 1]);
                return volume / 6.0;
            }
        }

        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Around(BoundingPoints());

        internal override IEnumerable<XYZ> BoundingPoints() => faces.SelectMany(f => f.boundary);

        internal override GeometryObject TransformedBy(Transform transform) => SolidUtils.CreateTransformed(this, transform);

        internal IEnumerable<Face> FaceList => faces;
    }

    public class PolyLine : GeometryObject
    {
        private readonly List<XYZ> coordinates;

        private PolyLine(IList<XYZ> coordinates)
        {
            this.coordinates = coordinates.ToList();
        }

        internal static PolyLine Create(IList<XYZ> coordinates) => new PolyLine(coordinates);

        public IList<XYZ> GetCoordinates() => coordinates.ToList();

        internal override IEnumerable<XYZ> BoundingPoints() => coordinates;

        internal override GeometryObject TransformedBy(Transform transform) => new PolyLine(coordinates.Select(transform.OfPoint).ToList());
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> items = new List<Face>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public Face get_Item(int index) => items[index];
        public void Append(Face item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public static class SolidUtils
    {
        /// <summary>
        /// This stub accepts any transform, whereas Revit throws when the transform is not
        /// conformal.
        /// </summary>
        public static Solid CreateTransformed(Solid solid, Transform transform)
        {
            bool flip = transform.HasReflection;
            return new Solid(solid.FaceList.Select(f =>
            {
                Face moved = f.TransformedFace(transform);
                if (flip)
                    moved.boundary.Reverse();
                return moved;
            }));
        }
    }

    public static class GeometryCreationUtilities
    {
        // Extrudes closed profile loops (the first is the outer one) along the direction by the
        // distance; curved edges are followed by their tessellation.
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            if (profileLoops == null || profileLoops.Count == 0)
                throw new Exceptions.ArgumentException("No profile loops.");
            if (extrusionDist <= 0.0 || extrusionDir.IsZeroLength())
                throw new Exceptions.ArgumentException("The extrusion distance must be positive.");
            XYZ offset = extrusionDir.Normalize().Multiply(extrusionDist);
            var faces = new List<Face>();
            for (int loopIndex = 0; loopIndex < profileLoops.Count; loopIndex++)
            {
                CurveLoop loop = profileLoops[loopIndex];
                // This stub checks only that each loop is closed; Revit also throws when the loops
                // are not planar and coplanar or when they intersect, whereas here such loops
                // still yield faces.
                if (loop.IsOpen())
                    throw new Exceptions.ArgumentException("The profile loop is not closed.");
                var points = new List<XYZ>();
                foreach (Curve curve in loop)
                {
                    IList<XYZ> tessellation = curve.Tessellate();
                    for (int i = 0; i < tessellation.Count - 1; i++)
                        points.Add(tessellation[i]);
                }
                // The outer loop runs counterclockwise about the extrusion direction, holes clockwise.
                XYZ normal = XYZ.Zero;
                for (int i = 0; i < points.Count; i++)
                    normal = normal.Add(points[i].CrossProduct(points[(i + 1) % points.Count]));
                if ((normal.DotProduct(extrusionDir) < 0.0) == (loopIndex == 0))
                    points.Reverse();
                var bottom = new List<XYZ>(points);
                bottom.Reverse();
                faces.Add(new PlanarFace(bottom, null));
                faces.Add(new PlanarFace(points.Select(p => p.Add(offset)).ToList(), null));
                for (int i = 0; i < points.Count; i++)
                {
                    XYZ a = points[i], b = points[(i + 1) % points.Count];
                    faces.Add(new PlanarFace(new List<XYZ> { a, b, b.Add(offset), a.Add(offset) }, null));
                }
            }
            return new Solid(faces);
        }
    }
}
