/*
 * Copies a reference plane in a family document, optionally shifted by a vector, keeping its cut
 * vector and owning view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit
{
    public class ReferencePlaneUtils
    {
        public static ReferencePlane copyReferencePlane(Document document, ReferencePlane refPlaneToBeCopied, XYZ offset = null)
        {
            XYZ newBubbleEnd = refPlaneToBeCopied.BubbleEnd;
            XYZ newFreeEnd = refPlaneToBeCopied.FreeEnd;
            // Normal × Direction recovers the cut vector that NewReferencePlane expects.
            XYZ cutVector = refPlaneToBeCopied.Normal.CrossProduct(refPlaneToBeCopied.Direction);

            if (offset != null)
            {
                newBubbleEnd += offset;
                newFreeEnd += offset;
            }

            View viewOfRefPlane = ElementGetters.getElementAlsoFromLinkedDocs(document, refPlaneToBeCopied.OwnerViewId) as View;

            ReferencePlane referencePlane = document.FamilyCreate.NewReferencePlane(newBubbleEnd, newFreeEnd, cutVector, viewOfRefPlane);

            return referencePlane;
        }

        public static ReferencePlane copyReferencePlaneToNewLocation(Document document, ReferencePlane refPlaneToBeCopied, XYZ newLocation)
        {
            // The offset is measured from the free end, so the copy's free end lands on
            // newLocation; e.g. free end (1,0,0) and newLocation (3,2,0) shift both ends by
            // (2,2,0).
            XYZ offset = newLocation - refPlaneToBeCopied.FreeEnd;

            return copyReferencePlane(document, refPlaneToBeCopied, offset);
        }
    }
}
