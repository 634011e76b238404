// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    public abstract class Location
    {
        internal Element Owner { get; set; }

        public abstract bool Move(XYZ translation);

        public abstract bool Rotate(Line axis, double angle);

        // Moves the location by the transform, through the owner's change log.
        internal abstract void Apply(Transform transform);
    }

    public class LocationPoint : Location
    {
        private XYZ point;
        private double rotation;

        internal LocationPoint(XYZ point, double rotation = 0.0)
        {
            this.point = point;
            this.rotation = rotation;
        }

        public XYZ Point
        {
            get => point;
            set => Change(value, rotation);
        }

        // The angle about the z axis, counterclockwise from the x axis.
        public double Rotation => rotation;

        public override bool Move(XYZ translation)
        {
            Change(point.Add(translation), rotation);
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            Transform rotate = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
            // Only a turn about a vertical axis changes the rotation in plan.
            double z = axis.Direction.Normalize().Z;
            double newRotation = System.Math.Abs(System.Math.Abs(z) - 1.0) < 1.0e-9 ? rotation + System.Math.Sign(z) * angle : rotation;
            Change(rotate.OfPoint(point), newRotation);
            (Owner as FamilyInstance)?.RotateOrientation(rotate);
            (Owner as ConnectorElement)?.RotateSystem(rotate);
            return true;
        }

        internal override void Apply(Transform transform)
        {
            Change(transform.OfPoint(point), rotation);
        }

        private void Change(XYZ newPoint, double newRotation)
        {
            XYZ oldPoint = point;
            double oldRotation = rotation;
            Owner.Document.RecordChange(() => { point = oldPoint; rotation = oldRotation; }, ChangeKind.Modified, Owner.Id);
            point = newPoint;
            rotation = newRotation;
        }
    }

    /// <summary>
    /// This LocationCurve has no join handling, whereas Revit's has get_JoinType and
    /// get_ElementsAtJoin.
    /// </summary>
    public class LocationCurve : Location
    {
        private Curve curve;

        internal LocationCurve(Curve curve)
        {
            this.curve = curve;
        }

        public Curve Curve
        {
            get => curve;
            set => Change(value);
        }

        public override bool Move(XYZ translation)
        {
            Change(curve.CreateTransformed(Transform.CreateTranslation(translation)));
            return true;
        }

        public override bool Rotate(Line axis, double angle)
        {
            Change(curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)));
            return true;
        }

        internal override void Apply(Transform transform)
        {
            Change(curve.CreateTransformed(transform));
        }

        private void Change(Curve newCurve)
        {
            Curve oldCurve = curve;
            Owner.Document.RecordChange(() => curve = oldCurve, ChangeKind.Modified, Owner.Id);
            curve = newCurve;
        }
    }
}
