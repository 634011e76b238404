/*
 * Pairs a mesh with its host's unique id and an optional colour; only the colour can be replaced
 * after construction, and it defaults to null.
 */
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public class TriangulatedFace
    {
        public TriangulatedFace(Mesh mesh, string uniqueHostId, RGBA color = null)
        {
            Mesh = mesh;
            UniqueHostId = uniqueHostId;
            Color = color;
        }

        public Mesh Mesh { get; private set; }

        public string UniqueHostId { get; private set; }

        public RGBA Color { get; set; }
    }
}
