// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        // host side: a room of the project
        public Room(Document document, string name, string number) : base(document, BuiltInCategory.OST_Rooms, name, number)
        {
        }
    }
}
