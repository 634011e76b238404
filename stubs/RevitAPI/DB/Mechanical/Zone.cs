// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB.Mechanical
{
    // An HVAC zone: a group of spaces with the zone's design values (its parameters).
    public class Zone : Element
    {
        // host side: a zone holding the spaces
        public Zone(Document document, string name, params Space[] spaces) : base(document)
        {
            Name = name ?? "";
            foreach (Space space in spaces)
            {
                Zone old = space.Zone;
                Space changed = space;
                document.RecordChange(() => changed.Zone = old, ChangeKind.Modified, space.Id);
                space.Zone = this;
            }
        }
    }
}
