using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Common;

namespace pelriVio.UtilsMirror.Revit.LinMath
{
    /// <summary>
    /// Vector helpers working on Revit XYZ values.
    /// </summary>
    public class Geometry
    {
        /// <summary>
        /// Given an XYZ vector, finds another XYZ that isn't the same as vector
        /// and returns its cross product with the original vector.
        /// </summary>
        /// <param name="vector1"></param>
        /// <returns></returns>
        public static XYZ getArbitraryPerpendicularVector(XYZ vector1)
        {
            // If the original vector is zero, return zero.
            if (vector1.VectorIsAlmostEqualTo((XYZ.Zero)))
            {
                // A zero vector has no defined perpendicular, so zero is returned and the caller
                // must handle it.
                return XYZ.Zero;
            }
            // If the original vector is horizontal, the Z axis is perpendicular
            // to it, so no cross product is needed.
            else if (vector1.Z.IsAlmostZero())
                return XYZ.BasisZ;

            // Create a new vector that we can do a cross product with.
            XYZ vector2;

            // If y or z is not close to 0, we'll use the x axis vector
            if (!(vector1.Y.IsAlmostZero()) || !(vector1.Z.IsAlmostZero()))
                vector2 = new XYZ(1, 0, 0);
            // Otherwise we'll use the Y axis vector.
            else
                vector2 = new XYZ(0, 1, 0);

            // Cross product of the two vectors.
            return vector1.CrossProduct(vector2);
        }


    }
}
