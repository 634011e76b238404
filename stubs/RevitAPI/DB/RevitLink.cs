// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class RevitLinkType : ElementType
    {
        internal RevitLinkType(Document hostDocument, string name) : base(hostDocument)
        {
            Name = name;
            Category = hostDocument.Settings.Categories.get_Item(BuiltInCategory.OST_RvtLinks);
        }

        internal Document LinkDocument { get; set; }

        // Phases of the link mapped to phases of the host; the link's phases map by name.
        public IDictionary<ElementId, ElementId> GetPhaseMap()
        {
            var map = new Dictionary<ElementId, ElementId>();
            if (LinkDocument == null)
                return map;
            foreach (Phase linkPhase in LinkDocument.Phases)
                foreach (Phase hostPhase in Document.Phases)
                    if (hostPhase.Name == linkPhase.Name)
                        map[linkPhase.Id] = hostPhase.Id;
            return map;
        }
    }

    // Another document placed into this one with a transform.
    public class RevitLinkInstance : Instance
    {
        private readonly Transform transform;

        // host side: links the other document into the host document (both open in the same
        // application); the link document becomes read-only
        public RevitLinkInstance(Document hostDocument, Document linkDocument, Transform transform) : base(hostDocument)
        {
            var type = new RevitLinkType(hostDocument, linkDocument.Title + ".rvt") { LinkDocument = linkDocument };
            InitTypeId(type.Id);
            Category = type.Category;
            Name = type.Name;
            this.transform = new Transform(transform ?? Transform.Identity);
            linkDocument.IsLinked = true;
        }

        // Unloaded when the link type's document is closed.
        public Document GetLinkDocument()
        {
            Document link = (Document.GetElement(GetTypeId()) as RevitLinkType)?.LinkDocument;
            return link != null && link.IsValidObject ? link : null;
        }

        internal override Transform GetTransform() => new Transform(transform);
    }
}
