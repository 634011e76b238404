// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    public enum PartType
    {
        Undefined = 0,
        Normal = 1,
        JunctionElbow = 2,
        JunctionTee = 3,
        JunctionBranch = 4,
        DuctAccessoryMeasurementSensorPitotTube = 5,
    }

    // A connector in a family document; instances of the family get a connector for each.
    public class ConnectorElement : Element
    {
        private ConnectorElement linked;

        internal ConnectorElement(Document familyDocument, Domain domain, ConnectorProfileType shape, Transform coordinateSystem, double radius, double width, double height) : base(familyDocument)
        {
            Domain = domain;
            Shape = shape;
            Radius = radius;
            Width = width;
            Height = height;
            Category = familyDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Connectors);
            Location = new LocationPoint(coordinateSystem.Origin) { Owner = this };
            system = new Transform(coordinateSystem);
        }

        private Transform system;

        internal Domain Domain { get; }

        internal ConnectorProfileType Shape { get; }

        public double Radius { get; }

        public double Width { get; }

        internal double Height { get; }

        public Transform CoordinateSystem
        {
            get
            {
                Transform current = new Transform(system);
                current.Origin = ((LocationPoint)Location).Point;
                return current;
            }
        }

        public XYZ Origin => CoordinateSystem.Origin;

        public void SetLinkedConnectorElement(ConnectorElement otherConnector)
        {
            Change(linked, otherConnector, v => linked = v);
        }

        // Turns the connector's axes with a rotation of its location.
        internal void RotateSystem(Transform rotation)
        {
            Transform old = system;
            var turned = new Transform(system)
            {
                BasisX = rotation.OfVector(system.BasisX),
                BasisY = rotation.OfVector(system.BasisY),
                BasisZ = rotation.OfVector(system.BasisZ),
            };
            Change(old, turned, v => system = v);
        }
    }
}
