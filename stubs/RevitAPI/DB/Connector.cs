// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ConnectorType
    {
        Invalid = 0,
        End = 1,
        Curve = 2,
        Physical = 19,
        Logical = 64,
    }

    public enum FlowDirectionType
    {
        Bidirectional,
        In,
        Out,
    }

    internal enum Domain
    {
        DomainUndefined,
        DomainHvac,
        DomainElectrical,
        DomainPiping,
        DomainCableTrayConduit,
    }

    public enum ConnectorProfileType
    {
        Invalid = -1,
        Round,
        Rectangular,
        Oval,
    }

    // A connection point of an MEP element; its coordinate system is in model coordinates, the z
    // axis points out of the element.
    public partial class Connector
    {
        private readonly List<Connector> refs = new List<Connector>();
        private readonly Transform localSystem;

        internal Connector(Element owner, int id, Transform localSystem, ConnectorType connectorType, Domain domain, ConnectorProfileType shape, double radius, double width, double height, FlowDirectionType direction)
        {
            Owner = owner;
            Id = id;
            this.localSystem = localSystem;
            ConnectorType = connectorType;
            Domain = domain;
            Shape = shape;
            Radius = radius;
            Width = width;
            Height = height;
            Direction = direction;
            AssignedFlowDirection = direction;
        }

        public Element Owner { get; }

        public int Id { get; }

        // For connectors of family instances: the family's connector element it comes from.
        internal ConnectorElement FamilyConnector { get; set; }

        public MEPConnectorInfo GetMEPConnectorInfo() => FamilyConnector != null ? new MEPFamilyConnectorInfo(this) : null;

        public ConnectorType ConnectorType { get; }

        internal Domain Domain { get; }

        internal ConnectorProfileType Shape { get; }

        public double Radius { get; }

        public double Width { get; }

        internal double Height { get; }

        public FlowDirectionType Direction { get; }

        public FlowDirectionType AssignedFlowDirection { get; }

        public ConnectorManager ConnectorManager => (Owner as MEPCurve)?.ConnectorManager ?? (Owner as FamilyInstance)?.MEPModel?.ConnectorManager;

        // Instance connectors follow the instance's transform; curve connectors sit at its ends.
        public Transform CoordinateSystem
        {
            get
            {
                Instance instance = Owner as Instance;
                if (instance != null)
                    return instance.GetTotalTransform().Multiply(localSystem);
                MEPCurve curve = Owner as MEPCurve;
                if (curve != null)
                    return curve.EndSystem(Id);
                return new Transform(localSystem);
            }
        }

        public XYZ Origin => CoordinateSystem.Origin;

        internal bool IsConnected => refs.Count > 0;

        public ConnectorSet AllRefs
        {
            get
            {
                var set = new ConnectorSet();
                foreach (Connector connector in refs)
                    set.Insert(connector);
                return set;
            }
        }

        public void ConnectTo(Connector connector)
        {
            if (connector == null || connector == this)
                throw new Exceptions.ArgumentException("A connector cannot be connected to itself.");
            if (refs.Contains(connector))
                throw new Exceptions.InvalidOperationException("The connectors are already connected.");
            Owner.Document.RecordChange(() => { refs.Remove(connector); connector.refs.Remove(this); }, ChangeKind.Modified, Owner.Id);
            refs.Add(connector);
            connector.refs.Add(this);
        }

        // Ends all connections of the connector (its element is being deleted).
        internal void DisconnectAll()
        {
            foreach (Connector other in refs.ToList())
            {
                Connector connected = other;
                Owner.Document.RecordChange(() => { refs.Add(connected); connected.refs.Add(this); }, ChangeKind.Modified, other.Owner.Id);
                refs.Remove(other);
                other.refs.Remove(this);
            }
        }
    }

    public abstract class MEPConnectorInfo
    {
    }

    public class MEPFamilyConnectorInfo : MEPConnectorInfo
    {
        private readonly Connector connector;

        internal MEPFamilyConnectorInfo(Connector connector)
        {
            this.connector = connector;
        }

        // The project's id of the family parameter the connector element's parameter is
        // associated with; invalid when there is none.
        public ElementId GetAssociateFamilyParameterId(ElementId dataParameterId)
        {
            ConnectorElement element = connector.FamilyConnector;
            Parameter parameter = element.AllParameters().FirstOrDefault(p => p.Id == dataParameterId);
            FamilyParameter familyParameter = parameter == null ? null
                : element.Document.FamilyManager.GetParameters().FirstOrDefault(f => f.AssociatedParameters.Contains(parameter));
            if (familyParameter == null)
                return ElementId.InvalidElementId;
            return ((FamilyInstance)connector.Owner).Symbol.Family.ProjectDefinition(familyParameter).Id;
        }
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> items = new List<Connector>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Contains(Connector item) => items.Contains(item);
        public bool Insert(Connector item)
        {
            if (items.Contains(item))
                return false;
            items.Add(item);
            return true;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ConnectorManager
    {
        internal readonly List<Connector> connectors = new List<Connector>();

        internal ConnectorManager(Element owner)
        {
            Owner = owner;
        }

        public Element Owner { get; }

        public ConnectorSet Connectors
        {
            get
            {
                var set = new ConnectorSet();
                foreach (Connector connector in connectors)
                    set.Insert(connector);
                return set;
            }
        }

        public ConnectorSet UnusedConnectors
        {
            get
            {
                var set = new ConnectorSet();
                foreach (Connector connector in connectors.Where(c => !c.IsConnected))
                    set.Insert(connector);
                return set;
            }
        }

        public Connector Lookup(int index) => connectors.FirstOrDefault(c => c.Id == index);
    }

    public abstract class MEPModel
    {
        internal MEPModel(FamilyInstance instance)
        {
            Manager = new ConnectorManager(instance);
        }

        internal ConnectorManager Manager { get; }

        // None for a family without connectors, as in Revit.
        public ConnectorManager ConnectorManager => Manager.connectors.Count > 0 ? Manager : null;
    }

    public class MechanicalFamily : MEPModel
    {
        internal MechanicalFamily(FamilyInstance instance) : base(instance)
        {
        }
    }
}
