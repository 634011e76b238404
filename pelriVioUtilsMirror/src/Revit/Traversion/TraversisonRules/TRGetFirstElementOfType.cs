/*
 * A traversal rule that remembers the first processed element whose runtime type equals a given
 * type, in depth-first order from the start element. It can then cut the walk short. The match is
 * stored in the rule itself, not in the per-branch user data, so all branches share it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using static pelriVio.UtilsMirror.Revit.Traversion.RevitTraversion;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules
{
    public class TRGetFirstElementOfType : RevitTraversion.ITraversionRule
    {
        private bool bAbortIfFound = false;
        private Type type = null;
        /// <summary>
        /// The match stays set after a traversal, so a second traverse with the same rule keeps the
        /// earlier match.
        /// </summary>
        private object retrievedElement = null;

        /// <summary>
        /// type is compared for exact equality, so subclasses of it do not match.
        /// </summary>
        public TRGetFirstElementOfType(Type type, bool bAbortIfFound = false)
        {
            this.bAbortIfFound = bAbortIfFound;
            this.type = type;
        }

        /// <summary>
        /// the first traversed Autodesk.Revit.DB.Element of the given type, or null if none was found
        /// </summary>
        public object getElement()
        {
            return retrievedElement;
        }

        public InitializeUserDataFunction getFunctionInitializeUserData()
        {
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
                        // Only the first match is kept. The start element counts too, since it is
                        // processed first.
                        if (retrievedElement == null && curElement.GetType() == type)
                            retrievedElement = curElement;
                    };

            return functionFillTraversionUserDataObject;
        }

        public CancelCriteriaFunction getFunctionCancelCriteria()
        {
            CancelCriteriaFunction functionCancelCriteria =
                delegate (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element
                              curElement, int inputConnectorId, int previousOutputConnectorId)
                {
                    // Once a match exists and bAbortIfFound is true, every element reached later
                    // is cancelled on arrival. The walk then only unwinds through the remaining
                    // connectors without processing anything more. With bAbortIfFound false, the
                    // walk runs to the end and the first match stays.
                    return retrievedElement != null && bAbortIfFound;
                };
            return functionCancelCriteria;
        }

        public OnCancelFunction getFunctionOnCancel()
        {
            // Nothing to undo when cancelled.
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
            OnPipeDeadEndFunction functionOnPipeDeadEnd =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement,
                 int openPipeConnector) =>
                    {
                    };
            return functionOnPipeDeadEnd;
        }
    }
}
