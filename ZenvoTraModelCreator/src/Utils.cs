using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace ZenvoTra.ModelCreator
{
    class Utils
    {
        /// <summary>
        /// Millimetres to Revit's internal unit, feet: 304.8 mm gives 1.0.
        /// </summary>
        public static double MMtoFT(double dMillimeters)
        {
            return UnitUtils.ConvertToInternalUnits(dMillimeters, DisplayUnitType.DUT_MILLIMETERS);
        }

        public static XYZ XYZ_MMtoFT(XYZ xyzMillimeters)
        {
            return new XYZ(MMtoFT(xyzMillimeters.X), MMtoFT(xyzMillimeters.Y), MMtoFT(xyzMillimeters.Z));
        }

        /// <summary>
        /// The rule of ConnectorUtils.areConnectorsOpposing for two connectors given by origin and
        /// normal: the normals are opposite, point away from each other and lie on the line between
        /// the origins. False when either connector is missing (null).
        /// </summary>
        public static bool areNormalsOpposite(XYZ origin1, XYZ normal1, XYZ origin2, XYZ normal2)
        {
            if (origin1 == null || normal1 == null || origin2 == null || normal2 == null)
                return false;
            return ConnectorUtils.areConnectorsOpposing(origin1, normal1, origin2, normal2);
        }

        /// <summary>
        /// Associates the flow of the family's connectors with the family parameter of that name, so
        /// that the air terminal's connector carries the air flow written to the parameter. As
        /// WritingTransaction_v2 extends families, the family is edited and loaded again, with the
        /// open transaction interrupted because EditFamily and LoadFamily can't run while one is
        /// open. Nothing changes when the family has no such parameter.
        /// </summary>
        public static void associateAirFlowParam(UIApplication uiApp, FamilyInstance familyInstance, string sAirFlowParameterName)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            using (new LinTransactionInterruptor(doc))
            {
                Document famDoc = doc.EditFamily(familyInstance.Symbol.Family);

                FamilyParameter airFlowParam = famDoc.FamilyManager.get_Parameter(sAirFlowParameterName);
                if (airFlowParam != null)
                {
                    using (LinTransaction transaction = TransactionManager.getTransaction(famDoc, "Associate air flow", true))
                    {
                        foreach (ConnectorElement connectorElement in new FilteredElementCollector(famDoc).OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>())
                        {
                            Parameter flowParam = connectorElement.get_Parameter(BuiltInParameter.RBS_FLOW_PARAM);
                            if (flowParam != null)
                                famDoc.FamilyManager.AssociateElementParameterToFamilyParameter(flowParam, airFlowParam);
                        }
                        transaction.commit();
                    }

                    FamilyLoadOptions famLoadOptions = new FamilyLoadOptions(true, true);
                    try
                    {
                        // As there, load failures are ignored; the family document is closed
                        // either way, without saving.
                        famDoc.LoadFamily(doc, famLoadOptions);
                    }
                    catch (Exception)
                    {
                    }
                }

                famDoc.Close(false);
            }
        }
    }
}
