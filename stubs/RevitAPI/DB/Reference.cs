// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    // A reference to an element (or to an element in a linked document, through the link instance).
    public class Reference
    {
        // host side: what a pick gives back: the picked element (a link instance for linked
        // elements), the linked element's id (else invalid) and the picked point (or null)
        public Reference(ElementId elementId, ElementId linkedElementId, XYZ globalPoint)
        {
            ElementId = elementId;
            LinkedElementId = linkedElementId ?? ElementId.InvalidElementId;
            GlobalPoint = globalPoint;
        }

        public ElementId ElementId { get; }

        public ElementId LinkedElementId { get; }

        public XYZ GlobalPoint { get; }

        // The referenced geometry (a face), when the reference is to geometry of the element.
        internal GeometryObject GeometryObject { get; set; }
    }
}
