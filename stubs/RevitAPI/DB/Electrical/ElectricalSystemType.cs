// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType
    {
        PowerBalanced,
    }
}
