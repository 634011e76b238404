// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        // host side: an MEP space of the project
        public Space(Document document, string name, string number) : base(document, BuiltInCategory.OST_MEPSpaces, name, number)
        {
        }

        public Zone Zone { get; internal set; }
    }
}
