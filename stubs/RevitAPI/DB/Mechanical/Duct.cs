// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
        private Duct(Document document, ElementId ductTypeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, ductTypeId, levelId, start, end, Domain.DomainHvac)
        {
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_DuctCurves);
        }

        // A duct between two connectors, connected to both.
        public static Duct Create(Document document, ElementId ductTypeId, ElementId levelId, Connector startConnector, Connector endConnector)
        {
            var duct = new Duct(document, ductTypeId, levelId, startConnector.Origin, endConnector.Origin);
            duct.ConnectorManager.Lookup(0).ConnectTo(startConnector);
            duct.ConnectorManager.Lookup(1).ConnectTo(endConnector);
            return duct;
        }

        // A duct from a connector (connected to it) to a point.
        public static Duct Create(Document document, ElementId ductTypeId, ElementId levelId, Connector startConnector, XYZ endPoint)
        {
            var duct = new Duct(document, ductTypeId, levelId, startConnector.Origin, endPoint);
            duct.ConnectorManager.Lookup(0).ConnectTo(startConnector);
            return duct;
        }

        public DuctType DuctType => Document.GetElement(GetTypeId()) as DuctType;
    }

    public class DuctType : MEPCurveType
    {
        // host side: a duct type
        public DuctType(Document document, string name) : base(document, name, BuiltInCategory.OST_DuctCurves)
        {
        }
    }
}
