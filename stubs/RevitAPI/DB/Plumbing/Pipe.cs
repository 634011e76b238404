// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
        private Pipe(Document document, ElementId pipeTypeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, pipeTypeId, levelId, start, end, Domain.DomainPiping)
        {
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_PipeCurves);
        }

        // A pipe between two connectors, connected to both.
        public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, Connector endConnector)
        {
            var pipe = new Pipe(document, pipeTypeId, levelId, startConnector.Origin, endConnector.Origin);
            pipe.ConnectorManager.Lookup(0).ConnectTo(startConnector);
            pipe.ConnectorManager.Lookup(1).ConnectTo(endConnector);
            return pipe;
        }

        public PipeType PipeType => Document.GetElement(GetTypeId()) as PipeType;
    }

    public class PipeType : MEPCurveType
    {
        // host side: a pipe type
        public PipeType(Document document, string name) : base(document, name, BuiltInCategory.OST_PipeCurves)
        {
        }
    }
}
