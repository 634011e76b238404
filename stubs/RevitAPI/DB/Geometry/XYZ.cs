// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() : this(0.0, 0.0, 0.0) { }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero => new XYZ(0.0, 0.0, 0.0);
        public static XYZ BasisX => new XYZ(1.0, 0.0, 0.0);
        public static XYZ BasisY => new XYZ(0.0, 1.0, 0.0);
        public static XYZ BasisZ => new XYZ(0.0, 0.0, 1.0);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);

        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);

        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);

        public XYZ Divide(double value)
        {
            if (Math.Abs(value) < double.Epsilon)
                throw new Exceptions.ArgumentException("Division by zero.");
            return new XYZ(X / value, Y / value, Z / value);
        }

        public XYZ Negate() => new XYZ(-X, -Y, -Z);

        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;

        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);

        /// <summary>
        /// TripleProduct is internal here, whereas Revit's XYZ offers it as a public method.
        /// </summary>
        internal double TripleProduct(XYZ middle, XYZ right) => DotProduct(middle.CrossProduct(right));

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double DistanceTo(XYZ source) => Subtract(source).GetLength();

        // A zero length vector stays zero.
        public XYZ Normalize()
        {
            double length = GetLength();
            return length < 1.0e-12 ? new XYZ(0.0, 0.0, 0.0) : new XYZ(X / length, Y / length, Z / length);
        }

        public bool IsZeroLength() => GetLength() < 1.0e-9;

        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1.0e-9);

        public bool IsAlmostEqualTo(XYZ source, double tolerance)
        {
            return Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance && Math.Abs(Z - source.Z) <= tolerance;
        }

        // The angle between the vectors, 0 to pi.
        public double AngleTo(XYZ source)
        {
            double lengths = GetLength() * source.GetLength();
            if (lengths < 1.0e-24)
                return 0.0;
            return Math.Atan2(CrossProduct(source).GetLength(), DotProduct(source));
        }

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000}, {2:0.000000000})", X, Y, Z);
        }
    }

    /// <summary>
    /// This UV has only lengths, distances, comparison and text, whereas Revit's UV also has
    /// arithmetic such as Add, Subtract, Multiply, Normalize and DotProduct.
    /// </summary>
    public class UV
    {
        public UV() : this(0.0, 0.0) { }

        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }

        public double GetLength() => Math.Sqrt(U * U + V * V);

        public double DistanceTo(UV source) => new UV(U - source.U, V - source.V).GetLength();

        public bool IsAlmostEqualTo(UV source) => IsAlmostEqualTo(source, 1.0e-9);

        public bool IsAlmostEqualTo(UV source, double tolerance) => Math.Abs(U - source.U) <= tolerance && Math.Abs(V - source.V) <= tolerance;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000})", U, V);
    }
}
