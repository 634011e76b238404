using System.Collections.Generic;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules;

namespace pelriVio.UtilsMirror.Revit.Traversion
{
    /// <summary>
    /// Walks connected MEP elements depth-first, starting from one element. Each element is visited
    /// at most once per traverse call.
    /// </summary>
    public class RevitTraversion
    {
        /* Explanation of what the Traversion class does
     * 1) it gets one System-Element from where the Traversion starts
     * 2) it gets a list of all ConnectorIds of the given System-Element
     * -) now for each Connector do (HINT: recursion is done within the loop):
     * 3) It calls all connected Elements systems
     * 4) for each Element do (within the loop iteration with its connectorId point)
     *    3.1) when this Element is in the list of already visited do: return
     *    3.2) visit this Element and go to 2)
     */

        //be aware of the heavy copying because of using InputObject: Dictionary<string, object>
        // On the other hand: it's more powerful to work with the Dictionary, because you can have
        // just way easier various types/forms of inputdata
        public delegate void InitializeUserDataFunction(Dictionary<string, object>
                                                            traversionUserData, Autodesk.Revit.DB.Element
                                                            startElement);

        /// <summary>
        /// Called for every element that is not cancelled. inputConnectorId belongs to the current
        /// element. previousOutputConnectorId belongs to the element it was reached from. Both are
        /// -1 for the start element.
        /// </summary>
        public delegate void FillUserDataObjectFunction(Dictionary<string, object>
                                                            traversionUserData, Autodesk.Revit.DB.Element
                                                            curElement, int inputConnectorId, int
                                                            previousOutputConnectorId);

        /// <summary>
        /// Returns true to stop descent at this element. It is never asked for the start element.
        /// </summary>
        public delegate bool CancelCriteriaFunction(Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement, int inputConnectorId, int previousOutputConnectorId);

        public delegate void OnCancelFunction(Dictionary<string, object>
                                                  traversionUserData, Autodesk.Revit.DB.Element
                                                  curElement, int inputConnectorId, int
                                                  previousOutputConnectorId);

        /// <summary>
        /// This delegate is used to build the return value of the traversion.
        /// </summary>
        public delegate void OnPipeDeadEndFunction(Dictionary<string, object>
                                                       traversionUserData, Autodesk.Revit.DB.Element
                                                       curElement, int openPipeConnectorId);

        // ITraversionRule is a kind of a Runnable
        public interface ITraversionRule
        {
            InitializeUserDataFunction getFunctionInitializeUserData();

            FillUserDataObjectFunction getFunctionOnEachElement();

            CancelCriteriaFunction getFunctionCancelCriteria();

            OnCancelFunction getFunctionOnCancel();

            OnPipeDeadEndFunction getFunctionOnPipeDeadEnd();
        }

        /// <summary>
        /// The rules run in the order they were added, for every callback.
        /// </summary>
        private List<ITraversionRule> traversionRules = new List<ITraversionRule>();

        /// <summary>
        /// Keys are element ids. An element is marked before it is descended into, so loops in the
        /// network end.
        /// </summary>
        private Dictionary<int, bool> alreadyVisited = new Dictionary<int, bool>();

        /// <summary>
        /// This is a shallow copy. Each branch gets its own dictionary, but object values are
        /// shared between the branches.
        /// </summary>
        private Dictionary<string, object> copyTraversionData(Dictionary<string, object>
                                                                  dataToBeCopied)
        {
            Dictionary<string, object> userDataCopy = new Dictionary<string, object>();
            foreach (var elem in dataToBeCopied)
            {
                userDataCopy.Add(elem.Key, elem.Value);
            }
            return userDataCopy;
        }

        public void addRule(ITraversionRule traversionRule)
        {
            traversionRules.Add(traversionRule);
        }

        public void traverse(Autodesk.Revit.DB.Element startElement)
        {
            Dictionary<string, object> traversionData = new Dictionary<string, object>();

            // init userData
            foreach (var rule in traversionRules)
            {
                rule.getFunctionInitializeUserData().Invoke(traversionData, startElement);
            }

            alreadyVisited.Clear();
            // The start element is marked first, so branches that loop back never revisit it.
            alreadyVisited.Add(startElement.Id.IntegerValue, true);
            traverseRecursively(0, startElement, traversionData, false
                                    , -1, -1);
        }

        private void traverseRecursively(int iLevel, Autodesk.Revit.DB.Element
                                                         startElement, Dictionary<string, object> traversionUserData,
            bool enableCanceling, int inputConnectorId, int previousOutputConnectorId)
        {
            // these are all of the elements that are connected
            ConnectorSet firstLevelConnectors = ConnectorUtils.getConnectors(startElement, false);

            //first check if we need to cancel
            if (enableCanceling)
            {
                // Every rule's criterion is evaluated, even after one has returned true.
                // Cancelling when any rule matches means the rules act as an OR.
                bool bCancelNow = false;

                foreach (var rule in traversionRules)
                {
                    if (rule.getFunctionCancelCriteria().Invoke(traversionUserData,
                                                                startElement, inputConnectorId,
                                                                previousOutputConnectorId))
                    {
                        bCancelNow = true;
                    }
                }

                if (bCancelNow)
                {
                    foreach (var rule in traversionRules)
                    {
                        rule.getFunctionOnCancel().Invoke(traversionUserData, startElement,
                                                          inputConnectorId, previousOutputConnectorId);
                    }
                    // A cancelled element is not passed to the OnEachElement callbacks and its
                    // neighbours are not explored. It does stay marked as visited.
                    return;
                }
            }

            foreach (var rule in traversionRules)
            {
                rule.getFunctionOnEachElement().Invoke(traversionUserData, startElement,
                                                       inputConnectorId, previousOutputConnectorId);
            }

            //check if there are pipes, ducts, electrical connectors...
            foreach (Connector connector in firstLevelConnectors)
            {
                // Only connectors that link to pipes, ducts and similar are followed. Logical
                // connectors are skipped.
                if (connector.ConnectorType != ConnectorType.Physical
                    && connector.ConnectorType != ConnectorType.End && connector.ConnectorType != ConnectorType.Curve)
                    continue;

                //von hier bis if (bIsPipeDeadEnd)
                //gibt es eigentlich nur einen solchen Connector, aber das zurueck zu basteln waere eine schlechte Zeitverschwendung

                bool bIsPipeDeadEnd = true;
                ConnectorSet secondLevelConnectors = connector.AllRefs;
                foreach (Connector nextConnector in secondLevelConnectors)
                {
                    if (nextConnector.ConnectorType != ConnectorType.Physical
                        && nextConnector.ConnectorType != ConnectorType.End && nextConnector.ConnectorType != ConnectorType.Curve)
                        continue;

                    Autodesk.Revit.DB.Element nextElement = nextConnector.Owner;
                    // AllRefs can include the connector itself, or one on the same element. These
                    // do not count as a neighbour.
                    if (nextElement.Id == startElement.Id)
                    {
                        continue;
                    }

                    // A neighbour that was already visited still means this is not a dead end. The
                    // flag records a connection, not a new visit.
                    bIsPipeDeadEnd = false;
                    //the first argument added to never-visit-again-list is nextElementTyped.Id.IntegerValue which is an int
                    //and the second of just value "true" because we only need, if 

                    if (alreadyVisited.ContainsKey(nextElement.Id.IntegerValue))
                    {
                        continue;
                    }

                    alreadyVisited.Add(nextElement.Id.IntegerValue, true);
                    // Every child gets its own copy of the data, so state that one branch writes
                    // never reaches its siblings or its parent.
                    traverseRecursively(iLevel + 1, nextElement, copyTraversionData(traversionUserData), true
                                            , nextConnector.Id, connector.Id);
                }

                // Fires for each connector with no neighbouring element, passing the data of the
                // current branch.
                if (bIsPipeDeadEnd)
                {
                    foreach (var rule in traversionRules)
                    {
                        rule.getFunctionOnPipeDeadEnd().Invoke(traversionUserData, startElement,
                                                               connector.Id);
                    }
                }
            }
        }

        public static void printElementIds(Dictionary<string, object>
                                               traversionUserData, Autodesk.Revit.DB.Element element, int inputConnectorId)
        {
        }
    }
}
