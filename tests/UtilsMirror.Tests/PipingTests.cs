using System;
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
        /// Families as a user builds them: a family document with a box body, connectors and a
        /// size parameter, saved and loaded into the project.
        /// </summary>
        internal static class Families
        {
            /// <summary>
            /// Connectors at x = a (pointing to -X, In) and x = b (pointing to +X, Out).
            /// </summary>
            internal static (XYZ origin, XYZ z, FlowDirectionType flow)[] Inline(double a, double b) => new[]
            {
                (new XYZ(a, 0, 0), XYZ.BasisX.Negate(), FlowDirectionType.In),
                (new XYZ(b, 0, 0), XYZ.BasisX, FlowDirectionType.Out),
            };

            /// <summary>
            /// The type "Standard" of the family; with sizeParameter an instance parameter "DN"
            /// (value dn) drives that parameter of every connector.
            /// </summary>
            internal static FamilySymbol Load(Document project, string name, BuiltInCategory category, XYZ bodyMin, XYZ bodyMax,
                (XYZ origin, XYZ z, FlowDirectionType flow)[] connectors, BuiltInParameter sizeParameter = BuiltInParameter.INVALID, double dn = 0.0)
            {
                string folder = Path.Combine(Path.GetTempPath(), "i3-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                string template = Path.Combine(folder, "template.rft");
                File.WriteAllText(template, "");
                Document family = project.Application.NewFamilyDocument(template);
                using (var t = new Transaction(family, "Aufbau"))
                {
                    t.Start();
                    family.OwnerFamily.FamilyCategoryId = new ElementId(category);
                    FreeFormElement.Create(family, new BoundingBoxXYZ { Min = bodyMin, Max = bodyMax }.CreateSolid());
                    FamilyManager manager = family.FamilyManager;
                    manager.NewType("Standard");
                    FamilyParameter size = null;
                    if (sizeParameter != BuiltInParameter.INVALID)
                    {
                        size = manager.AddParameter("DN", BuiltInParameterGroup.INVALID, ParameterType.PipeSize, true);
                        manager.Set(size, dn);
                    }
                    foreach (var c in connectors)
                    {
                        var system = Transform.Identity;
                        system.Origin = c.origin;
                        system.BasisZ = c.z;
                        system.BasisX = XYZ.BasisZ.CrossProduct(c.z).Normalize();
                        system.BasisY = c.z.CrossProduct(system.BasisX);
                        var element = new ConnectorElement(family, category == BuiltInCategory.OST_DuctAccessory, system, 0.1, c.flow);
                        if (size != null)
                            manager.AssociateElementParameterToFamilyParameter(element.get_Parameter(sizeParameter), size);
                    }
                    t.Commit();
                }
                string file = Path.Combine(folder, name + ".rfa");
                family.SaveAs(file, new SaveAsOptions { OverwriteExistingFile = true });
                family.Close(false);
                using (var t = new Transaction(project, "Laden"))
                {
                    t.Start();
                    Family loaded;
                    Assert.True(project.LoadFamily(file, out loaded));
                    t.Commit();
                    Directory.Delete(folder, true);
                    return (FamilySymbol)project.GetElement(loaded.GetFamilySymbolIds().Single());
                }
            }

            internal static FamilyInstance Place(Document document, FamilySymbol symbol, XYZ at)
            {
                symbol.Activate();
                return document.Create.NewFamilyInstance(at, symbol, StructuralType.NonStructural);
            }
        }

        private static Connector Conn(FamilyInstance instance, int id) => instance.MEPModel.ConnectorManager.Lookup(id);

        private static Element Neighbour(Connector connector) => ConnectorUtils.getConnectedPhysicalConnector(connector)?.Owner;

        private static void AssertPoint(double x, double y, double z, XYZ p) => Assert.True(p.IsAlmostEqualTo(new XYZ(x, y, z), 1e-9), p.ToString());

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
            // The valve's DN is a radius, the flap's a diameter; both have a handle on top (+Z).
            FamilySymbol valve = Families.Load(doc, "Ventil", BuiltInCategory.OST_PipeAccessory, new XYZ(-0.8, -0.3, -0.3), new XYZ(0.8, 0.3, 0.9),
                Families.Inline(-1, 1), BuiltInParameter.CONNECTOR_RADIUS, 0.1);
            FamilySymbol flap = Families.Load(doc, "Klappe", BuiltInCategory.OST_PipeAccessory, new XYZ(0.1, -0.2, -0.2), new XYZ(1.4, 0.2, 0.6),
                Families.Inline(0, 1.5), BuiltInParameter.CONNECTOR_DIAMETER, 0.5);
            FamilyInstance left, old, right;
            Pipe pipe1, pipe2;
            PipeType steel;
            using (var t = new Transaction(doc, "Leitung"))
            {
                t.Start();
                steel = new PipeType(doc, "Stahl");
                left = Families.Place(doc, valve, new XYZ(-6, 0, 0));
                old = Families.Place(doc, valve, XYZ.Zero);
                right = Families.Place(doc, valve, new XYZ(6, 0, 0));
                // The handle of the valve in the middle points to +Y.
                old.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI / 2);
                pipe1 = Pipe.Create(doc, steel.Id, ElementId.InvalidElementId, Conn(left, 2), Conn(old, 1));
                pipe2 = Pipe.Create(doc, steel.Id, ElementId.InvalidElementId, Conn(old, 2), Conn(right, 1));
                t.Commit();
            }
            ElementId oldId = old.Id, pipe1Id = pipe1.Id, pipe2Id = pipe2.Id;

            FamilyInstance flapInstance = Replace(uiDoc, old, flap);

            Assert.False(doc.IsModifiable);
            Assert.Null(doc.GetElement(oldId));
            Assert.Null(doc.GetElement(pipe1Id));
            Assert.Null(doc.GetElement(pipe2Id));
            Assert.Equal(flap.Id, flapInstance.Symbol.Id);
            // The inlet stays on the side of the old inlet, the flap sits in the old place.
            AssertPoint(-0.75, 0, 0, Conn(flapInstance, 1).Origin);
            AssertPoint(0.75, 0, 0, Conn(flapInstance, 2).Origin);
            // New steel pipes run from the neighbours to the flap.
            var inletPipe = (Pipe)Neighbour(Conn(flapInstance, 1));
            var outletPipe = (Pipe)Neighbour(Conn(flapInstance, 2));
            Assert.Equal(steel.Id, inletPipe.PipeType.Id);
            Assert.Equal(steel.Id, outletPipe.PipeType.Id);
            Assert.Same(inletPipe, Neighbour(Conn(left, 2)));
            Assert.Same(outletPipe, Neighbour(Conn(right, 1)));
            // The handle is turned to +Y like the old one.
            BoundingBoxXYZ box = flapInstance.get_BoundingBox(null);
            AssertPoint(0, 0.2, 0, box.Center());
            // The old radius 0.1 becomes the diameter 0.2.
            Assert.Equal(0.2, flapInstance.LookupParameter("DN").AsDouble(), 9);
        }

        [Fact]
        public void ReplaceDuctAccessory_TurnsTheNewPartIntoTheOldFlowAndExtendsTheOpenDucts()
        {
            UIDocument uiDoc = StandIn.NewProject().ActiveUIDocument;
            Document doc = uiDoc.Document;
            FamilySymbol damper = Families.Load(doc, "Drossel", BuiltInCategory.OST_DuctAccessory, new XYZ(-0.8, -0.3, -0.3), new XYZ(0.8, 0.3, 0.9), Families.Inline(-1, 1));
            FamilySymbol gate = Families.Load(doc, "Schieber", BuiltInCategory.OST_DuctAccessory, new XYZ(0.1, -0.2, -0.2), new XYZ(1.4, 0.2, 0.6), Families.Inline(0, 1.5));
            FamilyInstance old;
            DuctType sheet;
            ElementId duct1, duct2;
            using (var t = new Transaction(doc, "Kanal"))
            {
                t.Start();
                sheet = new DuctType(doc, "Blech");
                old = Families.Place(doc, damper, XYZ.Zero);
                // Turned around: the air flows from +X to -X.
                old.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI);
                duct1 = Duct.Create(doc, sheet.Id, ElementId.InvalidElementId, Conn(old, 1), new XYZ(5, 0, 0)).Id;
                duct2 = Duct.Create(doc, sheet.Id, ElementId.InvalidElementId, Conn(old, 2), new XYZ(-5, 0, 0)).Id;
                t.Commit();
            }
            ElementId oldId = old.Id;

            FamilyInstance gateInstance = Replace(uiDoc, old, gate);

            Assert.Null(doc.GetElement(oldId));
            Assert.Null(doc.GetElement(duct1));
            Assert.Null(doc.GetElement(duct2));
            AssertPoint(0.75, 0, 0, Conn(gateInstance, 1).Origin);
            AssertPoint(-0.75, 0, 0, Conn(gateInstance, 2).Origin);
            var inletDuct = (Duct)Neighbour(Conn(gateInstance, 1));
            var outletDuct = (Duct)Neighbour(Conn(gateInstance, 2));
            Assert.Equal(sheet.Id, inletDuct.DuctType.Id);
            Assert.Equal(sheet.Id, outletDuct.DuctType.Id);
            Curve inletCurve = ((LocationCurve)inletDuct.Location).Curve;
            Curve outletCurve = ((LocationCurve)outletDuct.Location).Curve;
            AssertPoint(5, 0, 0, inletCurve.GetEndPoint(1));
            AssertPoint(-5, 0, 0, outletCurve.GetEndPoint(1));
            // The handle stays on top.
            BoundingBoxXYZ box = gateInstance.get_BoundingBox(null);
            AssertPoint(0, 0, 0.2, box.Center());
        }

        [Fact]
        public void ReplaceAccessory_LooseOneKeepsPlaceAndRotation_FamilyWithoutOpposingConnectorsIsRefused()
        {
            UIDocument uiDoc = StandIn.NewProject().ActiveUIDocument;
            Document doc = uiDoc.Document;
            FamilySymbol valve = Families.Load(doc, "Ventil", BuiltInCategory.OST_PipeAccessory, new XYZ(-0.8, -0.3, -0.3), new XYZ(0.8, 0.3, 0.9), Families.Inline(-1, 1));
            FamilySymbol flap = Families.Load(doc, "Klappe", BuiltInCategory.OST_PipeAccessory, new XYZ(0.1, -0.2, -0.2), new XYZ(1.4, 0.2, 0.6), Families.Inline(0, 1.5));
            FamilySymbol cap = Families.Load(doc, "Kappe", BuiltInCategory.OST_PipeAccessory, new XYZ(-0.2, -0.2, -0.2), new XYZ(0.2, 0.2, 0.2),
                Families.Inline(-0.2, 0.2).Take(1).ToArray());
            FamilyInstance loose, connected;
            var position = new XYZ(3, 4, 1);
            using (var t = new Transaction(doc, "Aufbau"))
            {
                t.Start();
                loose = Families.Place(doc, valve, position);
                loose.Location.Rotate(Line.CreateBound(position, position + XYZ.BasisZ), 0.5);
                loose.Location.Rotate(Line.CreateBound(position, position + XYZ.BasisX), 0.3);
                connected = Families.Place(doc, valve, new XYZ(0, 10, 0));
                FamilyInstance other = Families.Place(doc, valve, new XYZ(6, 10, 0));
                Pipe.Create(doc, new PipeType(doc, "Stahl").Id, ElementId.InvalidElementId, Conn(connected, 2), Conn(other, 1));
                t.Commit();
            }
            Transformations.Rotation rotation = Transformations.getAbsoluteRotation(loose);
            ElementId looseId = loose.Id;

            // Without connections the new part takes the old position and rotation.
            FamilyInstance replacement = Replace(uiDoc, loose, flap);
            Assert.Null(doc.GetElement(looseId));
            AssertPoint(3, 4, 1, Transformations.getAbsolutePosition(replacement));
            Transformations.Rotation taken = Transformations.getAbsoluteRotation(replacement);
            Assert.Equal(rotation.rotationOverXAxis, taken.rotationOverXAxis, 9);
            Assert.Equal(rotation.rotationOverYAxis, taken.rotationOverYAxis, 9);
            Assert.Equal(rotation.rotationOverZAxis, taken.rotationOverZAxis, 9);

            // A family without a pair of opposing connectors cannot be placed in line; nothing changes.
            Assert.Throws<PipingUtils.NoOpposingConnectorsException>(() => Replace(uiDoc, connected, cap));
            Assert.False(doc.IsModifiable);
            Assert.Null(doc.getTransaction("", false));
            Assert.Same(connected, doc.GetElement(connected.Id));
            Assert.NotNull(Neighbour(Conn(connected, 2)));
        }

        [Fact]
        public void PipeAccessoryDiameter_ReadsTheSizeParameterOfTheConnectors()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            XYZ min = new XYZ(-0.5, -0.5, -0.5), max = new XYZ(0.5, 0.5, 0.5);
            FamilySymbol byRadius = Families.Load(doc, "R", BuiltInCategory.OST_PipeAccessory, min, max, Families.Inline(-1, 1), BuiltInParameter.CONNECTOR_RADIUS, 0.1);
            FamilySymbol byDiameter = Families.Load(doc, "D", BuiltInCategory.OST_PipeAccessory, min, max, Families.Inline(-1, 1), BuiltInParameter.CONNECTOR_DIAMETER, 0.3);
            FamilySymbol unlinked = Families.Load(doc, "U", BuiltInCategory.OST_PipeAccessory, min, max, Families.Inline(-1, 1));
            FamilySymbol duct = Families.Load(doc, "K", BuiltInCategory.OST_DuctAccessory, min, max, Families.Inline(-1, 1), BuiltInParameter.CONNECTOR_DIAMETER, 0.3);
            using (var t = new Transaction(doc, "Setzen"))
            {
                t.Start();
                Assert.Equal(0.2, PipingUtils.getPipeAccessoryDiameter(doc, Families.Place(doc, byRadius, XYZ.Zero)).Value, 9);
                Assert.Equal(0.3, PipingUtils.getPipeAccessoryDiameter(doc, Families.Place(doc, byDiameter, XYZ.Zero)).Value, 9);
                Assert.Null(PipingUtils.getPipeAccessoryDiameter(doc, Families.Place(doc, unlinked, XYZ.Zero)));
                Assert.Null(PipingUtils.getPipeAccessoryDiameter(doc, Families.Place(doc, duct, XYZ.Zero)));
                t.Commit();
            }
        }
    }
}
