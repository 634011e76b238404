/*
 * A traversal rule that stops the connector walk at family instances. It stores the start
 * element's id once. It then records each processed element's id as the predecessor in the
 * per-branch user data, so the cancel check for a neighbour can tell whether that neighbour was
 * reached straight from the start element.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit;
using static pelriVio.UtilsMirror.Revit.Traversion.RevitTraversion;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules
{
    /// <summary>
    /// Cancels if a familyInstance is reached. This happens not only for next elements, but also for such occurring
    /// at deep levels i.e. in a whole graph-algorithm.
    /// </summary>
    public class TRCancelOnFamilyInstances : RevitTraversion.ITraversionRule
    {
        /// <summary>
        /// When true, family instances connected directly to the start element are still processed
        /// and walked through.
        /// </summary>
        private bool bIgnoreFamilyInstancesDirectlyBesidesStartElement = false;

        public TRCancelOnFamilyInstances(bool bIgnoreFamilyInstancesDirectlyBesidesStartElement = false)
        {
            this.bIgnoreFamilyInstancesDirectlyBesidesStartElement = bIgnoreFamilyInstancesDirectlyBesidesStartElement;
        }

        public InitializeUserDataFunction getFunctionInitializeUserData()
        {
            InitializeUserDataFunction functionInitializeTraversionUserData =
                delegate (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element
                              startElement)
                {
                    // HINT: here we do actully copy the value of startElement.Id.IntegerValue because its copied by value
                    traversionUserData.Add("TRCancelOnFamilyInstances.startElementId", startElement.Id.IntegerValue);
                    // −1 means no element has been processed yet; the start element's own pass
                    // overwrites it.
                    traversionUserData.Add("TRCancelOnFamilyInstances.prevElementId", -1);
                };
            return functionInitializeTraversionUserData;
        }

        public FillUserDataObjectFunction getFunctionOnEachElement()
        {
            FillUserDataObjectFunction functionFillTraversionUserDataObject =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement
                                                              , int inputConnectorId, int
                                                              previousOutputConnectorId) =>
                    {
                        // Each child gets a copy of this data, so the value it sees later is the
                        // id of the element it was reached from.
                        traversionUserData["TRCancelOnFamilyInstances.prevElementId"] = curElement.Id.IntegerValue;
                    };

            return functionFillTraversionUserDataObject;
        }

        public CancelCriteriaFunction getFunctionCancelCriteria()
        {
            CancelCriteriaFunction functionCancelCriteria =
                delegate (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element
                              curElement, int inputConnectorId, int previousOutputConnectorId)
                {
                    int startElementId = (int)traversionUserData["TRCancelOnFamilyInstances.startElementId"];
                    int prevElementId = (int)traversionUserData["TRCancelOnFamilyInstances.prevElementId"];
                    // Any FamilyInstance, subclasses included, cancels unless the flag is set and
                    // it was reached straight from the start. Example: with start 10 and the flag
                    // true, a family instance reached from 10 continues, but one reached from that
                    // instance is cancelled. With the flag false, both are cancelled.
                    return curElement is FamilyInstance
                           && (startElementId != prevElementId
                               || !bIgnoreFamilyInstancesDirectlyBesidesStartElement);
                };
            return functionCancelCriteria;
        }

        public OnCancelFunction getFunctionOnCancel()
        {
            // Nothing to undo here. The traverser has already marked the cancelled element as
            // visited, so other branches do not reach it again.
            OnCancelFunction functionOnCancel =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement,
                 int inputConnectorId, int previousOutputConnectorId) => { };
            return functionOnCancel;
        }

        public OnPipeDeadEndFunction getFunctionOnPipeDeadEnd()
        {
            OnPipeDeadEndFunction functionOnPipeDeadEnd =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement,
                 int openPipeConnector) =>
                    {
                    };
            return functionOnPipeDeadEnd;
        }
    }
}
