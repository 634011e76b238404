/*
 * Contract for geometry drawn through Revit's DirectContext3D: it reports a bounding box and which
 * passes it needs, and streams lines and triangles as vertex and index buffers with their counts.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.DirectContext3D;

namespace pelriVio.UtilsMirror.Revit
{
    public interface IMeshProvider
    {
        BoundingBoxXYZ BoundingBox { get; }
        bool RequiresTransparentPass { get; }
        bool RequiresCameraChangePass { get; }
        View View { get; set; }
        void StreamLines(out int vertexCount, out VertexBuffer vertexBuffer, out int lineCount, out IndexBuffer indexBuffer);
        void StreamTriangles(out int vertexCount, out VertexBuffer vertexBuffer, out int triangleCount, out IndexBuffer indexBuffer);
    }
}
