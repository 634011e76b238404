using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using static pelriVio.UtilsMirror.Revit.Traversion.RevitTraversion;

namespace pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules
{
    /// <summary>
    /// This rule e.g. is needed by the ElementReconnector. When it reconnects its parts
    /// it only wants to connect in one direction.
    /// </summary>
    public class TROnlyGoInOneDirection : ITraversionRule
    {
        //member variables
        private Connector connector   = null;
        /// <summary>
        /// -1 means no id was given; the two constructors set either connector or connectorId,
        /// never both.
        /// </summary>
        private int       connectorId = -1;

        //constructor
        public TROnlyGoInOneDirection( Connector connector )
        {
            this.connector = connector;
        }

        public TROnlyGoInOneDirection( int connectorId )
        {
            this.connectorId = connectorId;
        }

        public InitializeUserDataFunction getFunctionInitializeUserData()
        {
            return delegate( Dictionary<String, Object> traversionUserData, Element startElement )
                   {
                       // Add throws on a duplicate key, so one user-data dictionary must not be
                       // initialized twice with this rule.
                       traversionUserData.Add( "TROnlyGoInOneDirection.startElementId", startElement.Id.IntegerValue );

                       //this id was not visited yet
                       traversionUserData.Add( "TROnlyGoInOneDirection.prevElementId", -1 );
                   };
        }

        public FillUserDataObjectFunction getFunctionOnEachElement()
        {
            // Runs after each element is visited, so during the cancel check prevElementId holds
            // the element the walk is coming from.
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int inputConnectorId,
                             int previousOutputConnectorId )
                   {
                       //remember the previous element id
                       traversionUserData[ "TROnlyGoInOneDirection.prevElementId" ] = curElement.Id.IntegerValue;
                   };
        }

        /// <summary>
        /// A step is blocked only when leaving the start element through a connector other than the
        /// given one; once the walk has left the start element, nothing is blocked.
        /// </summary>
        public CancelCriteriaFunction getFunctionCancelCriteria()
        {
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int inputConnectorId,
                             int previousOutputConnectorId )
                   {
                       //ok, when we are just coming from the parent we do not want to abort yet
                       return (int)traversionUserData[ "TROnlyGoInOneDirection.startElementId" ]
                              ==
                              (int)traversionUserData[ "TROnlyGoInOneDirection.prevElementId" ]
                              &&
                              //otherwise abort, if this condition is true
                              ( ( connector != null && previousOutputConnectorId != connector.Id )
                                ||
                                ( connectorId != -1 && previousOutputConnectorId != connectorId ) );
                   };
        }

        public OnCancelFunction getFunctionOnCancel()
        {
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int inputConnectorId,
                             int previousOutputConnectorId )
                   {
                       //do nothing then
                   };
        }

        public OnPipeDeadEndFunction getFunctionOnPipeDeadEnd()
        {
            return delegate( Dictionary<String, Object> traversionUserData, Element curElement, int openPipeConnector )
                   {
                   };
        }
    }
}
