// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    // A pipe or duct along its location curve, with one end connector at each end (ids 0 and 1).
    public abstract class MEPCurve : Element
    {
        internal MEPCurve(Document document, ElementId typeId, ElementId levelId, XYZ start, XYZ end, Domain domain) : base(document)
        {
            InitTypeId(typeId);
            LevelId = levelId;
            Location = new LocationCurve(Line.CreateBound(start, end)) { Owner = this };
            ConnectorManager = new ConnectorManager(this);
            for (int i = 0; i < 2; i++)
                ConnectorManager.connectors.Add(new Connector(this, i, Transform.Identity, ConnectorType.End, domain, ConnectorProfileType.Round, 0.0, 0.0, 0.0, FlowDirectionType.Bidirectional));
        }

        public ConnectorManager ConnectorManager { get; }

        public MEPCurveType MEPCurveType => Document.GetElement(GetTypeId()) as MEPCurveType;

        // End i: at the curve's end point, z pointing out of the curve.
        internal Transform EndSystem(int end)
        {
            Curve curve = ((LocationCurve)Location).Curve;
            XYZ origin = curve.GetEndPoint(end);
            XYZ z = curve.GetEndPoint(1 - end).Subtract(origin).Normalize().Negate();
            Plane plane = Plane.CreateByNormalAndOrigin(z, origin);
            Transform system = Transform.Identity;
            system.Origin = origin;
            system.BasisX = plane.XVec;
            system.BasisY = plane.YVec;
            system.BasisZ = z;
            return system;
        }
    }

    public abstract class MEPCurveType : ElementType
    {
        protected MEPCurveType(Document document, string name, BuiltInCategory category) : base(document)
        {
            Name = name ?? "";
            Category = document.Settings.Categories.get_Item(category);
        }
    }
}
