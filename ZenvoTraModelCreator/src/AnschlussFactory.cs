using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace ZenvoTra.ModelCreator
{
    class AnschlussFactory
    {
        /// <summary>
        /// Creates the connector the entity describes on the planar face: a pipe connector (round),
        /// a duct connector (round, rectangular or oval) or an electrical connector, with its sizes
        /// converted from millimetres to feet and, for pipes and ducts, its flow direction. The
        /// connector gets the domain's general system (OtherPipe, OtherAir, PowerBalanced); air
        /// terminals get theirs from createAnschluss afterwards. Null where none can be made:
        /// fastening points are no connectors, and a face or sizes that allow none give none.
        /// </summary>
        public static ConnectorElement createAnschluss(AnschlussEntity anschluss, Document familyDocument, Reference planarFace)
        {
            try
            {
                ConnectorElement connector = null;
                BuiltInParameter flowDirectionParam = BuiltInParameter.INVALID;
                // The nominal diameter is the connector's size; without one, the diameter.
                double dDurchmesser = anschluss.nenndurchmesser > 0 ? anschluss.nenndurchmesser : anschluss.durchmesser;

                switch (anschluss.rohrKanalElektro)
                {
                    case AnschlussEntity.ERohrKanalElektro.eRohr:
                        connector = ConnectorElement.CreatePipeConnector(familyDocument, PipeSystemType.OtherPipe, planarFace);
                        connector.Radius = Utils.MMtoFT(dDurchmesser) / 2.0;
                        flowDirectionParam = BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM;
                        break;

                    case AnschlussEntity.ERohrKanalElektro.eKanal:
                        ConnectorProfileType profileShape = ConnectorProfileType.Round;
                        if (anschluss.form == AnschlussEntity.EForm.eRechteckig)
                            profileShape = ConnectorProfileType.Rectangular;
                        else if (anschluss.form == AnschlussEntity.EForm.eOval)
                            profileShape = ConnectorProfileType.Oval;
                        connector = ConnectorElement.CreateDuctConnector(familyDocument, DuctSystemType.OtherAir, profileShape, planarFace);
                        if (profileShape == ConnectorProfileType.Round)
                            connector.Radius = Utils.MMtoFT(dDurchmesser) / 2.0;
                        else
                        {
                            connector.Width = Utils.MMtoFT(anschluss.breite);
                            connector.Height = Utils.MMtoFT(anschluss.hoehe);
                        }
                        flowDirectionParam = BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM;
                        break;

                    case AnschlussEntity.ERohrKanalElektro.eElektro:
                        connector = ConnectorElement.CreateElectricalConnector(familyDocument, ElectricalSystemType.PowerBalanced, planarFace);
                        break;

                    default:
                        return null;
                }

                FlowDirectionType flowDirection;
                switch (anschluss.eingangAusgang)
                {
                    case AnschlussEntity.EEingangAusgang.eEingang:
                        flowDirection = FlowDirectionType.In;
                        break;
                    case AnschlussEntity.EEingangAusgang.eAusgang:
                        flowDirection = FlowDirectionType.Out;
                        break;
                    default:
                        flowDirection = FlowDirectionType.Bidirectional;
                        break;
                }
                if (flowDirectionParam != BuiltInParameter.INVALID)
                    connector.get_Parameter(flowDirectionParam).Set((int)flowDirection);

                return connector;
            }
            catch (Exception)
            {
                // The face or the sizes do not allow a connector.
                return null;
            }
        }
    }
}
