/*
 * A traversal rule that collects, depth-first from the start element, the ids of the elements the
 * traverser processes. It keeps no user data and never cancels. Elements cancelled by other rules
 * on the same traverser are not collected, because cancelling skips the per-element step.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using static pelriVio.UtilsMirror.Revit.Traversion.RevitTraversion;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules
{
    public class TRGetElementIds : RevitTraversion.ITraversionRule
    {
        /// <summary>
        /// The list lives as long as the rule and is not cleared when a new traversal starts, so
        /// reusing the rule appends to earlier results.
        /// </summary>
        private List<ElementId> elementIds = new List<ElementId>();

        /// <summary>
        /// Returns the rule's own list, not a copy.
        /// </summary>
        public List<ElementId> getResultList()
        {
            return elementIds;
        }

        public InitializeUserDataFunction getFunctionInitializeUserData()
        {
            // No keys are needed in the shared user data.
            InitializeUserDataFunction functionInitializeTraversionUserData =
                delegate (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element
                              startElement) { };
            return functionInitializeTraversionUserData;
        }

        public FillUserDataObjectFunction getFunctionOnEachElement()
        {
            FillUserDataObjectFunction functionFillTraversionUserDataObject =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement
                                                              , int inputConnectorId, int
                                                              previousOutputConnectorId) =>
                    {
                        // An element is added at most once per traversal, because the traverser
                        // visits each element only once.
                        elementIds.Add(curElement.Id);
                    };

            return functionFillTraversionUserDataObject;
        }

        // never cancel
        public CancelCriteriaFunction getFunctionCancelCriteria()
        {
            CancelCriteriaFunction functionCancelCriteria =
                delegate (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element
                              curElement, int inputConnectorId, int previousOutputConnectorId)
                {
                    return false;
                };
            return functionCancelCriteria;
        }

        public OnCancelFunction getFunctionOnCancel()
        {
            OnCancelFunction functionOnCancel =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement,
                 int inputConnectorId, int previousOutputConnectorId)
                    =>
                    {
                        // do nothing here
                    };
            return functionOnCancel;
        }

        public OnPipeDeadEndFunction getFunctionOnPipeDeadEnd()
        {
            // Open connectors are ignored.
            OnPipeDeadEndFunction functionOnPipeDeadEnd =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement,
                 int openPipeConnector) =>
                    {
                    };
            return functionOnPipeDeadEnd;
        }
    }
}
