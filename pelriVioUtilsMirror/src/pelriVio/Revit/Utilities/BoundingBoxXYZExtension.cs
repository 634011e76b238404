using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace pelriVio.Revit.Utilities
{
    public static class BoundingBoxXYZExtension
    {
        /// <summary>
        /// Returns true if the given the point is strictly inside the bounding box.
        /// </summary>
        public static bool Contains(this BoundingBoxXYZ bb, XYZ p) => ContainsWithTolerance(bb, p, 0.0);

        /// <summary>
        /// Returns true if the given the point is strictly inside the bounding box widened by some tolerance.
        /// </summary>
        public static bool ContainsWithTolerance(this BoundingBoxXYZ bb, XYZ p, double eps = 1E-06) =>
            bb.Min.X - eps < p.X && p.X < bb.Max.X + eps &&
            bb.Min.Y - eps < p.Y && p.Y < bb.Max.Y + eps &&
            bb.Min.Z - eps < p.Z && p.Z < bb.Max.Z + eps;


        /// <summary>
        /// Returns true if the given the bounding box is strictly inside the bounding box.
        /// </summary>
        public static bool Contains(this BoundingBoxXYZ bb, BoundingBoxXYZ bbOther) =>
            bb.Contains(bbOther.Min) && bb.Contains(bbOther.Max);

        /// <summary>
        /// Returns true if the given the bounding box is strictly inside the bounding box widened by some tolerance.
        /// </summary>
        public static bool ContainsWithTolerance(this BoundingBoxXYZ bb, BoundingBoxXYZ bbOther, double eps = 1E-06)
        {
            // Checks Min and Max only, in the box's own coordinates; Transform is ignored.
            return ContainsWithTolerance(bb, bbOther.Min, eps) && ContainsWithTolerance(bb, bbOther.Max, eps);
        }

        /// <summary>
        /// Returns the center point of the bounding box (arithmetic average of min and max).
        /// </summary>
        public static XYZ Center(this BoundingBoxXYZ bb)
            => bb.Min.Add(bb.Max).Multiply(0.5);

        [Obsolete("duplicate, see CalculateBoundingBox in namespace pelriVio.Revit.Utilities (RevitCommon)")]
        public static BoundingBoxXYZ GetBoundingBox(this IEnumerable<BoundingBoxXYZ> bbs)
        {
            // OfType removes null entries, so the null check in the loop never fires.
            bbs = bbs.OfType<BoundingBoxXYZ>();
            if (!bbs.Any()) return null;

            var minx = double.PositiveInfinity;
            var miny = double.PositiveInfinity;
            var minz = double.PositiveInfinity;
            var maxx = double.NegativeInfinity;
            var maxy = double.NegativeInfinity;
            var maxz = double.NegativeInfinity;

            foreach (BoundingBoxXYZ bb in bbs)
            {
                if (bb == null) continue;

                // All eight corners are moved into model coordinates, so that under a rotation the
                // extreme corners are among them.
                foreach (double x in new[] { bb.Min.X, bb.Max.X })
                    foreach (double y in new[] { bb.Min.Y, bb.Max.Y })
                        foreach (double z in new[] { bb.Min.Z, bb.Max.Z })
                        {
                            XYZ corner = bb.Transform.OfPoint(new XYZ(x, y, z));

                            minx = Math.Min(minx, corner.X);
                            miny = Math.Min(miny, corner.Y);
                            minz = Math.Min(minz, corner.Z);
                            maxx = Math.Max(maxx, corner.X);
                            maxy = Math.Max(maxy, corner.Y);
                            maxz = Math.Max(maxz, corner.Z);
                        }
            }

            // The merged box gets the default identity transform.
            var newbb = new BoundingBoxXYZ();
            newbb.Min = new XYZ(minx, miny, minz);
            newbb.Max = new XYZ(maxx, maxy, maxz);
            return newbb;
        }

        /// <summary>
        /// Extrudes the base rectangle at Min.Z upward by the box height, then applies the box's
        /// transform to move the solid into model coordinates. A zero height makes the extrusion
        /// fail.
        /// </summary>
        public static Solid CreateSolid(this BoundingBoxXYZ bbox)
        {
            XYZ pt1 = new XYZ(bbox.Min.X, bbox.Min.Y, bbox.Min.Z);
            XYZ pt2 = new XYZ(bbox.Max.X, bbox.Min.Y, bbox.Min.Z);
            XYZ pt3 = new XYZ(bbox.Max.X, bbox.Max.Y, bbox.Min.Z);
            XYZ pt4 = new XYZ(bbox.Min.X, bbox.Max.Y, bbox.Min.Z);

            var line1 = Line.CreateBound(pt1, pt2);
            var line2 = Line.CreateBound(pt2, pt3);
            var line3 = Line.CreateBound(pt3, pt4);
            var line4 = Line.CreateBound(pt4, pt1);

            List<Curve> curveList = new List<Curve>();
            curveList.Add(line1);
            curveList.Add(line2);
            curveList.Add(line3);
            curveList.Add(line4);
            double height = bbox.Max.Z - bbox.Min.Z;
            var cl = CurveLoop.Create(curveList);

            List<CurveLoop> curveLoopList = new List<CurveLoop>();
            curveLoopList.Add(cl);
            var sol = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoopList, XYZ.BasisZ, height);
            var solTransformed = SolidUtils.CreateTransformed(sol, bbox.Transform);

            return solTransformed;
        }
    }
}
