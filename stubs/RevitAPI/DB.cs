// Plain stand-in for Revit's API (Autodesk.Revit.DB), so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    public class ElementId
    {
    }
}
