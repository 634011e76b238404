/*
 * Tolerance comparisons for 2D UV values: as points by distance after argument checks, and as
 * vectors through Revit's IsAlmostEqualTo.
 */
using System;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public static class UVExtensions
    {
        public static bool PointIsAlmostEqualTo(this UV p, UV q, double tol = 1.0E-09)
        {
            if (tol <= 0.0)
                throw new ArgumentException("tolerance needs to be positive");
            if (p == null)
                throw new ArgumentNullException("p");
            if (q == null)
                throw new ArgumentNullException("q");

            // The test is strictly below tol, so points exactly tol apart are unequal.
            return p.DistanceTo(q) < tol;
        }

        public static bool VectorIsAlmostEqualTo(this UV p, UV q, double tol = 1.0E-09) => p.IsAlmostEqualTo(q, tol);
    }
}
