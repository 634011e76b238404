using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using pelriVio.UtilsMirror.Revit.Traversion;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using TraversisonRules = pelriVio.UtilsMirror.Revit.Traversion.TraversisonRules;

namespace pelriVio.UtilsMirror.Revit.Piping
{
    public class PipingUtils
    {
        public class NoOpposingConnectorsException : Exception
        {
            public NoOpposingConnectorsException() : base(i18n._TR("Ersetzen nicht möglich. Keine gegenüberliegenden Anschlüsse gefunden.")) { }
        }


        /// <summary>
        /// Platziert ein Rohrformteil/Kanalformteil so um, dass Rohre und Kanäle mit abweichendem Nabendurchmesser in Linie angeschlossen werden können.
        /// </summary>
        /// <param name="familyInstanceToBeReplaced"></param>
        /// <param name="familySymbolToReplace"></param>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        public static FamilyInstance replacePipeOrDuctAccessory(FamilyInstance familyInstanceToBeReplaced, FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            var connectorsCount = familyInstanceToBeReplaced?.MEPModel?.ConnectorManager
                ?.Connectors?.Size;

            bool bAreConnectorsOpposing = connectorsCount == 2 && ConnectorUtils.areConnectorsOpposing(
                    familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors, true, true);

            // Stays true when the connector count is unknown, which sends the call to the fallback
            // below. Otherwise it is true only when every connector is unused.
            bool bIsEndConnected = true;
            if (connectorsCount != null)
                bIsEndConnected = familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors.Size ==
                                  familyInstanceToBeReplaced.MEPModel.ConnectorManager.UnusedConnectors.Size;

            FamilyInstance retInstance = null;
            // Single-connector parts that still hang on a neighbour, such as end caps.
            if (connectorsCount == 1 && !bIsEndConnected) /// Einseitige Formteile
            {
                retInstance = replacePipeOrDuctAccessoryWithOneConnector(familyInstanceToBeReplaced, familySymbolToReplace, uiDoc);
            }
            else if (connectorsCount == 2 && bAreConnectorsOpposing && !bIsEndConnected)
            {
                retInstance = replacePipeOrDuctAccessoryWithTwoOpposingConnectors(familyInstanceToBeReplaced, familySymbolToReplace, uiDoc);
            }
            // Fallback: Parameter transfer
            else
            {
                retInstance = replacePipeOrDuctAccessoryWithTooManyOrNoConnectors(familyInstanceToBeReplaced, familySymbolToReplace, uiDoc);
            }
            return retInstance;
        }

        /// <summary>
        /// Ersetze Formteil mit nur einen offenen Anschlüssen wie Blindkappen
        /// </summary>
        /// <param name="familyInstanceToBeReplaced"></param>
        /// <param name="familySymbolToReplace"></param>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        private static FamilyInstance replacePipeOrDuctAccessoryWithOneConnector(FamilyInstance familyInstanceToBeReplaced, FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            // Guards direct calls. Only a part with exactly one connector can be handled this way.
            if (familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors.Size != 1)
                return null;

            // Suche anzubindenen Anschluss am alten Formteil
            Connector oldPhysicalConnector = null;
            var structuralType = familyInstanceToBeReplaced.StructuralType;
            var levelId = familyInstanceToBeReplaced.LevelId;
            // Puffer für Transformation der Anschlüsse
            Transform oldConnectorsTransformation = null;

            // Only the first and only connector is read. The old frame must be captured before the
            // deletion below invalidates the element.
            foreach (Connector connector in familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors)
            {
                oldConnectorsTransformation = connector.CoordinateSystem;
                oldPhysicalConnector = ConnectorUtils.getConnectedPhysicalConnector(connector);
                break;
            }

            var oldFamilyInstPosition = Transformations.getAbsolutePosition(familyInstanceToBeReplaced);
            var oldFamilyInstRotation = Transformations.getAbsoluteRotation(familyInstanceToBeReplaced);

            // erst löschen, denn dann verlässt der Anschluss seine Verankerung und neue Familieninstanz kann mit Hilfe der Anschluss-Locations überschrieben werden
            uiDoc.Document.Delete(familyInstanceToBeReplaced.Id);
            // Regenerates so the deletion reaches the model before the connector positions are
            // read again.
            uiDoc.Document.Regenerate();

            // Sicherstellen, dass FamilySymbol vorher aktiv ist
            familySymbolToReplace.Activate();

            FamilyInstance familyInstance = null;
            // -1 is the invalid level id. Parts without a level use the overload without a level,
            // and no extra positioning is done in that case.
            if (levelId.IntegerValue == -1)
            {
                familyInstance = uiDoc.Document.Create.NewFamilyInstance(oldFamilyInstPosition, familySymbolToReplace, structuralType);
                // Instanz wird generell auf Level 0 zu erstellt werden, daher benötigt man keinen Transformation
            }
            else
            {
                var oneLevel = uiDoc.Document.GetElement(levelId) as Autodesk.Revit.DB.Level;
                familyInstance = uiDoc.Document.Create.NewFamilyInstance(oldFamilyInstPosition, familySymbolToReplace, oneLevel, structuralType);
                uiDoc.Document.Regenerate();

                // Instanz wird generell auf Level 0 zu erstellt werden, daher muss sie am Ende auf die Position gesetzt werden
                Transformations.setAbsolutePosition(familyInstance, oldFamilyInstPosition, uiDoc.Document);
            }

            uiDoc.Document.Regenerate();

            if (familyInstance == null)
                return null;

            // Such nach dem Anschluss an neuer Familieninstanz
            Connector newPhysicalConnector = null;
            Transform newConnectorsTransformation = null;

            foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
            {
                newConnectorsTransformation = connector.CoordinateSystem;
                newPhysicalConnector = connector;
                break;
            }

            if (newConnectorsTransformation == null || newPhysicalConnector == null)
                return null;

            // Maps the old connector's frame onto the new one. Multiplying by the inverse of the
            // new frame gives the rotation that turns the new connector's axes into the old
            // connector's axes.
            Transform overallConnectorTransformation = oldConnectorsTransformation * newConnectorsTransformation.Inverse;
            // These two moves together shift the instance by (old origin − new origin), so the new
            // connector lands on the spot the old one occupied. For example, a new origin of
            // (1,0,0) and an old one of (4,2,0) give a net move of (3,2,0).
            familyInstance.Location.Move(-newConnectorsTransformation.Origin);
            familyInstance.Location.Move(oldConnectorsTransformation.Origin);

            // Only the rotational part of the combined transform is applied. The pivot is the old
            // connector origin, so the connector, which has already been placed, stays where it
            // is.
            Transformations.Rotation rotation = Transformations.getAbsoluteRotation(overallConnectorTransformation);
            Transformations.rotate(familyInstance, rotation, oldConnectorsTransformation.Origin, uiDoc.Document);

            uiDoc.Document.Regenerate();

            // evtl. Drehung muss noch angepasst werden
            correctRotationIfNecessary(uiDoc, newPhysicalConnector, oldConnectorsTransformation,
                familyInstance);

            // Connects only after the placement is final. Moving a connected element would drag
            // the neighbouring pipe or duct with it.
            oldPhysicalConnector.ConnectTo(newPhysicalConnector);

            return familyInstance;
        }

        /// <summary>
        /// Wenn das alte Formteil kein oder mehr als 2 Anschlüsse hat, kann es vom Location-Point her versetzt werden, was aber grafisch gesehen nicht passen muss.
        /// </summary>
        /// <param name="familyInstanceToBeReplaced"></param>
        /// <param name="familySymbolToReplace"></param>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        private static FamilyInstance replacePipeOrDuctAccessoryWithTooManyOrNoConnectors(FamilyInstance familyInstanceToBeReplaced, FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            if (familyInstanceToBeReplaced == null)
                return null;

            var structuralType = familyInstanceToBeReplaced.StructuralType;
            var levelId = familyInstanceToBeReplaced.LevelId;

            var hostIdParameter = familyInstanceToBeReplaced.get_Parameter(BuiltInParameter.FABRICATION_HOSTID_PARAM);
            var elementIdWithinFamily = familyInstanceToBeReplaced.get_Parameter(BuiltInParameter.FABRICATION_ATT_ELEM_ID_PARAM);

            ElementId idForGeometryRepetition_StrangeCase = null;

            // The variable is always null here, so the host id parameter is tried first and the
            // fabrication element id second.
            if (idForGeometryRepetition_StrangeCase == null)
                idForGeometryRepetition_StrangeCase = hostIdParameter?.AsElementId();
            if (idForGeometryRepetition_StrangeCase == null)
                idForGeometryRepetition_StrangeCase = elementIdWithinFamily?.AsElementId();

            var oldFamilyInstPosition = Transformations.getAbsolutePosition(familyInstanceToBeReplaced);

            var oldFamilyInstRotation = Transformations.getAbsoluteRotation(familyInstanceToBeReplaced);

            // erst löschen, denn dann verlässt der Anschluss seine Verankerung und neue Familieninstanz kann mit Hilfe der Anschluss-Locations überschrieben werden
            uiDoc.Document.Delete(familyInstanceToBeReplaced.Id);
            uiDoc.Document.Regenerate();

            // Sicherstellen, dass FamilySymbol vorher aktiv ist
            familySymbolToReplace.Activate();

            FamilyInstance newFamilyInstance = null;
            if (levelId.IntegerValue == -1)
            {
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(oldFamilyInstPosition, familySymbolToReplace, structuralType);
                // Instanz wird generell auf Level 0 zu erstellt werden, daher benötigt man keinen Transformation
            }
            else
            {
                var oneLevel = uiDoc.Document.GetElement(levelId) as Autodesk.Revit.DB.Level;
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(oldFamilyInstPosition, familySymbolToReplace, oneLevel, structuralType);
                uiDoc.Document.Regenerate();

                // Instanz wird generell auf Level 0 zu erstellt werden, daher muss sie am Ende auf die Position gesetzt werden
                Transformations.setAbsolutePosition(newFamilyInstance, oldFamilyInstPosition, uiDoc.Document);
            }
            uiDoc.Document.Regenerate();

            if (newFamilyInstance == null)
                return null;

            // This path has no connector to align to, so it copies the old absolute rotation. The
            // geometry may still not line up visually.
            Transformations.setAbsoluteRotation(newFamilyInstance, oldFamilyInstRotation, uiDoc.Document);

            // Commits the changes so far and opens a new transaction. A failed commit aborts with
            // an exception, and the changes are not kept.
            var trans = TransactionManager.getTransaction(uiDoc.Document, "", false);

            if (!trans.forceCommitAndRestart())
                throw new Exception("Cannot submit");

            return newFamilyInstance;
        }

        /// <summary>
        /// Das neue Formteil hat dann 2 Anschlüsse, die gegenüberliegen und in Linie angeschlossen werden können.
        /// </summary>
        /// <param name="familyInstanceToBeReplaced"></param>
        /// <param name="familySymbolToReplace"></param>
        /// <param name="uiDoc"></param>
        /// <returns></returns>
        private static FamilyInstance replacePipeOrDuctAccessoryWithTwoOpposingConnectors(FamilyInstance familyInstanceToBeReplaced, FamilySymbol familySymbolToReplace, UIDocument uiDoc)
        {
            // Finde angrenzende Element des alten und neuen Formteils
            RevitTraversion trav = new RevitTraversion();
            // rule1 is created but never added, so this traversal does not stop at curves.
            TraversisonRules.TRCancelOnCurves rule1 = new TraversisonRules.TRCancelOnCurves();
            TraversisonRules.TRGetElementIds rule2 = new TraversisonRules.TRGetElementIds();
            TraversisonRules.TRCancelOnFamilyInstances rule3 = new TraversisonRules.TRCancelOnFamilyInstances(true);
            TraversisonRules.TRGetOutmostPhysicalConnectors rule4 = new TraversisonRules.TRGetOutmostPhysicalConnectors(true);
            TraversisonRules.TRGetOutmostPhysicalConnectors rule5 = new TraversisonRules.TRGetOutmostPhysicalConnectors(false);
            trav.addRule(rule2);
            trav.addRule(rule3);
            trav.addRule(rule4);
            trav.addRule(rule5);
            // traversieren
            trav.traverse(familyInstanceToBeReplaced);
            // The traversal collects the old part and the elements between it and the outermost
            // connectors. All of them are deleted further down.
            var objeIds = rule2.getResultList();
            // Legacy Select Action
            uiDoc.Selection.SetElementIds(objeIds);

            // Finde Anschlüsse am alten Formteil
            Connector connector1 = null;
            Connector connector2 = null;

            // Beide gefundenen Anschlüsse sind opponiert!
            int i = 0;
            // Only the first two connectors are kept. Any further ones are ignored.
            foreach (Connector c in rule5.getConnectors())
            {
                if (i == 0) connector1 = c;
                if (i == 1) connector2 = c;
                ++i;
            }
            Connector pom;
            // Gives connector1 and connector2 a fixed order, comparing by X, then Y, then Z. After
            // the swap, connector1 has the larger coordinate. For example, X values of 2 and 5 end
            // up with the X = 5 connector as connector1.
            if (compareXYZ(connector1.CoordinateSystem.Origin, connector2.CoordinateSystem.Origin) < 0)
            {
                pom = connector1;
                connector1 = connector2;
                connector2 = pom;
            }

            // Finde Anschlüsse am übernächsten Objekt
            Connector neighbourConnector1 = null;
            Connector neighbourConnector2 = null;

            i = 0;
            foreach (Connector c in rule4.getConnectors())
            {
                if (i == 0) neighbourConnector1 = c;
                if (i == 1) neighbourConnector2 = c;
                ++i;
            }
            Connector p;
            // If the neighbour connectors were collected in the opposite order, they are swapped
            // so that neighbourConnector1 faces connector1 and neighbourConnector2 faces
            // connector2.
            if (connector1 != null && neighbourConnector2 != null && connector1.CoordinateSystem.Origin
                .PointIsAlmostEqualTo(neighbourConnector2.CoordinateSystem.Origin, 1e-09)
                || (connector2 != null && neighbourConnector1 != null && connector2.CoordinateSystem.Origin.PointIsAlmostEqualTo(neighbourConnector1.CoordinateSystem.Origin, 1e-09)))
            {
                p = neighbourConnector1;
                neighbourConnector1 = neighbourConnector2;
                neighbourConnector2 = p;
            }

            // Besorge Vektor/Richtung der Blickrichtung im Formteil (Flussrichtung)
            XYZ absoluteConnector1 = connector1.CoordinateSystem.Origin, absoluteConnector2 = connector2.CoordinateSystem.Origin;

            // Sortiere offene Anschlüsse nach der Nähe zu den alten Anschlussobjekten
            Connector newConnector1 = null;
            Connector newConnector2 = null;
            // Both connectors are taken from the old part and paired with the outer connectors by
            // distance. Index 1 and index 2 then mean the same side everywhere below.
            getOrderedOpposingConnectors(familyInstanceToBeReplaced.MEPModel.ConnectorManager.Connectors, out newConnector1, out newConnector2, absoluteConnector1, absoluteConnector2);

            if (newConnector1 == null || newConnector2 == null)
                return null;

            // Prüfen, ob Gegenkomponente gegebenenfalls transformiert werden muss, da die Richtung so nicht passt (Breit und Hoch müssen getauscht werden)
            bool bSwitchWidthAndHeightInOld = widthAndHeightMustBeSwitched(neighbourConnector1, newConnector1);

            bool bSwitchWidthAndHeightInNew = widthAndHeightMustBeSwitched(neighbourConnector2, newConnector2);

            // Flussrichtung des alten Formteils anhand seiner Anschlüsse bestimmen
            var oldFlowDirectionVector = getFlowDirectionVector(newConnector1.CoordinateSystem.Origin, newConnector2.CoordinateSystem.Origin,
                newConnector1.AssignedFlowDirection, newConnector2.AssignedFlowDirection, out bool bOldIsBidirectional);

            // Ansschlussystem holen (z. B. für Segmentleitungen)
            var pipeSystemTypeConnected1 = getPipeSystemTypeOfConnectedPipe(newConnector1, out EConnectionType conType1);
            var pipeSystemTypeConnected2 = getPipeSystemTypeOfConnectedPipe(newConnector2, out EConnectionType conType2);

            // If only one side found a pipe or duct, that side's type is used for both. A segment
            // can then still be created on the side that has no curve attached.
            if (EConnectionType.eUndefined == conType1 && EConnectionType.eUndefined != conType2)
                conType1 = conType2;
            if (EConnectionType.eUndefined == conType2 && EConnectionType.eUndefined != conType1)
                conType2 = conType1;

            // Nun wird versucht, ein passendes Formstück des formte´lersetzenden Typs zu finden
            var levelId = familyInstanceToBeReplaced.LevelId;
            var structuralType = familyInstanceToBeReplaced.StructuralType;

            var familySystemTypeId1 = pipeSystemTypeConnected1?.Id;
            var familySystemTypeId2 = pipeSystemTypeConnected2?.Id;
            // The same fallback applies to the curve type, so a missing type on one side borrows
            // the other side's type.
            if (familySystemTypeId1 == null)
                familySystemTypeId1 = familySystemTypeId2;
            if (familySystemTypeId2 == null)
                familySystemTypeId2 = familySystemTypeId1;

            // Einfügeproximität berechnen
            XYZ ptOldFamiInsProx = (newConnector1.CoordinateSystem.Origin + newConnector2.CoordinateSystem.Origin) / 2;

            // Query half size of pipe fitting
            inspectPipeAccessory(familySymbolToReplace, uiDoc, out XYZ flowDirectionVector,
                out XYZ pointBetweenOpposingConnectors, out bool bIsBidirectional);

            // A family without a pair of opposing connectors cannot be placed in line.
            if (pointBetweenOpposingConnectors == null)
                throw new NoOpposingConnectorsException();

            familySymbolToReplace.Activate();

            FamilyInstance newFamilyInstance = null;
            if (levelId.IntegerValue == -1)
            {
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(ptOldFamiInsProx, familySymbolToReplace, structuralType);
                // Instanz wird generell auf Level 0 zu erstellt werden, daher benötigt man keinen Transformation
            }
            else
            {
                var oneLevel = uiDoc.Document.GetElement(levelId) as Autodesk.Revit.DB.Level;
                newFamilyInstance = uiDoc.Document.Create.NewFamilyInstance(ptOldFamiInsProx, familySymbolToReplace, oneLevel, structuralType);
                uiDoc.Document.Regenerate();

                // Instanz wird generell auf Level 0 zu erstellt werden, daher muss sie am Ende auf die Position gesetzt werden
                Transformations.setAbsolutePosition(newFamilyInstance, ptOldFamiInsProx, uiDoc.Document);
            }

            var trans = TransactionManager.getTransaction(uiDoc.Document, "", false);

            // Commits here so the new instance's transform and connectors can be queried in a
            // regenerated state.
            if (!trans.forceCommitAndRestart())
                throw new Exception("Cannot submit");

            var searchPoint = newFamilyInstance.GetTotalTransform().Origin;

            // Verschiebe erst mal zwischen die Anschlusspunkte
            newFamilyInstance.Location.Move(-pointBetweenOpposingConnectors);

            // Drehe auf Pipefittingebene die Blickrichtung des Formstücks in die FLussrichtung
            var ratForFamInst = Transformations.fromVectorToVector(flowDirectionVector, oldFlowDirectionVector);
            Transformations.rotate(newFamilyInstance, ratForFamInst, searchPoint, uiDoc.Document);

            Connector newFamConnector1 = null;
            Connector newFamConnector2 = null;
            // Orders the new connectors the same way as the old ones, nearest to
            // absoluteConnector1 and absoluteConnector2 respectively.
            getOrderedOpposingConnectors(newFamilyInstance.MEPModel
                    .ConnectorManager.Connectors, out newFamConnector1, out newFamConnector2, absoluteConnector1,
                absoluteConnector2);

            if (newFamConnector1 == null || newFamConnector2 == null)
                throw new Exception(i18n
                    ._TR("Die neue Familie hat keine in Linie verlaufenden Anschlüsse oder diese sind falsch ausgerichtet."));

            // Abstand Anschlussobjektpunkt 1
            var ptBetwOldConns = (newConnector1.CoordinateSystem.Origin + newConnector2.CoordinateSystem.Origin) / 2;

            // Abstand neuen Formstückpunkt 1
            var ptBetwNewConns = (newFamConnector1.CoordinateSystem.Origin +
                                  newFamConnector2.CoordinateSystem.Origin) / 2;

            // Ausrichtung der Anschlüsse des Nachbarelements an die Blickrichtung des Formteils in Fließrichtung -> durch Rotation
            var rotation = Transformations.fromVectorToVector(oldFlowDirectionVector, XYZ.BasisX);
            var rotationBackwards = Transformations.fromVectorToVector(XYZ.BasisX, oldFlowDirectionVector);

            // The old part still exists at this point. It is rotated only so its geometry can be
            // measured in the same frame; it is turned back below.
            Transformations.rotate(familyInstanceToBeReplaced, rotation, ptBetwOldConns, uiDoc.Document);

            Transformations.rotate(newFamilyInstance, rotation, ptBetwNewConns, uiDoc.Document);

            var opts = new Options
            {
                DetailLevel = ViewDetailLevel.Fine
            };

            // Fine detail gives the full solid geometry. Solids of almost zero volume are skipped
            // so that helper or empty solids do not widen the box.
            var geomElements = familyInstanceToBeReplaced.get_Geometry(opts);
            var boundingBoxes = EnumerationHelper.EnumerateSolids(geomElements)
                .Where(s => s.Volume > 1e-06)
                .Select(s => s.GetBoundingBox());

            // Builds one overall box from all solids. Only the translation of each box transform
            // is added, so the result relies on the boxes being unrotated after the turn to X.
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            foreach (var bb in boundingBoxes)
            {
                minX = Math.Min(minX, bb.Min.X + bb.Transform.Origin.X);
                minY = Math.Min(minY, bb.Min.Y + bb.Transform.Origin.Y);
                minZ = Math.Min(minZ, bb.Min.Z + bb.Transform.Origin.Z);

                maxX = Math.Max(maxX, bb.Max.X + bb.Transform.Origin.X);
                maxY = Math.Max(maxY, bb.Max.Y + bb.Transform.Origin.Y);
                maxZ = Math.Max(maxZ, bb.Max.Z + bb.Transform.Origin.Z);
            }

            var bbMidpoint = new XYZ((minX + maxX) / 2.0, (minY + maxY) / 2.0, (minZ + maxZ) / 2.0);

            // The offset of the geometry centre from the connector midpoint shows which side the
            // body bulges to, for example a valve handle.
            var deltaOrigin = bbMidpoint - ptBetwOldConns;


            var geomElements2 = newFamilyInstance.get_Geometry(opts);

            var boundingBoxes2 = EnumerationHelper.EnumerateSolids(geomElements2)
                .Where(s => s.Volume > 1e-06)
                .Select(s => s.GetBoundingBox());

            minX = double.MaxValue; minY = double.MaxValue; minZ = double.MaxValue;
            maxX = double.MinValue; maxY = double.MinValue; maxZ = double.MinValue;
            foreach (var bb in boundingBoxes2)
            {
                minX = Math.Min(minX, bb.Min.X + bb.Transform.Origin.X);
                minY = Math.Min(minY, bb.Min.Y + bb.Transform.Origin.Y);
                minZ = Math.Min(minZ, bb.Min.Z + bb.Transform.Origin.Z);

                maxX = Math.Max(maxX, bb.Max.X + bb.Transform.Origin.X);
                maxY = Math.Max(maxY, bb.Max.Y + bb.Transform.Origin.Y);
                maxZ = Math.Max(maxZ, bb.Max.Z + bb.Transform.Origin.Z);
            }

            bbMidpoint = new XYZ((minX + maxX) / 2.0, (minY + maxY) / 2.0, (minZ + maxZ) / 2.0);

            var deltaOrigin2 = bbMidpoint - ptBetwNewConns;

            // Tries the quarter turns 90°, 180° and 270° about X and keeps the one whose body
            // offset best matches the old part. For example, an old offset of (0,0,1) and a new
            // offset of (0,1,0) give a dot product of 0 unturned and 1 after a 90° turn, so 90° is
            // chosen. When offsets are zero or already match, no turn is applied.
            double d1 = deltaOrigin.DotProduct(deltaOrigin2);
            double dAngle1to4 = 0;
            for (var i2 = 1; i2 <= 3; i2++)
            {
                Transform ptr1 = Transform.CreateRotation(XYZ.BasisX, (Math.PI / 2) * i2);
                var d1test = deltaOrigin.DotProduct(ptr1.OfVector(deltaOrigin2));
                if (d1test > d1)
                {
                    d1 = d1test;

                    dAngle1to4 = (Math.PI / 2) * i2;
                }
            }
            var trans2 = Transform.CreateRotation(XYZ.BasisX, dAngle1to4);

            Transformations.rotate(newFamilyInstance, trans2, ptBetwNewConns, uiDoc.Document);

            // Undoes the temporary turn to X for both parts, around the same pivots that were used
            // for the forward turn.
            Transformations.rotate(familyInstanceToBeReplaced, rotationBackwards, ptBetwOldConns, uiDoc.Document);

            Transformations.rotate(newFamilyInstance, rotationBackwards, ptBetwNewConns, uiDoc.Document);

            // Commits so that the regenerated connector positions of the new part are available
            // for the size transfer and the gap segments.
            if (!TransactionManager.getTransaction(uiDoc.Document, "", false).forceCommitAndRestart())
                throw new Exception("Cannot submit");

            // Prüfen, ob Durchmesser bzw. Kantenlängen wie im alten TK + Übergangsteilen
            if (newFamilyInstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory)
            {
                var parameterOld =
                    getParameterLinkedWithConnector(uiDoc.Document, familyInstanceToBeReplaced, out bool oldIsRadiusvalue, false);
                var parameterNew =
                    getParameterLinkedWithConnector(uiDoc.Document, newFamilyInstance, out bool newIsRadiusvalue,
                        true);

                if (parameterOld != null && parameterNew != null && !parameterNew.IsReadOnly && parameterOld.HasValue)
                {
                    var multiplier = 1.0;
                    // Converts between radius and diameter parameters. For example, an old radius
                    // of 0.25 written into a new diameter parameter becomes 0.5.
                    if (oldIsRadiusvalue && !newIsRadiusvalue)
                        multiplier = 2; // wenn der alte Radius ist und der neue Durchmesser dann doppelt
                    else if (!oldIsRadiusvalue && newIsRadiusvalue)
                        multiplier = 0.5; // halb soviel

                    parameterNew.Set(parameterOld.AsDouble() * multiplier);

                }
                uiDoc.Document.Regenerate();
            }

            // Gaps up to 0.02 internal units are treated as closed and get no bridging segment.
            // Revit's internal length unit is the foot, so this is about 6 mm.
            double epsilon = 0.02;
            Duct newDuct1 = null;
            Duct newDuct2 = null;
            // Erste Verbindungsstücke erstellen
            if (neighbourConnector1 != null && neighbourConnector1.Origin.DistanceTo(newFamConnector1.Origin) > epsilon && familySystemTypeId1 != null && conType1 == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, familySystemTypeId1, levelId, neighbourConnector1, newFamConnector1);
            else if (neighbourConnector1 != null && neighbourConnector1.Origin.DistanceTo(newFamConnector1.Origin) > epsilon && familySystemTypeId1 != null && conType1 == EConnectionType.eDuct)
                newDuct1 = Duct.Create(uiDoc.Document, familySystemTypeId1, levelId, neighbourConnector1, newFamConnector1);
            else if (newFamConnector1.Origin.DistanceTo(absoluteConnector1) > epsilon && familySystemTypeId1 != null && conType1 == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, familySystemTypeId1, levelId, connector1, newFamConnector1);
            else if (newFamConnector1.Origin.DistanceTo(absoluteConnector1) > epsilon && familySystemTypeId1 != null && conType1 == EConnectionType.eDuct)
                newDuct1 = Duct.Create(uiDoc.Document, familySystemTypeId1, levelId, newFamConnector1, absoluteConnector1);

            // Zweite Verbindungsstücke erstellen
            if (neighbourConnector2 != null && neighbourConnector2.Origin.DistanceTo(newFamConnector2.Origin) > epsilon && familySystemTypeId2 != null && conType2 == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, familySystemTypeId2, levelId, neighbourConnector2, newFamConnector2);
            else if (neighbourConnector2 != null && neighbourConnector2.Origin.DistanceTo(newFamConnector2.Origin) > epsilon && familySystemTypeId2 != null && conType2 == EConnectionType.eDuct)
                newDuct2 = Duct.Create(uiDoc.Document, familySystemTypeId2, levelId, neighbourConnector2, newFamConnector2);
            else if (newFamConnector2.Origin.DistanceTo(absoluteConnector2) > epsilon && familySystemTypeId2 != null && conType2 == EConnectionType.ePipe)
                Pipe.Create(uiDoc.Document, familySystemTypeId2, levelId, connector2, newFamConnector2);
            else if (newFamConnector2.Origin.DistanceTo(absoluteConnector2) > epsilon && familySystemTypeId2 != null && conType2 == EConnectionType.eDuct)
                newDuct2 = Duct.Create(uiDoc.Document, familySystemTypeId2, levelId, newFamConnector2, absoluteConnector2);

            // Erst mal die alten bindenden Komponenten löschen - das Löschen des Formstücks wird die Anschlüsse konsistent "zerstören"
            foreach (ElementId eid in objeIds)
            {
                if (uiDoc.Document.GetElement(eid) != null)
                    uiDoc.Document.Delete(eid);
            }

            // Duct-Querschnitt ggf. drehen, wenn das alte Formteil flach vor Flussrichtung dazugesteckt wurde
            if (newDuct1 != null && bSwitchWidthAndHeightInOld)
            {
                // normal nicht mehr notwendig, denn die Übergangsstücke sind sowieso nie flach - wäre aber eine Möglichkeit zu "Fitten"
                switchWidthAndHeight(newDuct1);
            }
            // gleiches für das zweite Übergangsduct
            if (newDuct2 != null && bSwitchWidthAndHeightInNew)
            {
                // normal nicht mehr notwendig, denn die Übergangsstücke sind sowieso nie flach - wäre aber eine Möglichkeit zu "Fitten"
                switchWidthAndHeight(newDuct2);
            }
            return newFamilyInstance;
        }

        /// <summary>
        /// Vergleicht zwei Punkte nacheinander in X, Y und Z mit Toleranz.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns>Differenz der ersten abweichenden Koordinate, sonst 0</returns>
        private static double compareXYZ(XYZ a, XYZ b)
        {
            // Returns the signed difference of the first coordinate that differs by more than
            // 1e-6, so points within that tolerance compare as 0. For example, (1,2,3) and (1,5,0)
            // give 2 − 5 = −3.
            double difference = a.X - b.X;
            if (Math.Abs(difference) > 1e-06)
                return difference;

            difference = a.Y - b.Y;
            if (Math.Abs(difference) > 1e-06)
                return difference;

            difference = a.Z - b.Z;
            if (Math.Abs(difference) > 1e-06)
                return difference;

            return 0.0;
        }

        /// <summary>
        /// Hole den Parameter des Familieninstanzobjekts, dass mit einem gegebenen MEPFamilyConnector assoziiert/verknüpft ist.
        /// Für den neunen Typen ist aber dann auch noch relevant, ob der Parameterwert den Radius oder Durchmesser angibt.
        /// </summary>
        /// <param name="projectDoc"></param>
        /// <param name="fi"></param>
        /// <returns></returns>
        private static Parameter getParameterLinkedWithConnector(Document projectDoc, FamilyInstance fi, out bool radius, bool onlyWritable)
        {
            // Stays true when no connector is linked to a parameter. Callers read it as a radius
            // in that case.
            radius = true;
            var connectors = fi?.MEPModel?.ConnectorManager?.Connectors?.Cast<Connector>();
            if (connectors == null)
                return null;

            foreach (var co in connectors)
            {
                // Any connector without family connector info ends the search with null, even if
                // another connector would have had one.
                var connectorInfo = co?.GetMEPConnectorInfo() as MEPFamilyConnectorInfo;
                if (connectorInfo == null)
                    return null;

                var idRadius =
                    connectorInfo.GetAssociateFamilyParameterId(new ElementId(BuiltInParameter.CONNECTOR_RADIUS));

                var idDiam =
                    connectorInfo.GetAssociateFamilyParameterId(new ElementId(BuiltInParameter.CONNECTOR_DIAMETER));

                // A radius link wins over a diameter link. The out flag tells the caller which one
                // was found.
                var id = idRadius != ElementId.InvalidElementId ? idRadius : idDiam;
                radius = idRadius != ElementId.InvalidElementId;
                if (id == null)
                    return null;

                var paramElem = projectDoc.GetElement(id) as ParameterElement;
                if (paramElem == null)
                    return null;

                var parameter = fi.get_Parameter(paramElem.GetDefinition());
                // When only writable parameters are wanted, a read-only one is skipped and the
                // next connector is tried.
                if (!onlyWritable || parameter?.IsReadOnly == false) return parameter;
            }

            return null;
        }

        public static double? getPipeAccessoryDiameter(Document projectDoc, FamilyInstance fi)
        {
            // Only pipe accessories are handled, and other categories return null. The result is
            // always a diameter, with a radius value doubled.
            if (fi.Category.Id.IntegerValue != (int)BuiltInCategory.OST_PipeAccessory)
                return null;

            var parameter = getParameterLinkedWithConnector(projectDoc, fi, out var radius, false);
            if (parameter == null || !parameter.HasValue)
                return null;

            return parameter.AsDouble() * (radius ? 2.0 : 1.0);
        }

        /// <summary>
        /// Enum für Rohr oder Kanal
        /// </summary>
        enum EConnectionType
        {
            eUndefined,
            ePipe,
            eDuct
        }

        private static MEPCurveType getPipeSystemTypeOfConnectedPipe(Connector connector, out EConnectionType eConnectionType)
        {
            // get widths and heights of fitting
            RevitTraversion trav = new RevitTraversion();
            var rule1 = new TraversisonRules.TRGetFirstElementOfType(typeof(Pipe), true);
            trav.addRule(new TraversisonRules.TRCancelOnCurves());
            trav.addRule(new TraversisonRules.TRCancelOnFamilyInstances(true));
            trav.addRule(new TraversisonRules.TROnlyGoInOneDirection(connector));
            trav.addRule(rule1);
            // traversieren
            trav.traverse(connector.Owner);

            RevitTraversion trav2 = new RevitTraversion();

            var rule21 = new TraversisonRules.TRGetFirstElementOfType(typeof(Duct), true);
            trav2.addRule(new TraversisonRules.TRCancelOnCurves());
            trav2.addRule(new TraversisonRules.TRCancelOnFamilyInstances(true));
            trav2.addRule(new TraversisonRules.TROnlyGoInOneDirection(connector));
            trav2.addRule(rule21);
            // traversieren
            trav2.traverse(connector.Owner);


            var pipe = rule1.getElement() as Pipe;
            var duct = rule21.getElement() as Duct;

            if (pipe != null)
            {
                eConnectionType = EConnectionType.ePipe;
                return pipe.PipeType;
            }
            else if (duct != null)
            {
                eConnectionType = EConnectionType.eDuct;
                return duct.DuctType;
            }
            eConnectionType = EConnectionType.eUndefined;
            return null;
        }

        private static XYZ getFlowDirectionVector(XYZ originConnector1, XYZ originConnector2, FlowDirectionType flowDirectionType1, FlowDirectionType flowDirectionType2, out bool bIsBidirectional)
        {
            bIsBidirectional = false;
            // An In on connector 1, or an Out on connector 2, means flow from connector 1 to
            // connector 2. The mirrored case reverses it. Matching or unset types count as
            // bidirectional, and the default direction 1→2 is returned.
            if ((flowDirectionType1 == FlowDirectionType.In && flowDirectionType2 != FlowDirectionType.In) ||
                (flowDirectionType2 == FlowDirectionType.Out && flowDirectionType1 != FlowDirectionType.Out))
            {
                return originConnector2 - originConnector1; // Flussrichtung von Anschluss 1 zu Anschluss 2
            }

            if ((flowDirectionType2 == FlowDirectionType.In && flowDirectionType1 != FlowDirectionType.In) ||
                (flowDirectionType1 == FlowDirectionType.Out && flowDirectionType2 != FlowDirectionType.Out))
            {
                return originConnector1 - originConnector2; // Flussrichtung von Anschluss 2 zu Anschluss 1
            }

            bIsBidirectional = true;
            return originConnector2 - originConnector1;
        }

        private static void getOrderedOpposingConnectors(ConnectorSet connectors, out Connector connector1, out Connector connector2, XYZ connectorToAlignTo1, XYZ connectorToAlignTo2)
        {
            connector1 = null;
            connector2 = null;
            // Uses the first opposing pair only. Fewer than two connectors in that pair leaves
            // both outputs null.
            var returnList = ConnectorUtils.getOpposingConnectors(connectors, out var result, true, true);

            // no connector combinations
            if (returnList.Count <= 0) return;
            var csOne = returnList.ElementAt(0);
            if (csOne.Cast<Connector>().Count() <= 1) return;

            connector1 = csOne.Cast<Connector>().ElementAt(0);
            connector2 = csOne.Cast<Connector>().ElementAt(1);

            // Are connectors match up in right direction?
            if (connector1.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo1) + connector2.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo2)
                > connector2.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo1) + connector1.CoordinateSystem.Origin.DistanceTo(connectorToAlignTo2))
            {
                // Switch
                var switchConnector = connector1;
                connector1 = connector2;
                connector2 = switchConnector;
            }
        }

        /// <summary>
        /// Inspiziert das Rohr- und Kanalformteils, fragt ab, ob es gegenüberliegende Anschlüsse gibt
        /// und gibt dann den Flussrichtungsvektor und einen Einfügeproximitätspunkt zurück.
        /// 
        /// *** NOTE: Opens Family Dokument inside of a transaction for inspection purposes without saving.
        /// </summary>
        private static void inspectPipeAccessory(FamilySymbol familySymbol, UIDocument uiDoc, out XYZ flowDirectionVector, out XYZ pointBetweenOpposingConnectors, out bool bIsBidirectional)
        {
            flowDirectionVector = null;
            pointBetweenOpposingConnectors = null;
            bIsBidirectional = false;

            // Die RevitTransaction hier umgeht/vermeidet, dass das EditFamily direkt zu einer geänderten Datei bzw. zu einem Task-Run führt
            using (var trans = new LinTransactionInterruptor(uiDoc.Document)) // nur zur Groß-Transaktionskontrolle
            {
                // Families that cannot be edited return null outputs, which the caller turns into
                // NoOpposingConnectorsException.
                if (!familySymbol.Family.IsEditable)
                {
                    return;
                }

                var familyDoc = uiDoc.Document.EditFamily(familySymbol.Family);

                var connectorElements = new List<ConnectorElement>(new FilteredElementCollector(familyDoc).OfClass(typeof(ConnectorElement)).Cast<ConnectorElement>());

                List<ConnectorElement> leftOver;
                var returnList = ConnectorUtils.getOpposingConnectorElements(connectorElements, out leftOver, true, true);
                if (returnList.Count < 1 || returnList.ElementAt(0).Count < 2)
                {
                    familyDoc.Close(false);
                    return;
                }

                var connectorElement1 = returnList.ElementAt(0).ElementAt(0);
                var connectorElement2 = returnList.ElementAt(0).ElementAt(1);
 
                var connector1 = connectorElement1.CoordinateSystem.Origin;
                var connector2 = connectorElement2.CoordinateSystem.Origin;

                // Reads the flow direction of a duct connector, falling back to that of a pipe
                // connector. The value is cast to FlowDirectionType below.
                int? flowDirection1 = connectorElement1.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM)?.AsInteger() ?? connectorElement1.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM)?.AsInteger();
                int? flowDirection2 = connectorElement2.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM)?.AsInteger() ?? connectorElement2.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM)?.AsInteger();
                // Nur Anschlüsse prüfen, deren Flussrichtung bekannt ist,
                if (flowDirection1 != (int) FlowDirectionType.In
                    && flowDirection1 != (int) FlowDirectionType.Out
                    && flowDirection1 != (int) FlowDirectionType.Bidirectional)
                {
                    familyDoc.Close(false);
                    return;
                }

                flowDirectionVector = getFlowDirectionVector(connector1, connector2, (FlowDirectionType)flowDirection1.Value, (FlowDirectionType)flowDirection2.Value, out bIsBidirectional); // Vektor/Punkt Differenz;

                // Midpoint between the two opposing connectors in family coordinates. The caller
                // moves the instance by its negative.
                pointBetweenOpposingConnectors= (connector1 + connector2) / 2;
                // Änderungen werden nicht gespeichert
                familyDoc.Close(false);
            }
        }

        private static void correctRotationIfNecessary(UIDocument uiDoc, Connector newConnector, Transform oldConnectorTransform,
            FamilyInstance newFamilyInstance)
        {
            // Korrektur der Drehungsausrichtung des gesetzten Elements, da ein sonst evtl. Schwenkung ins Volumen des Instanzen selbst oder entgegengesetzt
            double correctionAngle = newConnector.CoordinateSystem.BasisZ.AngleTo(oldConnectorTransform.BasisZ);
            XYZ crossVectorNewAndOld = newConnector.CoordinateSystem.BasisZ.CrossProduct(oldConnectorTransform.BasisZ);
            if (correctionAngle > 0.0) // Fläche Anschlussleitung
            {
                var correctionAngleWithSign = correctionAngle;
                // Wenn die Z-Komponente des neuen und alten Anschlusses noch nicht "korrekt" sind - mit positiven Winkel rotieren wäre ins Familien-Innere
                if (!crossVectorNewAndOld.VectorIsAlmostEqualTo(oldConnectorTransform.BasisY, 1e-09))
                    correctionAngleWithSign *= -1;

                // Called with no transaction of its own, because a transaction is already open
                // here.
                rotateNewFamilyLocally(uiDoc.Document, newConnector, newFamilyInstance, correctionAngleWithSign, false);
                uiDoc.Document.Regenerate();
            }
        }

        /// <summary>
        /// Rotiert Familieninstanz lokal. Das Achsensystem ist relativ von der aktuellen Instanzlage anhängig. Wenn angewählt, wird eine Transaktion lokal geöffnet.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="connector"></param>
        /// <param name="familyInstance"></param>
        /// <param name="angle"></param>
        /// <param name="bUseTransaction"></param>
        /// <returns></returns>
        private static bool rotateNewFamilyLocally(Document document, Connector connector, FamilyInstance familyInstance, double angle, bool bUseTransaction = false)
        {
            if (document == null || connector == null || familyInstance == null)
                return false;

            try
            {
                // The rotation axis runs through the connector origin along its local Y axis. The
                // connector itself stays in place while the instance turns.
                Transform cosy = connector.CoordinateSystem;
                if (cosy == null)
                    return false;
                XYZ vector = cosy.BasisY;

                if (bUseTransaction)
                {

                    using (var tc = TransactionManager.getTransaction(document, "Rotation", true))
                    {
                        Line axis = Line.CreateBound(connector.Origin, connector.Origin + vector);
                        familyInstance.Location.Rotate(axis, angle);

                        tc.commit(false);
                    }
                }
                else // falls bereits eine Transaktion aktiv ist
                {
                    Line axis = Line.CreateBound(connector.Origin, connector.Origin + vector);
                    familyInstance.Location.Rotate(axis, angle);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user and reported as false. It is not passed on.
                var m = ex.Message;
                System.Windows.MessageBox.Show(m);
                return false;
            }

        }

        /// <summary>
        /// Veränderung der Kanalbreite und Höhe in einem Aufruf wie es für eine einzelne Konvertierung in Ordnung wäre
        /// </summary>
        /// <param name="duct"></param>
        private static void switchWidthAndHeight(Duct duct)
        {
            if (duct == null) return;
            try
            {
                // Breite und Höhe des Kanals
                var width = duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);
                // Width and height exist only for rectangular ducts. Round ducts lack them, so the
                // method leaves them alone.
                if (width == null || width.StorageType != StorageType.Double)
                {
                    return;
                }

                var height = duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM);
                if (height == null || height.StorageType != StorageType.Double)
                {
                    return;
                }

                // The old width is kept in a temporary variable before it is overwritten, so both
                // values can be swapped.
                var tempDouble = width.AsDouble();
                width.Set(height.AsDouble());
                height.Set(tempDouble);
            }
            catch (Exception ex)
            {
                var m = ex.Message;
                System.Windows.MessageBox.Show(m);
            }
        }

        private static bool widthAndHeightMustBeSwitched(Connector fittingConnector, Connector oldAccessoryConnector)
        {
            if (fittingConnector == null || oldAccessoryConnector == null)
                return false;

            // Parallel or antiparallel X axes give an absolute dot product of 1. Any other value
            // means the cross-section is turned relative to the neighbour. For example, axes at
            // 90° give 0, so a swap is reported.
            var productOfXBasisVectors =
                Math.Abs(fittingConnector.CoordinateSystem.BasisX.DotProduct(oldAccessoryConnector.CoordinateSystem.BasisX));
            if (!Common.DoubleExtensions.IsAlmostEqual(productOfXBasisVectors, 1.0, 1e-09))
                return true;
            return false;
        }
    }
}
