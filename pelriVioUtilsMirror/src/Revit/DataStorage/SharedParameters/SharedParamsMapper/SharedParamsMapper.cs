using System;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    public class SharedParamsMapper
    {
        /// <summary>
        /// Revit document to modify. 
        /// </summary>
        public Document curRevitDocument = null;

        /// <summary>
        /// Path to runtime library RevitMAIN. This path is needed for setting up the mappings file. 
        /// </summary>
        public string PathRevitMain { get; set; }

        // will change to true when the SetProjectMapping gets called. Needs to be reset manually.
        public static bool mappingsUpdated = false;
        /// <summary>
        /// Reads and clears the flag together, so a set flag is reported as true only once.
        /// </summary>
        public static bool popNeedsUpdate()
        {
            bool bTmp = mappingsUpdated;
            mappingsUpdated = false;
            return bTmp;
        }

        public MappingFile projectMapping = null;

        /// <summary>
        /// Reference to the MappingStorage. 
        /// This is the central procedure to obtain an instance. 
        /// </summary>
        /// <param name="curDocument">Document to modify (often a template)</param>
        /// <returns>Reference to the MappingStorage. It may be a difference instance while mapping in linked projects. </returns>
        public static SharedParamsMapper getInstance(Document curDocument)
        {
            return getInstance(new UIApplication(curDocument.Application), curDocument);
        }


        public static SharedParamsMapper getInstance(UIApplication uiApp, Document curDocument)
        {
            SharedParametersManager.getInstance(uiApp);

            // With no document, a fresh instance is returned without being stored. It is not
            // valid, so its lookups return null.
            if (curDocument == null)
            {
                return new SharedParamsMapper();
            }

            // For a linked document, the mapping is taken from the active project instead of from
            // the link.
            if (curDocument.IsLinked)
                curDocument = new UIApplication((curDocument).Application)?.ActiveUIDocument?.Document;
            // With no active project either, it is treated as no document.
            if (curDocument == null)
                return new SharedParamsMapper();

            if (instance == null)
                instance = new SharedParamsMapper();

            // Need to update after closing the dialog (revit is not modal for non-native windows)
            bool bForceUpdate = false;
            // Invoking the reflected popNeedsUpdate also clears that flag in the other assembly.
            if (popNeedsUpdateMethod != null)
                bForceUpdate = (bool)popNeedsUpdateMethod.Invoke(null, null);

            // Reload when the cached document is missing, no longer valid, or a different one
            // (compared by hash code), or when a forced update was reported.
            if (((instance.curRevitDocument == null || !instance.curRevitDocument.IsValidObject || instance.curRevitDocument.GetHashCode() != curDocument.GetHashCode())) || bForceUpdate)
            {
                instance.curRevitDocument = curDocument;

                // Without a RevitMain path, only the document is replaced, and projectMapping
                // keeps its previous value.
                if (instance.isValid())
                {
                    instance.projectMapping = instance.GetProjectMapping();
                }
            }

            return instance;
        }
        /// <summary>
        /// Unlike getInstance, a newly created instance is not stored as the shared one.
        /// </summary>
        internal static SharedParamsMapper getInstanceInternal()
        {
            if (instance == null)
                return new SharedParamsMapper();
            return instance;
        }

        /// <summary>
        /// Hidden constructor. Singleton pattern.
        /// </summary>
        private SharedParamsMapper()
        {
            Assembly RevitCommonAssembly = null;
            Type t_SharedParamsMapper = null;

            // Takes the first loaded assembly whose name starts with "RevitCommon". If there is
            // none, popNeedsUpdateMethod stays null and forced updates never happen.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.GetName().Name.StartsWith("RevitCommon"))
                {
                    RevitCommonAssembly = a;
                    break;
                }
            }
            if (RevitCommonAssembly != null)
            {
                // OK, there are two versions of this member functions probably.
                Type[] ctypes = RevitCommonAssembly.ExportedTypes.ToArray();

                foreach (Type t in ctypes)
                {
                    if (t.Name == "SharedParamsMapper")
                    {
                        t_SharedParamsMapper = t;
                        break;
                    }
                }
            }
            if (t_SharedParamsMapper != null)
            {
                popNeedsUpdateMethod = t_SharedParamsMapper.GetMethod("popNeedsUpdate");
            }

            PathRevitMain = "";
            // PathRevitMain becomes the location of an assembly with a module whose name contains
            // "RevitMain". If none is loaded, it stays empty and isValid fails.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Module module in assembly.Modules)
                {
                    if (module.Name.Contains("RevitMain"))
                    {
                        PathRevitMain = module.Assembly.Location;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(PathRevitMain)) return; // When revitmain is found, break;
            }
        }
        private static MethodInfo popNeedsUpdateMethod = null; // because it is not in the same DLL as this.
        private static SharedParamsMapper instance = null; // this is a singleton pattern.


        /// <summary>
        /// Used to check if all attributes are assigned. 
        /// </summary>
        /// <returns></returns>
        private bool isValid()
        {
            return !string.IsNullOrEmpty(PathRevitMain)
                    && curRevitDocument != null;
        }

        public MultiParameterMapping GetMappingFromCurrentProject(string sGroup, string sParamName)
        {
            if (!isValid()) return null;
            if (projectMapping == null) return null;
            return projectMapping.GetMapping(sGroup, sParamName);
        }

        /// <summary>
        /// Returns ProjectMapping as saved in the current Revit document
        /// </summary>
        /// <returns></returns>
        public MappingFile GetProjectMapping()
        {
            if (!isValid()) return null;
            bool bForceSave = false;
            MappingFile pm = null;
            if (curRevitDocument?.IsValidObject ?? false)
            {
                // The V1 key is read only when the V2 entry is absent. The text "<EMPTY>" counts
                // as no data.
                var sMappingFileContents = ExtensibleStorageManager.getStringFromDocument(curRevitDocument, EXTENSIBLE_STORAGE_KEY_V2) ??
                    ExtensibleStorageManager.getStringFromDocument(curRevitDocument, EXTENSIBLE_STORAGE_KEY_V1);
                if (!string.IsNullOrWhiteSpace(sMappingFileContents) && sMappingFileContents != "<EMPTY>")
                {
                    pm = MappingFile.CreateFromString(sMappingFileContents);
                    // A version-1 table is marked for migration and a save attempt under the V2
                    // key.
                    if (pm?.Version == 1)
                        bForceSave = true;
                }
                if (pm == null)
                {
                    // When nothing is stored or parsing failed, the table is started from
                    // defaults.
                    pm = new MappingFile(true);
                    bForceSave = true;
                }

                if (bForceSave)
                {
                    MappingFileMigration.MigrateBuildingAnalyseMappings(curRevitDocument, pm);
                    // Errors while saving are swallowed. pm is returned either way.
                    try
                    {
                        getInstance(curRevitDocument);
                        SetProjectMapping(pm);
                    }
                    catch (Exception)
                    { }
                }
            }
            else
            {
                System.Windows.MessageBox.Show(i18n._TR("Fehler beim Lesen des Mappings aus der Projektdatei."));
            }


            return pm;
        }

        public bool SetProjectMapping(MappingFile mappingFile)
        {
            if (!isValid()) return false;
            try
            {
                // The cache is replaced before the write. If appending throws, projectMapping
                // already holds the new table but false is returned.
                projectMapping = mappingFile;
                ExtensibleStorageManager.appendToDocument(curRevitDocument, EXTENSIBLE_STORAGE_KEY_V2, mappingFile.ToString());
                // Only set after a successful write.
                mappingsUpdated = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Document storage keys. V1 is only read; writes always go to V2.
        /// </summary>
        public static string EXTENSIBLE_STORAGE_KEY_V1 = "SHARED_PARAMS_MAPPING_FILE";
        public static string EXTENSIBLE_STORAGE_KEY_V2 = "SHARED_PARAMS_MAPPING_FILE_V2";

    }
}
