// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point, double parameter, double distance)
        {
            XYZPoint = point;
            Parameter = parameter;
            Distance = distance;
        }

        public XYZ XYZPoint { get; }
        public double Parameter { get; }
        public double Distance { get; }
    }

    // A curve over a parameter range; bound curves run from end 0 to end 1.
    public abstract class Curve : GeometryObject
    {
        internal double start;
        internal double end;

        public bool IsBound { get; internal set; } = true;

        internal double GetEndParameter(int index)
        {
            CheckEnd(index);
            return index == 0 ? start : end;
        }

        public XYZ GetEndPoint(int index)
        {
            CheckEnd(index);
            if (!IsBound)
                throw new Exceptions.InvalidOperationException("An unbound curve has no end points.");
            return PointAt(index == 0 ? start : end);
        }

        private static void CheckEnd(int index)
        {
            if (index != 0 && index != 1)
                throw new Exceptions.ArgumentException("The end index must be 0 or 1.");
        }

        public double Length => IsBound ? LengthOf(start, end) : double.PositiveInfinity;

        /// <summary>
        /// This stub also evaluates a normalized parameter on an unbound curve, whereas Revit
        /// throws for normalized evaluation of an unbound curve.
        /// </summary>
        public XYZ Evaluate(double parameter, bool normalized)
        {
            return PointAt(normalized ? start + parameter * (end - start) : parameter);
        }

        // The nearest point on the curve (within its bounds when bound).
        public IntersectionResult Project(XYZ point)
        {
            double parameter = Nearest(point);
            XYZ onCurve = PointAt(parameter);
            return new IntersectionResult(onCurve, parameter, onCurve.DistanceTo(point));
        }

        public Curve Clone() => Copy();

        public Curve CreateTransformed(Transform transform) => Transformed(transform);

        /// <summary>
        /// This is internal in the stub, while Revit's Curve.CreateReversed is public, so add-in
        /// code cannot call it against this stub.
        /// </summary>
        internal Curve CreateReversed() => Reversed();

        // Points along the curve, the ends included.
        public IList<XYZ> Tessellate()
        {
            int segments = Segments();
            var points = new List<XYZ>(segments + 1);
            for (int i = 0; i <= segments; i++)
                points.Add(PointAt(start + (end - start) * i / segments));
            return points;
        }

        internal abstract XYZ PointAt(double parameter);
        internal abstract double LengthOf(double from, double to);
        internal abstract double Nearest(XYZ point);
        internal abstract int Segments();
        internal abstract Curve Copy();
        internal abstract Curve Transformed(Transform transform);
        internal abstract Curve Reversed();
    }

    // P(t) = Origin + t * Direction, Direction of unit length.
    public class Line : Curve
    {
        private Line(XYZ origin, XYZ direction, double start, double end, bool bound)
        {
            Origin = origin;
            Direction = direction;
            this.start = start;
            this.end = end;
            IsBound = bound;
        }

        public XYZ Origin { get; }

        public XYZ Direction { get; }

        // Lines shorter than Revit's short curve tolerance (1/256 ft) are refused.
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double length = endpoint1.DistanceTo(endpoint2);
            if (length < 1.0 / 256.0)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2.Subtract(endpoint1).Normalize(), 0.0, length, true);
        }

        internal override XYZ PointAt(double parameter) => Origin.Add(Direction.Multiply(parameter));
        internal override double LengthOf(double from, double to) => Math.Abs(to - from);

        internal override double Nearest(XYZ point)
        {
            double t = point.Subtract(Origin).DotProduct(Direction);
            return IsBound ? Math.Max(start, Math.Min(end, t)) : t;
        }

        internal override int Segments() => 1;
        internal override Curve Copy() => new Line(Origin, Direction, start, end, IsBound);

        internal override Curve Transformed(Transform transform)
        {
            XYZ direction = transform.OfVector(Direction);
            double scale = direction.GetLength();
            return new Line(transform.OfPoint(Origin), direction.Normalize(), start * scale, end * scale, IsBound);
        }

        internal override Curve Reversed() => new Line(PointAt(end), Direction.Negate(), 0.0, end - start, IsBound);
    }

    // P(t) = Center + Radius * (cos t * XDirection + sin t * YDirection), Normal = X x Y.
    public class Arc : Curve
    {
        private Arc(XYZ center, double radius, XYZ xDirection, XYZ yDirection, double start, double end)
        {
            Center = center;
            Radius = radius;
            XDirection = xDirection;
            YDirection = yDirection;
            this.start = start;
            this.end = end;
        }

        public XYZ Center { get; }
        public double Radius { get; }
        internal XYZ XDirection { get; }
        internal XYZ YDirection { get; }
        public XYZ Normal => XDirection.CrossProduct(YDirection);

        internal static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            if (radius <= 0.0)
                throw new Exceptions.ArgumentException("The radius must be positive.");
            if (endAngle <= startAngle)
                throw new Exceptions.ArgumentException("The end angle must be greater than the start angle.");
            return new Arc(center, radius, xAxis.Normalize(), yAxis.Normalize(), startAngle, endAngle);
        }

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
        {
            return Create(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);
        }

        internal override XYZ PointAt(double t) => Center.Add(XDirection.Multiply(Radius * Math.Cos(t))).Add(YDirection.Multiply(Radius * Math.Sin(t)));
        internal override double LengthOf(double from, double to) => Radius * Math.Abs(to - from);

        internal override double Nearest(XYZ point)
        {
            XYZ d = point.Subtract(Center);
            double t = Math.Atan2(d.DotProduct(YDirection), d.DotProduct(XDirection));
            while (t < start)
                t += 2.0 * Math.PI;
            if (!IsBound || t <= end)
                return t;
            return PointAt(start).DistanceTo(point) <= PointAt(end).DistanceTo(point) ? start : end;
        }

        /// <summary>
        /// Arcs are cut into fixed steps of at most 10 degrees, so a half circle (pi wide) gives 18
        /// segments and 19 tessellation points; Revit instead chooses the point count from its own
        /// tolerances.
        /// </summary>
        internal override int Segments() => Math.Max(2, (int)Math.Ceiling((end - start) / (Math.PI / 18.0)));
        internal override Curve Copy() => new Arc(Center, Radius, XDirection, YDirection, start, end) { IsBound = IsBound };

        internal override Curve Transformed(Transform transform)
        {
            XYZ x = transform.OfVector(XDirection);
            double scale = x.GetLength();
            return new Arc(transform.OfPoint(Center), Radius * scale, x.Normalize(), transform.OfVector(YDirection).Normalize(), start, end) { IsBound = IsBound };
        }

        internal override Curve Reversed() => new Arc(Center, Radius, XDirection, YDirection.Negate(), -end, -start) { IsBound = IsBound };
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (Curve curve in curves)
                loop.Append(curve);
            return loop;
        }

        public void Append(Curve curve)
        {
            if (curves.Count > 0 && !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1.0e-6))
                throw new Exceptions.ArgumentException("The curve does not continue the loop.");
            curves.Add(curve);
        }

        public bool IsOpen() => curves.Count == 0 || !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curves[0].GetEndPoint(0), 1.0e-6);

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
