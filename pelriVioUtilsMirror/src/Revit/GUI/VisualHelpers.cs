/*
 * Adds and removes helper graphics in a Revit document: connection-line family instances drawn
 * between two points, warning-tag instances, and a view filter that colours Mechanical Equipment
 * magenta when its type comments equal "liNear Visual Helper". insertConnectionLine first ensures
 * that filter is on the active view. It then loads the connection-line family, places an instance
 * at the first point, sets its Length and rotates it toward the second point. The delete methods
 * find instances by family name and delete them in their own transactions. deleteAll wraps them in
 * one outer transaction and then removes the two families themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using pelriVio.UtilsMirror.Revit.LinMath;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace pelriVio.UtilsMirror.Revit.GUI
{
    public class VisualHelpers
    {
        private const string FAMILYNAME_LINCONNECTIONLINE = "liNear Connection Line";
        private const string FAMILYNAME_WARNINGTAG = "liNear Warning Tag";
        /// <summary>
        /// Name of the project filter that addVisualHelpersFilterToView finds or creates; lookups
        /// compare it exactly.
        /// </summary>
        public static string FILTERNAME_VISUALHELPER = "liNear_VisualHelper";



        public static void addVisualHelpersFilterToView(Document doc, View view)
        {
            ParameterFilterElement filterOrg = FilterUtils.getFilterInProject(doc, FILTERNAME_VISUALHELPER);
            // When the filter already exists and is applied to this view, the method returns
            // without opening a transaction, so repeated calls do not change the view's overrides.
            if (filterOrg != null)
            {
                if (FilterUtils.isFilterActiveInView(doc, view, filterOrg.Id))
                {
                    return;
                }
            }

            using (LinTransaction tr = TransactionManager.getTransaction(doc, "Add Filter Rule", true))
            {
                // The filter is created only when the project lacks it. The rule matches type
                // comments equal to "liNear Visual Helper", with the final argument making the
                // match case-sensitive, and it applies to Mechanical Equipment only.
                if (filterOrg == null)
                {
                    IList<ElementId> categories = new List<ElementId>();
                    categories.Add(new ElementId(BuiltInCategory.OST_MechanicalEquipment));
                    FilterRule rule = ParameterFilterRuleFactory.CreateEqualsRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS), "liNear Visual Helper", true);
                    filterOrg = ParameterFilterElement.Create(doc, FILTERNAME_VISUALHELPER, categories, new ElementParameterFilter(rule));
                }

                // Reached both for a newly created filter and for an existing filter not yet
                // applied to this view.
                view.AddFilter(filterOrg.Id);
                OverrideGraphicSettings overrideGraphicSettings = view.GetFilterOverrides(filterOrg.Id);
                // Projection lines and surface foreground patterns of matching elements are both
                // drawn in 255,0,255, magenta.
                overrideGraphicSettings.SetProjectionLineColor(new Color(255, 0, 255));
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(new Color(255, 0, 255));
                view.SetFilterOverrides(filterOrg.Id, overrideGraphicSettings);
                tr.commit(visualizeWorking: false);
            }
        }



        public static bool insertConnectionLine(Document doc, XYZ p1, XYZ p2)
        {
            addVisualHelpersFilterToView(doc, doc.ActiveView);

            using (LinTransaction tr = TransactionManager.getTransaction(doc, "Hilfslinie einfügen"))
            {
                // first, we need the type lincon of the family.
                FamilySymbol type = FamilyLoader.loadRevitFamilySymbolFromSupportFolder(FAMILYNAME_LINCONNECTIONLINE, "Standard", doc);
                // If loading the "Standard" type fails, any family with that name is deleted and
                // the load is tried once more. A second failure returns false without committing.
                if (type == null)
                {
                    // didnt work, try again after deleting the specific family if present
                    deleteFamily(doc, FAMILYNAME_LINCONNECTIONLINE);
                    type = FamilyLoader.loadRevitFamilySymbolFromSupportFolder(FAMILYNAME_LINCONNECTIONLINE, "Standard", doc);
                    if (type == null)
                    {
                        return false;
                    }
                }

                // calculate distance
                var length = p1.DistanceTo(p2);

                type.Activate();
                FamilyInstance fi = doc.Create.NewFamilyInstance(p1, type, StructuralType.NonStructural);
                // Regenerates after placing the instance and before its Length parameter is read
                // and set.
                doc.Regenerate();

                // Takes the first parameter named "Length"; if the family has none, the method
                // returns false without committing the placed instance.
                var lengthParameters = fi.GetParameters("Length");
                if (lengthParameters.Count < 1)
                    return false;
                var lengthParameter = lengthParameters.ElementAt(0);
                // The distance comes from XYZ.DistanceTo in Revit internal units. Example: p1
                // (0,0,0) and p2 (3,4,0) give a Length of 5.
                lengthParameter.Set(length);

                // The family is treated as lying along +Y, so the transformation turns +Y onto the
                // direction p2 - p1. With the example points, +Y is turned toward (3,4,0).
                var trans = Transformations.fromVectorToVector(new XYZ(0, 1, 0), p2 - p1);

                Transformations.rotate(fi, trans, doc, true);

                tr.commit(visualizeWorking: false);
            }
            return true;
        }

        public static void deleteWarningTags(Document doc)
        {
            List<ElementId> ids = ElementGetters.getFamilyInstanceIdsByFamilyName(doc, FAMILYNAME_WARNINGTAG);

            // With no instances the method returns before opening a transaction.
            if (ids.Count == 0)
                return;

            using (LinTransaction tr = TransactionManager.getTransaction(doc, "Warning Tags löschen"))
            {
                doc.Delete(ids);
                tr.commit(visualizeWorking: false);
            }
        }
        public static void deleteConnectionLines(Document doc)
        {
            List<ElementId> ids = ElementGetters.getFamilyInstanceIdsByFamilyName(doc, FAMILYNAME_LINCONNECTIONLINE);

            if (ids.Count == 0)
                return;

            using (LinTransaction tr = TransactionManager.getTransaction(doc, "Verbindungslinien löschen"))
            {
                doc.Delete(ids);
                tr.commit(visualizeWorking: false);
            }
        }
        public static void deleteAll(Document doc)
        {
            // Instances are deleted before their families, each inside its own inner transaction,
            // and all of it runs under this outer transaction.
            using (LinTransaction tr = TransactionManager.getTransaction(doc, "@visual helpers@Grafische Hilfsobjekte löschen"))
            {
                deleteConnectionLines(doc);
                deleteWarningTags(doc);
                deleteFamily(doc, FAMILYNAME_WARNINGTAG);
                deleteFamily(doc, FAMILYNAME_LINCONNECTIONLINE);
                tr.commit(visualizeWorking: false);
            }
        }

        /// <summary>
        /// Matches family names case-insensitively and deletes only the first match.
        /// </summary>
        private static void deleteFamily(Document doc, string familyName)
        {
            using (LinTransaction tr = TransactionManager.getTransaction(doc, "Familie löschen"))
            {
                // get all families with the specified name
                List<Family> fams = new List<Family>(
                        from Family e in
                            new FilteredElementCollector(doc).OfClass(typeof(Family))
                        where e.Name.Equals(familyName, StringComparison.InvariantCultureIgnoreCase)
                        select e
                    );



                if (fams.Count > 0)
                    doc.Delete(fams.First().Id);
            }
        }
    }
}
