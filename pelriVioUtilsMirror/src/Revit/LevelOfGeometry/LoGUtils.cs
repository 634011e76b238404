/*
 * Sets up Level-of-Geometry subcategories and box geometry in Revit documents. For each category
 * in MainBuiltInCategories, a subcategory is found or created for a SubcategoryType, named by
 * GetSubcategoryName. A newly created subcategory gets a material called "liNear" plus that name,
 * found or created. Only Operating Space and Installation Space have default colours, so only
 * those two materials are ever created here. The box and visibility helpers use FamilyCreate and
 * FamilyManager and so work on a family document. None of these methods opens a transaction, so
 * callers must have one open for the model changes.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.LevelOfGeometry
{
    public static class LoGUtils
    {
        /// <summary>
        /// Categories visited by CreateSubcategoriesInMainCategories and
        /// CreateSubcategoryInMainCategories; a category added here gets the subcategories on the
        /// next call.
        /// </summary>
        public static BuiltInCategory[] MainBuiltInCategories = new BuiltInCategory[]
            {
                BuiltInCategory.OST_DuctTerminal,
                BuiltInCategory.OST_DuctAccessory,
                BuiltInCategory.OST_DuctFitting,
                BuiltInCategory.OST_DetailComponents,
                BuiltInCategory.OST_GenericModel,
                BuiltInCategory.OST_MechanicalEquipment,
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_PipeFitting,
                BuiltInCategory.OST_PlumbingFixtures,
                BuiltInCategory.OST_Sprinklers
            };

        /// <summary>
        /// The transparency is set to 75 for every type, even when the returned colour is null.
        /// </summary>
        private static Color GetDefaultColor(SubcategoryType subcategoryType, out int transparency)
        {
            transparency = 75;

            switch (subcategoryType)
            {
                case SubcategoryType.OperatingSpace:
                    // Operating Space colour.
                    return new Color(245, 185, 85);
                case SubcategoryType.InstallationSpace:
                    // Installation Space colour.
                    return new Color(195, 85, 85);
                default: 
                    // A null colour tells GetOrCreateSubcategory not to create a material for this
                    // type.
                    return null;
            }
        }

        public static string GetDescription(SubcategoryType subcategoryType)
        {
            // The description is the subcategory name itself.
            return GetSubcategoryName(subcategoryType);
        }

        /// <summary>
        /// Returns null for any SubcategoryType value not listed below.
        /// </summary>
        public static string GetSubcategoryName(SubcategoryType subcategoryType)
        {
            switch (subcategoryType)
            {
                case SubcategoryType.ProductSpace:
                    return "Product Space";
                case SubcategoryType.OperatingSpace:
                    return "Operating Space";
                case SubcategoryType.InstallationSpace:
                    return "Installation Space";
                case SubcategoryType.Symbol:
                    return "Symbol";
                case SubcategoryType.Fixation:
                    return "Fixation";
                case SubcategoryType.ManufacturerDetail:
                    return "Manufacturer Detail";
                case SubcategoryType.ProvisionForSpace:
                    return "Provision for Space";
                default:
                    return null;
            }
        }

        public static Category GetSubcategory(Category category, string subcategoryName)
        {
            // Only direct subcategories of the category are searched, with a case-insensitive name
            // match; the result is null when none matches.
            var subcategory = category.SubCategories.OfType<Category>().FirstOrDefault(c => c.Name.Equals(subcategoryName, StringComparison.InvariantCultureIgnoreCase));
            return subcategory;
        }

        public static Category GetOrCreateSubcategory(Document doc, Category category, SubcategoryType subcategoryType)
        {
            var subcategoryName = GetSubcategoryName(subcategoryType);

            var subcategory = GetSubcategory(category, subcategoryName);
            // An existing subcategory is returned untouched, so its material and line colour are
            // set only at creation.
            if (subcategory == null)
            {
                subcategory = doc.Settings.Categories.NewSubcategory(category, subcategoryName);

                // Example: OperatingSpace gives "liNear Operating Space".
                var materialName = $"liNear {subcategoryName}";

                // The material is looked up case-insensitively by name and reused if present, so
                // it is shared by the subcategories of that type across all main categories.
                var material = new FilteredElementCollector(doc)
                    .OfClass(typeof(Material))
                    .FirstOrDefault(m => string.Compare(m.Name, materialName, StringComparison.InvariantCultureIgnoreCase) == 0) as Material;
                if (material == null)
                {
                    var transparency = 0;
                    var color = GetDefaultColor(subcategoryType, out transparency);
                    // Example: Symbol has no default colour, so when no "liNear Symbol" material
                    // exists none is created. The new subcategory then gets a null material and
                    // keeps its default line colour.
                    if (color != null)
                    {
                        var materialId = Material.Create(doc, materialName);
                        material = doc.GetElement(materialId) as Material;
                        // With a colour present, transparency is 75.
                        material.Transparency = transparency;
                        material.Color = color;
                        // Turning off the render appearance for shading makes shaded views show
                        // the colour and transparency set above.
                        material.UseRenderAppearanceForShading = false;
                    }
                }

                // The subcategory's line colour follows the material's colour, whether the
                // material was reused or just created.
                if (material != null)
                    subcategory.LineColor = material.Color;
                subcategory.Material = material;
            }

            return subcategory;
        }

        /// <summary>
        /// Links the form's visibility to a Yes/No family parameter, adding it in the IFC group if
        /// missing. Lookup and addition both use parameterName.
        /// </summary>
        public static void BindToVisibilityParameter(this Element form, string parameterName, bool defaultValue = false, bool isInstanceValue = false)
        {
            var fm = form.Document.FamilyManager;
            // The element's visibility parameter is the one that gets tied to the family
            // parameter.
            var visibilityProp = form.get_Parameter(BuiltInParameter.FAMILY_ELEM_VISIBILITY_TYPE);
            // An existing family parameter with this name is reused as it is. Only when it is
            // missing is a Yes/No parameter added in the IFC group, as an instance or a type
            // parameter per isInstanceValue.
            var parameter = fm.get_Parameter(parameterName) ?? fm.AddParameter(parameterName, BuiltInParameterGroup.PG_IFC, ParameterType.YesNo, isInstanceValue);
            // Yes/No values are stored as integers, 1 for true and 0 for false.
            fm.Set(parameter, defaultValue ? 1 : 0);
            fm.AssociateElementParameterToFamilyParameter(visibilityProp, parameter);
        }

        /// <summary>
        /// Builds a solid box extrusion that fills the bounding box; returns null for a null box or
        /// when creation throws.
        /// </summary>
        public static GenericForm CreateBoxForm(Document doc, BoundingBoxXYZ bb, bool isShownInCoarse = true, bool isShownInMedium = true, bool isShownInFine = true)
        {
            if (bb == null)
                return null;

            // The sketch plane is horizontal at the box's bottom, the height of bb.Min.
            Plane plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, bb.Min);

            SketchPlane sketchPlane = Autodesk.Revit.DB.SketchPlane.Create(doc, plane);

            // A closed rectangle at Z = Min.Z through (Min.X,Min.Y), (Min.X,Max.Y), (Max.X,Max.Y)
            // and (Max.X,Min.Y). Example: Min (0,0,0) and Max (2,1,3) give a 2 by 1 footprint.
            CurveArray footprint = new CurveArray();
            footprint.Append(Line.CreateBound(new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z), new XYZ(bb.Min.X, bb.Max.Y, bb.Min.Z)));
            footprint.Append(Line.CreateBound(new XYZ(bb.Min.X, bb.Max.Y, bb.Min.Z), new XYZ(bb.Max.X, bb.Max.Y, bb.Min.Z)));
            footprint.Append(Line.CreateBound(new XYZ(bb.Max.X, bb.Max.Y, bb.Min.Z), new XYZ(bb.Max.X, bb.Min.Y, bb.Min.Z)));
            footprint.Append(Line.CreateBound(new XYZ(bb.Max.X, bb.Min.Y, bb.Min.Z), new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z)));

            CurveArrArray footprints = new CurveArrArray();
            footprints.Append(footprint);

            Extrusion extrusion = null;

            try
            {
                // The first argument makes the extrusion solid, and the depth is the box's height.
                // In the example above the depth is 3, giving a 2 x 1 x 3 box.
                extrusion = doc.FamilyCreate.NewExtrusion(true, footprints, sketchPlane, bb.Max.Z-bb.Min.Z);
                // Only the Model visibility type is set, with coarse, medium and fine detail
                // levels from the arguments.
                extrusion.SetVisibility(new FamilyElementVisibility(FamilyElementVisibilityType.Model)
                {
                    IsShownInCoarse = isShownInCoarse,
                    IsShownInMedium = isShownInMedium,
                    IsShownInFine = isShownInFine
                });
            }
            catch (Exception)
            {
                // Any exception from extrusion or visibility setup returns null instead of
                // propagating.
                return null;
            }

            return extrusion;
        }

        public static void CreateSubcategoriesInMainCategories(Document doc)
        {
            foreach (var builtInCategory in MainBuiltInCategories)
            {
                var category = doc.GetCategory(builtInCategory);
                // Every SubcategoryType value is applied to every main category, so each category
                // ends up with the full set of subcategories.
                foreach (SubcategoryType subCategoryType in Enum.GetValues(typeof(SubcategoryType)).Cast<SubcategoryType>()) 
                {
                    GetOrCreateSubcategory(doc, category, subCategoryType);
                }
            }
        }

        /// <summary>
        /// Creates the subcategory <paramref name="subcategory"/> in the main categories of the Level of Geometry.
        /// </summary>
        /// <param name="doc">The revit document.</param>
        /// <param name="subcategory">The type of the subcategory to create.</param>
        public static void CreateSubcategoryInMainCategories(Document doc, SubcategoryType subcategory)
        {
            foreach (var builtInCategory in MainBuiltInCategories)
            {
                var category = doc.GetCategory(builtInCategory);
                // Only the one requested subcategory type is ensured in each main category.
                GetOrCreateSubcategory(doc, category, subcategory);
            }
        }
    }
}
