/*
 * Checks how PipingUtils swaps a pipe or duct accessory for another family, and how ConnectorUtils
 * and getPipeAccessoryDiameter read connectors, all against small families built during the test.
 * LoadFamily builds a family document with a box body and connectors along x, saves it in a
 * temporary folder, loads it into the project and returns its single type. Place then activates
 * that type and sets an instance. Each test commits its setup in a plain Transaction and calls
 * Replace, which runs the swap inside a committed LinTransaction. The tests then check connector
 * origins, the reconnected neighbours, turns (read from bounding-box centres) and sizes carried
 * over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using pelriVio.Revit.Utilities;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.Piping;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Xunit;

namespace UtilsMirror.Tests
{
    public class PipingTests
    {
        /// <summary>
        /// A family as a user builds it: a box body, connectors at x (the first pointing to -X with
        /// flow In, the others to +X with flow Out) and, with sizeParameter, an instance (or, not
        /// ofInstance, a type) parameter "DN" (value dn) driving that parameter of the connectors;
        /// saved, loaded, its one type.
        /// </summary>
        internal static FamilySymbol LoadFamily(Document project, string name, BuiltInCategory category, XYZ bodyMin, XYZ bodyMax,
            double[] x, BuiltInParameter sizeParameter = BuiltInParameter.INVALID, double dn = 0.0, bool ofInstance = true)
        {
            // A new GUID folder per call keeps two families of the same name apart; the whole
            // folder is deleted once the family is loaded.
            string folder = Path.Combine(Path.GetTempPath(), "i3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The template is an empty file; the category, body, type, parameter and connectors
            // are all set in the transaction below.
            File.WriteAllText(Path.Combine(folder, "t.rft"), "");
            Document family = project.Application.NewFamilyDocument(Path.Combine(folder, "t.rft"));
            using (var t = new Transaction(family, "Aufbau"))
            {
                t.Start();
                family.OwnerFamily.FamilyCategoryId = new ElementId(category);
                // The body box decides the bounding box the tests read. For the flap, z runs from
                // -0.2 to 0.6, so its centre sits at z 0.2 until the part is turned.
                FreeFormElement.Create(family, new BoundingBoxXYZ { Min = bodyMin, Max = bodyMax }.CreateSolid());
                FamilyManager manager = family.FamilyManager;
                // The type is created before manager.Set so the DN value below has a current type
                // to be stored in.
                manager.NewType("Standard");
                // INVALID as sizeParameter means no DN parameter at all, and the connectors then
                // keep their own size.
                FamilyParameter size = sizeParameter == BuiltInParameter.INVALID ? null : manager.AddParameter("DN", BuiltInParameterGroup.INVALID, ParameterType.PipeSize, ofInstance);
                if (size != null)
                    manager.Set(size, dn);
                for (int i = 0; i < x.Length; i++)
                {
                    // Each connector gets a right-handed frame whose BasisZ is the flow direction.
                    var system = Transform.Identity;
                    system.Origin = new XYZ(x[i], 0, 0);
                    system.BasisZ = i == 0 ? XYZ.BasisX.Negate() : XYZ.BasisX;
                    // For BasisZ = -X, Z × (-X) gives BasisX = -Y and then (-X) × (-Y) = +Z; for
                    // BasisZ = +X it gives +Y and again +Z. Both frames therefore keep BasisY up.
                    system.BasisX = XYZ.BasisZ.CrossProduct(system.BasisZ);
                    system.BasisY = system.BasisZ.CrossProduct(system.BasisX);
                    // Duct-accessory families get duct connectors and all others get pipe
                    // connectors. The first connector (i = 0) is the only inlet, which the
                    // replacement tests expect to stay on the old inlet side.
                    var connector = new ConnectorElement(family, category == BuiltInCategory.OST_DuctAccessory, system, 0.1, i == 0 ? FlowDirectionType.In : FlowDirectionType.Out);
                    // Ties the chosen connector size parameter (radius or diameter) to DN, so one
                    // value sizes every connector.
                    if (size != null)
                        manager.AssociateElementParameterToFamilyParameter(connector.get_Parameter(sizeParameter), size);
                }
                t.Commit();
            }
            string file = Path.Combine(folder, name + ".rfa");
            // The family is saved before it is closed without saving again; the project loads it
            // from this file.
            family.SaveAs(file, new SaveAsOptions());
            family.Close(false);
            using (var t = new Transaction(project, "Laden"))
            {
                t.Start();
                // Loading must succeed or the test fails here; the folder can only be deleted
                // after this, once the file has been read.
                Assert.True(project.LoadFamily(file, out Family loaded));
                t.Commit();
                Directory.Delete(folder, true);
                // Single expects exactly the one type made as "Standard" above.
                return (FamilySymbol)project.GetElement(loaded.GetFamilySymbolIds().Single());
            }
        }

        internal static FamilyInstance Place(Document document, FamilySymbol symbol, XYZ at)
        {
            // The type is activated before the first instance of it is placed.
            symbol.Activate();
            return document.Create.NewFamilyInstance(at, symbol, StructuralType.NonStructural);
        }

        /// <summary>
        /// Compares within 1e-9 and reports the actual point when the assertion fails.
        /// </summary>
        internal static void AssertPoint(double x, double y, double z, XYZ p) => Assert.True(p.IsAlmostEqualTo(new XYZ(x, y, z), 1e-9), p.ToString());

        // A valve (handle on top) and a flap (handle on top, its connectors 1.5 apart from x = 0).
        private static readonly XYZ ValveMin = new XYZ(-0.8, -0.3, -0.3), ValveMax = new XYZ(0.8, 0.3, 0.9);
        /// <summary>
        /// The flap connectors at x 0 and 1.5 lie 0.75 on each side of their midpoint, so a flap
        /// placed in line where a valve was has them at -0.75 and 0.75.
        /// </summary>
        private static readonly XYZ FlapMin = new XYZ(0.1, -0.2, -0.2), FlapMax = new XYZ(1.4, 0.2, 0.6);

        /// <summary>
        /// The tests use id 1 for the connector made first in LoadFamily (the inlet) and id 2 for
        /// the next one.
        /// </summary>
        private static Connector Conn(FamilyInstance instance, int id) => instance.MEPModel.ConnectorManager.Lookup(id);

        /// <summary>
        /// Gives the element on the other side of a connection, or null when the connector is free.
        /// </summary>
        private static Element Neighbour(Connector connector) => ConnectorUtils.getConnectedPhysicalConnector(connector)?.Owner;

        /// <summary>
        /// If replacePipeOrDuctAccessory throws, the using disposes the LinTransaction without
        /// committing it; the refusal test then checks that no transaction is left.
        /// </summary>
        private static FamilyInstance Replace(UIDocument uiDoc, FamilyInstance old, FamilySymbol symbol)
        {
            using (LinTransaction t = uiDoc.Document.getTransaction("Ersetzen"))
            {
                FamilyInstance replacement = PipingUtils.replacePipeOrDuctAccessory(old, symbol, uiDoc);
                t.commit();
                return replacement;
            }
        }

        [Fact]
        public void ReplacePipeAccessory_KeepsFlowHandleSideAndSizeAndReconnectsTheNeighbours()
        {
            UIDocument uiDoc = StandIn.NewProject().ActiveUIDocument;
            Document doc = uiDoc.Document;
            // The valve's DN is a radius, the flap's a diameter.
            FamilySymbol valve = LoadFamily(doc, "Ventil", BuiltInCategory.OST_PipeAccessory, ValveMin, ValveMax, new[] { -1.0, 1 }, BuiltInParameter.CONNECTOR_RADIUS, 0.1);
            FamilySymbol flap = LoadFamily(doc, "Klappe", BuiltInCategory.OST_PipeAccessory, FlapMin, FlapMax, new[] { 0, 1.5 }, BuiltInParameter.CONNECTOR_DIAMETER, 0.5);
            FamilyInstance left, old, right;
            PipeType steel;
            var removed = new List<ElementId>();
            using (var t = new Transaction(doc, "Leitung"))
            {
                t.Start();
                // The tests later check that the new pipes take this type.
                steel = new PipeType(doc, "Stahl");
                left = Place(doc, valve, new XYZ(-6, 0, 0));
                old = Place(doc, valve, XYZ.Zero);
                right = Place(doc, valve, new XYZ(6, 0, 0));
                // The handle of the valve in the middle points to +Y.
                old.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI / 2);
                // The old valve and both pipes touching it are all expected to be gone after the
                // replacement.
                removed.Add(old.Id);
                // Links left's outlet (2) to old's inlet (1); the next pipe links old's outlet to
                // right's inlet, giving a left-to-right line.
                removed.Add(Pipe.Create(doc, steel.Id, ElementId.InvalidElementId, Conn(left, 2), Conn(old, 1)).Id);
                removed.Add(Pipe.Create(doc, steel.Id, ElementId.InvalidElementId, Conn(old, 2), Conn(right, 1)).Id);
                t.Commit();
            }

            FamilyInstance flapInstance = Replace(uiDoc, old, flap);

            // The document is no longer modifiable, so the swap left no transaction open.
            Assert.False(doc.IsModifiable);
            Assert.All(removed, id => Assert.Null(doc.GetElement(id)));
            Assert.Equal(flap.Id, flapInstance.Symbol.Id);
            // In the old place, the inlet on the side of the old inlet.
            AssertPoint(-0.75, 0, 0, Conn(flapInstance, 1).Origin);
            // The outlet lands at +0.75, on the side where the old outlet pointed.
            AssertPoint(0.75, 0, 0, Conn(flapInstance, 2).Origin);
            // New steel pipes from the neighbours to the flap.
            var inletPipe = (Pipe)Neighbour(Conn(flapInstance, 1));
            Assert.Equal(steel.Id, inletPipe.PipeType.Id);
            // The same pipe object ends at left's outlet, so the new inlet pipe runs from left to
            // the flap.
            Assert.Same(inletPipe, Neighbour(Conn(left, 2)));
            // On the outlet side, the pipe at the flap's outlet must also be the one at right's
            // inlet.
            Assert.Same(Neighbour(Conn(flapInstance, 2)), Neighbour(Conn(right, 1)));
            // The handle turned to +Y like the old one; the old radius 0.1 became the diameter 0.2.
            AssertPoint(0, 0.2, 0, flapInstance.get_BoundingBox(null).Center());
            // The radius 0.1 read from the valve is written as a diameter: 2 × 0.1 = 0.2.
            Assert.Equal(0.2, flapInstance.LookupParameter("DN").AsDouble(), 9);

            // A size driven by a type parameter is not taken over; the part is replaced all the same.
            FamilySymbol typed = LoadFamily(doc, "Klappe T", BuiltInCategory.OST_PipeAccessory, FlapMin, FlapMax, new[] { 0, 1.5 }, BuiltInParameter.CONNECTOR_DIAMETER, 0.5, false);
            // The last argument false makes DN a type parameter; the swap still succeeds, only the
            // size stays at the type's value.
            Assert.Equal(typed.Id, Replace(uiDoc, flapInstance, typed).Symbol.Id);
        }

        [Fact]
        public void ReplaceDuctAccessory_TurnsTheNewPartIntoTheOldFlowAndExtendsTheOpenDucts()
        {
            UIDocument uiDoc = StandIn.NewProject().ActiveUIDocument;
            Document doc = uiDoc.Document;
            // No size parameter here, so only placement, turn and duct reconnection are checked.
            FamilySymbol damper = LoadFamily(doc, "Drossel", BuiltInCategory.OST_DuctAccessory, ValveMin, ValveMax, new[] { -1.0, 1 });
            FamilySymbol gate = LoadFamily(doc, "Schieber", BuiltInCategory.OST_DuctAccessory, FlapMin, FlapMax, new[] { 0, 1.5 });
            FamilyInstance old;
            DuctType sheet;
            using (var t = new Transaction(doc, "Kanal"))
            {
                t.Start();
                sheet = new DuctType(doc, "Blech");
                old = Place(doc, damper, XYZ.Zero);
                // Turned around: the air flows from +X to -X.
                old.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI);
                // Each duct runs from a connector of the damper to a free end at x 5 or x -5.
                Duct.Create(doc, sheet.Id, ElementId.InvalidElementId, Conn(old, 1), new XYZ(5, 0, 0));
                Duct.Create(doc, sheet.Id, ElementId.InvalidElementId, Conn(old, 2), new XYZ(-5, 0, 0));
                t.Commit();
            }

            // The replacement has to match the damper's reversed flow direction.
            FamilyInstance gateInstance = Replace(uiDoc, old, gate);

            // The only family instance left is the new gate, so the damper was deleted.
            Assert.Equal(new[] { gateInstance.Id }, new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).ToElementIds());
            // The gate's inlet is at +0.75, on the side of the old inlet, so the gate was turned
            // half round as well.
            AssertPoint(0.75, 0, 0, Conn(gateInstance, 1).Origin);
            AssertPoint(-0.75, 0, 0, Conn(gateInstance, 2).Origin);
            // The ducts, of the old type, run from the new part to the old open ends.
            var ducts = new[] { (Duct)Neighbour(Conn(gateInstance, 1)), (Duct)Neighbour(Conn(gateInstance, 2)) };
            // Exactly these two ducts exist in the model, in id order.
            Assert.Equal(ducts.Select(d => d.Id), new FilteredElementCollector(doc).OfClass(typeof(Duct)).ToElementIds());
            Assert.All(ducts, d => Assert.Equal(sheet.Id, d.DuctType.Id));
            // End point 1 of each duct is its free end, which must stay at x 5 and x -5.
            AssertPoint(5, 0, 0, ((LocationCurve)ducts[0].Location).Curve.GetEndPoint(1));
            AssertPoint(-5, 0, 0, ((LocationCurve)ducts[1].Location).Curve.GetEndPoint(1));
            // The handle stays on top.
            AssertPoint(0, 0, 0.2, gateInstance.get_BoundingBox(null).Center());
        }

        [Fact]
        public void ReplaceAccessory_LooseOneKeepsPlaceAndRotation_FamilyWithoutOpposingConnectorsIsRefused()
        {
            UIDocument uiDoc = StandIn.NewProject().ActiveUIDocument;
            Document doc = uiDoc.Document;
            FamilySymbol valve = LoadFamily(doc, "Ventil", BuiltInCategory.OST_PipeAccessory, ValveMin, ValveMax, new[] { -1.0, 1 });
            // A single connector at x 0 gives the cap no pair of opposing connectors.
            FamilySymbol cap = LoadFamily(doc, "Kappe", BuiltInCategory.OST_PipeAccessory, FlapMin, FlapMax, new[] { 0.0 });
            FamilyInstance loose, connected;
            var position = new XYZ(3, 4, 1);
            using (var t = new Transaction(doc, "Aufbau"))
            {
                t.Start();
                loose = Place(doc, valve, position);
                // Two turns, first about the vertical through the position and then about x, give
                // an orientation a replacement can only keep by copying the whole transform.
                loose.Location.Rotate(Line.CreateBound(position, position + XYZ.BasisZ), 0.5);
                loose.Location.Rotate(Line.CreateBound(position, position + XYZ.BasisX), 0.3);
                connected = Place(doc, valve, new XYZ(0, 10, 0));
                // Only connected's outlet is joined, via a new pipe to a third valve at x 6.
                Pipe.Create(doc, new PipeType(doc, "Stahl").Id, ElementId.InvalidElementId, Conn(connected, 2), Conn(Place(doc, valve, new XYZ(6, 10, 0)), 1));
                t.Commit();
            }
            // The transform is read before the swap, because loose is deleted by it.
            Transform placed = loose.GetTotalTransform();

            // Without connections the new part takes the old position and rotation.
            Transform taken = Replace(uiDoc, loose, cap).GetTotalTransform();
            // The old instance is gone after the swap.
            Assert.False(loose.IsValidObject);
            AssertPoint(3, 4, 1, taken.Origin);
            // Matching BasisX and BasisZ also fixes BasisY, so the whole rotation was taken over.
            Assert.True(taken.BasisX.IsAlmostEqualTo(placed.BasisX) && taken.BasisZ.IsAlmostEqualTo(placed.BasisZ));

            // A family without a pair of opposing connectors cannot be placed in line; nothing changes.
            Assert.Throws<PipingUtils.NoOpposingConnectorsException>(() => Replace(uiDoc, connected, cap));
            // getTransaction with false is expected to give null here, showing that the refused
            // swap left no LinTransaction open.
            Assert.Null(doc.getTransaction("", false));
            Assert.True(connected.IsValidObject);
            // The pipe is still attached, so the refusal happened before anything was
            // disconnected.
            Assert.NotNull(Neighbour(Conn(connected, 2)));
        }

        [Fact]
        public void Connectors_OfAWallOrOfAnInstanceWithoutConnectors_AreNone()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            // An empty x array makes a family with no connectors at all.
            FamilySymbol box = LoadFamily(doc, "Kiste", BuiltInCategory.OST_GenericModel, XYZ.Zero, new XYZ(1, 1, 1), new double[0]);
            using (var t = new Transaction(doc, "Setzen"))
            {
                t.Start();
                // A wall has no MEP connectors, and a placed generic model built without any has
                // none either; both must answer the same way.
                foreach (Element e in new Element[] { new Wall(doc, Line.CreateBound(XYZ.Zero, XYZ.BasisX), null), Place(doc, box, XYZ.Zero) })
                {
                    // Asking for a connector id that does not exist gives null rather than an
                    // exception.
                    Assert.Null(ConnectorUtils.getConnectorFromId(e, 1));
                    Assert.Equal(0, ConnectorUtils.getConnectors(e, true).Size);
                }
                t.Commit();
            }
        }

        [Fact]
        public void PipeAccessoryDiameter_ReadsTheSizeParameterOfTheConnectors()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            FamilySymbol[] symbols =
            {
                LoadFamily(doc, "R", BuiltInCategory.OST_PipeAccessory, FlapMin, FlapMax, new[] { 0, 1.5 }, BuiltInParameter.CONNECTOR_RADIUS, 0.1),
                LoadFamily(doc, "D", BuiltInCategory.OST_PipeAccessory, FlapMin, FlapMax, new[] { 0, 1.5 }, BuiltInParameter.CONNECTOR_DIAMETER, 0.3),
                LoadFamily(doc, "U", BuiltInCategory.OST_PipeAccessory, FlapMin, FlapMax, new[] { 0, 1.5 }),
                LoadFamily(doc, "K", BuiltInCategory.OST_DuctAccessory, FlapMin, FlapMax, new[] { 0, 1.5 }, BuiltInParameter.CONNECTOR_DIAMETER, 0.3),
            };
            using (var t = new Transaction(doc, "Setzen"))
            {
                t.Start();
                // Each type is placed and its diameter read in the same open transaction.
                double?[] diameters = symbols.Select(s => PipingUtils.getPipeAccessoryDiameter(doc, Place(doc, s, XYZ.Zero))).ToArray();
                // Radius 0.1 is read as diameter 0.2 and diameter 0.3 stays 0.3. The pipe
                // accessory without a size gives null, and so does the duct accessory, even though
                // it has a diameter.
                Assert.Equal(new double?[] { 0.2, 0.3, null, null }, diameters);
                t.Commit();
            }
        }
    }
}
