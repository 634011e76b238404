/*
 * Creates a new Revit family document from a template file in a support folder. One path maps the
 * entity's template choice to a template and opens it. Inside one transaction it then sets the
 * owner family's category, its part type and named parameters from text values, converting each
 * value by the parameter's storage type. The legacy path builds up to eight template-name prefixes
 * from model fields in a fixed order, keeps the first that yields a document, and otherwise asks
 * the user to pick a template. A private helper maps a family category to a template file-name
 * prefix.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace ZenvoTra.ModelCreator
{
    public class FamilyCreator
    {
        /// <summary>
        /// Returns null when the loader gives no document or an invalid one. Otherwise it returns
        /// the document after the category and parameter changes in the transaction are committed.
        /// </summary>
        internal static Document CreateFamilyDocument(UIApplication uiApp, FamilyCreatorEntity familyCreatorEntity)
        {
            FamilyTemplateLoader.FamilyTemplate familyTemplate;

            // Any enum value not listed here gets the workplane-based template, the same as the
            // WorkplaneBased case.
            switch (familyCreatorEntity.familyTemplate)
            {
                case FamilyCreatorEntity.EFamilyTemplate.WorkplaneBased:
                    familyTemplate = FamilyTemplateLoader.FamilyTemplate._WORKPLANE_BASED;
                    break;
                case FamilyCreatorEntity.EFamilyTemplate.FaceBased:
                    familyTemplate = FamilyTemplateLoader.FamilyTemplate._FACE_BASED;
                    break;
                case FamilyCreatorEntity.EFamilyTemplate.LineBased:
                    familyTemplate = FamilyTemplateLoader.FamilyTemplate._LINE_BASED;
                    break;
                case FamilyCreatorEntity.EFamilyTemplate.CircuitBased:
                    familyTemplate = FamilyTemplateLoader.FamilyTemplate._CIRCUIT_BASED;
                    break;
                default:
                    familyTemplate = FamilyTemplateLoader.FamilyTemplate._WORKPLANE_BASED;
                    break;
            }
            
            var doc = FamilyTemplateLoader.createFamilyDocumentViaTemplateFromSupportFolder(familyTemplate, uiApp);

            if (doc is null || !doc.IsValidObject)
                return null;

            using (var t = TransactionManager.getTransaction(doc, "Set FamilyCategory/PartType", true))
            {
                // The category id is built directly from the entity's builtInCategory value.
                doc.OwnerFamily.FamilyCategoryId = new ElementId(familyCreatorEntity.builtInCategory);
                // The part type is written as the integer value of its enum.
                doc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).Set((int)familyCreatorEntity.partType);

                // Each entry pairs a parameter key with a text value. Every entry is handled
                // independently, so one unknown key does not stop the rest.
                foreach (var item in familyCreatorEntity.builtInParameters)
                {
                    // The value is trimmed once, so surrounding whitespace does not stop "true",
                    // "false" or a number from matching below.
                    var value = item.Value.Trim();

                    // TryParse results are ignored, so a value that does not parse leaves the
                    // number at 0 and that 0 is what gets set. Decimals are read with a point,
                    // whatever the machine's culture.
                    int.TryParse(value, out var intValue);
                    double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue);

                    // A key that is not a parameter of the owner family is skipped.
                    var param = doc.OwnerFamily.get_Parameter(item.Key);
                    if (param == null)
                        continue;

                    // Both numbers are parsed before the type is known, and the storage type picks
                    // which one is used. For example, "1.5" sets 0 on an Integer parameter,
                    // because int parsing fails, and sets 1.5 on a Double. "True" sets 1 on an
                    // Integer, since the comparison is lowercased. On an ElementId parameter, text
                    // that is not an integer gives an id of 0.
                    switch (param.StorageType)
                    {
                        case StorageType.ElementId:
                            param.Set(new ElementId(intValue));
                            break;
                        case StorageType.Integer:
                            if (value.ToLower() == "false")
                                param.Set(0);
                            else if (value.ToLower() == "true")
                                param.Set(1);
                            else
                                param.Set(intValue);
                            break;
                        case StorageType.Double:
                            param.Set(doubleValue);
                            break;
                        case StorageType.String:
                            param.Set(value);
                            break;
                        // Any other storage type leaves the parameter unchanged.
                        default:
                            break;
                    }
                }

                t.commit(false);
            }

            return doc;
        }

        /// <summary>
        /// Tries template-name prefixes in order of preference and stops at the first one the
        /// loader turns into a document. The first five pair the product type with a different
        /// model name field. Then come the product type alone, the model's own category mapping,
        /// and finally the mechanical equipment mapping.
        /// </summary>
        internal static Document CreateFamilyDocumentLegacy(UIApplication uiApp, ModelEntity model)
        {
            Document doc = null;

            // Null parts concatenate as empty strings. So productType "X" with an empty name field
            // gives "X###", which is still tried, while both parts empty give "###".
            for (int i = 0; i < 8; i++)
            {
                string templateFilePrefix = "";

                switch (i)
                {
                    case 0:
                        templateFilePrefix = model.productType + "###" + model.tecInsNameAw;
                        break;
                    case 1:
                        templateFilePrefix = model.productType + "###" + model.tecInsNameGs;
                        break;
                    case 2:
                        templateFilePrefix = model.productType + "###" + model.tecInsNameHz;
                        break;
                    case 3:
                        templateFilePrefix = model.productType + "###" + model.tecInsNameLu;
                        break;
                    case 4:
                        templateFilePrefix = model.productType + "###" + model.tecInsNameTw;
                        break;
                    case 5:
                        templateFilePrefix = model.productType;
                        break;
                    case 6:
                        templateFilePrefix = getTemplateFilePrefixByRevitFamilyCategory(model.revitFamilyCategory);
                        break;
                    case 7:
                        templateFilePrefix = getTemplateFilePrefixByRevitFamilyCategory(ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT);
                        break;

                    default:
                        continue;
                }
                // An empty prefix comes from an empty product type or from a category the helper
                // does not map, and that candidate is skipped.
                if (string.IsNullOrEmpty(templateFilePrefix)) continue;
                if (templateFilePrefix == "###")
                    continue;

                if (!string.IsNullOrEmpty(templateFilePrefix))
                    doc = FamilyTemplateLoader.createFamilyDocumentViaTemplateFromSupportFolder(templateFilePrefix, uiApp);

                // Once a document is obtained, the later candidates are never tried.
                if (!(doc is null))
                    break;
            }

            // The user is asked to choose a template only after every prefix candidate failed to
            // produce a document.
            if (doc is null)
                doc = FamilyTemplateLoader.createFamilyDocumentViaTemplateFromUserSelection(uiApp);

            return doc;
        }

        /// <summary>
        /// Maps a family category to a template file-name prefix. Both face-based mechanical
        /// equipment variants, back and bottom, map to the same face-based template.
        /// </summary>
        private static string getTemplateFilePrefixByRevitFamilyCategory(ModelEntity.RevitFamilyCategories revitFamilyCategory)
        {
            if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.AIR_TERMINAL);
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.DUCT_ACCESSORY);
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.DUCT_ACCESSORY_KLAPPE);
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.PIPE_ACCESSORY)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.PIPE_ACCESSORY);
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.PLUMBING_FIXTURE)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.PLUMBING_FIXTURE);
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT);
            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED);

            else if (revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BOTTOM)
                return FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED);

            // Categories without a mapping return an empty string, which the legacy loop treats as
            // a candidate to skip.
            return "";
        }
    }
}
