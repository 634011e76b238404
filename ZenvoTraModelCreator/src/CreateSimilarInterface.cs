using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ZenvoTra.ModelCreator
{
    /// <summary>
    /// The CreateSimilar hook: an optional placement service of another add-in, not part of this
    /// project. Such an add-in hands its placement in through Register_PlaceInstance; without one,
    /// drawModel places the instances itself.
    /// </summary>
    public static class CreateSimilarInterface
    {
        /// <summary>
        /// Called once the user has finished placing, with the ids of the elements added.
        /// </summary>
        public delegate void CallWhenFinished(List<ElementId> elementIds);

        /// <summary>
        /// Called for each instance placed.
        /// </summary>
        public delegate void CallWhenPlaced(ElementId elementId);

        public delegate void PlaceInstanceHook(UIApplication uiApp, FamilySymbol familySymbol, bool bPlaceSingleInstance, CallWhenPlaced callWhenPlaced, CallWhenFinished callWhenFinished);

        private static PlaceInstanceHook placeInstanceHook = null;

        /// <summary>
        /// Hands in the placement service (null takes it back).
        /// </summary>
        public static void Register_PlaceInstance(PlaceInstanceHook hook)
        {
            placeInstanceHook = hook;
        }

        public static bool Exists_PlaceInstance()
        {
            return placeInstanceHook != null;
        }

        /// <summary>
        /// Hands the placement request on to the service; it places asynchronously and calls
        /// callWhenFinished when the user is done.
        /// </summary>
        public static void PlaceInstance(UIApplication uiApp, FamilySymbol familySymbol, bool bPlaceSingleInstance, CallWhenPlaced callWhenPlaced, CallWhenFinished callWhenFinished)
        {
            placeInstanceHook(uiApp, familySymbol, bPlaceSingleInstance, callWhenPlaced, callWhenFinished);
        }
    }
}
