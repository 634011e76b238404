using Autodesk.Revit.DB;

namespace pelriVio.Revit.Utilities
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Get the Phase of this view, or null if this view doesn't support phase parameters.
        /// </summary>
        public static Phase GetPhase(this View view)
        {
            // A view without a phase parameter, or a null view, gives null.
            Parameter parPhase = view?.get_Parameter(BuiltInParameter.VIEW_PHASE);
            return parPhase == null ? null : view?.Document.GetElement(parPhase.AsElementId()) as Phase;
        }

        /// <summary>
        /// Get the gen level of this view, or the invalid value.
        /// </summary>
        public static ElementId GetAssociatedLevelId(this View view) => view.GenLevel?.Id ?? ElementId.InvalidElementId;
    }
}
