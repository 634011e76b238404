/*
 * Creates new Revit family documents from .rft family templates, chosen either through a fixed
 * template enum, by template name, or by the user in a file dialog. The enum is first turned into
 * a file-name prefix. The name-based method then tries a versioned template in the add-in's
 * resources, Revit's own FamilyTemplatePath, and an unversioned template in the resources, and
 * returns null if none exists. The dialog method reports opening errors in a message box.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
    /// <summary>
    /// Application Laden die auf Family-Templates basieren. 
    /// Metrische Family-Templates können bei Bedarf aus dem Support-Ordner
    /// verwendet werden. Sonst dient der vorbelegte File-Dialog.
    /// </summary>
    public class FamilyTemplateLoader
    {
        public enum FamilyTemplate
        {
            MECHANICAL_EQUIPMENT,
            PIPE_ACCESSORY,
            AIR_TERMINAL,
            DUCT_ACCESSORY,
            DUCT_ACCESSORY_KLAPPE,
            PLUMBING_FIXTURE,
            FLOOR_HEATING,
            MECHANICAL_EQUIPMENT_FACE_BASED,
            _WORKPLANE_BASED,
            _FACE_BASED,
            _LINE_BASED,
            _CIRCUIT_BASED,
        };

        /// <summary>
        /// Maps each enum value to its template file name without extension; any value outside the
        /// listed cases, such as a cast integer, falls back to the mechanical equipment template.
        /// </summary>
        public static String getFileNamePrefix(FamilyTemplate familyTemplate)
        {
            switch (familyTemplate)
            {
                case FamilyTemplate.MECHANICAL_EQUIPMENT:
                    return "Metric Mechanical Equipment";
                case FamilyTemplate.PIPE_ACCESSORY:
                    return "Metric Pipe Accessory";
                case FamilyTemplate.AIR_TERMINAL:
                    return "Metric Air Terminal";
                case FamilyTemplate.DUCT_ACCESSORY:
                    return "Metric Duct Accessory";
                case FamilyTemplate.DUCT_ACCESSORY_KLAPPE:
                    return "Metric Duct Accessory Klappe";
                case FamilyTemplate.PLUMBING_FIXTURE:
                    return "Metric Plumbing Fixture";
                case FamilyTemplate.FLOOR_HEATING:
                    return "Metric Floor Heating";
                case FamilyTemplate.MECHANICAL_EQUIPMENT_FACE_BASED:
                    return "Metric Mechanical Equipment face based";
                case FamilyTemplate._WORKPLANE_BASED:
                    return "TemplateMetricWorkplaneBased";
                case FamilyTemplate._FACE_BASED:
                    return "TemplateMetricFaceBased";
                case FamilyTemplate._LINE_BASED:
                    return "TemplateMetricLineBased";
                case FamilyTemplate._CIRCUIT_BASED:
                    return "TemplateMetricCircuitBased";
            }
            return "Metric Mechanical Equipment";
        }

        public static Document createFamilyDocumentViaTemplateFromSupportFolder(FamilyTemplate templateName, UIApplication uiApp)
        {
            String sTemplateName = getFileNamePrefix(templateName);
            return createFamilyDocumentViaTemplateFromSupportFolder(sTemplateName, uiApp);
        }

        public static Document createFamilyDocumentViaTemplateFromSupportFolder(string sTemplateName, UIApplication uiApp)
        {
            //Version ermitteln:
            String currentRevitReleaseNumber = uiApp.Application.VersionNumber;
            // Throws if VersionNumber is not an unsigned integer; the value becomes the file-name
            // suffix, e.g. "Metric Pipe Accessory_2023.rft".
            uint versionAsUint = uint.Parse(currentRevitReleaseNumber);

            //Directory ermitteln:
            String sCurrentAssemblyDir = System.IO.Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            // The resources folder is chosen from one level up: if a folder RevitMain exists
            // beside the calling assembly's folder, its Support\Revit Family Templates is used,
            // otherwise the one under the assembly's own folder.
            String sSourceAddinFilesDir = System.IO.Path.GetDirectoryName(sCurrentAssemblyDir);
            string sHaustechnikSharedSupportDir = System.IO.Path.Combine(sSourceAddinFilesDir, "RevitMain");
            String sFamilyResourcesDir;
            //Test um die optimale Datei zu finden:
            if (System.IO.Directory.Exists(sHaustechnikSharedSupportDir))
            {
                sFamilyResourcesDir = System.IO.Path.Combine(sHaustechnikSharedSupportDir, "Support", "Revit Family Templates");
            }
            else //Test um die optimale Datei zu finden:
            {
                sFamilyResourcesDir = System.IO.Path.Combine(sCurrentAssemblyDir, "Support", "Revit Family Templates");
            }
            string sFamilyFullPath = System.IO.Path.Combine(sFamilyResourcesDir, sTemplateName + "_" + versionAsUint.ToString() + ".rft");

            // Order of attempts: the versioned file in the resources folder, then <name>.rft in
            // Revit's FamilyTemplatePath, then the unversioned <name>.rft in the resources folder.
            if (System.IO.File.Exists(sFamilyFullPath))
            {
                return uiApp.Application.NewFamilyDocument(sFamilyFullPath);

            }
            else//Erweiterung um Lokalisierung: Für die spanische Version wird dann z.B. der folgende Pfad durchsucht: 
                //C:\ProgramData\Autodesk\Revit\Family Templates\spa
            {
                string sFamilyPathWithoutVersionNumber = uiApp.Application.FamilyTemplatePath;
                string sFamilyPathWithoutVersionNumberAndWithoutVersionNumberInFileName = System.IO.Path.Combine(sFamilyPathWithoutVersionNumber,
                    sTemplateName + ".rft");

                if (System.IO.File.Exists(sFamilyPathWithoutVersionNumberAndWithoutVersionNumberInFileName))
                {
                    return uiApp.Application.NewFamilyDocument(sFamilyPathWithoutVersionNumberAndWithoutVersionNumberInFileName);
                }
                // Last resort; null means no template was found and no document was created.
                string sFamilyPath = Path.Combine(sFamilyResourcesDir, sTemplateName + ".rft");
                if (File.Exists(sFamilyPath))
                {
                    return uiApp.Application.NewFamilyDocument(sFamilyPath);
                }
                else
                    return null;
            }
        }

        public static Document createFamilyDocumentViaTemplateFromUserSelection(UIApplication uiApp)
        {
            // The dialog's return value isn't checked; whatever FileName holds after it closes is
            // passed to NewFamilyDocument.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Bitte passendes Family-Template auswählen";
            // The dialog opens in Revit's configured family template folder and lists only .rft
            // files.
            openFileDialog.InitialDirectory = uiApp.Application.FamilyTemplatePath;
            openFileDialog.Filter = "Family Templates (*.rft)|*.rft";
            openFileDialog.ShowDialog();
            Document familyDoc = null;
            // ArgumentException and InvalidOperationException show a message passed through
            // i18n._TR and leave familyDoc null; any other exception is rethrown to the caller.
            try
            {
                familyDoc = uiApp.Application.NewFamilyDocument(openFileDialog.FileName);
                Category bufCategory = familyDoc.OwnerFamily.Category;
                Category bufCategory2 = familyDoc.OwnerFamily.FamilyCategory;
            }
            catch (ArgumentException)
            {
                MessageBox.Show(i18n._TR("Öffnen der Datei fehlgeschlagen"));
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show(i18n._TR("Öffnen der Datei fehlgeschlagen"));
            }
            catch (Exception)
            {
                throw;
            }
            // Null when opening the chosen template failed.
            return familyDoc;
        }
    }
}
