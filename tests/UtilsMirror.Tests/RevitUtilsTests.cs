/*
 * Checks the Revit utility extensions against projects built by StandIn.NewProject. The areas
 * covered are element lookup across linked documents, instance placement and rotation, edit rights
 * in workshared documents, unit mapping, nullable parameter readers, colour conversion,
 * level-of-geometry subcategories and box forms, polygon drawing, reference plane copies, category
 * visibility, view filters, a view's phase and level, and bounding boxes. Every test builds its
 * own documents, so tests share no state. Host-side setup runs in a plain Revit Transaction
 * through InTransaction, while the code under test opens LinTransaction scopes through
 * getTransaction. AssertPoint, LoadFamily and Place come from PipingTests through the static
 * using.
 */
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
using static UtilsMirror.Tests.PipingTests;

namespace UtilsMirror.Tests
{
    public class RevitUtilsTests
    {
        /// <summary>
        /// Creates a family document from a fresh temporary file path used as the template, then
        /// deletes that file at once. The tests go on using the returned family, so it does not
        /// rely on the file staying on disk.
        /// </summary>
        private static Document NewFamilyDocument(Document project)
        {
            string template = Path.GetTempFileName();
            Document family = project.Application.NewFamilyDocument(template);
            File.Delete(template);
            return family;
        }

        // The host's own changes, in a transaction of the stand-in.
        private static void InTransaction(Document doc, Action work)
        {
            // Work runs between Start and Commit. If work throws, Commit is skipped and the using
            // disposes the started transaction uncommitted, so the exception reaches xUnit.
            using (var t = new Transaction(doc, "Test"))
            {
                t.Start();
                work();
                t.Commit();
            }
        }

        /// <summary>
        /// Formats a colour as "r,g,b" so a whole colour can be compared as one string, for example
        /// magenta as "255,0,255".
        /// </summary>
        private static string Rgb(Color c) => c.Red + "," + c.Green + "," + c.Blue;

        [Fact]
        public void ElementLookup_ByIdUniqueIdAndHandle_AlsoInALinkWithItsTransform()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document host = uiApp.ActiveUIDocument.Document;
            var linked = new Document(uiApp.Application, "");
            Level roof = null, ground = null;
            InTransaction(linked, () =>
            {
                for (int i = 0; i < 5; i++)
                    new Level(linked, "OG" + i, 3 * i);
                roof = new Level(linked, "Dach", 20);
            });
            Transform placement = Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2);
            placement.Origin = new XYZ(10, 0, 0);
            InTransaction(host, () =>
            {
                ground = new Level(host, "EG", 0);
                new RevitLinkInstance(host, linked, placement);
            });

            // The id arrives with spaces around it and a "|Dach" suffix, yet it still resolves to
            // the linked level. The out transform is the link instance's placement.
            Assert.Same(roof, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, " " + roof.Id.IntegerValue + "|Dach ", out Transform found));
            AssertPoint(10, 0, 0, found.Origin);
            AssertPoint(0, 1, 0, found.BasisX);
            // A UniqueId with a "#1" suffix also resolves, and it gives the same link placement.
            Assert.Same(roof, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, roof.UniqueId + "#1", out found));
            AssertPoint(10, 0, 0, found.Origin);
            // The host is searched first; its elements come with the identity.
            Assert.Same(ground, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, ground.Id.IntegerValue.ToString(), out found));
            // A host element comes with a transform whose origin is zero.
            AssertPoint(0, 0, 0, found.Origin);
            // An id found nowhere gives null, and the out transform is null as well.
            Assert.Null(ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, "99999", out found));
            Assert.Null(found);
            // getElementWithAnyId looks only into the document itself.
            Assert.Same(ground, ElementGetters.getElementWithAnyId(host, ground.UniqueId + "|x"));
            Assert.Null(ElementGetters.getElementWithAnyId(host, roof.UniqueId));

            // Only the document opened by StandIn.NewProject counts as active; the linked document
            // does not.
            Assert.True(host.IsActive());
            Assert.False(linked.IsActive());
            // Without the active document, the enumeration holds only the link. Its PhaseMap maps
            // the linked document's first phase id to the host's first phase id.
            DocumentInfo link = host.EnumerateAllDocuments(includeActive_Document: false).Single();
            Assert.Same(linked, link.Document);
            Assert.Equal(host.Phases.get_Item(0).Id, link.PhaseMap[linked.Phases.get_Item(0).Id]);
            // An unloaded link is left out unless asked for.
            linked.Close(false);
            // With the link closed, the default enumeration holds only the host. Passing true adds
            // the unloaded link last, with a null Document, and the lookup by the level's id then
            // finds nothing.
            Assert.Single(host.EnumerateAllDocuments());
            Assert.Null(host.EnumerateAllDocuments(true).Last().Document);
            Assert.Null(ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, roof.Id.IntegerValue.ToString()));
        }

        [Fact]
        public void Transformations_AbsolutePositionAndRotationOfAnInstance_RotationBetweenDirections()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            // Loads a generic model family "Kiste" whose box runs from the origin to (1,2,3).
            FamilySymbol box = LoadFamily(doc, "Kiste", BuiltInCategory.OST_GenericModel, XYZ.Zero, new XYZ(1, 2, 3), new double[0]);
            // Angles are rounded to nine places so that noise from turning a transform back into
            // three angles does not fail the comparison.
            void AssertRotation(double x, double y, double z, Transformations.Rotation r)
                => Assert.Equal(new[] { x, y, z }, new[] { r.rotationOverXAxis, r.rotationOverYAxis, r.rotationOverZAxis }.Select(a => Math.Round(a, 9)));
            using (LinTransaction t = doc.getTransaction("Drehen"))
            {
                FamilyInstance fi = Place(doc, box, new XYZ(1, 2, 0));
                // Rotation is set before position here. Reading the rotation back gives the same
                // three angles.
                fi.setAbsoluteRotation(new Transformations.Rotation { rotationOverXAxis = 0.3, rotationOverYAxis = -0.4, rotationOverZAxis = 1.1 }, doc);
                fi.setAbsolutePosition(new XYZ(5, 5, 1), doc);
                AssertRotation(0.3, -0.4, 1.1, Transformations.getAbsoluteRotation(fi));
                // A new rotation replaces the one the instance has, about its own position.
                fi.setAbsoluteRotation(new Transformations.Rotation { rotationOverXAxis = -0.2, rotationOverYAxis = 0.5, rotationOverZAxis = -2.0 }, doc);
                AssertRotation(-0.2, 0.5, -2.0, Transformations.getAbsoluteRotation(fi));
                // Replacing the rotation kept the instance at (5,5,1).
                AssertPoint(5, 5, 1, Transformations.getAbsolutePosition(fi));
                // The family name matches regardless of case: "KISTE" finds instances of "Kiste".
                Assert.Equal(new[] { fi.Id }, ElementGetters.getFamilyInstanceIdsByFamilyName(doc, "KISTE"));
                t.commit();
            }

            XYZ from = new XYZ(1, 0, 0);
            // The target (0,3,4) has length 5, so the rotation carries (1,0,0) onto the unit
            // vector (0,0.6,0.8).
            AssertPoint(0, 0.6, 0.8, Transformations.fromVectorToVector(from, new XYZ(0, 3, 4)).OfVector(from));
            // Opposite directions give a half turn, which maps (1,0,0) to (-1,0,0).
            AssertPoint(-1, 0, 0, Transformations.fromVectorToVector(from, from.Negate()).OfVector(from));
            // For the same direction scaled by 2, the result leaves BasisY unchanged, so length
            // plays no part.
            AssertPoint(0, 1, 0, Transformations.fromVectorToVector(from, from * 2).OfVector(XYZ.BasisY));
            // X and Y half turns together are one half turn about Z.
            var halfTurns = new Transformations.Rotation { rotationOverXAxis = Math.PI, rotationOverYAxis = Math.PI };
            // simplify turns the X and Y half turns (π, π, 0) into the single Z turn (0, 0, π). π
            // is rounded to nine places like the read-back angles.
            halfTurns.simplify();
            AssertRotation(0, 0, Math.Round(Math.PI, 9), halfTurns);
        }

        [Fact]
        public void CanEditElement_FollowsTheCheckoutInWorksharedDocuments()
        {
            // The level is checked out by another user, but the document is not yet workshared, so
            // the level is still editable.
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            Level level = null;
            InTransaction(doc, () => level = new Level(doc, "EG", 0));
            doc.SetCheckoutStatus(level.Id, CheckoutStatus.OwnedByOtherUser);
            Assert.True(doc.CanEditElement(level.Id));
            doc.IsWorkshared = true;
            // Once the document is workshared, another user's checkout blocks editing. The current
            // user's checkout or no checkout at all allows it, and the invalid element id throws
            // ArgumentException.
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
            // The value in the Revit unit, converted to Revit's internal units.
            double Internal(EUnit unit, double value, DisplayUnitType expected)
            {
                // The unit mapping returns the Revit display unit and may rescale value in place,
                // through ref, into that unit.
                Assert.Equal(expected, LinUnitUtils.getRevitUnitFromPelrivioUnit(unit, ref value));
                return UnitUtils.ConvertToInternalUnits(value, expected);
            }
            // 2 yards are rescaled to 6 decimal feet. Feet are Revit's internal length unit, so
            // the result stays 6.
            Assert.Equal(6, Internal(EUnit.eUnitYard, 2, DisplayUnitType.DUT_DECIMAL_FEET), 9);
            // 250 dm² become 2.5 m² before conversion into internal area.
            Assert.Equal(UnitUtils.ConvertToInternalUnits(2.5, DisplayUnitType.DUT_SQUARE_METERS), Internal(EUnit.eUnitDecimeter2, 250, DisplayUnitType.DUT_SQUARE_METERS), 9);
            // 2500 g become 2.5 kg, and 1.5 t become 1500 kg. In both cases the internal value is
            // the same number, as kilograms.
            Assert.Equal(2.5, Internal(EUnit.eUnitGramm, 2500, DisplayUnitType.DUT_KILOGRAMS_MASS), 9);
            Assert.Equal(1500, Internal(EUnit.eUnitTonne, 1.5, DisplayUnitType.DUT_KILOGRAMS_MASS), 9);
            // 120 L/min are rescaled to 2 L/s, which is the same flow as 7.2 m³/h.
            Assert.Equal(UnitUtils.ConvertToInternalUnits(7.2, DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR), Internal(EUnit.eUnitLpMin, 120, DisplayUnitType.DUT_LITERS_PER_SECOND), 9);
            // Slopes per metre as percentages (a plain ratio inside), gon as degrees.
            Assert.Equal(0.005, Internal(EUnit.eUnitMMpM, 5, DisplayUnitType.DUT_PERCENTAGE), 9);
            Assert.Equal(0.03, Internal(EUnit.eUnitCMpM, 3, DisplayUnitType.DUT_PERCENTAGE), 9);
            double gon = 100;
            Assert.Equal(DisplayUnitType.DUT_SLOPE_DEGREES, LinUnitUtils.getRevitUnitFromPelrivioUnit(EUnit.eUnitNeuGrad, ref gon));
            // 100 gon are rescaled to 90 degrees.
            Assert.Equal(90, gon, 9);
            // No Revit unit: the value stays as it is.
            double value = 7;
            // Both calls leave value at 7, because no rescaling happens when no Revit unit
            // matches.
            Assert.Equal(DisplayUnitType.DUT_UNDEFINED, LinUnitUtils.getRevitUnitFromPelrivioUnit(EUnit.eUnitKGpH, ref value));
            Assert.Equal(DisplayUnitType.DUT_UNDEFINED, LinUnitUtils.getRevitUnitFromPelrivioUnit(EUnit.eUnitRevitInternal, ref value));
            Assert.Equal(7, value);
        }

        [Fact]
        public void ParameterExtensions_NullableReaders()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            InTransaction(doc, () =>
            {
                Level level = new Level(doc, "EG", 0);
                // Adds a fresh parameter named "P" of the given type to the level. A null value
                // leaves the parameter without a value.
                Parameter Add(ParameterType type, object value) => level.AddParameter(new InternalDefinition(BuiltInParameter.INVALID, "P", type), false, value);
                Parameter none = null, empty = Add(ParameterType.Integer, null);
                Assert.Equal(3, Add(ParameterType.Integer, 3).AsNullableInteger());
                // A yes/no value of 2 reads as true, so any value other than 0 counts as true.
                Assert.True(Add(ParameterType.YesNo, 2).AsNullableBoolean());
                Assert.False(Add(ParameterType.YesNo, 0).AsNullableBoolean());
                Assert.Equal(1.5, Add(ParameterType.Length, 1.5).AsNullableDouble());
                Assert.Null(Add(ParameterType.Length, null).AsNullableDouble());
                // A parameter without a value reads as null.
                Assert.Null(empty.AsNullableInteger() ?? (object)empty.AsNullableBoolean());
                // Called on a null parameter, the nullable readers also return null instead of
                // throwing.
                Assert.Null(none.AsNullableInteger() ?? none.AsNullableBoolean() ?? (object)none.AsNullableDouble());
                // A text parameter cannot be read as a boolean and throws ArgumentException. The
                // non-nullable AsBoolean throws the same exception for a null parameter.
                Assert.Throws<ArgumentException>(() => Add(ParameterType.Text, "ja").AsNullableBoolean());
                Assert.Throws<ArgumentException>(() => none.AsBoolean());
            });
        }

        [Fact]
        public void RGBAExtensions_ToRevitColors()
        {
            var rgba = new RGBA(0, 128, 255, 64);
            // ToColor keeps only the colour channels. ToColorWithTransparency carries alpha 64
            // over as Transparency unchanged.
            Assert.Equal("0,128,255", Rgb(rgba.ToColor()));
            ColorWithTransparency c = rgba.ToColorWithTransparency();
            Assert.Equal(new uint[] { 0, 128, 255, 64 }, new[] { c.Red, c.Green, c.Blue, c.Transparency });
        }

        [Fact]
        public void LoG_SubcategoriesWithTheirMaterialsInEveryMainCategory()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            using (LinTransaction t = doc.getTransaction("LoG"))
            {
                // Creates every subcategory type in each main category. The single-type call
                // afterwards adds no duplicate, so each category ends with exactly 7
                // subcategories.
                LoGUtils.CreateSubcategoriesInMainCategories(doc);
                // A second run finds what is there.
                LoGUtils.CreateSubcategoryInMainCategories(doc, SubcategoryType.OperatingSpace);
                t.commit();
            }
            Assert.All(LoGUtils.MainBuiltInCategories, main => Assert.Equal(7, doc.GetCategory(main).SubCategories.Size));
            // The subcategory name matches regardless of case.
            Category operating = LoGUtils.GetSubcategory(doc.GetCategory(BuiltInCategory.OST_PipeAccessory), "OPERATING space");
            Assert.Equal("liNear Operating Space", operating.Material.Name);
            Assert.Equal(75, operating.Material.Transparency);
            Assert.Equal("245,185,85", Rgb(operating.LineColor));
            Assert.Equal("195,85,85", Rgb(LoGUtils.GetSubcategory(doc.GetCategory(BuiltInCategory.OST_DuctTerminal), "Installation Space").Material.Color));
            // The "Symbol" subcategory gets no material.
            Assert.Null(LoGUtils.GetSubcategory(doc.GetCategory(BuiltInCategory.OST_Sprinklers), "Symbol").Material);
            // The materials are shared by the categories.
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(Material)).Count());
        }

        [Fact]
        public void LoG_BoxFormsAndTheirVisibilityParameter()
        {
            Document family = NewFamilyDocument(StandIn.NewProject().ActiveUIDocument.Document);
            InTransaction(family, () =>
            {
                family.FamilyManager.NewType("Standard");
                // The box (1,0,0)–(3,1,3) measures 2×1×3. That gives volume 6 and the centre
                // (2,0.5,1.5).
                GenericForm form = LoGUtils.CreateBoxForm(family, new BoundingBoxXYZ { Min = new XYZ(1, 0, 0), Max = new XYZ(3, 1, 3) });
                AssertPoint(2, 0.5, 1.5, form.get_BoundingBox(null).Center());
                Assert.Equal(6, form.get_Geometry(new Options()).OfType<Solid>().Single().Volume, 9);
                // A box with no height, where z runs from 1 to 1, creates no form. Neither does a
                // null box.
                Assert.Null(LoGUtils.CreateBoxForm(family, new BoundingBoxXYZ { Min = new XYZ(0, 0, 1), Max = new XYZ(1, 1, 1) }));
                Assert.Null(LoGUtils.CreateBoxForm(family, null));

                GenericForm other = LoGUtils.CreateBoxForm(family, new BoundingBoxXYZ { Min = new XYZ(5, 0, 0), Max = new XYZ(6, 1, 1) }, true, false, false);
                // Both forms are bound to the same name, and only one yes/no family parameter is
                // created for it, in PG_IFC.
                form.BindToVisibilityParameter("Bedienraum zeigen", true);
                other.BindToVisibilityParameter("Bedienraum zeigen", false);
                FamilyParameter shown = family.FamilyManager.GetParameters().Skip(2).Single(); // after manufacturer and model
                Assert.Equal(("Bedienraum zeigen", ParameterType.YesNo, BuiltInParameterGroup.PG_IFC), (shown.Definition.Name, shown.Definition.ParameterType, shown.Definition.ParameterGroup));
                // After both bindings, the family's only type holds 0 for that parameter.
                Assert.Equal(0, family.FamilyManager.Types.Cast<FamilyType>().Single().AsInteger(shown));
            });
        }

        [Fact]
        public void PolygonCreator_DrawsClosedPolygonsAsModelLinesOnOneSketchPlane()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            // The corner (2,2,1) is listed twice, so the five points make only four distinct
            // corners of a 2×2 square at z = 1.
            var square = new List<XYZ> { new XYZ(0, 0, 1), new XYZ(2, 0, 1), new XYZ(2, 2, 1), new XYZ(2, 2, 1), new XYZ(0, 2, 1) };
            var inner = new List<XYZ> { new XYZ(0.5, 0.5, 1), new XYZ(1, 0.5, 1), new XYZ(1, 1, 1) };
            using (LinTransaction t = doc.getTransaction("Polygone"))
            {
                // The first id is the sketch plane. The ones after it are the model lines, closing
                // back to the first point.
                List<ElementId> ids = PolygonCreator.DrawPlanarPolygon(doc, square);
                // The repeated corner gives no line.
                List<Curve> lines = ids.Skip(1).Select(id => ((LocationCurve)doc.GetElement(id).Location).Curve).ToList();
                Assert.Equal(4, lines.Count);
                Assert.All(ids.Skip(1), id => Assert.Equal(ids[0], ((ModelLine)doc.GetElement(id)).SketchPlane.Id));
                Assert.All(lines, l => Assert.Equal(2, l.Length, 9));

                // Three collinear points define no plane, so nothing is drawn.
                Assert.Empty(PolygonCreator.DrawPlanarPolygon(doc, new List<XYZ> { XYZ.Zero, XYZ.BasisX, new XYZ(2, 0, 0) }));
                // Two points give three ids: the sketch plane and two lines, one each way.
                Assert.Equal(3, PolygonCreator.DrawPlanarPolygon(doc, new List<XYZ> { XYZ.Zero, XYZ.BasisZ }).Count);
                // Both polygons go onto one sketch plane: 1 plane, 4 square sides and 3 triangle
                // sides.
                List<ElementId> both = PolygonCreator.DrawPlanarPolygons(doc, new List<List<XYZ>> { square, inner });
                Assert.Equal(1 + 4 + 3, both.Count);
                Assert.All(both.Skip(1), id => Assert.Equal(both[0], ((ModelLine)doc.GetElement(id)).SketchPlane.Id));
                // An empty list of polygons gives null, not an empty list.
                Assert.Null(PolygonCreator.DrawPlanarPolygons(doc, new List<List<XYZ>>()));
                t.commit();
            }
            Document family = NewFamilyDocument(doc);
            // In a family document, the triangle also gives one plane and three lines.
            InTransaction(family, () => Assert.Equal(4, PolygonCreator.DrawPlanarPolygon(family, inner).Count));
        }

        [Fact]
        public void ReferencePlaneUtils_CopiesAPlaneWithItsOrientationAndView()
        {
            Document family = NewFamilyDocument(StandIn.NewProject().ActiveUIDocument.Document);
            InTransaction(family, () =>
            {
                var view = new View(family, ViewType.FloorPlan, "Ebene 0");
                ReferencePlane original = family.FamilyCreate.NewReferencePlane(XYZ.Zero, new XYZ(0, 4, 0), XYZ.BasisZ, view);
                // The copy shifts both ends by (1,0,0) and keeps the normal and the owner view.
                ReferencePlane copy = ReferencePlaneUtils.copyReferencePlane(family, original, new XYZ(1, 0, 0));
                AssertPoint(1, 0, 0, copy.BubbleEnd);
                AssertPoint(1, 4, 0, copy.FreeEnd);
                AssertPoint(1, 0, 0, copy.Normal);
                Assert.Equal(view.Id, copy.OwnerViewId);
                // Here the free end is placed at the given point (5,5,0). The bubble end keeps its
                // offset (0,-4,0) and lands at (5,1,0).
                ReferencePlane moved = ReferencePlaneUtils.copyReferencePlaneToNewLocation(family, original, new XYZ(5, 5, 0));
                AssertPoint(5, 1, 0, moved.BubbleEnd);
                AssertPoint(5, 5, 0, moved.FreeEnd);
            });
        }

        [Fact]
        public void ShowCategory_HidesAndShowsACategoryInAView()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            InTransaction(doc, () =>
            {
                var view = new View3D(doc, "3D");
                ElementId pipes = new ElementId(BuiltInCategory.OST_PipeCurves);
                // ShowCategory returns true when the visibility was set; false hides the category.
                // The Category overload works the same way. An invalid category returns false.
                Assert.True(view.ShowCategory(BuiltInCategory.OST_PipeCurves, false));
                Assert.True(view.GetCategoryHidden(pipes));
                Assert.True(view.ShowCategory(doc.GetCategory(BuiltInCategory.OST_PipeCurves), true));
                Assert.False(view.GetCategoryHidden(pipes));
                Assert.False(view.ShowCategory(BuiltInCategory.INVALID, false));
            });
        }

        [Fact]
        public void VisualHelpersFilter_ColoursTheHelpersMagentaOncePerView()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            View plan = null, other = null;
            InTransaction(doc, () =>
            {
                plan = new View(doc, ViewType.FloorPlan, "EG");
                other = new View(doc, ViewType.FloorPlan, "OG");
            });
            // DocumentChanged fires once per commit, so commits counts the transactions that
            // reached the document.
            int commits = 0;
            doc.Application.DocumentChanged += (s, e) => commits++;
            // The first call creates the filter, adds it to the view and sets magenta line and
            // pattern colours, all in one commit.
            VisualHelpers.addVisualHelpersFilterToView(doc, plan);
            ParameterFilterElement filter = FilterUtils.getFilterInProject(doc, VisualHelpers.FILTERNAME_VISUALHELPER);
            Assert.True(FilterUtils.isFilterActiveInView(doc, plan, filter.Id));
            Assert.Equal(filter.Id, FilterUtils.getFilterIdFromView(doc, plan, filter));
            OverrideGraphicSettings overrides = plan.GetFilterOverrides(filter.Id);
            Assert.Equal("255,0,255", Rgb(overrides.ProjectionLineColor));
            Assert.Equal("255,0,255", Rgb(overrides.SurfaceForegroundPatternColor));
            // Already there: nothing is done.
            VisualHelpers.addVisualHelpersFilterToView(doc, plan);
            // Still one commit, because the second call on the same view changed nothing.
            Assert.Equal(1, commits);
            // Another view gets the same filter.
            Assert.Null(FilterUtils.getFilterIdFromView(doc, other, filter));
            VisualHelpers.addVisualHelpersFilterToView(doc, other);
            // The second view reuses the existing filter, and the document still holds only one
            // filter element.
            Assert.Equal(new[] { filter.Id }, other.GetFilters());
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)));
        }

        [Fact]
        public void ViewExtensions_PhaseAndLevelOfAView()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            InTransaction(doc, () =>
            {
                var level = new Level(doc, "EG", 0);
                var plan = new ViewPlan(doc, ViewType.FloorPlan, "EG", level);
                // A plan in a project reports the document's first phase and the level it was made
                // for. A 3D view has no level and gives the invalid id.
                Assert.Same(doc.Phases.get_Item(0), plan.GetPhase());
                Assert.Equal(level.Id, plan.GetAssociatedLevelId());
                Assert.Equal(ElementId.InvalidElementId, new View3D(doc, "3D").GetAssociatedLevelId());
            });
            Document family = NewFamilyDocument(doc);
            // A view in a family document has no phase, and a null view also gives null.
            InTransaction(family, () => Assert.Null(new View(family, ViewType.FloorPlan, "Ebene").GetPhase()));
            Assert.Null(ViewExtensions.GetPhase(null));
        }

        [Fact]
        public void BoundingBoxes_MergeContainCenterAndSolid()
        {
            var a = new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(1, 1, 1) };
            // Transform moves b by 3 along X, so in world coordinates it spans (3,0,0)–(5,1,1).
            var b = new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(2, 1, 1), Transform = Transform.CreateTranslation(new XYZ(3, 0, 0)) };
#pragma warning disable CS0618
            // Merging skips the null entry and works in world coordinates, which gives
            // (0,0,0)–(5,1,1). An empty array gives null.
            BoundingBoxXYZ all = new[] { a, null, b }.GetBoundingBox();
            Assert.Null(new BoundingBoxXYZ[0].GetBoundingBox());
#pragma warning restore CS0618
            AssertPoint(0, 0, 0, all.Min);
            AssertPoint(5, 1, 1, all.Max);
            AssertPoint(2.5, 0.5, 0.5, all.Center());
            // Strictly inside, or inside the box widened by the tolerance.
            Assert.True(all.Contains(all.Center()) && !all.Contains(a) && all.ContainsWithTolerance(a));
            Assert.False(all.ContainsWithTolerance(new XYZ(5.001, 0.5, 0.5)));

            // The solid follows b's transform: volume 2×1×1 = 2, with bounds from (3,0,0) to
            // (5,1,1).
            Solid solid = b.CreateSolid();
            Assert.Equal(2, solid.Volume, 9);
            AssertPoint(3, 0, 0, solid.GetBoundingBox().Min);
            AssertPoint(5, 1, 1, solid.GetBoundingBox().Max);
        }
    }
}
