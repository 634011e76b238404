// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Plane : GeometryObject
    {
        private Plane(XYZ origin, XYZ xVec, XYZ yVec, XYZ normal)
        {
            Origin = origin;
            XVec = xVec;
            YVec = yVec;
            Normal = normal;
        }

        public XYZ Origin { get; }
        internal XYZ XVec { get; }
        internal XYZ YVec { get; }
        public XYZ Normal { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            if (n.IsZeroLength())
                throw new Exceptions.ArgumentException("The normal has zero length.");
            // Any x direction in the plane; the one nearest to the global X (or Y) axis.
            XYZ helper = Math.Abs(n.DotProduct(XYZ.BasisX)) < 0.9 ? XYZ.BasisX : XYZ.BasisY;
            XYZ x = helper.Subtract(n.Multiply(helper.DotProduct(n))).Normalize();
            return new Plane(origin, x, n.CrossProduct(x), n);
        }

        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            // Basis vectors that are not unit length are normalized and accepted in this stub,
            // whereas Revit requires orthogonal unit vectors and refuses others.
            XYZ x = basisX.Normalize();
            XYZ y = basisY.Normalize();
            if (Math.Abs(x.DotProduct(y)) > 1.0e-9 || x.IsZeroLength() || y.IsZeroLength())
                throw new Exceptions.ArgumentException("The basis vectors must be orthogonal unit vectors.");
            return new Plane(origin, x, y, x.CrossProduct(y));
        }

        public void Project(XYZ point, out UV uv, out double distance)
        {
            XYZ d = point.Subtract(Origin);
            uv = new UV(d.DotProduct(XVec), d.DotProduct(YVec));
            distance = Math.Abs(d.DotProduct(Normal));
        }
    }

    public class BoundingBoxXYZ
    {
        public BoundingBoxXYZ()
        {
        }

        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;

        // The box around points (in model coordinates, identity transform); null for no points.
        internal static BoundingBoxXYZ Around(IEnumerable<XYZ> points)
        {
            double minX = double.PositiveInfinity, minY = double.PositiveInfinity, minZ = double.PositiveInfinity;
            double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity, maxZ = double.NegativeInfinity;
            bool any = false;
            foreach (XYZ p in points)
            {
                any = true;
                minX = Math.Min(minX, p.X); minY = Math.Min(minY, p.Y); minZ = Math.Min(minZ, p.Z);
                maxX = Math.Max(maxX, p.X); maxY = Math.Max(maxY, p.Y); maxZ = Math.Max(maxZ, p.Z);
            }
            if (!any)
                return null;
            return new BoundingBoxXYZ { Min = new XYZ(minX, minY, minZ), Max = new XYZ(maxX, maxY, maxZ) };
        }

        // The eight corners in model coordinates.
        internal IEnumerable<XYZ> Corners()
        {
            for (int i = 0; i < 8; i++)
                yield return Transform.OfPoint(new XYZ((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z));
        }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint)
        {
            MinimumPoint = minimumPoint;
            MaximumPoint = maximumPoint;
        }

        public XYZ MinimumPoint { get; set; }

        public XYZ MaximumPoint { get; set; }
    }
}
