/*
 * A traversal rule that lets the connector walk go on only along straight runs. For each processed
 * element it records, in the shared user data, the element's id and the connector it was entered
 * through. RevitTraversion gives each child a copy of its parent's data, so the cancel check for
 * the next element sees its predecessor's values. An element is cancelled when no other connector
 * of it opposes its entry connector, or when its entry connector's Z direction differs from that
 * of the predecessor's entry connector.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI.Selection;
using static pelriVio.UtilsMirror.Revit.Traversion.RevitTraversion;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules
{
    public class TRCancelOnCurves : RevitTraversion.ITraversionRule
    {
        public InitializeUserDataFunction getFunctionInitializeUserData()
        {
            InitializeUserDataFunction functionInitializeTraversionUserData =
                delegate (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element
                              startElement)
                {
                    // Both keys start at −1, which the cancel check reads as "no predecessor".
                    traversionUserData.Add("TRCancelOnCurves.prevInputConnectorId", -1);
                    traversionUserData.Add("TRCancelOnCurves.prevElementId", -1);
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
                        // The start element is entered through no connector, so its pass writes −1
                        // here. Its direct neighbours therefore take the no-predecessor branch of
                        // the cancel check.
                        traversionUserData["TRCancelOnCurves.prevInputConnectorId"] =
                            inputConnectorId;
                        traversionUserData["TRCancelOnCurves.prevElementId"] = curElement.Id.IntegerValue;
                    };

            return functionFillTraversionUserDataObject;
        }

        public CancelCriteriaFunction getFunctionCancelCriteria()
        {
            CancelCriteriaFunction functionCancelCriteria =
                delegate (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element
                              curElement, int inputConnectorId, int previousOutputConnectorId)
                {
                    Connector inputConnector = ConnectorUtils.getConnectorFromId(curElement, inputConnectorId);
                    XYZ inputConnectorDirectionZ = inputConnector.CoordinateSystem.BasisZ;

                    //opposing check
                    //source: http://thebuildingcoder.typepad.com/blog/2014/09/system-mep-networks-and-loops-with-connection-sets-v2017.html#opposing
                    bool isOpposing = false;
                    // The element passes only if ConnectorUtils.areConnectorsOpposing reports some
                    // other connector of it as opposing the entry connector; otherwise the walk
                    // stops here.
                    ConnectorSet curElementconns = ConnectorUtils.getConnectors(curElement, false);
                    foreach (Connector conn in curElementconns)
                    {
                        // The entry connector is skipped so it is not compared with itself.
                        if (conn == inputConnector)
                            continue;

                        if (ConnectorUtils.areConnectorsOpposing(conn, inputConnector, true, false))
                        {
                            isOpposing = true;
                            break;
                        }
                    }

                    if (!isOpposing)
                        return true;

                    // This branch is reached for the start element's direct neighbours, because
                    // the start was recorded with entry connector −1. Those neighbours are never
                    // cancelled by the direction test.
                    if ((int)traversionUserData["TRCancelOnCurves.prevElementId"] < 0 ||
                        ((int)traversionUserData["TRCancelOnCurves.prevInputConnectorId"]) < 0)
                    {
                        return false; //or throw exception, because we want no null values in traversion for this rule - gets just called once for startElement
                    }
                    // The predecessor is looked up again by id. If it or its entry connector
                    // cannot be found, the walk stops.
                    Autodesk.Revit.DB.Element prevElement = curElement.Document.GetElement
                        (new ElementId(((int)traversionUserData["TRCancelOnCurves.prevElementId"])));

                    if (prevElement == null)
                    {
                        return true;
                    }

                    Connector prevConnector = ConnectorUtils.getConnectorFromId(
                        prevElement, ((int)traversionUserData["TRCancelOnCurves.prevInputConnectorId"]));
                    if (prevConnector == null)
                    {
                        return true;
                    }


                    // The walk continues only when both entry connectors point the same way after
                    // normalizing. Example: predecessor Z (1,0,0) and current Z (1,0,0) continue;
                    // a current Z of (0,1,0) is cancelled.
                    if (prevConnector.CoordinateSystem.BasisZ.Normalize().VectorIsAlmostEqualTo(
                        inputConnector.CoordinateSystem.BasisZ.Normalize()))
                        return false;
                    return true;
                };
            return functionCancelCriteria;
        }

        public OnCancelFunction getFunctionOnCancel()
        {
            // Nothing needs undoing on cancel, because the traverser already stops descending from
            // the cancelled element.
            OnCancelFunction functionOnCancel =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement,
                 int inputConnectorId, int previousOutputConnectorId) => { };
            return functionOnCancel;
        }

        public OnPipeDeadEndFunction getFunctionOnPipeDeadEnd()
        {
            // Open connectors play no part in this rule.
            OnPipeDeadEndFunction functionOnPipeDeadEnd =
                (Dictionary<string, object> traversionUserData, Autodesk.Revit.DB.Element curElement,
                 int openPipeConnector) =>
                    {
                    };
            return functionOnPipeDeadEnd;
        }
    }
}
