// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB.Electrical
{
    // The add-ins import this namespace but use none of its types.
    internal static class NamespaceMarker
    {
    }
}
