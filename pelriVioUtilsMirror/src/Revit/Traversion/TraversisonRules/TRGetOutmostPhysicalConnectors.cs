using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using static pelriVio.UtilsMirror.Revit.Traversion.RevitTraversion;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules
{
    /// <summary>
    /// Collects the connectors where a walk stops, either at a blocked element or at an open pipe
    /// end, into one set read back through getConnectors.
    /// </summary>
    internal class TRGetOutmostPhysicalConnectors : ITraversionRule
    {
        //class member variables
        private bool bGetOutsideConnectors = false;

        //the outmost connectors that are attached to our
        //system are gathered in here
        private ConnectorSet outmostConnectors = new ConnectorSet();

        //constructor
        //simple anti-bug code: users sometimes check "get physical connectors"
        //and "get outside connectors" => outside connectors seems to be preferred here
        public TRGetOutmostPhysicalConnectors( bool bGetOutsideConnectors = false )
        {
            // When true, stops yield the connector on the stopped element itself, and open pipe
            // ends are skipped; when false, stops yield the physically connected partner
            // connector, and open pipe ends are kept.
            this.bGetOutsideConnectors = bGetOutsideConnectors;
        }

        public ConnectorSet getConnectors()
        {
            // The same set instance is filled during traversal, so reading it before the walk ends
            // gives a partial result.
            return outmostConnectors;
        }

        public InitializeUserDataFunction getFunctionInitializeUserData()
        {
            return delegate( Dictionary<String, Object> traversionUserData, Element startElement )
                   {
                   };
        }

        public FillUserDataObjectFunction getFunctionOnEachElement()
        {
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int inputConnectorId,
                             int previousOutputConnectorId )
                   {
                       //nothing to do here
                   };
        }

        public CancelCriteriaFunction getFunctionCancelCriteria()
        {
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int inputConnectorId,
                             int previousOutputConnectorId )
                   {
                       // This rule never stops a walk by itself; stops come only from other rules,
                       // and onCancel then records them.
                       return false;
                   };
        }

        public OnCancelFunction getFunctionOnCancel()
        {
            //the cancel criteria has detected elements that we

            //are not allowed to traverse => but, the element
            //on this connector is an important one: it is
            //really an physically connected item => mark it
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int inputConnectorId,
                             int previousOutputConnectorId )
                   {
                       // inputConnectorId is the connector the walk arrived through, so this is
                       // the boundary connector of the stopped element.
                       Connector curConnector = ConnectorUtils.getConnectorFromId( curElement, inputConnectorId );

                       //the outside or the inside connectors?
                       if ( bGetOutsideConnectors )
                           outmostConnectors.Insert( curConnector );
                       else
                       {
                           //get the physically connected connector
                           Connector physicallyConnectedConnector = ConnectorUtils.getConnectedPhysicalConnector( curConnector );
                           // A connector with no physical partner contributes nothing in inside
                           // mode.
                           if ( physicallyConnectedConnector != null )
                               outmostConnectors.Insert( physicallyConnectedConnector );
                       }
                   };
        }

        public OnPipeDeadEndFunction getFunctionOnPipeDeadEnd()
        {
            //we also mark pipedeadends
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int openPipeConnectorId )
                   {
                       // Dead ends are recorded only in inside mode; in outside mode there is no
                       // element beyond the open end to take a connector from.
                       Connector openConnector = ConnectorUtils.getConnectorFromId( curElement, openPipeConnectorId );

                       //the outside or the inside connectors?
                       if ( !bGetOutsideConnectors )
                           outmostConnectors.Insert( openConnector );
                   };
        }
    }
}
