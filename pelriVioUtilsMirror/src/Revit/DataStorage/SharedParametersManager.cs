using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZenvoTra.telreTor;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.General.Logging;
using System.Text;
using pelriVio.UtilsMirror.Revit.CommandWrappers;
using pelriVio.UtilsMirror.Revit.LinMath;
using SharedParamsMapper = pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;

namespace pelriVio.UtilsMirror.Revit.DataStorage
{
    public class SharedParametersManager
    {
        internal static bool bDebugOutput = false;
        internal UIApplication uiApp = null;
        private static SharedParametersManager instance = null;
        internal static ParameterType linText = ParameterType.MultilineText;
        internal Dictionary<Guid, bool> guid2Bool = new Dictionary<Guid, bool>(5002);
        internal Dictionary<string, GroupEntity> groupsByName = new Dictionary<string, GroupEntity>();
        internal Dictionary<int, GroupEntity> groupsById = new Dictionary<int, GroupEntity>();
        internal WritingCache writingCache = new WritingCache();
        internal static Logger logger = Logger.getByEnum(Logger.ELogFile.eCsRevitSharedParams);
        private Dictionary<Document, TagsCache> tagsCaches = new Dictionary<Document, TagsCache>();

        private SharedParametersManager() {

        }

        public static SharedParametersManager getInstance(UIApplication uiApp)
        {
            if (instance == null && uiApp != null)
            {
                instance = new SharedParametersManager();
                instance.uiApp = uiApp;
                SharedParamDefs.initParameterGroups();
			}
            if (uiApp != null) instance.uiApp = uiApp;

			return instance;
        }

        public static SharedParametersManager getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Every App, that includes the UtilsMirror project shall call this method during startup.
        /// This defines the command, so that the linCadCon has submitted and queued revit commands, if any.
        /// </summary>
        public static void registerCommandWrapperWithRevitConn()
        {
            CmdHandler.defWrapperCallback("WriteMetaDataToElem", WriteMetaDataToElem.execute);
        }

        /// <summary>
        /// Call this before modifying lots of parameters (after disabling basically only retrieving params wihtout modification is valid)
        /// Caching is based on param name, element ID and version of the project. Means, if you call this command and then call
        /// uiApp.ActiveUIDocument.Document.Undo() manually without having done anything else, you may produce inconsistent results.
        /// Note that you should call disableCache() as soon as possible again.
        /// </summary>
        public void enableCache()
        {
            writingCache.enable(uiApp?.ActiveUIDocument?.Document);
        }

        /// <summary>
        /// Call this when caching is not needed anymore. Also disablieng resets the cache.
        /// </summary>
        public void disableCache()
        {
            writingCache.disable();
        }

        internal TagsCache getTagsCache(Document doc)
        {
            TagsCache cache = null;
            if (!tagsCaches.TryGetValue(doc, out cache))
            {
                cache = new TagsCache(doc);
                tagsCaches[doc] = cache;
            }
            return cache;
        }

        public static void ShowSharedParamsFileInExplorer()
        {
            string sFile = getLinearSharedParamsDefFilePath().Replace("\\\\", "\\");
            
            if (!System.IO.File.Exists(sFile))
            {
                // this will create it initially
                CreateSharedParamsFile(true);
            }

            Process.Start("explorer.exe", "/select, \"" + sFile + "\"");
        }
        public static string CreateSharedParamsFile(bool writeAllLinearInfos = false, string sFilePath = "")
        {
            List<string> vecLines = new List<string>();

            // Write header as in original version
            vecLines.Add("# This is a Revit shared parameter file.");
            vecLines.Add("# Do not edit manually.");
            vecLines.Add("*META\tVERSION\tMINVERSION");
            vecLines.Add("META\t2\t1");

            // write groups
            vecLines.Add("*GROUP\tID\tNAME");
            if (writeAllLinearInfos)
            {
                SharedParamDefs.initParameterGroups();

                int id = 0;
                foreach (GroupEntity group in getInstance().groupsByName.Values)
                {
                    id++;
                    vecLines.Add(group.getAsSharedParameterFileLine(id));

                    group.id = id;
                    getInstance().groupsById[id] = group;
                }
            }

            // write params
            vecLines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            if (writeAllLinearInfos)
            {
                foreach (ParamEntity entity in ParamDefinitions.paramEntitiesByName.Values)
                {
                    if (entity.DataType == ParameterType.Invalid)
                        continue; // skip
                    if (entity.Guid == Guid.Empty)
                        continue; // skip

                    vecLines.Add(entity.GetAsSharedParameterFileLine());
                }
            }

            // write to file
            if (string.IsNullOrWhiteSpace(sFilePath)) sFilePath = getLinearSharedParamsDefFilePath();
            string sDirectoryPath = System.IO.Directory.GetParent(sFilePath)?.FullName;
            if (sDirectoryPath == null)
            {
                throw new Exception("Error creating directory for shared param file.");
            }
            System.IO.Directory.CreateDirectory(sDirectoryPath);
            System.IO.File.WriteAllLines(sFilePath, vecLines, System.Text.Encoding.Unicode);
            return sFilePath;
        }
        public static void WriteAllSharedParamsToFile(UIApplication uiApp, bool bOpenFileInTextEditor)
        {
            WritingTransaction_ExternalDefs writingTrans = WriteExternalDefs(uiApp);

            foreach (string paramName in ParamDefinitions.paramEntitiesByName.Keys)
            {
                writingTrans.AddExternalDefinition(paramName);
            }

            writingTrans.Submit(true);

            if (bOpenFileInTextEditor) Process.Start(uiApp.Application.SharedParametersFilename);
        }

        /// <summary>
        /// the name of this fuction must not be changed unless the related string identifier in TempDB.cs is updated accordingly.
        /// </summary>
        /// <param name="uiApp"></param>
        public static void writeAllSharedParamDescriptions(UIApplication uiApp)
        {
        }


        /// <summary>
        /// This is for maintenance only and and affects only our own shared param file
        /// After duging the harmonization process with the help of the create_shared_param_file_from_IfcObjectLibrary
        /// python-dynamo-script, if you updated paramNames.cs, you can run this function once, to reflect the changes
        /// in the *.txt
        /// This function also makes sure, that everything contained in ParmDefinitions.cs will appear in our *.txt file
        /// If you delete any such params/groups from 'ParmDefinitions.cs, it doesn't get removed from the file
        /// </summary>
        /// <param name="paramEntities"></param>
        internal void syncSharedParameterFile(IEnumerable<ParamEntity> paramEntities)
        {
            if (uiApp == null) throw new Exception("uiApp not set");
            
            Dictionary<string, bool> dictDefKey2bool = new Dictionary<string, bool>(LinMath.PrimeNumbers.GetBiggerPrime(1000));
            Dictionary<string, bool> dictNameDefGroup2bool = new Dictionary<string, bool>(LinMath.PrimeNumbers.GetBiggerPrime(1000));
            foreach (ParamEntity param in paramEntities)
            {
                string sGuid = param.Guid.ToString().ToLower();
                if (!dictDefKey2bool.ContainsKey(sGuid)) {
                    dictDefKey2bool.Add(sGuid, true);
                }
                string sNameDefGroupKey = GuidGenerator.getKeyTwoPart(param.GroupName, param.Name);
                if (!dictNameDefGroup2bool.ContainsKey(sNameDefGroupKey))
                {
                    dictNameDefGroup2bool.Add(sNameDefGroupKey, true);
                }
            }

            // clear all
            groupsById.Clear();
            guid2Bool.Clear();

            SharedParamDefs.initParameterGroups();

            foreach (ParamEntity param in paramEntities)
            {
                if (!groupsByName.ContainsKey(param.GroupName)) GroupEntity.create(param.GroupName, GroupEntity.EGroupType.eCustom);
            }

            // read the shared def file again
            StringBuilder sb = new StringBuilder();
            string[] lines = System.IO.File.ReadAllLines(uiApp.Application.SharedParametersFilename, System.Text.Encoding.Unicode);

            if (lines.Length < 5 || (lines[0].IndexOf("*META") == -1 && lines[1].IndexOf("*META") == -1 && lines[2].IndexOf("*META") == -1
                && lines[3].IndexOf("*META") == -1 && lines[4].IndexOf("*META") == -1))
                lines = System.IO.File.ReadAllLines(uiApp.Application.SharedParametersFilename, System.Text.Encoding.UTF8);

            int maxGroupId = 0;
            foreach (string line in lines)
            {
                string[] splitted = line.Split(new char[] { '\t' });
                if (splitted[0] == "META")
                {
                    if (splitted[1] != "2")
                        throw new Exception("Shared Params definition file version is not supported");
                }
                if (splitted[0] == "GROUP")
                {
                    int groupId = int.Parse(splitted[1]);
                    string sGroupName = splitted[2];
                    maxGroupId = Math.Max(maxGroupId, groupId);
                    GroupEntity group = null;
                    groupsByName.TryGetValue(sGroupName, out group);
                    if (group != null)
                    {
                        group.id = groupId;
                    }
                    else
                    {
                        group = GroupEntity.create(sGroupName, GroupEntity.EGroupType.eCustom);
                        group.id = groupId;
                    }
                    groupsById.Add(groupId, group);
                    groupsByName[sGroupName] = group;
                }

                if (splitted[0] == "*PARAM")
                {
                    foreach (GroupEntity group in groupsByName.Values)
                    {
                        if (group.id >= 1)
                            continue;

                        maxGroupId++;
                        sb.AppendLine(group.getAsSharedParameterFileLine(maxGroupId));
                        group.id = maxGroupId;
                        groupsById.Add(maxGroupId, group);
                    }
                }
                if (splitted[0] == "PARAM")
                {
                    string sDefGuidLowerCase = splitted[1].ToLower();
                    string pname = splitted[2];
                    int groupId = int.Parse(splitted[5]);

                    GroupEntity group = null;
                    groupsById.TryGetValue(groupId, out group);

                    if (group.groupType == GroupEntity.EGroupType.eLinear)
                    {
                        continue; // this is an old self written line which shall be deleted from the file
                    }
                    if (!string.IsNullOrEmpty(sDefGuidLowerCase))
                    {
                        if (dictDefKey2bool.ContainsKey(sDefGuidLowerCase))
                        {
                            continue;   // both the guid and name are known in the file, so leave this line away (it is probably updated -> to avoid duplication)
                        }
                    }
                    if (!string.IsNullOrEmpty(pname) && !string.IsNullOrEmpty(group.sGroupName))
                    {
                        if (dictNameDefGroup2bool.ContainsKey(GuidGenerator.getKeyTwoPart(group.sGroupName, pname)))
                        {
                            continue;   // both the guid and name are known in the file, so leave this line away (it is probably updated -> to avoid duplication)
                        }
                    }
                }
                sb.AppendLine(line);
            }
            foreach (ParamEntity param in ParamDefinitions.paramEntitiesByName.Values)
            {
                if (param.DataType == ParameterType.Invalid || param.Guid == Guid.Empty)
                    continue; // skip, as CreateSharedParamsFile does
                sb.AppendLine(param.GetAsSharedParameterFileLine());
            }
            foreach (ParamEntity param in paramEntities)
            {
                if (ParamDefinitions.GetParamEntityByName(param.Name) != null || ParamDefinitions.GetParamEntityByGuid(param.Guid) != null)
                {
                    continue; // skip this, it is already contained in file
                }
                else if (param.DataType == ParameterType.Invalid || param.Guid == Guid.Empty)
                    continue; // skip, as CreateSharedParamsFile does
                else
                    sb.AppendLine(param.GetAsSharedParameterFileLine());
            }
            try
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(uiApp.Application.SharedParametersFilename, false, System.Text.Encoding.Unicode))
                {
                    file.Write(sb);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Error occurred while trying to write to shared parameter file.", "Vendorix - Error");
            }

            // update the dict
            DefinitionFile defFile = uiApp.Application.OpenSharedParameterFile();
            foreach (DefinitionGroup defGrp in defFile.Groups)
            {
                if (defGrp == null) {
                    // skip, should be not the case
                } else
                {
                    string sGrpName = defGrp.Name;
                    foreach (ExternalDefinition extDef in defGrp.Definitions)
                    {
                        if (guid2Bool.ContainsKey(extDef.GUID)) {
                            // should not happen
                        } else
                            guid2Bool.Add(extDef.GUID, true);
                    }
                }
            }
        }

        [Obsolete("writeParams() is deprecated since 2020. Please use writeToElements() instead.")]
        public WritingTransaction writeParams(Element elementToStoreDataTo)
        {
            return new WritingParamTransaction(uiApp, elementToStoreDataTo);
        }

        [Obsolete("writeParameters() is deprecated since 2020. Please use writeToElements() instead.")]
        public WritingParamTransaction writeParameters(Element elementToStoreDataTo)
        {
            return new WritingParamTransaction(uiApp, elementToStoreDataTo);
        }

        /// <summary>
        /// Cave: These parameters become an instance parameter, i.e. it is not possible to edit them in the 'Family Types' dialog of
        /// Revit (because these parameters can't be Type Parameters), therefore it is recommended to use the function writeParamDefinitions(), but first you
        /// must create the missing ParmDefinition in code with the SharedParamDefs class (s. widget 194 code example). However, you need to define
        /// a writing family document, which you do not when using writeParamDefinitions()
        /// </summary>
        /// <param name="familyDocument"></param>
        /// <returns></returns>
        [Obsolete("writeParameters() is deprecated since 2020. Please use writeInternalDefs() instead.")]
        public WritingParamTransaction writeParameters(Document familyDocument)
        {            
            return new WritingParamTransaction(uiApp, familyDocument);
        }

        [Obsolete("writeParameters() is deprecated since 2020. Please use writeExternalDefs() instead.")]
        public WritingParamDefTransaction writeParamDefinitions()
        {
            return new WritingParamDefTransaction(uiApp);
        }

        /// <summary>
        /// writes each node in the procedure as parameter on the element
        /// This works also for instance parameters of types. For this case pass tp the element the instance of the type
        /// and pass as argument elementToStoreDataTo the type.
        /// </summary>
        /// <param name="sharedParamsProNode"></param>
        /// <param name="elementToStoreDataTo"></param>
        [Obsolete("writeParamsViaProNode() is deprecated since 2020. Please call writeToElements() and inside the WritingTransaction_ToElement use the function toElementViaProNode().")]
        public void writeParamsViaProNode(ProNode sharedParamsProNode, Element elementToStoreDataTo, bool dontWriteLinParams = false, IList<string> onlyThoseParameterNames = null)
        {
            writeToElements(uiApp).ViaProNode(sharedParamsProNode, elementToStoreDataTo, dontWriteLinParams, onlyThoseParameterNames).Submit(true);
        }

        /// <summary>
        /// Writes the metadata also with support for project folder specific parameter id lookup (optional)
        /// </summary>
        /// <param name="sharedParamsProNode"></param>
        /// <param name="familyDocument"></param>
        [Obsolete("writeInternalDefinitionsViaProNode() is deprecated since 2020. Please call writeInternalDefs() and inside the WritingTransaction_InternalDefs use the function viaProNode().")]
        public void writeInternalDefinitionsViaProNode(ProNode sharedParamsProNode, Document familyDocument, bool dontWriteLinParams = false, IList<string> onlyThoseParameterNames = null)
        {
            writeInternalDefs(uiApp, familyDocument).viaProNode(sharedParamsProNode, dontWriteLinParams, onlyThoseParameterNames).Submit(true);
        }

        /// <summary>
        /// works also for TypeParameters, even of a symbol (if elementIdToStoreDataTo is a symbol's ID). If passed elementIdToStoreDataTo is null,
        /// the parameter values are stored on the document, this is what is needed when working with external commands like IEnergyCommands.
        /// </summary>
        /// <param name="sharedParamsProNode"></param>
        /// <param name="elementIdToStoreDataTo"></param>
        [Obsolete("writeParamsViaProNode() is deprecated since 2020. Please call writeToElements() and inside the WritingTransaction_ToElement use the function toElementViaProNode().")]
        public void writeParamsViaProNode(ProNode sharedParamsProNode, ElementId elementIdToStoreDataTo = null)
        {
            writeToElements(uiApp).ViaProNode(sharedParamsProNode, elementIdToStoreDataTo).Submit(true);
        }

        /// <summary>
        /// For writing param vals to Elements
        /// </summary>
        /// <param name="uiApp"></param>
        /// <returns></returns>
        [Obsolete("Deprecated since 2020. Please use WriteToElements() instead.")]
        public static WritingTransaction_ToElement writeToElements(UIApplication uiApp) => WriteToElements(uiApp);

        /// <summary>
        /// For providing internal definitions via a family file or via the api
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="familyDoc"></param>
        /// <returns></returns>
        [Obsolete("Deprecated since 2020. Please use WriteInternalDefs() instead.")]
        public static WritingTransaction_InternalDefs writeInternalDefs(UIApplication uiApp, Document familyDoc) => WriteInternalDefs(uiApp, familyDoc);

        /// <summary>
        /// For providing external definitions via the xml-file (written by the system) above
        /// </summary>
        /// <param name="uiApp"></param>
        /// <returns></returns>
        [Obsolete("Deprecated since 2020. Please use WriteExternalDefs() instead.")]
        public static WritingTransaction_ExternalDefs writeExternalDefs(UIApplication uiApp) => WriteExternalDefs(uiApp);

        public static GlobalWritingTransaction UseGlobalWritingTransaction(UIApplication uiApp) {
            return new GlobalWritingTransaction(uiApp);
        }

        /// <summary>
        /// For writing param vals to Elements
        /// </summary>
        /// <param name="uiApp"></param>
        /// <returns></returns>
        public static WritingTransaction_ToElement WriteToElements(UIApplication uiApp) {
            if (GlobalWritingTransaction.IsOpen) return GlobalWritingTransaction.Transaction;
            else return new WritingTransaction_ToElement(uiApp);
        }

        /// <summary>
        /// For providing internal definitions via a family file or via the api
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="familyDoc"></param>
        /// <returns></returns>
        public static WritingTransaction_InternalDefs WriteInternalDefs(UIApplication uiApp, Document familyDoc) {
            return new WritingTransaction_InternalDefs(uiApp, familyDoc);
        }

        /// <summary>
        /// For providing external definitions via the xml-file (written by the system) above
        /// </summary>
        /// <param name="uiApp"></param>
        /// <returns></returns>
        public static WritingTransaction_ExternalDefs WriteExternalDefs(UIApplication uiApp) {
            return new WritingTransaction_ExternalDefs(uiApp);
        }

        public static void Test(UIApplication uiApp) {

            WriteToElements(uiApp)
                .AddParam("12345", "LIN_BLA", "25", EUnit.eUnitAbsFahrenheit, WritingTransaction_v2.ECreationMode.eCreateIfTagUsesIt, WritingTransaction_v2.ETypeOrInstance.eType)
                .AddParam("12345", "LIN_BLUBB", "hello", EUnit.eUnitText, WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance.eDefault)
                .AddParam("12346", "LIN_BLUBB", "hello", EUnit.eUnitText, WritingTransaction_v2.ECreationMode.eCreate, WritingTransaction_v2.ETypeOrInstance.eDefault)
                .Submit(true)
                ;

            Document doc = null;

            // this won't be allowed for external defs
            WriteInternalDefs(uiApp, doc)
                .AddParam("123444", EUnit.eUnitText, WritingTransaction_v2.ETypeOrInstance.eDefault)
                .Submit(true)
                ;

            WriteExternalDefs(uiApp)
                .AddExternalDefinition("LIN_BLA")
                .AddExternalDefinition("LIN_BLUBB")
                .AddExternalDefinition("LIN_BLAOB")
                .Submit(true);

        }
        public static ExternalDefinition GetExternalDefinitionByName(Autodesk.Revit.ApplicationServices.Application app, string paramName, bool bLinearFileOnly = true)
        {
            ExternalDefinition extDef = null;

            using (new SharedParametersManagerUtils.DefFileSwitcher(new UIApplication(app), ""))
            {
                extDef = GetExternalDefinitionByNameInternal(app, paramName);
                if (extDef != null)
                    return extDef;
            }

            if (bLinearFileOnly)
                return null;

            extDef = GetExternalDefinitionByNameInternal(app, paramName);

            return extDef;
        }

        private static ExternalDefinition GetExternalDefinitionByNameInternal(Autodesk.Revit.ApplicationServices.Application app, string paramName)
        {
            DefinitionFile defFile = null;

            try
            {
                defFile = app.OpenSharedParameterFile();
            } catch (Exception) {
                }


            // check Shared Parameters File not set, or not available
            bool succeess = app.SharedParametersFilename != null &&
                app.SharedParametersFilename != "" &&
                System.IO.File.Exists(app.SharedParametersFilename);

            if (!succeess || defFile == null || defFile.Groups.Size == 0)
                return null;

            ExternalDefinition extDef =
              (from dg in defFile.Groups.Cast<DefinitionGroup>()
               from d in dg.Definitions.Cast<ExternalDefinition>()
               where d.Name == paramName
               select d).FirstOrDefault();

            return extDef;
        }

        /// <summary>
        /// This is the location where the shared param definition file has to be stored at.
        /// It points also to the location, where already can exist .xml or .json syplicate duty metadata files.
        /// </summary>
        /// <returns></returns>
        public static string getLinearSharedParamsDefFilePath()
        {
            string sFile = @"%allusersprofile%";
            sFile = Environment.ExpandEnvironmentVariables(sFile);
            if (!System.IO.Directory.Exists(sFile))
            {
                sFile = @"%appdata%";
                sFile = Environment.ExpandEnvironmentVariables(sFile);
                if (!System.IO.Directory.Exists(sFile))
                {
                    throw new Exception("AppData directory cannot be found.");
                }
            }
            sFile += @"\Vendorix GmbH\";
            if (!System.IO.Directory.Exists(sFile)) System.IO.Directory.CreateDirectory(sFile);
            if (!System.IO.Directory.Exists(sFile)) throw new Exception("Cannot create directory: " + sFile);
            return sFile = sFile + @"VendorixSharedParams.txt";
        }
        #region methods to determine the mapped param name


        /// <summary>
        /// This function matches the param name with the mapping configured for the active project.
        /// If the param name matches some mapping definition, the value from the element is used for return
        /// otherwise we check for parameter with matching name and return its value.
        /// It also supports cases where there is more than one mapping defined for a parameter. This function
        /// returns the first matching parameter found in such a case. Ultimately returns null if none of the 
        /// parameters is found.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="element"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        [Obsolete("getParameterMapped() is deprecated since 2020. Please use getParametersMapped() instead.")]
        public static Parameter getParameterMapped(Document doc, Element element, string paramName) {
            return getParametersMappedInternal(doc, element, paramName).FirstOrDefault();
        }

        public static IEnumerable<Parameter> getParametersMapped(Document doc, Element element, string paramName)
        {
            return getParametersMappedInternal(doc, element, paramName);
        }

        private static IEnumerable<Parameter> getParametersMappedInternal(Document doc, Element element, string paramName)
        {
            if (doc == null || element == null || string.IsNullOrWhiteSpace(paramName)) yield break;

            getInstance(new UIApplication(doc.Application));

            // lets look for multi params first
            SharedParamsMapper.MultiParameterMapping mapping = getMultiParamMapping(paramName, doc);

            // handle regular params separately (backwards compatibility)
            if (mapping == null)
            {
                IList<Parameter> parameters = element.GetParameters(paramName);
                if (parameters != null)
                {
                    foreach(var m in parameters)
                    {
                        yield return m;
                    }
                    yield break;
                }
                yield break;
            }

            foreach (SharedParamsMapper.ParameterDefinition md in mapping.Mappings)
            {
                SharedParamsMapper.IParameterLocator plg;
                // try dynamically linked locators first
                if (SharedParamsMapper.ParameterLocatorService.TryGetLocator(md.Id, out plg))
                {
                    Parameter tmp = plg.Locate(element);
                    if (tmp != null)
                    {
                        yield return tmp;
                        continue;
                    }
                    tmp = null;
                    continue;
                }

                Parameter p = element.get_Parameter(new Guid(md.Id));
                if (p != null)
                {
                    yield return p;
                    continue;
                }

                IList<Parameter> parameters = element.GetParameters(md.Name);
                if (parameters != null)
                {
                    foreach (var m in parameters)
                    {
                        yield return m;
                    }
                }
            }
        }

        /// <summary>
        /// Check if write a nonshared parameter or a shared parameter is possible by looking it up in the loaded external parameter files
        /// or IFC parameter files
        /// Note that it's not recommend to call this function in a loop, as more often than not, that will slow down the model.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="paramName"></param>
        /// <param name="creationPossible">If the parameter is a shared one and it exists in the param def file, ancreate mode is enabled, if the param is not in the def file, we return false because we can not do anything</param>
        /// <returns></returns>
        public static bool canWriteParameter(Element element, string paramName, out bool creationPossible)
        {
            creationPossible = false;
            if (element?.IsValidObject != true) return false;
            if (string.IsNullOrWhiteSpace(paramName)) throw new ArgumentException("expected parameter name", "paramName");

            Document doc = element.Document;

            getInstance(new UIApplication(doc.Application));

            // lets look for multi params first
            SharedParamsMapper.MultiParameterMapping mapping = getMultiParamMapping(paramName, doc);

            // handle regular params separately (backwards compatibility)
            Parameter p = null;
            if (mapping == null)
            {
                p = element.LookupParameter(paramName);
                if (p?.IsReadOnly == false) return true;
                return false;
            }

            foreach (SharedParamsMapper.ParameterDefinition md in mapping.Mappings)
            {
                SharedParamsMapper.IParameterLocator plg;
                // try dynamically linked locators first
                if (SharedParamsMapper.ParameterLocatorService.TryGetLocator(md.Id, out plg))
                {
                    if (!plg.CanWrite) return false;
                    else
                    {
                        p = plg.Locate(element);
                        if (p != null)
                        {
                            return p.IsReadOnly == false;
                        }
                        continue;
                    }
                }

                p = element.get_Parameter(new Guid(md.Id)) ?? element.LookupParameter(md.Name);

                if (p == null)
                {
                    if (md.Type == SharedParamsMapper.ParameterDefinitionType.SharedParameterCreate)
                    {
                        creationPossible = true;
                        continue;
                    }
                    else return false;
                }

                return p.IsReadOnly == false;
            }
            return false;
        }

        /// <summary>
        /// Get family parameter instance via the param name. This function lookup the proper parameter name
        /// by searching the instance duty metadata in the Params.cs and the project defined mappings in PARAMMAPPING.xml.
        /// 
        /// Note that the FamilyManager is not always available (in which case null is returned).
        /// </summary>
        /// <param name="familyManager"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        [Obsolete("getParameterMapped() is deprecated since 2020. Please use getFamilyParameterMappedFirst() instead.")]
        public static FamilyParameter getFamilyParameterMapped(Document doc, FamilyManager familyManager, string paramName) {
            return getFamilyParameterMappedFirst(doc, familyManager, paramName);
        }

        public static FamilyParameter getFamilyParameterMappedFirst(Document doc, FamilyManager familyManager, string paramName)
        {
            if (doc == null || familyManager == null || string.IsNullOrWhiteSpace(paramName)) return null;

            string mappedParamName = getMappedParameterNameFirst(doc, paramName);

            // cave: does not work if there is still one more param name aliases for this param
            //       then we get null...
            IList<FamilyParameter> tmp = familyManager.GetParameters();
            
            // a safer implementation
            foreach (FamilyParameter familyParameter in tmp)
            {
                if (familyParameter.Definition.Name == mappedParamName)                
                    return familyParameter;
            }

            return null;
        }

        public static string getMappedParameterNameFirst(Document doc, string paramName) {
            SharedParamsMapper.MultiParameterMapping mapping = getMultiParamMapping(paramName, doc);

            // needs to be protected against a multimap with no param
            string sMatch = mapping?.Mappings?.FirstOrDefault()?.Name;
            if (string.IsNullOrEmpty(sMatch)) sMatch = paramName;
            return sMatch;
        }

        private static SharedParamsMapper.MultiParameterMapping getMultiParamMapping(string paramName, Document doc)
        {
            // lets look for multi params first
            ParamEntity paramEntity = null;
            ParamDefinitions.paramEntitiesByName.TryGetValue(paramName, out paramEntity);
            if (paramEntity == null)
            {
                string sDebug = "WARNING in getMultiParamMapping(): Param name unknown: '" + paramName + "'";
                logger.log(sDebug, true);

                return null;
            }

            string sGrp = paramEntity.Group.sGroupName;
            string sName = paramEntity.Name; // paramName; chekc if this can lead to any issues regarding the change
                                             // beacuse we used to take the param name, but then there are situations, where
                                             // there her name was wrong -> and this is why we assign paramEntity.Name...

            SharedParamsMapper.MappingFile mappingFile = SharedParamsMapper.SharedParamsMapper.getInstance(getInstance().uiApp, doc).projectMapping;

            var mapping = mappingFile?.GetMapping(sGrp, sName);
            return mapping;
        }
        #endregion methods to determine the mapped param name

        /// <summary>
        /// Returns the description of the shared parameter with the given name.
        /// </summary>
        /// <param name="sParamName"></param>
        /// <returns></returns>
        internal static string getSharedParamDescription(string sParamName)
        {
            return SharedParamDescriptionReflector.getDescription(sParamName);
        }

        /// <summary>
        /// Tweaking Revit's parameter interface by adding getters for nullable doubles and ints and enums
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="idOrUniqueId"></param>
        /// <param name="sParamName"></param>
        /// <returns></returns>
        public static double? getParameterValueAsDouble(Document doc, string idOrUniqueId, string sParamName, EUnit eLinUnit) {
            double val; 
            if (tryGetParameterValueAsDouble(doc, idOrUniqueId, sParamName, (int)eLinUnit, out val))
                return val;
            else
                return null;
        }

        public static int? getParameterValueAsInt(Document doc, string idOrUniqueId, string sParamName)
        {
            int val;
            if (tryGetParameterValueAsInt(doc, idOrUniqueId, sParamName, out val))
                return val;
            else
                return null;
        }

        /// <summary>
        /// Returns the parameter value as string, or null if it can't be read.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="idOrUniqueId"></param>
        /// <param name="sParamName"></param>
        /// <returns></returns>
        public static string getParameterValueAsString(Document doc, string idOrUniqueId, string sParamName)
        {
            string val;
            if (tryGetParameterValueAsString(doc, idOrUniqueId, sParamName, out val))
                return val;
            else
                return null;
        }

        public static bool? getParameterValueAsBool(Document doc, string idOrUniqueId, string sParamName) {
            bool val;
            if (tryGetParameterValueAsBool(doc, idOrUniqueId, sParamName, out val))
                return val;
            else
                return null;
        }

        public static ElementId getParameterValueAsElementId(Document doc, string idOrUniqueId, string sParamName)
        {
            ElementId val;
            if (tryGetParameterValueAsElementId(doc, idOrUniqueId, sParamName, out val)) {
                return val;
            }
            else
                return null;
        }

        public static bool tryGetParameterValueAsDouble(Document doc, string idOrUniqueId, string sParamName, int eLinUnit, out double value)
        {
            return getParameterValueIntern(doc, idOrUniqueId, sParamName, (EUnit)eLinUnit, out value);
        }

        public static bool tryGetParameterValueAsInt(Document doc, string idOrUniqueId, string sParamName, out int value)
        {
            return getParameterValueIntern(doc, idOrUniqueId, sParamName, EUnit.eUnitInteger, out value);
        }

        public static bool tryGetParameterValueAsString(Document doc, string idOrUniqueId, string sParamName, out string value)
        {
            return getParameterValueIntern(doc, idOrUniqueId, sParamName, EUnit.eUnitText, out value);
        }

        public static bool tryGetParameterValueAsBool(Document doc, string idOrUniqueId, string sParamName, out bool value)
        {
            return getParameterValueIntern(doc, idOrUniqueId, sParamName, EUnit.eUnitInteger, out value);
        }

        public static bool tryGetParameterValueAsElementId(Document doc, string idOrUniqueId, string sParamName, out ElementId value)
        {
            return getParameterValueIntern(doc, idOrUniqueId, sParamName, EUnit.eUnitInteger, out value);
        }

        private static bool getParameterValueIntern<T>(Document doc, string idOrUniqueId, string sParamName, EUnit eLinUnit, out T value)
        {
            value = default(T);

            if (eLinUnit == EUnit.eUnitUndefined)
                return false;

            try {
                Element element = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(doc, idOrUniqueId);

                // use the mapping (e.g. sometimes we need to intercept certain eLinUnits where identifying the right parameter name alone is not enough)
                IEnumerable<Parameter> parameters = getParametersMapped(doc, element, sParamName);
                if (parameters == null) return false;
                foreach (Parameter param in parameters)
                { 
                    // check if the expected unit is matching
                    if (!SharedParametersManagerUtils.IsUnitAndParamTypeCompatible(eLinUnit, param.Definition.ParameterType))
                    {
                        logger.log(string.Format("ERROR: Fehler beim Lesen des Parameters {0}; Gewünschtes Einheit: {1}; Vorhandenes Format: {2}", param.Definition.Name, eLinUnit, param.Definition.ParameterType), true);
                        return false;
                    }

                    // default the result value
                    value = default(T);
                    if ((typeof(T) == typeof(double) && param.StorageType != StorageType.Double)
                        || (typeof(T) == typeof(int) && param.StorageType != StorageType.Integer)
                        || (typeof(T) == typeof(string) && param.StorageType != StorageType.String)
                        || (typeof(T) == typeof(ElementId) && param.StorageType != StorageType.ElementId))
                    {
                        return false;
                    }

                    if (typeof(T) == typeof(double))
                    {
                        // here some special units need to get intercepted
                        double factor = 1;
                        DisplayUnitType unittype = LinUnitUtils.getRevitUnitFromPelrivioUnit(eLinUnit, ref factor);

                        // if undefined or custom, then don't scale the unit
                        if (unittype == DisplayUnitType.DUT_UNDEFINED
                            || unittype == DisplayUnitType.DUT_CUSTOM)
                        {
                            double? val = param.AsNullableDouble();
                            if (val == null)
                                continue;
                            value = (T)(object)val.Value;
                            return true;
                        }
                        else {
                            double? val = param.AsNullableDouble();
                            if (val == null)
                                continue;
                            double tmp = val.Value;
                            tmp = UnitUtils.ConvertFromInternalUnits(tmp, param.DisplayUnitType);
                            tmp = UnitUtils.Convert(tmp, param.DisplayUnitType, unittype) / factor;
                            value = (T)(object)tmp;
                            return true;
                        }
                    }
                    else if (typeof(T) == typeof(int))
                    {
                        int? val = param.AsNullableInteger();
                        if (val == null)
                            continue;
                        value = (T)(object)val.Value;
                        return true;
                    }
                    else if (typeof(T) == typeof(string))
                    {
                        value = (T)(object)param.AsString();
                        if (value == null)
                            continue;
                        return true;
                    }
                    else if (typeof(T) == typeof(bool))
                    {
                        int? val = param.AsNullableInteger();
                        if (val == null)
                            continue;
                        value = (T)(object)(val.Value != 0);
                        return true;
                    }
                    else if (typeof(T) == typeof(ElementId))
                    {
                        value = (T)(object)param.AsElementId();
                        if (value == null)
                            continue;
                        return true;
                    }
                }

            } catch (Exception) {
                // return false
            }
            value = default(T);
            return false;
        }

        public bool isLinearGroup(string groupName)
        {
            GroupEntity group;
            return groupsByName.TryGetValue(groupName, out group) && group.groupType == GroupEntity.EGroupType.eLinear;
        }

        static bool bAlreadyDone = false;
        static string sPathRevitMain = "";
        internal static string getRevitMainPath()
        {
            if (!bAlreadyDone)
            {
                bAlreadyDone = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (var module in assembly.Modules)
                    {
                        if (module.Name.Contains("RevitMain"))
                        {
                            sPathRevitMain = module.Assembly.Location;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(sPathRevitMain))
                    {
                        break;
                    }
                }
            }
            return sPathRevitMain;
        }

        public static bool isActiveSharedParamsFileLinearFile()
        {
            return getInstance().uiApp.Application.SharedParametersFilename.Contains("VendorixSharedParams.txt");
        }
    }
}
