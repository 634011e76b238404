using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public static class PlaneUtils
    {
        /// <summary>
        /// Create Plane from an XYZ normal and one of its points
        /// </summary>
        public static Plane CreatePlaneByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            return Plane.CreateByNormalAndOrigin(normal, origin);
        }
    }
}
