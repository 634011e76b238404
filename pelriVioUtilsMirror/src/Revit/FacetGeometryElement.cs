/*
 * Walks an element's geometry once, during construction, and flattens it into a list of
 * transformed triangle meshes and a list of tessellated polylines. The constructor builds geometry
 * Options and passes the element's GeometryElement to AddGeometryObjects, which dispatches each
 * object by its type. Solids split into faces, faces are triangulated and coloured from their
 * material, instances recurse into their symbol geometry with a combined transform, and edges,
 * curves and profiles become point lists. StreamTriangles later packs every collected face into
 * one shared vertex buffer and one index buffer, shifting each face's indices past the vertices
 * written before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Gathers element geometry into transformed triangle meshes and tessellated polylines for
    /// DirectContext3D drawing.
    /// </summary>
    public class FacetGeometryElement : IMeshProvider
    {
        /// <summary>
        /// Faces in the order they were added; StreamTriangles walks this list three times and
        /// relies on the order being the same each time.
        /// </summary>
        private readonly List<TriangulatedFace> faces_;
        /// <summary>
        /// Each entry holds one curve's tessellated points, already mapped into output coordinates.
        /// </summary>
        private List<List<XYZ>> curves_;
        /// <summary>
        /// Starts null, and all geometry is added inside the constructor, so faces gathered there
        /// use Face.Triangulate() with no argument.
        /// </summary>
        private double? levelOfDetail_;

        public FacetGeometryElement(Element element, Transform transform = null,
                                    ViewDetailLevel viewLevelOfDetail = ViewDetailLevel.Medium, bool includeNonVisibleObjects = false)
        {
            faces_ = new List<TriangulatedFace>();
            curves_ = new List<List<XYZ>>();
            levelOfDetail_ = null;
            // Element must be set before any geometry is added, because AddFace and AddMesh read
            // its Document and UniqueId.
            Element = element;
            // Bounding box is taken untransformed, even when a transform is passed for the
            // geometry.
            BoundingBox = element.get_BoundingBox(null);

            // A null transform leaves the geometry in the element's own coordinates.
            Transform t = transform ?? Transform.Identity;

            // Detail level and the visibility flag pass through as given, and references are not
            // requested.
            Options options = new Options
            {
                DetailLevel = viewLevelOfDetail,
                ComputeReferences = false,
                IncludeNonVisibleObjects = includeNonVisibleObjects
            };

            // get_Geometry may return null, which AddGeometryElement treats as no geometry.
            AddGeometryElement(element.get_Geometry(options), t);
        }

        public double? LevelOfDetail
        {
            get
            {
                return levelOfDetail_;
            }
            set
            {
                // Null is allowed and means default triangulation; otherwise 0 to 1 inclusive.
                if (value < 0.0 || value > 1.0)
                    throw new ArgumentException("level of detail needs to be between 0 and 1.", "LevelOfDetail");

                // For example, 0.5 is stored, while -0.1 or 1.5 throws before anything is stored.
                levelOfDetail_ = value;
            }
        }

        #region privates

        void AddGeometryElement(GeometryElement geometryElement, Transform transform)
        {
            if (geometryElement == null)
                return;

            AddGeometryObjects(geometryElement, transform);
        }

        /// <summary>
        /// Unlisted geometry types such as points are ignored.
        /// </summary>
        void AddGeometryObjects(IEnumerable<GeometryObject> objects, Transform transform)
        {
            // Recursion through GeometryElement and GeometryInstance carries the accumulated
            // transform downward, so nested geometry ends up in the outer coordinates.
            foreach (GeometryObject geometryObject in objects)
            {
                if (geometryObject is Solid)
                    AddSolid(geometryObject as Solid, transform);
                else if (geometryObject is Face)
                    AddFace(geometryObject as Face, transform);
                else if (geometryObject is Mesh)
                    AddMesh(geometryObject as Mesh, transform);
                else if (geometryObject is GeometryElement)
                    AddGeometryElement(geometryObject as GeometryElement, transform);
                else if (geometryObject is GeometryInstance)
                    AddInstance(geometryObject as GeometryInstance, transform);
                else if (geometryObject is Edge)
                    AddCurve((geometryObject as Edge).AsCurve(), transform);
                else if (geometryObject is Curve)
                    AddCurve(geometryObject as Curve, transform);
                else if (geometryObject is Profile)
                    AddProfile(geometryObject as Profile, transform);
            }
        }

        void AddSolid(Solid solid, Transform transform)
        {
            if (solid == null)
                return;

            // Each face of the solid goes through AddFace separately, so it is triangulated and
            // coloured on its own.
            foreach (Face face in solid.Faces)
                AddFace(face, transform);
        }

        void AddFace(Face face, Transform transform)
        {
            if (face == null)
                return;

            Mesh mesh = null;
            // LevelOfDetail is read at triangulation time, so setting it after construction does
            // not change faces already added.
            if (!LevelOfDetail.HasValue)
                mesh = face?.Triangulate();
            else
                mesh = face?.Triangulate(LevelOfDetail.Value);

            if (mesh != null)
            {
                RGBA color = null;
                // A face with no material, or whose material id does not resolve to a Material,
                // keeps a null colour.
                if (face.MaterialElementId != ElementId.InvalidElementId)
                {
                    Material mat = Element.Document.GetElement(face.MaterialElementId) as Material;
                    // Revit's transparency runs from 0 to 100; it is scaled by 2.55 and truncated
                    // to a byte, so 50 becomes 127.
                    if (mat != null)
                        color = new RGBA(mat.Color.Red, mat.Color.Green, mat.Color.Blue, (byte)(mat.Transparency * 2.55));
                }

                // The mesh is transformed before it is stored, so Faces holds output coordinates,
                // and each face is tagged with the element's UniqueId.
                faces_.Add(new TriangulatedFace(mesh.get_Transformed(transform), Element.UniqueId, color));
            }
        }

        void AddMesh(Mesh mesh, Transform transform)
        {
            if (mesh == null)
                return;

            // Raw meshes carry no colour.
            faces_.Add(new TriangulatedFace(mesh.get_Transformed(transform), Element.UniqueId, null));
        }

        void AddInstance(GeometryInstance geometryInstance, Transform transform)
        {
            // An instance with no symbol geometry contributes nothing.
            if (geometryInstance?.SymbolGeometry == null)
                return;

            // Instance transform applied first, then the outer transform, so nested instances
            // stack correctly.
            Transform trans = transform.Multiply(geometryInstance.Transform);
            AddGeometryObjects(geometryInstance.SymbolGeometry, trans);
        }

        void AddProfile(Profile profile, Transform transform)
        {
            if (profile?.Curves == null)
                return;

            foreach (Curve curve in profile.Curves)
                AddCurve(curve, transform);
        }

        void AddCurve(Curve curve, Transform transform)
        {
            // Unbound curves have no finite ends to tessellate and are skipped.
            if (curve == null || !curve.IsBound)
                return;

            // tesselates curve
            IList<XYZ> points = curve.Tessellate();
            // Each tessellated point is mapped through the transform in order, which keeps the
            // curve's point sequence.
            List<XYZ> transformed = new List<XYZ>();
            foreach (XYZ point in points)
                transformed.Add(transform.OfPoint(point));

            curves_.Add(transformed);
        }

        #endregion

        #region IMeshProvider implementation

        public BoundingBoxXYZ BoundingBox { get; private set; }
        public Element Element { get; private set; }
        /// <summary>
        /// Exposes the internal list itself as read-only rather than a snapshot.
        /// </summary>
        public IReadOnlyList<TriangulatedFace> Faces
        {
            get
            {
                return faces_;
            }
        }

        public IReadOnlyList<List<XYZ>> Curves
        {
            get
            {
                return curves_;
            }
        }

        public View View { get; set; }

        public bool RequiresTransparentPass
        {
            get => true;
        }

        public bool RequiresCameraChangePass
        {
            get => false;
        }

        /// <summary>
        /// Lines are never streamed; Curves is collected but not drawn here.
        /// </summary>
        void IMeshProvider.StreamLines(out int vertexCount, out VertexBuffer vertexBuffer, out int lineCount, out IndexBuffer indexBuffer)
        {
            vertexCount = 0;
            lineCount = 0;
            vertexBuffer = null;
            indexBuffer = null;
        }

        void IMeshProvider.StreamTriangles(out int vertexCount, out VertexBuffer vertexBuffer, out int triangleCount, out IndexBuffer indexBuffer)
        {
            vertexCount = 0;
            triangleCount = 0;

            // Totals size both buffers up front; they must match what the loops below write.
            foreach (TriangulatedFace face in Faces)
            {
                vertexCount += face.Mesh.Vertices.Count;
                triangleCount += face.Mesh.NumTriangles;
            }

            // With no triangles, no buffers are created and callers get nulls.
            if (triangleCount == 0)
            {
                vertexBuffer = null;
                indexBuffer = null;
                return;
            }

            // Create Vertex Buffer
            int vertexDoubleNumber = VertexPositionColored.GetSizeInFloats() * vertexCount;

            // indexOffset[k] is the first vertex of face k in the shared buffer, e.g. faces of 4
            // and 6 vertices give 0, 4, 10.
            List<long> indexOffset = new List<long>(Faces.Count);
            // The leading 0 is the first face's offset, and one entry is appended per face, so the
            // list ends up with Faces.Count + 1 entries.
            indexOffset.Add(0);

            vertexBuffer = new VertexBuffer(vertexDoubleNumber);
            // The buffer is mapped for writing before its stream is taken, and it stays mapped
            // until every vertex has been added.
            vertexBuffer.Map(vertexDoubleNumber);
            VertexStreamPositionColored xyzStream = vertexBuffer.GetVertexStreamPositionColored();

            foreach (TriangulatedFace face in Faces)
            {
                Mesh mesh = face.Mesh;
                var color = face.Color;

                foreach (XYZ point in mesh.Vertices)
                {
                    // Colour is read from each face, including faces whose colour is null.
                    xyzStream.AddVertex(new VertexPositionColored(point, color.ToColorWithTransparency()));
                }

                // Appended after this face's vertices are written, so the new entry is the
                // starting vertex of the next face.
                indexOffset.Add(indexOffset.Last() + mesh.Vertices.Count);
            }

            // Unmapped before the index buffer is built; the number of vertices written here
            // equals vertexCount from the first pass.
            vertexBuffer.Unmap();

            // Create Index Buffer
            int triangleIntDoubleNumber = triangleCount * IndexTriangle.GetSizeInShortInts();
            // Sized as triangleCount times the short-int size of one IndexTriangle, which matches
            // the triangle total counted in the first pass.
            indexBuffer = new IndexBuffer(triangleIntDoubleNumber);
            indexBuffer.Map(triangleIntDoubleNumber);
            // index walks Faces in the same order as the vertex pass, so indexOffset[index] is the
            // current face's first vertex.
            int index = 0;
            IndexStreamTriangle triangleIndices = indexBuffer.GetIndexStreamTriangle();

            foreach (TriangulatedFace face in Faces)
            {
                Mesh mesh = face.Mesh;
                long indexOffsetValue = indexOffset[index];

                for (int i = 0; i < mesh.NumTriangles; i++)
                {
                    MeshTriangle triangle = mesh.get_Triangle(i);
                    // Mesh-local indices are shifted by the face offset so they address the shared
                    // vertex buffer.
                    triangleIndices.AddTriangle(new IndexTriangle((int)(indexOffsetValue + triangle.get_Index(0)),
                                                                  (int)(indexOffsetValue + triangle.get_Index(1)),
                                                                  (int)(indexOffsetValue + triangle.get_Index(2))));
                }

                index++;
            }

            // Both buffers are now filled and unmapped, and vertexCount and triangleCount report
            // their totals to the caller.
            indexBuffer.Unmap();
        }

        #endregion
    }
}
