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

        // host side: a round pipe connector (with isDuct a round duct connector) of the family
        // document; z of the system points out of the family; the radius, the diameter and the
        // flow direction ((int)FlowDirectionType) are parameters of the connector element
        public ConnectorElement(Document familyDocument, bool isDuct, Transform coordinateSystem, double radius, FlowDirectionType flowDirection)
            : this(familyDocument, isDuct ? Domain.DomainHvac : Domain.DomainPiping, ConnectorProfileType.Round, coordinateSystem, radius, 0.0, 0.0)
        {
            AddParameter(new InternalDefinition(BuiltInParameter.CONNECTOR_RADIUS, "Radius", isDuct ? ParameterType.HVACDuctSize : ParameterType.PipeSize), false, radius);
            AddParameter(new InternalDefinition(BuiltInParameter.CONNECTOR_DIAMETER, "Diameter", isDuct ? ParameterType.HVACDuctSize : ParameterType.PipeSize), false, 2.0 * radius);
            AddParameter(new InternalDefinition(isDuct ? BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM : BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, "Flow Direction", ParameterType.Integer), false, (int)flowDirection);
        }

        private Transform system;

        // The flow direction parameter's value; bidirectional when there is none.
        internal FlowDirectionType FlowDirection => (FlowDirectionType)((get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM) ?? get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM))?.AsInteger() ?? 0);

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
