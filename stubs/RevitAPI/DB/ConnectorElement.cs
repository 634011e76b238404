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
            this.radius = radius;
            this.width = width;
            this.height = height;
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

        private double radius, width, height;

        public double Radius
        {
            get => radius;
            set => Change(radius, value, v => radius = v);
        }

        public double Width
        {
            get => width;
            set => Change(width, value, v => width = v);
        }

        public double Height
        {
            get => height;
            set => Change(height, value, v => height = v);
        }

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

        // The system the connector was created for (a PipeSystemType, DuctSystemType or
        // ElectricalSystemType).
        internal System.Enum SystemType { get; private set; }

        public static ConnectorElement CreatePipeConnector(Document familyDocument, Plumbing.PipeSystemType pipeSystemType, Reference planarFace)
        {
            return Create(familyDocument, Domain.DomainPiping, ConnectorProfileType.Round, pipeSystemType, planarFace, BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, ParameterType.PipingFlow);
        }

        public static ConnectorElement CreateDuctConnector(Document familyDocument, Mechanical.DuctSystemType ductSystemType, ConnectorProfileType profileShape, Reference planarFace)
        {
            return Create(familyDocument, Domain.DomainHvac, profileShape, ductSystemType, planarFace, BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, ParameterType.HVACAirflow);
        }

        public static ConnectorElement CreateElectricalConnector(Document familyDocument, Electrical.ElectricalSystemType electricalSystemType, Reference planarFace)
        {
            return Create(familyDocument, Domain.DomainElectrical, ConnectorProfileType.Invalid, electricalSystemType, planarFace, BuiltInParameter.INVALID, ParameterType.Invalid);
        }

        // A connector on a planar face of a form of the family: its origin is the face's centre,
        // its z axis the face's normal. Pipe and duct connectors carry their flow direction (the
        // (int)FlowDirectionType) and their flow.
        private static ConnectorElement Create(Document familyDocument, Domain domain, ConnectorProfileType shape, System.Enum systemType, Reference planarFace,
            BuiltInParameter flowDirectionParameter, ParameterType flowType)
        {
            if (!familyDocument.IsFamilyDocument)
                throw new Exceptions.InvalidOperationException("Connectors can only be created in a family document.");
            PlanarFace face = planarFace?.GeometryObject as PlanarFace;
            if (face == null)
                throw new Exceptions.ArgumentException("The reference is not a planar face.");
            XYZ centre = XYZ.Zero;
            foreach (XYZ point in face.boundary)
                centre = centre.Add(point);
            centre = centre.Divide(face.boundary.Count);
            XYZ basisZ = face.FaceNormal;
            XYZ basisX = (face.boundary[0] - centre).Normalize();
            Transform system = Transform.Identity;
            system.Origin = centre;
            system.BasisX = basisX;
            system.BasisY = basisZ.CrossProduct(basisX);
            system.BasisZ = basisZ;
            var connector = new ConnectorElement(familyDocument, domain, shape, system, 0.0, 0.0, 0.0) { SystemType = systemType };
            if (flowDirectionParameter != BuiltInParameter.INVALID)
                connector.AddParameter(new InternalDefinition(flowDirectionParameter, "Flow Direction", ParameterType.Integer), false, (int)FlowDirectionType.Bidirectional);
            if (flowType != ParameterType.Invalid)
                connector.AddParameter(new InternalDefinition(BuiltInParameter.RBS_FLOW_PARAM, "Flow", flowType), false, 0.0);
            return connector;
        }
    }
}
