// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    // point' = Origin + x * BasisX + y * BasisY + z * BasisZ
    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        /// <summary>
        /// Determinant and HasReflection are internal in this stub, whereas Revit's Transform
        /// exposes both as public properties.
        /// </summary>
        internal double Determinant => BasisX.TripleProduct(BasisY, BasisZ);

        internal bool HasReflection => Determinant < 0.0;

        public static Transform CreateTranslation(XYZ vector) => new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        // Rodrigues' rotation about the axis through the point.
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            if (k.IsZeroLength())
                throw new Exceptions.ArgumentException("The axis has zero length.");
            Func<XYZ, XYZ> rotate = v => v.Multiply(Math.Cos(angle)).Add(k.CrossProduct(v).Multiply(Math.Sin(angle))).Add(k.Multiply(k.DotProduct(v) * (1.0 - Math.Cos(angle))));
            var rotation = new Transform(XYZ.Zero, rotate(XYZ.BasisX), rotate(XYZ.BasisY), rotate(XYZ.BasisZ));
            rotation.Origin = origin.Subtract(rotation.OfVector(origin));
            return rotation;
        }

        public XYZ OfPoint(XYZ point) => Origin.Add(OfVector(point));

        public XYZ OfVector(XYZ vec) => BasisX.Multiply(vec.X).Add(BasisY.Multiply(vec.Y)).Add(BasisZ.Multiply(vec.Z));

        // this * right: applies right first, then this.
        public Transform Multiply(Transform right)
        {
            return new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
        }

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);

        public Transform Inverse
        {
            get
            {
                double det = Determinant;
                if (Math.Abs(det) < 1.0e-15)
                    throw new Exceptions.InvalidOperationException("The transform cannot be inverted.");
                // Rows of the inverse matrix are the cross products of the columns divided by det.
                XYZ r0 = BasisY.CrossProduct(BasisZ).Divide(det);
                XYZ r1 = BasisZ.CrossProduct(BasisX).Divide(det);
                XYZ r2 = BasisX.CrossProduct(BasisY).Divide(det);
                var inverse = new Transform(XYZ.Zero, new XYZ(r0.X, r1.X, r2.X), new XYZ(r0.Y, r1.Y, r2.Y), new XYZ(r0.Z, r1.Z, r2.Z));
                inverse.Origin = inverse.OfVector(Origin).Negate();
                return inverse;
            }
        }
    }
}
