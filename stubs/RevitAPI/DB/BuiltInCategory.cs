// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    // Category ids are negative, so that they never meet the ids of elements.
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_DetailComponents = -2000001,
        OST_DuctAccessory = -2000002,
        OST_DuctFitting = -2000003,
        OST_DuctTerminal = -2000004,
        OST_GenericModel = -2000005,
        OST_MEPSpaces = -2000006,
        OST_MechanicalEquipment = -2000007,
        OST_PipeAccessory = -2000008,
        OST_PipeFitting = -2000009,
        OST_PlumbingFixtures = -2000010,
        OST_RvtLinks = -2000011,
        OST_Sprinklers = -2000012,
        OST_Views = -2000013,
        OST_Walls = -2000014,
        OST_Rooms = -2000015,
        OST_PipeCurves = -2000016,
        OST_DuctCurves = -2000017,
        OST_Levels = -2000018,
        OST_ProjectInformation = -2000019,
        OST_Phases = -2000020,
        OST_Connectors = -2000021,
        OST_ReferencePlanes = -2000022,
        OST_Lines = -2000023,
        OST_Tags = -2000024,
        OST_TextNotes = -2000025,
        OST_Materials = -2000026,
    }

    internal static class BuiltInCategoryIds
    {
        // Subcategories get ids below this.
        internal static readonly int Lowest = System.Linq.Enumerable.Min(System.Linq.Enumerable.Cast<int>(System.Enum.GetValues(typeof(BuiltInCategory))));
    }
}
