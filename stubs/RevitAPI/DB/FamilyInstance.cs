// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    // An element placed with a transform (family instances, link instances, imports).
    public abstract class Instance : Element
    {
        protected Instance(Document document) : base(document)
        {
        }

        internal abstract Transform GetTransform();

        public Transform GetTotalTransform() => GetTransform();
    }

    // An instance of a family type: it gets the family's instance parameters (with the type's
    // values), a connector for each connector element of the family, and the family's geometry.
    public partial class FamilyInstance : Instance
    {
        private XYZ basisX = XYZ.BasisX;
        private XYZ basisY = XYZ.BasisY;
        private XYZ basisZ = XYZ.BasisZ;

        internal FamilyInstance(FamilySymbol symbol, XYZ location, Level level, Element host, StructuralType structuralType) : base(symbol.Document)
        {
            Symbol = symbol;
            Host = host;
            StructuralType = structuralType;
            Category = symbol.Category;
            InitTypeId(symbol.Id);
            if (level != null)
                LevelId = level.Id;
            Location = new LocationPoint(location) { Owner = this };
            MEPModel = new MechanicalFamily(this);
            Document source = symbol.Family.Source;
            if (source == null)
                return;
            TakeInstanceParameters();
            int id = 1;
            foreach (ConnectorElement element in source.Elements.OfType<ConnectorElement>().OrderBy(c => c.Id.IntegerValue))
                MEPModel.Manager.connectors.Add(new Connector(this, id++, element.CoordinateSystem, ConnectorType.End, element.Domain, element.Shape,
                    element.Radius, element.Width, element.Height, element.FlowDirection) { FamilyConnector = element });
        }

        // The family's instance parameters that the instance has not got yet (all when it is new,
        // the ones the family gained when it is loaded again), with the type's values.
        internal void TakeInstanceParameters()
        {
            FamilyType type = Symbol.FamilyType;
            foreach (FamilyParameter familyParameter in Symbol.Family.Source.FamilyManager.GetParameters().Where(p => p.IsInstance))
            {
                InternalDefinition definition = Symbol.Family.ProjectDefinition(familyParameter);
                if (AllParameters().Any(p => p.Definition == definition))
                    continue;
                var parameter = new Parameter(this, definition, familyParameter.StorageType, false, familyParameter.GUID);
                object value;
                if (type != null && type.values.TryGetValue(familyParameter, out value))
                    parameter.InitValue(value);
                AttachParameter(parameter);
            }
        }

        public FamilySymbol Symbol { get; }

        public override string Name
        {
            get => Symbol.Name;
            set => Symbol.Name = value;
        }

        public Element Host { get; }

        public StructuralType StructuralType { get; }

        public MEPModel MEPModel { get; }

        internal override Transform GetTransform()
        {
            Transform transform = Transform.Identity;
            transform.Origin = (Location as LocationPoint)?.Point ?? XYZ.Zero;
            transform.BasisX = basisX;
            transform.BasisY = basisY;
            transform.BasisZ = basisZ;
            return transform;
        }

        // Turns the instance's axes with a rotation of its location.
        internal void RotateOrientation(Transform rotation)
        {
            XYZ oldX = basisX, oldY = basisY, oldZ = basisZ;
            Document.RecordChange(() => { basisX = oldX; basisY = oldY; basisZ = oldZ; }, ChangeKind.Modified, Id);
            basisX = rotation.OfVector(basisX);
            basisY = rotation.OfVector(basisY);
            basisZ = rotation.OfVector(basisZ);
        }

        internal override IEnumerable<GeometryObject> GeometryObjects()
        {
            List<GeometryObject> symbolGeometry = Symbol.Family.SymbolGeometry().ToList();
            if (symbolGeometry.Count == 0)
                return base.GeometryObjects();
            return new[] { new GeometryInstance(new GeometryElement(symbolGeometry), GetTransform(), Symbol) };
        }

        internal override bool DependsOn(Element other) => other == Symbol || other == Host || base.DependsOn(other);
    }
}
