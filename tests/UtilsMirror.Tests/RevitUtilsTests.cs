using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.Revit.Utilities;
using pelriVio.UtilsMirror;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.GUI;
using pelriVio.UtilsMirror.Revit.LevelOfGeometry;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Xunit;

namespace UtilsMirror.Tests
{
    public class RevitUtilsTests
    {
        private static void AssertPoint(double x, double y, double z, XYZ p) => Assert.True(p.IsAlmostEqualTo(new XYZ(x, y, z), 1e-9), p.ToString());

        private static Document NewFamilyDocument(Document project)
        {
            string template = Path.GetTempFileName();
            Document family = project.Application.NewFamilyDocument(template);
            File.Delete(template);
            return family;
        }

        [Fact]
        public void ElementLookup_ByIdUniqueIdAndHandle_AlsoInALinkWithItsTransform()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document host = uiApp.ActiveUIDocument.Document;
            var linked = new Document(uiApp.Application, "");
            Level roof, ground;
            using (var t = new Transaction(linked, "Ebenen"))
            {
                t.Start();
                for (int i = 0; i < 5; i++)
                    new Level(linked, "OG" + i, 3 * i);
                roof = new Level(linked, "Dach", 20);
                t.Commit();
            }
            Transform placement = Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2);
            placement.Origin = new XYZ(10, 0, 0);
            using (var t = new Transaction(host, "Verknüpfen"))
            {
                t.Start();
                ground = new Level(host, "EG", 0);
                new RevitLinkInstance(host, linked, placement);
                t.Commit();
            }

            Transform found;
            Assert.Same(roof, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, " " + roof.Id.IntegerValue + "|Dach ", out found));
            AssertPoint(10, 0, 0, found.Origin);
            AssertPoint(0, 1, 0, found.BasisX);
            Assert.Same(roof, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, roof.UniqueId + "#1", out found));
            AssertPoint(10, 0, 0, found.Origin);
            // The host is searched first; its elements come with the identity.
            Assert.Same(ground, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, ground.Id.IntegerValue.ToString(), out found));
            AssertPoint(0, 0, 0, found.Origin);
            Assert.Same(ground, host.getElementAlsoFromLinkedDocs(ground.Id));
            Assert.Null(ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, "99999", out found));
            Assert.Null(found);
            Assert.Null(ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, " ", out found));
            // getElementWithAnyId looks only into the document itself.
            Assert.Same(ground, ElementGetters.getElementWithAnyId(host, ground.UniqueId + "|x"));
            Assert.Null(ElementGetters.getElementWithAnyId(host, roof.UniqueId));

            Assert.True(host.IsActive());
            Assert.False(linked.IsActive());
            DocumentInfo link = host.EnumerateAllDocuments(includeActive_Document: false).Single();
            Assert.Same(linked, link.Document);
            Assert.Equal(host.Phases.get_Item(0).Id, link.PhaseMap[linked.Phases.get_Item(0).Id]);

            // An unloaded link is left out unless asked for.
            linked.Close(false);
            Assert.Single(host.EnumerateAllDocuments());
            Assert.Null(host.EnumerateAllDocuments(true).Last().Document);
            Assert.Null(ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, roof.Id.IntegerValue.ToString()));
        }

        [Fact]
        public void Transformations_AbsolutePositionAndRotationOfAnInstance_RotationBetweenDirections()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            FamilySymbol box = PipingTests.Families.Load(doc, "Kiste", BuiltInCategory.OST_GenericModel, new XYZ(0, 0, 0), new XYZ(1, 2, 3),
                new (XYZ, XYZ, FlowDirectionType)[0]);
            using (LinTransaction t = doc.getTransaction("Drehen"))
            {
                FamilyInstance fi = PipingTests.Families.Place(doc, box, new XYZ(1, 2, 0));
                var first = new Transformations.Rotation { rotationOverXAxis = 0.3, rotationOverYAxis = -0.4, rotationOverZAxis = 1.1 };
                fi.setAbsoluteRotation(first, doc);
                fi.setAbsolutePosition(new XYZ(5, 5, 1), doc);
                Transformations.Rotation read = Transformations.getAbsoluteRotation(fi);
                Assert.Equal(0.3, read.rotationOverXAxis, 9);
                Assert.Equal(-0.4, read.rotationOverYAxis, 9);
                Assert.Equal(1.1, read.rotationOverZAxis, 9);
                // A new rotation replaces the one the instance has, about its own position.
                fi.setAbsoluteRotation(new Transformations.Rotation { rotationOverXAxis = -0.2, rotationOverYAxis = 0.5, rotationOverZAxis = -2.0 }, doc);
                read = Transformations.getAbsoluteRotation(fi);
                Assert.Equal(-0.2, read.rotationOverXAxis, 9);
                Assert.Equal(0.5, read.rotationOverYAxis, 9);
                Assert.Equal(-2.0, read.rotationOverZAxis, 9);
                AssertPoint(5, 5, 1, Transformations.getAbsolutePosition(fi));
                Assert.Equal(new[] { fi.Id }, ElementGetters.getFamilyInstanceIdsByFamilyName(doc, "STANDARD"));
                t.commit();
            }

            XYZ from = new XYZ(1, 0, 0), to = new XYZ(0, 3, 4);
            AssertPoint(0, 0.6, 0.8, Transformations.fromVectorToVector(from, to).OfVector(from));
            AssertPoint(-1, 0, 0, Transformations.fromVectorToVector(from, from.Negate()).OfVector(from));
            AssertPoint(0, 1, 0, Transformations.fromVectorToVector(from, from * 2).OfVector(XYZ.BasisY));
            // X and Y half turns together are one half turn about Z.
            var halfTurns = new Transformations.Rotation { rotationOverXAxis = Math.PI, rotationOverYAxis = Math.PI };
            halfTurns.simplify();
            Assert.Equal(0, halfTurns.rotationOverXAxis);
            Assert.Equal(0, halfTurns.rotationOverYAxis);
            Assert.Equal(Math.PI, Math.Abs(halfTurns.rotationOverZAxis), 9);
        }

        [Fact]
        public void CanEditElement_FollowsTheCheckoutInWorksharedDocuments()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            Level level;
            using (var t = new Transaction(doc, "Ebene"))
            {
                t.Start();
                level = new Level(doc, "EG", 0);
                t.Commit();
            }
            doc.SetCheckoutStatus(level.Id, CheckoutStatus.OwnedByOtherUser);
            Assert.True(doc.CanEditElement(level.Id));
            doc.IsWorkshared = true;
            Assert.False(doc.CanEditElement(level.Id));
            doc.SetCheckoutStatus(level.Id, CheckoutStatus.OwnedByCurrentUser);
            Assert.True(doc.CanEditElement(level.Id));
            doc.SetCheckoutStatus(level.Id, CheckoutStatus.NotOwned);
            Assert.True(doc.CanEditElement(level.Id));
            Assert.Throws<ArgumentException>(() => doc.CanEditElement(ElementId.InvalidElementId));
        }

        [Fact]
        public void LinUnitUtils_MapsUnitsAndRescalesWhereRevitHasNoSuchUnit()
        {
            double Map(EUnit unit, double value, DisplayUnitType expected)
            {
                Assert.Equal(expected, LinUnitUtils.getRevitUnitFromPelrivioUnit(unit, ref value));
                return value;
            }
            Assert.Equal(1.5, Map(EUnit.eUnitMeter, 1.5, DisplayUnitType.DUT_METERS));
            // 2 yd = 1.8288 m
            double feet = Map(EUnit.eUnitYard, 2, DisplayUnitType.DUT_DECIMAL_FEET);
            Assert.Equal(UnitUtils.ConvertToInternalUnits(1.8288, DisplayUnitType.DUT_METERS), UnitUtils.ConvertToInternalUnits(feet, DisplayUnitType.DUT_DECIMAL_FEET), 9);
            Assert.Equal(2.5, Map(EUnit.eUnitDecimeter2, 250, DisplayUnitType.DUT_SQUARE_METERS), 9);
            Assert.Equal(2.5, Map(EUnit.eUnitGramm, 2500, DisplayUnitType.DUT_KILOGRAMS_MASS), 9);
            Assert.Equal(1500, Map(EUnit.eUnitTonne, 1.5, DisplayUnitType.DUT_KILOGRAMS_MASS), 9);
            Assert.Equal(1500, Map(EUnit.eUnitKW, 1.5, DisplayUnitType.DUT_WATTS), 9);
            // 120 l/min = 7.2 m³/h
            double litersPerSecond = Map(EUnit.eUnitLpMin, 120, DisplayUnitType.DUT_LITERS_PER_SECOND);
            Assert.Equal(UnitUtils.ConvertToInternalUnits(7.2, DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR), UnitUtils.ConvertToInternalUnits(litersPerSecond, DisplayUnitType.DUT_LITERS_PER_SECOND), 9);
            Assert.Equal(25, Map(EUnit.eUnitEins, 0.25, DisplayUnitType.DUT_PERCENTAGE), 9);
            // No Revit unit: the value stays as it is.
            Assert.Equal(7, Map(EUnit.eUnitKGpH, 7, DisplayUnitType.DUT_UNDEFINED));
            Assert.Equal(7, Map(EUnit.eUnitRevitInternal, 7, DisplayUnitType.DUT_UNDEFINED));
        }

        [Fact]
        public void ParameterExtensions_NullableReaders()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            using (var t = new Transaction(doc, "Parameter"))
            {
                t.Start();
                Level level = new Level(doc, "EG", 0);
                Parameter Add(string name, ParameterType type, object value) => level.AddParameter(new InternalDefinition(BuiltInParameter.INVALID, name, type), false, value);
                Assert.Equal(3, Add("Anzahl", ParameterType.Integer, 3).AsNullableInteger());
                Assert.Null(Add("Leer", ParameterType.Integer, null).AsNullableInteger());
                Assert.True(Add("Ja", ParameterType.YesNo, 2).AsNullableBoolean());
                Assert.False(Add("Nein", ParameterType.YesNo, 0).AsNullableBoolean());
                Assert.Null(level.LookupParameter("Leer").AsNullableBoolean());
                Assert.Equal(1.5, Add("Länge", ParameterType.Length, 1.5).AsNullableDouble());
                Assert.Null(Add("Ohne", ParameterType.Length, null).AsNullableDouble());
                Parameter none = null;
                Assert.Null(none.AsNullableInteger());
                Assert.Null(none.AsNullableBoolean());
                Assert.Null(none.AsNullableDouble());
                Parameter text = Add("Text", ParameterType.Text, "ja");
                Assert.Throws<ArgumentException>(() => text.AsNullableBoolean());
                Assert.Throws<ArgumentException>(() => none.AsBoolean());
                t.Commit();
            }
        }

        [Fact]
        public void RGBAExtensions_ToRevitColors()
        {
            var rgba = new RGBA(0, 128, 255, 64);
            Color color = rgba.ToColor();
            Assert.Equal(new byte[] { 0, 128, 255 }, new[] { color.Red, color.Green, color.Blue });
            ColorWithTransparency transparent = rgba.ToColorWithTransparency();
            Assert.Equal(new uint[] { 0, 128, 255, 64 }, new[] { transparent.Red, transparent.Green, transparent.Blue, transparent.Transparency });
        }

        [Fact]
        public void LoG_SubcategoriesWithTheirMaterialsInEveryMainCategory()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            using (LinTransaction t = doc.getTransaction("LoG"))
            {
                LoGUtils.CreateSubcategoriesInMainCategories(doc);
                // A second run finds what is there.
                LoGUtils.CreateSubcategoryInMainCategories(doc, SubcategoryType.OperatingSpace);
                t.commit();
            }
            foreach (BuiltInCategory main in LoGUtils.MainBuiltInCategories)
                Assert.Equal(7, doc.GetCategory(main).SubCategories.Size);
            Category operating = LoGUtils.GetSubcategory(doc.GetCategory(BuiltInCategory.OST_PipeAccessory), "OPERATING space");
            Assert.Equal("liNear Operating Space", operating.Material.Name);
            Assert.Equal(75, operating.Material.Transparency);
            Assert.Equal(new byte[] { 245, 185, 85 }, new[] { operating.LineColor.Red, operating.LineColor.Green, operating.LineColor.Blue });
            Category installation = LoGUtils.GetSubcategory(doc.GetCategory(BuiltInCategory.OST_DuctTerminal), "Installation Space");
            Assert.Equal(195, installation.Material.Color.Red);
            Assert.Null(LoGUtils.GetSubcategory(doc.GetCategory(BuiltInCategory.OST_Sprinklers), "Symbol").Material);
            // The materials are shared by the categories.
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(Material)).Count());
        }

        [Fact]
        public void LoG_BoxFormsAndTheirVisibilityParameter()
        {
            Document project = StandIn.NewProject().ActiveUIDocument.Document;
            Document family = NewFamilyDocument(project);
            using (var t = new Transaction(family, "Formen"))
            {
                t.Start();
                family.FamilyManager.NewType("Standard");
                GenericForm form = LoGUtils.CreateBoxForm(family, new BoundingBoxXYZ { Min = new XYZ(1, 0, 0), Max = new XYZ(3, 1, 3) });
                BoundingBoxXYZ box = form.get_BoundingBox(null);
                AssertPoint(1, 0, 0, box.Min);
                AssertPoint(3, 1, 3, box.Max);
                Assert.Equal(6, form.get_Geometry(new Options()).OfType<Solid>().Single().Volume, 9);
                Assert.Null(LoGUtils.CreateBoxForm(family, new BoundingBoxXYZ { Min = new XYZ(0, 0, 1), Max = new XYZ(1, 1, 1) }));
                Assert.Null(LoGUtils.CreateBoxForm(family, null));

                GenericForm other = LoGUtils.CreateBoxForm(family, new BoundingBoxXYZ { Min = new XYZ(5, 0, 0), Max = new XYZ(6, 1, 1) }, true, false, false);
                form.BindToVisibilityParameter("Bedienraum zeigen", true);
                other.BindToVisibilityParameter("Bedienraum zeigen", false);
                FamilyParameter shown = family.FamilyManager.GetParameters().Single();
                Assert.Equal("Bedienraum zeigen", shown.Definition.Name);
                Assert.Equal(ParameterType.YesNo, shown.Definition.ParameterType);
                Assert.Equal(BuiltInParameterGroup.PG_IFC, shown.Definition.ParameterGroup);
                Assert.Equal(0, family.FamilyManager.Types.Cast<FamilyType>().Single().AsInteger(shown));
                t.Commit();
            }
        }

        [Fact]
        public void PolygonCreator_DrawsClosedPolygonsAsModelLinesOnOneSketchPlane()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            var square = new List<XYZ> { new XYZ(0, 0, 1), new XYZ(2, 0, 1), new XYZ(2, 2, 1), new XYZ(2, 2, 1), new XYZ(0, 2, 1) };
            var inner = new List<XYZ> { new XYZ(0.5, 0.5, 1), new XYZ(1, 0.5, 1), new XYZ(1, 1, 1) };
            using (LinTransaction t = doc.getTransaction("Polygone"))
            {
                List<ElementId> ids = PolygonCreator.DrawPlanarPolygon(doc, square);
                var plane = (SketchPlane)doc.GetElement(ids[0]);
                List<ModelLine> lines = ids.Skip(1).Select(id => (ModelLine)doc.GetElement(id)).ToList();
                // The repeated corner gives no line.
                Assert.Equal(4, lines.Count);
                Assert.All(lines, l => Assert.Same(plane, l.SketchPlane));
                Assert.All(lines, l => Assert.Equal(2, ((LocationCurve)l.Location).Curve.Length, 9));
                Assert.Equal(new[] { 1.0 }, lines.SelectMany(l => new[] { ((LocationCurve)l.Location).Curve.GetEndPoint(0).Z, ((LocationCurve)l.Location).Curve.GetEndPoint(1).Z }).Distinct());

                Assert.Empty(PolygonCreator.DrawPlanarPolygon(doc, new List<XYZ> { XYZ.Zero, XYZ.BasisX, new XYZ(2, 0, 0) }));
                Assert.Equal(3, PolygonCreator.DrawPlanarPolygon(doc, new List<XYZ> { XYZ.Zero, XYZ.BasisZ }).Count);

                List<ElementId> both = PolygonCreator.DrawPlanarPolygons(doc, new List<List<XYZ>> { square, inner });
                Assert.Equal(1 + 4 + 3, both.Count);
                Assert.All(both.Skip(1), id => Assert.Equal(both[0], ((ModelLine)doc.GetElement(id)).SketchPlane.Id));
                Assert.Null(PolygonCreator.DrawPlanarPolygons(doc, new List<List<XYZ>>()));
                t.commit();
            }
            Document family = NewFamilyDocument(doc);
            using (LinTransaction t = family.getTransaction("Polygon"))
            {
                Assert.Equal(4, PolygonCreator.DrawPlanarPolygon(family, inner).Count);
                t.commit();
            }
        }

        [Fact]
        public void ReferencePlaneUtils_CopiesAPlaneWithItsOrientationAndView()
        {
            Document family = NewFamilyDocument(StandIn.NewProject().ActiveUIDocument.Document);
            using (var t = new Transaction(family, "Referenzebenen"))
            {
                t.Start();
                var view = new View(family, ViewType.FloorPlan, "Ebene 0");
                ReferencePlane original = family.FamilyCreate.NewReferencePlane(XYZ.Zero, new XYZ(0, 4, 0), XYZ.BasisZ, view);
                ReferencePlane copy = ReferencePlaneUtils.copyReferencePlane(family, original, new XYZ(1, 0, 0));
                AssertPoint(1, 0, 0, copy.BubbleEnd);
                AssertPoint(1, 4, 0, copy.FreeEnd);
                AssertPoint(1, 0, 0, copy.Normal);
                Assert.Equal(view.Id, copy.OwnerViewId);
                ReferencePlane moved = ReferencePlaneUtils.copyReferencePlaneToNewLocation(family, original, new XYZ(5, 5, 0));
                AssertPoint(5, 1, 0, moved.BubbleEnd);
                AssertPoint(5, 5, 0, moved.FreeEnd);
                Assert.NotEqual(original.Id, moved.Id);
                t.Commit();
            }
        }

        [Fact]
        public void ShowCategory_HidesAndShowsACategoryInAView()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            using (var t = new Transaction(doc, "Sichtbarkeit"))
            {
                t.Start();
                var view = new View3D(doc, "3D");
                ElementId pipes = new ElementId(BuiltInCategory.OST_PipeCurves);
                Assert.True(view.ShowCategory(BuiltInCategory.OST_PipeCurves, false));
                Assert.True(view.GetCategoryHidden(pipes));
                Assert.True(view.ShowCategory(doc.GetCategory(BuiltInCategory.OST_PipeCurves), true));
                Assert.False(view.GetCategoryHidden(pipes));
                Assert.False(view.ShowCategory(BuiltInCategory.INVALID, false));
                t.Commit();
            }
        }

        [Fact]
        public void VisualHelpersFilter_ColoursTheHelpersMagentaOncePerView()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            int commits = 0;
            doc.Application.DocumentChanged += (s, e) => commits++;
            View plan, other;
            using (var t = new Transaction(doc, "Ansichten"))
            {
                t.Start();
                plan = new View(doc, ViewType.FloorPlan, "EG");
                other = new View(doc, ViewType.FloorPlan, "OG");
                t.Commit();
            }
            commits = 0;
            VisualHelpers.addVisualHelpersFilterToView(doc, plan);
            ParameterFilterElement filter = FilterUtils.getFilterInProject(doc, VisualHelpers.FILTERNAME_VISUALHELPER);
            Assert.True(FilterUtils.isFilterActiveInView(doc, plan, filter.Id));
            Assert.Equal(filter.Id, FilterUtils.getFilterIdFromView(doc, plan, filter));
            OverrideGraphicSettings overrides = plan.GetFilterOverrides(filter.Id);
            Assert.Equal(new byte[] { 255, 0, 255 }, new[] { overrides.ProjectionLineColor.Red, overrides.ProjectionLineColor.Green, overrides.ProjectionLineColor.Blue });
            Assert.Equal(new byte[] { 255, 0, 255 }, new[] { overrides.SurfaceForegroundPatternColor.Red, overrides.SurfaceForegroundPatternColor.Green, overrides.SurfaceForegroundPatternColor.Blue });
            Assert.Equal(1, commits);

            // Already there: nothing is done.
            VisualHelpers.addVisualHelpersFilterToView(doc, plan);
            Assert.Equal(1, commits);
            // Another view gets the same filter.
            Assert.False(FilterUtils.isFilterActiveInView(doc, other, filter.Id));
            Assert.Null(FilterUtils.getFilterIdFromView(doc, other, filter));
            VisualHelpers.addVisualHelpersFilterToView(doc, other);
            Assert.Equal(new[] { filter.Id }, other.GetFilters());
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)));
        }

        [Fact]
        public void ViewExtensions_PhaseAndLevelOfAView()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            using (var t = new Transaction(doc, "Ansichten"))
            {
                t.Start();
                var level = new Level(doc, "EG", 0);
                var plan = new ViewPlan(doc, ViewType.FloorPlan, "EG", level);
                var view3D = new View3D(doc, "3D");
                Assert.Same(doc.Phases.get_Item(0), plan.GetPhase());
                Assert.Equal(level.Id, plan.GetAssociatedLevelId());
                Assert.Equal(ElementId.InvalidElementId, view3D.GetAssociatedLevelId());
                t.Commit();
            }
            Document family = NewFamilyDocument(doc);
            using (var t = new Transaction(family, "Ansicht"))
            {
                t.Start();
                Assert.Null(new View(family, ViewType.FloorPlan, "Ebene").GetPhase());
                t.Commit();
            }
            Assert.Null(ViewExtensions.GetPhase(null));
        }

        [Fact]
        public void BoundingBoxes_MergeContainCenterAndSolid()
        {
            var a = new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(1, 1, 1) };
            var b = new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(2, 1, 1), Transform = Transform.CreateTranslation(new XYZ(3, 0, 0)) };
#pragma warning disable CS0618
            BoundingBoxXYZ all = new[] { a, null, b }.GetBoundingBox();
            Assert.Null(new BoundingBoxXYZ[0].GetBoundingBox());
#pragma warning restore CS0618
            AssertPoint(0, 0, 0, all.Min);
            AssertPoint(5, 1, 1, all.Max);
            AssertPoint(2.5, 0.5, 0.5, all.Center());
            Assert.True(all.Contains(all.Center()));
            Assert.False(all.Contains(all.Max));
            Assert.True(all.ContainsWithTolerance(all.Max));
            Assert.False(all.ContainsWithTolerance(new XYZ(5.001, 0.5, 0.5)));
            Assert.False(all.Contains(a));
            Assert.True(all.ContainsWithTolerance(a));
            Assert.True(new BoundingBoxXYZ { Min = new XYZ(-1, -1, -1), Max = new XYZ(2, 2, 2) }.Contains(a));

            Solid solid = b.CreateSolid();
            Assert.Equal(2, solid.Volume, 9);
            AssertPoint(3, 0, 0, solid.GetBoundingBox().Min);
            AssertPoint(5, 1, 1, solid.GetBoundingBox().Max);
        }
    }
}
