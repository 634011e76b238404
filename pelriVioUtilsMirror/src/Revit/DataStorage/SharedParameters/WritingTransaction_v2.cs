/*
 * Queued parameter work is pushed into Revit documents when Submit runs, in ordered stages: IFC
 * export entries, OmniClass and airflow values, shared-parameter mappings, syncing the shared
 * parameter file, family and category definitions, and finally values on elements and types. Every
 * stage reads the same WritingTransactionDataStructure, organised as document, then element id,
 * then entry list. Most stages remove the entries they have finished, so each later stage sees
 * only what is left. The writing mode decides how far the pipeline runs: external-definition
 * batches stop after the file sync, internal-definition batches stop after adding family
 * parameters, and element batches run a write, create, write-again cycle. Lookups of elements,
 * external definitions, mappings and project-parameter ids are cached for the life of one
 * instance, and Dispose runs Submit once if it has not yet been marked as submitted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;
using pelriVio.UtilsMirror.Revit.LinMath;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    /// <summary>
    /// Base class for writing batches, meant for a using block so that leaving the block submits
    /// the batch. viaProNodeInternal hands entries to the WritingTransaction_ToElement or
    /// WritingTransaction_InternalDefs subclass to queue.
    /// </summary>
    public abstract class WritingTransaction_v2 : IDisposable
    {
        protected UIApplication uiApp;
        internal Document curDocument = null;
        internal ElementId curElementId = null;
        internal Document curFamilyDocument = null;
        /// <summary>
        /// Submit branches on this mode: eExternalDefs returns after the file sync, eInternalDefs
        /// after family definitions are written, and eToElement is the only mode that writes
        /// values, checks the target document or adds definitions to families and categories.
        /// </summary>
        public enum EWritingMode { eNothing, eToElement, eInternalDefs, eExternalDefs };
        internal EWritingMode curWritingMode = EWritingMode.eNothing;
        /// <summary>
        /// eDefault is resolved in different places: mapped entries take it from the entity's
        /// IsTypeParam, a new category binding treats it as instance, and a family parameter is
        /// added as an instance parameter only for eInstance.
        /// </summary>
        public enum ETypeOrInstance { eDefault, eInstance, eType };
        /// <summary>
        /// eCreateIfTagUsesIt is turned into eCreate or eDontCreate by removeParamsNotToBeCreated
        /// when tags are relevant. Every entry still marked eDontCreate at that point is dropped
        /// before missing definitions are added.
        /// </summary>
        public enum ECreationMode { eCreate, eDontCreate, eCreateIfTagUsesIt };
        /// <summary>
        /// Shared queue for all stages. Several stages remove entries from it while iterating, so
        /// the order of the stages in Submit decides what each later stage sees.
        /// </summary>
        protected WritingTransactionDataStructure data = null;
        /// <summary>
        /// Captured once in the constructor. It is the only document element mode may write to, and
        /// it supplies the parameter bindings used for category bindings and project-parameter
        /// checks.
        /// </summary>
        protected Document activeUIDocument = null;
        /// <summary>
        /// When false, conditional entries are never resolved through tags and keep
        /// eCreateIfTagUsesIt. They then survive the removal step, because that step drops only
        /// eDontCreate.
        /// </summary>
        internal bool bTagsAreRelevant = false;
        /// <summary>
        /// Once set, viaProNodeInternal queues nothing more.
        /// </summary>
        protected bool bInvalidTarget = false;
        /// <summary>
        /// Once set, viaProNodeInternal queues nothing and Submit returns false before any writing.
        /// </summary>
        protected bool bInvalidState = false;
        /// <summary>
        /// Values are passed to the shared-parameter file sync check in Submit and to the sync
        /// itself. The starting capacity is a prime above 300000.
        /// </summary>
        internal Dictionary<Guid, ParamEntity> uniqueCustomParameters = new Dictionary<Guid, ParamEntity>(PrimeNumbers.GetBiggerPrime(300000));
        /// <summary>
        /// Per-document element lookups. A null result is stored as well, so a missing element is
        /// looked up only once per document.
        /// </summary>
        private Dictionary<Document, Dictionary<ElementId, Element>> elementCache = new Dictionary<Document, Dictionary<ElementId, Element>>();
        /// <summary>
        /// Set inside Submit only after the early exits for the global transaction and for an empty
        /// queue. When either of those exits is taken, Dispose will call Submit again.
        /// </summary>
        private bool bAlreadySubmitted = false;
        /// <summary>
        /// The cache key is the parameter name alone, so the group name of the first query for a
        /// name decides the cached mapping. A null result is cached the same way.
        /// </summary>
        private Dictionary<String, SharedParamsMapper.MultiParameterMapping> mappings = new Dictionary<string, SharedParamsMapper.MultiParameterMapping>(PrimeNumbers.GetBiggerPrime(10000));
        /// <summary>
        /// Filled from the shared parameter file on the first lookup that finds it empty, and not
        /// refilled while it holds any definition.
        /// </summary>
        private Dictionary<Guid, ExternalDefinition> extDefsCache = new Dictionary<Guid, ExternalDefinition>();
        /// <summary>
        /// Integer ids of the internal definitions found in the active document's parameter
        /// bindings.
        /// </summary>
        private HashSet<int> projectParamsInternalDefsCache = new HashSet<int>();

        /// <summary>
        /// A null uiApp or one with no active document leaves activeUIDocument null. Submit then
        /// skips the mapping stage.
        /// </summary>
        protected WritingTransaction_v2(UIApplication uiApp)
        {
            this.uiApp = uiApp;
            this.activeUIDocument = uiApp?.ActiveUIDocument?.Document;
        }

        /// <summary>
        /// This and the other overloads only raise bInvalidTarget; the argument does not change the
        /// result.
        /// </summary>
        protected void setInvalidTarget(ElementId elementId)
        {
            this.bInvalidTarget = true;
        }
        protected void setInvalidTarget(Element element)
        {
            this.bInvalidTarget = true;
        }
        protected void setInvalidTarget(string idOrUniqueId)
        {
            this.bInvalidTarget = true;
        }
        /// <summary>
        /// Makes Submit return false after it has marked itself submitted, so Dispose does not try
        /// again.
        /// </summary>
        protected void setInvalidState()
        {
            this.bInvalidState = true;
        }
        /// <summary>
        /// Creates a document's dictionary on first use, with room for about 100000 entries, and
        /// then answers repeated ids from it.
        /// </summary>
        private Element getElement(Document doc, ElementId elementId)
        {
            Dictionary<ElementId, Element> dict = null;
            this.elementCache.TryGetValue(doc, out dict);
            if (dict == null) { dict = new Dictionary<ElementId, Element>(100001); this.elementCache[doc] = dict; }
            Element elem = null;
            if (!dict.TryGetValue(elementId, out elem))
            {
                elem = doc.GetElement(elementId);
                dict[elementId] = elem;
            }
            return elem;
        }

        /// <summary>
        /// Submits with the default arguments: progress indicator shown and no other options.
        /// </summary>
        public void Dispose()
        {
            if (!this.bAlreadySubmitted) Submit();
        }

        [Obsolete("submit() is deprecated since 2020. Use Submit() instead.")]
        public bool submit()
        {
            return Submit();
        }

        /// <summary>
        /// Returns true when there is nothing to do, when the batch is deferred to the global
        /// transaction, or when the stages finish. It returns false for invalid state, for element
        /// writes aimed at a document other than the active one, or when any stage throws.
        /// </summary>
        public bool Submit(bool bUseProgressIndicator = true, bool leaveItemCount = false, bool resetAfterSubmit = false, bool IfcWhitelisting = false, bool includeLinkedDocuments = false)
        {
            // While a global writing transaction is open, element batches report success but write
            // nothing until it allows submission. The submitted flag stays false, so a later
            // Dispose submits again.
            if (GlobalWritingTransaction.IsOpen && curWritingMode == EWritingMode.eToElement) if (!GlobalWritingTransaction.MayBeSubmitted) return true;


            // An empty queue returns true without setting the submitted flag.
            if (data.iterateOverAllParams().FirstOrDefault() == null) return true;
            

            // The flag is passed to the wrapper negated. The wrapper's using scope spans every
            // stage below.
            using (new ProgressIndicatorWrapper(!bUseProgressIndicator, "pelriVio", i18n._TR("@update@Parameter aktualisieren"), false, ""))
            {
                try
                {
                    // Set before the state check and before any stage, so a failing or refused
                    // submit is not repeated by Dispose.
                    this.bAlreadySubmitted = true;

                    if (this.bInvalidState) return false;

                    bool bOnlyExternalDefinitions = curWritingMode == EWritingMode.eExternalDefs;
                    bool bOnlyInternalDefinitions = curWritingMode == EWritingMode.eInternalDefs;
                    bool bWriteParamValues = curWritingMode == EWritingMode.eToElement;

                    // Element writes accept exactly one queued document, and it must be the active
                    // one. For example, two documents, or one linked document, return false before
                    // anything is written.
                    if (curWritingMode == EWritingMode.eToElement)
                    {
                        //params may only be written to the active document
                        if (this.data.docs2elemIds2paramInfos.Count > 1 || (this.data.docs2elemIds2paramInfos.Count == 1 && !this.data.docs2elemIds2paramInfos.ContainsKey(this.activeUIDocument)))
                        {
                            return false;
                        }
                    }

                    if (SharedParametersManager.bDebugOutput)
                    {
                    }

                    if (SharedParametersManager.bDebugOutput)
                    {
                    }
                    if (SharedParametersManager.bDebugOutput & bOnlyExternalDefinitions)
                    {
                    }
                    if (SharedParametersManager.bDebugOutput & bOnlyInternalDefinitions)
                    {
                    }

                    if (SharedParametersManager.bDebugOutput)
                    {
                        foreach (ParamToBeWritten pWr in this.data.iterateOverAllParams())
                        {
                        }
                    }

                    // Both helpers stay in effect for every stage and are disposed in reverse
                    // order after the last one.
                    using (new SharedParametersManagerUtils.CacheEnabler(uiApp))
                    {
                        using (new SharedParametersManagerUtils.DefFileSwitcher(uiApp))
                        {

                            // Runs first so that IfcExportAs entries are removed before the
                            // mapping stage and the other stages see them.
                            handleIfcExportAs();


                            // Value batches write the OmniClass values before their entries are
                            // removed; definition batches only remove them.
                            writeBuiltInParametersFamily_PreMapped(!bWriteParamValues);
                            // Runs after the OmniClass step, which has already removed its
                            // entries, so that step and this one never touch the same names.
                            if (bWriteParamValues) writeBuiltInParameters();
                            // Needs the active document, because mappings are read from the
                            // current project.
                            if (this.activeUIDocument != null) mapSharedParameters_writeBuiltInParams();

                            //sync parameter def file if necessary for an initial mapping
                            if (SharedParametersManager.getInstance().writingCache.isSharedParametersFileToBeSynced(uniqueCustomParameters.Values))
                            {
                                ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Synchronisiere Parameter-Datei"));
                                SharedParametersManager.getInstance().syncSharedParameterFile(uniqueCustomParameters.Values);
                                SharedParametersManager.getInstance().writingCache.setSharedParametersFileSyncedInitially(uniqueCustomParameters.Values);
                            }


                            // External-definition batches end here, after the IFC step, the
                            // mapping stage and the file sync.
                            if (bOnlyExternalDefinitions)
                            {
                                return true;
                            }

                            ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Sammle externe Definitionen"));
                            // A lookup with Guid.Empty fills extDefsCache from the definition
                            // file; later lookups by real GUIDs are answered from it.
                            this.getExternalDefinition(Guid.Empty);

                            //opt: only write internal definitions to all LIN-GUIDs in all families
                            if (bOnlyInternalDefinitions)
                            {
                                // Writes every queued definition into each queued family document.
                                // This branch is reached only in internal-definition mode.
                                writeInternalDefsOnly();
                            }

                            if (bOnlyInternalDefinitions)
                                return true;

                            // Attaches each entry's existing target parameter, found through its
                            // external definition. The project-parameter cache is then rebuilt
                            // from the current bindings.
                            this.gatherParameters();
                            this.isProjectParameter(null, true);
                            if (SharedParametersManager.bDebugOutput)
                            {
                            }
                            //write params to objects and families if already existing
                            this.writeParamsToElementOrType(false);

                            if (SharedParametersManager.bDebugOutput)
                            {
                            }
                            // Second pass matches by name and handles only entries created by the
                            // mapping stage. These can exist on elements without the mapped GUID
                            // being bound.
                            this.writeParamsToElementOrType(true);
                            //delete params that can't be created
                            this.removeParamsNotToBeCreated();
                            // If everything was written or dropped, no family or binding needs
                            // changing.
                            if (this.isParamsEmpty()) return true;


                            if (SharedParametersManager.bDebugOutput)
                            {
                            }

                            //add missing params to family items
                            this.addParamDefinitionsToFamilies();

                            //write params to objects and families if not already existing
                            this.gatherParameters();
                            // The rebuild picks up the category bindings just added, so the group
                            // checks in the final pass see them as project parameters.
                            this.isProjectParameter(null, true);
                            if (SharedParametersManager.bDebugOutput)
                            {
                            }
                            // Final pass by definition writes the entries whose parameters now
                            // exist. Entries whose parameter is still missing stay in the queue.
                            this.writeParamsToElementOrType(false);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from a stage ends the submit with false. Work committed by
                    // earlier stages is not rolled back here.
                    string errorMsg = "ERROR: ParamManager: Unerwartete Exception ist aufgetreten: " + e.Message;
                    SharedParametersManager.logger.log(errorMsg);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false as soon as the iterator yields any entry, so the full queue is never
        /// walked.
        /// </summary>
        private bool isParamsEmpty()
        {
            foreach (ParamToBeWritten paramToBeWritten in this.data.iterateOverAllParams()) return false;  //if this contains a valid item, there are params
            return true;
        }


        /// <summary>
        /// Finds the first name where "LIN_" is followed by another underscore at index 6, and
        /// returns everything before that underscore. For example, "LIN_VE_AIRFLOWRATE" gives
        /// "LIN_VE". If no name qualifies, the result is "LIN_" with false.
        /// </summary>
        private bool tryGetGewerkPrefix(out string gewerkPrefix)
        {
            foreach (ParamToBeWritten paramToBeWritten in this.data.iterateOverAllParams())
            {
                int i = paramToBeWritten.paramName.IndexOf("LIN_");
                int iFirstUnderscore = i >= 0 ? paramToBeWritten.paramName.IndexOf("_", i + 4) : -1;
                if (iFirstUnderscore == 6)
                {
                    gewerkPrefix = paramToBeWritten.paramName.Substring(0, iFirstUnderscore); return true;
                }
            }
            gewerkPrefix = "LIN_";
            return false;
        }


        /// <summary>
        /// Resolves conditional entries against tag families and then drops every entry marked
        /// eDontCreate. The drop runs in every mode, including entries the mapping stage marked
        /// eDontCreate.
        /// </summary>
        private void removeParamsNotToBeCreated()
        {
            
            if (this.curWritingMode == EWritingMode.eToElement)
            {

                //subset of params that can only be written if a tag uses it to build the code:

                string gewerkPre = null;
                bool bSuccess = tryGetGewerkPrefix(out gewerkPre);

                // Without relevant tags, conditional entries are left untouched and so are kept.
                if (bTagsAreRelevant)
                {
                    WritingTransactionDataStructure.ParamIterator iter = this.data.getIterator();

                    foreach (Document doc in iter.iterate_1_OverDocs())
                    {
                        foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                        {
                            // Elements that no longer resolve are skipped, and their conditional
                            // entries stay conditional.
                            Element elem = this.getElement(doc, elemId);
                            if (elem == null) continue;

                            // Only elements that carry at least one conditional entry need the tag
                            // lookup below.
                            bool containsConditionalParam = false;
                            foreach (ParamToBeWritten paramToBeWritten in iter.iterate_3_OverParams())
                            {
                                if (paramToBeWritten.creationMode == ECreationMode.eCreateIfTagUsesIt)
                                {
                                    containsConditionalParam = true;
                                    break;
                                }
                            }
                            if (SharedParametersManager.bDebugOutput && !containsConditionalParam)
                            {
                            }
                            if(containsConditionalParam)
                            {
                                
                                string idOrUniqueId = elem.UniqueId;

                                // Tag families are looked up by the element's UniqueId. A null
                                // answer means no tag is known, so every conditional entry of the
                                // element becomes eDontCreate.
                                IEnumerable<ElementId> tagsFamilyIds = SharedParametersManager.getInstance(this.uiApp).writingCache.getTagsFamilyIds(idOrUniqueId);
                                if (tagsFamilyIds == null)
                                {
                                    
                                    foreach (ParamToBeWritten paramToBeWritten in iter.iterate_3_OverParams())
                                    {
                                        if (paramToBeWritten.creationMode == ECreationMode.eCreateIfTagUsesIt)
                                            paramToBeWritten.creationMode = ECreationMode.eDontCreate;
                                    }
                                    if (SharedParametersManager.bDebugOutput)
                                    {
                                    }
                                }
                                else
                                {
                                    // The entries that are conditional now; a later tag family can
                                    // still turn one that an earlier one did not use into eCreate.
                                    List<ParamToBeWritten> conditionalParams = iter.iterate_3_OverParams().Where(p => p.creationMode == ECreationMode.eCreateIfTagUsesIt).ToList();
                                    foreach (ElementId elemId_ in tagsFamilyIds)
                                    {
                                        // Tag families with no known parameter names are skipped.
                                        // If all of them are skipped, the entries keep
                                        // eCreateIfTagUsesIt and are not dropped.
                                        HashSet<string> parsInTag = SharedParametersManager.getInstance(this.uiApp).getTagsCache(doc).getParamNames(elemId_);
                                        if (parsInTag == null)
                                        {
                                            
                                            continue;
                                        }

                                        // Only eCreate is final. For example, with conditional A
                                        // and B, a first tag using A gives A eCreate and B
                                        // eDontCreate; a second tag using B then turns B into
                                        // eCreate as well.
                                        foreach (ParamToBeWritten paramToBeWritten in conditionalParams)
                                        {
                                            // Each tag family with known names decides the
                                            // conditional entries; one that any of them uses is
                                            // created.
                                            if (paramToBeWritten.creationMode != ECreationMode.eCreate)
                                                paramToBeWritten.creationMode = ((parsInTag != null && parsInTag.Contains(paramToBeWritten.paramName)) ? ECreationMode.eCreate : ECreationMode.eDontCreate);
                                            if (SharedParametersManager.bDebugOutput && paramToBeWritten.creationMode == ECreationMode.eCreate)
                                            {
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                }
            }

            //iterate again and remove params that can't be created by definition
            this.data.iterateOverAllParamsAdvanced(true, (Document doc, ElementId elemId, ParamToBeWritten curParam) =>
            {
                if (SharedParametersManager.bDebugOutput && curParam.creationMode == ECreationMode.eDontCreate)
                {
                }
                return (curParam.creationMode == ECreationMode.eDontCreate);
            });
        }

        /// <summary>
        /// Converts the text value to the parameter's storage type and writes it only when it
        /// differs. The exception is doubles, which are also written when the parameter has no
        /// value. An undefined unit or a null value writes nothing. Errors are logged rather than
        /// thrown, so the try blocks around calls to this method do not see them.
        /// </summary>
        private void setValue(Parameter existingParam, string sValue, Nullable<EUnit> eUnit)
        {
            try
            {
                if (eUnit == EUnit.eUnitUndefined) return;
                if (sValue == null) return;
                if (existingParam.IsReadOnly)
                {
                    string sInfo = "INFO: Parameter '" + existingParam.Definition.Name + "' is read-only";
                    SharedParametersManager.logger.log(sInfo);
                    return;
                }
                switch (existingParam.StorageType)
                {
                    case StorageType.String:
                        // An empty string is stored as "-" unless the unit marks a Revit-internal
                        // value. For example, "" with eUnitText writes "-".
                        if (String.IsNullOrEmpty(sValue) && eUnit != EUnit.eUnitRevitInternal) sValue = "-";
                        if (existingParam.AsString() != sValue) existingParam.Set(sValue);
                        break;
                    case StorageType.Integer:
                        int iValue;
                        // Text that does not parse as an integer is ignored without a log entry.
                        if (Int32.TryParse(sValue, out iValue) && existingParam.AsInteger() != iValue) existingParam.Set(iValue);
                        break;
                    case StorageType.ElementId:
                        int iIdValue;
                        // Nothing is written when the current id is null or the text is not an
                        // integer. Otherwise a new ElementId is built from the parsed number.
                        if (Int32.TryParse(sValue, out iIdValue) && existingParam.AsElementId() != null && existingParam.AsElementId().IntegerValue != iIdValue) existingParam.Set(new ElementId(iIdValue));
                        break;
                    case StorageType.Double:
                        // Values in Revit-internal units, and parameters of type Number, skip
                        // conversion. All others are converted from the given unit into internal
                        // units.
                        double d = LinConvert.stringToDouble(sValue);
                        if (eUnit != EUnit.eUnitRevitInternal && existingParam.Definition.ParameterType != ParameterType.Number) d = convertUnit(eUnit, existingParam, d);
                        if (existingParam.AsDouble() != d || !existingParam.HasValue) existingParam.Set(d);
                        break;
                }
            }
            catch (Exception e)
            {
                string errMsg = "ERROR: Error writing to param '" + existingParam.Definition.Name + "': " + e.Message;
                SharedParametersManager.logger.log(errMsg);
            }
        }
        /// <summary>
        /// Copies a value between parameters of the same storage type and writes only when it
        /// differs. A mismatch in storage types writes nothing.
        /// </summary>
        private void setValue(Parameter sourceParam, Parameter targetParam)
        {
            if (sourceParam.StorageType != targetParam.StorageType) return;
            switch (sourceParam.StorageType)
            {
                case StorageType.String:
                    if (targetParam.StorageType == StorageType.String && targetParam.AsString() != sourceParam.AsString()) targetParam.Set(sourceParam.AsString());
                    break;
                case StorageType.Integer:
                    if (targetParam.StorageType == StorageType.Integer && targetParam.AsInteger() != sourceParam.AsInteger()) targetParam.Set(sourceParam.AsInteger());
                    break;
                case StorageType.ElementId:
                    if (targetParam.StorageType == StorageType.ElementId && targetParam.AsElementId() != sourceParam.AsElementId()) targetParam.Set(sourceParam.AsElementId());
                    break;
                case StorageType.Double:
                    if (targetParam.StorageType == StorageType.Double && targetParam.AsDouble() != sourceParam.AsDouble()) targetParam.Set(sourceParam.AsDouble());
                    break;
            }
        }
        /// <summary>
        /// In this mode the queued documents are treated as family documents: each document
        /// receives all definitions from the current element's entry list. The family name passed
        /// along is empty, and progress advances once per element id.
        /// </summary>
        private void writeInternalDefsOnly()
        {
            if (this.curWritingMode != EWritingMode.eInternalDefs) return;

            WritingTransactionDataStructure.ParamIterator iter = this.data.getIterator();

            foreach (Document doc in iter.iterate_1_OverDocs())
            {
                if (doc == null) continue;
                int elemCnt = iter.iterate_2_OverElemIds().Count();
                ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Schreibe interne Definitionen an Familien"), elemCnt);
                foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                {
                    this.addParamDefinitionsToFamily(doc, "", iter.iterate_3_OverParams());
                    ProgressIndicatorWrapper.IncrementProgressValue();
                }
            }
        }
        /// <summary>
        /// Writes queued values to element parameters. bByName selects lookup by name, used only
        /// for mapped entries, or the target parameter attached by gatherParameters. Each entry
        /// that is written, redirected or refused is removed; entries with no matching parameter
        /// stay for later stages. Runs in element mode only, in one transaction per document.
        /// </summary>
        private void writeParamsToElementOrType(bool bByName)
        {
            if (this.curWritingMode != EWritingMode.eToElement) return;

            int countOfParams = this.data.iterateOverAllParams().Count();
            ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Schreibe Parameter"), countOfParams);

            // Keys combine the document hash, type id and GUID, so a type parameter shared by many
            // instances is written only once. Later instances just drop their entry.
            Dictionary<string, bool> usedPairs = new Dictionary<string, bool>(101);
            WritingTransactionDataStructure.ParamIterator iter = this.data.getIterator();

            foreach (Document activeDoc in iter.iterate_1_OverDocs())
            {
                using (LinTransaction transaction = TransactionManager.getTransaction(activeDoc, i18n._TR("Objekt-Parameter ergänzen"), true))
                {
                    foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                    {
                        Element element = this.getElement(activeDoc, elemId);
                        if (element == null) continue;

                        // Walks the list backwards so that RemoveAt(i) never shifts entries that
                        // are still to be visited.
                        for (int i = iter.curParamsList.Count - 1; i >= 0; i--)
                        {
                            ParamToBeWritten paramToBeWritten = iter.curParamsList[i];

                            ProgressIndicatorWrapper.IncrementProgressValue();
                            // The by-name pass leaves unmapped entries alone, because their GUID
                            // lookup is what the definition passes use.
                            if (!paramToBeWritten.ParamWasMapped && bByName) continue;
                            if(SharedParametersManager.bDebugOutput)
                            {

                            }

                            IList<Parameter> existingParams = null;
                            // A name can match several parameters, and each is handled. In the
                            // definition pass the list holds only the attached parameter, or
                            // nothing.
                            if (bByName) existingParams = element.GetParameters(paramToBeWritten.paramName);
                            else if (paramToBeWritten.targetInstanceParam != null)
                            {
                                existingParams = new List<Parameter>();
                                existingParams.Add(paramToBeWritten.targetInstanceParam);
                            }
                            if (existingParams == null) continue;

                            // One flag per entry, so that it is removed at index i once, however
                            // many parameters match its name.
                            bool bRemoveParam = false;
                            foreach (Parameter existingParam in existingParams)
                            {
                                if (existingParam == null) continue;
                                Parameter _existingParam = existingParam;

                                //due to API restrictions: set allow vary between groups only if necessary and internal non-key parameter
                                if ( (existingParam?.Definition is InternalDefinition))
                                {
                                    InternalDefinition intDef = existingParam?.Definition as InternalDefinition;

                                    if (this.isProjectParameter((existingParam.Definition as InternalDefinition))
                                        && !intDef.VariesAcrossGroups
                                        && (intDef?.ParameterType != ParameterType.Length)
                                        && (intDef?.ParameterType != ParameterType.Angle)
                                        && (intDef?.ParameterType != ParameterType.Integer)
                                        && (intDef?.ParameterType != ParameterType.YesNo)
                                        && (intDef?.ParameterType != ParameterType.Number))
                                    {
                                        try
                                        {
                                            intDef?.SetAllowVaryBetweenGroups(activeDoc, true);
                                        }
                                        catch (Exception e)
                                        {
                                            SharedParametersManager.logger.log(e.ToString(), true);
                                        }
                                    }
                                }

                                bool bParamWasReplacedFromFamily = false;
                                // In the definition pass, a read-only instance parameter is
                                // replaced by the parameter with the same GUID on the element's
                                // type.
                                if (_existingParam.IsReadOnly && !bByName)
                                {
                                    ElementId elemTypeId = element.GetTypeId();
                                    if (elemTypeId != null)
                                    {
                                        string sAlreadyTreatedThisTypeAndParameterHashKey = String.Format("{0}|{1}|{2}", activeDoc.GetHashCode(), elemTypeId, paramToBeWritten.guid);
                                        // The pair was already handled for an earlier instance, so
                                        // this entry is removed. The loop still goes on and,
                                        // finding the instance parameter read-only, only logs it
                                        // as not writable.
                                        if (usedPairs.ContainsKey(sAlreadyTreatedThisTypeAndParameterHashKey))
                                        {
                                            iter.curParamsList.RemoveAt(i);
                                            bRemoveParam = true;
                                        }
                                        else
                                        {
                                            Element elemType = getElement(activeDoc, elemTypeId);
                                            if (elemType != null)
                                            {
                                                _existingParam = elemType.get_Parameter(paramToBeWritten.guid);
                                                // The type has no parameter with this GUID, so the
                                                // entry is dropped and nothing is written.
                                                if (_existingParam == null)
                                                {
                                                    iter.curParamsList.RemoveAt(i);
                                                    bRemoveParam = true;
                                                    continue;
                                                }
                                                usedPairs.Add(sAlreadyTreatedThisTypeAndParameterHashKey, true);
                                                bParamWasReplacedFromFamily = true;


                                            }
                                            
                                        }

                                    }
                                }
                                if (_existingParam == null)
                                {
                                    continue;
                                }
                                // For an element inside a group, a parameter not taken from the
                                // type is written only if it is not a project parameter, or varies
                                // across groups, and is not Integer, Length, Angle or YesNo. A
                                // Number parameter is always accepted. For example, a non-varying
                                // Text project parameter is dropped, while a Number one is
                                // written.
                                if (element.GroupId != ElementId.InvalidElementId)
                                {
                                    if (!bParamWasReplacedFromFamily)
                                    {
                                        if (!(
                                          (!isProjectParameter(existingParam.Definition as InternalDefinition) || ((existingParam.Definition as InternalDefinition).VariesAcrossGroups == true))
                                          && (
                                             existingParam.Definition.ParameterType != ParameterType.Integer
                                             && existingParam.Definition.ParameterType != ParameterType.Length
                                             && existingParam.Definition.ParameterType != ParameterType.Angle
                                             && existingParam.Definition.ParameterType != ParameterType.YesNo
                                           )
                                          || existingParam.Definition.ParameterType == ParameterType.Number
                                        ))
                                        {
                                            if (!bRemoveParam) iter.curParamsList.RemoveAt(i);
                                            bRemoveParam = true;
                                            continue;
                                        }
                                    }
                                }
                                try
                                {
                                    // Both entity kinds write through the same call. An entry with
                                    // neither entity writes nothing but is still removed below.
                                    if (!_existingParam.IsReadOnly)
                                    {
                                        if (paramToBeWritten.liNearParamEntity != null)
                                        {
                                            setValue(_existingParam, paramToBeWritten.sValue, paramToBeWritten.eUnit);
                                        }
                                        else if (paramToBeWritten.customParamEntity != null)
                                        {
                                            setValue(_existingParam, paramToBeWritten.sValue, paramToBeWritten.eUnit);
                                        }
                                    }
                                    else
                                    {
                                        string sErr = String.Format("WARNING: Parameter not writable: {0}", paramToBeWritten.paramName);
                                        SharedParametersManager.logger.log(sErr, true);
                                    }
                                    // bRemoveParam makes sure index i is removed only once, even
                                    // when several matched parameters reach this point.
                                    if (!bRemoveParam) iter.curParamsList.RemoveAt(i);
                                    bRemoveParam = true;
                                }
                                catch (ArgumentsInconsistentException)
                                {
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    // One commit per document covers all of its elements. Entries left in the list
                    // stay queued for the next pass.
                    transaction.commit();
                }
            }
        }

        /// <summary>
        /// Returns the family parameter with this GUID, adding it when missing. An
        /// ArgumentException from Revit leaves null. Any other failure is treated as a name clash:
        /// a same-named parameter is replaced without asking when the name starts with "LIN_", and
        /// only after a Yes/No prompt otherwise. If the replacement fails, a message box is shown
        /// and the result is null.
        /// </summary>
        internal static FamilyParameter addSingleParamDefinitionToFamilyIfNecessary(FamilyManager familyManager, Guid paramGuid, ExternalDefinition externalDefinition, BuiltInParameterGroup builtInParameterGroup, string paramName, string sFamilyName, bool bIsInstanceParam)
        {
            FamilyParameter fPar = familyManager.get_Parameter(paramGuid);


            if (fPar == null)
            {
                try
                {
                    fPar = familyManager.AddParameter(externalDefinition, builtInParameterGroup, bIsInstanceParam);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                }
                catch (Exception)
                {
                    bool bDeleted = false;
                    foreach (FamilyParameter curOldFamParam in familyManager.GetParameters())
                    {
                        if (curOldFamParam.Definition.Name == paramName)
                        {
                            string sMsg1 = String.Format(i18n._TR("In der Familie '{0}' existiert bereits ein Parameter mit Namen '{1}'. Möchten Sie diesen ersetzen? Achtung: Alle Einträge unter diesem Parameternamen werden bei allen Instanzen dieser Familie gelöscht."), sFamilyName != null ? sFamilyName : "", curOldFamParam.Definition.Name);
                            // The prompt defaults to Yes. Every same-named parameter found is
                            // offered, and the last replacement attempt decides the result.
                            if (paramName.StartsWith("LIN_") || System.Windows.MessageBoxResult.Yes == System.Windows.MessageBox.Show(sMsg1, "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.Yes))
                            {
                                try
                                {
                                    familyManager.RemoveParameter(curOldFamParam);
                                    fPar = familyManager.AddParameter(externalDefinition, builtInParameterGroup, bIsInstanceParam);
                                    bDeleted = true;
                                } catch(Exception)
                                {
                                    bDeleted = false;
                                    MessageBox.Show(i18n._TR("Der alte Parameter konnte nicht gelöscht werden. Vielleicht handelt es sich um einen Revit-eigenen Parameter."));
                                }
                            }
                        }
                    }
                }
            }
            return fPar;
        }
        /// <summary>
        /// Binds the definition to a category in the active document. Categories that do not allow
        /// bound parameters are skipped. An existing binding keeps its instance or type kind, gets
        /// this category added to its set, and is reinserted. A new binding is an instance binding
        /// unless family binding is not preferred and the entry asks for eType.
        /// </summary>
        private void addSingleParamDefinitionToSystemFamilyIfNecessary(BuiltInCategory builtInCategory, ExternalDefinition externalDefinition, BuiltInParameterGroup builtInParameterGroup, bool preferFamilyBinding, WritingTransaction_v2.ETypeOrInstance typeOrInstance)
        {
            Document doc = this.activeUIDocument;

            bool bReInsert = false;

            Category cat = doc.Settings.Categories.get_Item(builtInCategory);

            if (!cat.AllowsBoundParameters) return;

            CategorySet catSet = null;
            InstanceBinding instanceBinding = null;
            TypeBinding typeBinding = null;
            BindingMap bindingMap = doc.ParameterBindings;
            if (bindingMap.Contains(externalDefinition))
            {
                bReInsert = true;
                instanceBinding = bindingMap[externalDefinition] as InstanceBinding;
                typeBinding = bindingMap[externalDefinition] as TypeBinding;
                if (instanceBinding != null) catSet = instanceBinding.Categories;
                else if (typeBinding != null)
                    catSet = typeBinding.Categories;
            }
            // A fresh category set is used only when no existing binding supplied one.
            if (catSet == null) catSet = this.uiApp.Application.Create.NewCategorySet();

            if (!(catSet.Contains(cat)))
            {
                catSet.Insert(cat);
            }

            Binding binding = null;
            if (instanceBinding != null) binding = instanceBinding;
            else binding = typeBinding;

            if (binding == null)
            {
                if (preferFamilyBinding)
                {
                    binding = this.uiApp.Application.Create.NewInstanceBinding(catSet);
                }
                else
                {
                    switch (typeOrInstance)
                    {
                        case ETypeOrInstance.eInstance:
                            binding = this.uiApp.Application.Create.NewInstanceBinding(catSet);
                            break;
                        case ETypeOrInstance.eType:
                            binding = this.uiApp.Application.Create.NewTypeBinding(catSet);
                            break;
                        case ETypeOrInstance.eDefault:
                            binding = this.uiApp.Application.Create.NewInstanceBinding(catSet);
                            break;
                    }
                }
            }

            // ReInsert replaces the existing binding for the definition; Insert is used only when
            // none exists.
            if (bReInsert) bindingMap.ReInsert(externalDefinition, binding, builtInParameterGroup);
            else bindingMap.Insert(externalDefinition, binding, builtInParameterGroup);
        }
        /// <summary>
        /// Adds every entry's definition to the given family document in one transaction. Entries
        /// whose GUID is not in the shared parameter file are logged and skipped. Only eInstance
        /// entries become instance parameters; eDefault and eType entries are added as type
        /// parameters.
        /// </summary>
        private void addParamDefinitionsToFamily(Document familyDoc, string familyNameDebug, IEnumerable<ParamToBeWritten> paramsToBeWritten)
        {
            FamilyManager familyManager = familyDoc.FamilyManager;

            using (LinTransaction txnFamDoc = TransactionManager.getTransaction(familyDoc, i18n._TR("Fehlende Parameter in Familie anlegen"), true))
            {

                if (SharedParametersManager.bDebugOutput)
                {

                }

                foreach (FamilyParameter fp in familyManager.GetParameters())
                {
                    if (SharedParametersManager.bDebugOutput)
                    {

                    }
                }


                if (SharedParametersManager.bDebugOutput)
                {

                }


                if (SharedParametersManager.bDebugOutput)
                {
                }
                foreach (ParamToBeWritten curParamToBeWritten in paramsToBeWritten)
                {
                    ExternalDefinition externalDefinition = getExternalDefinition(curParamToBeWritten.guid);
                    if (externalDefinition == null)
                    {
                        string errMsg = String.Format("ERROR: Cannot find external definition for GUID '{0}'", curParamToBeWritten.guid);
                        SharedParametersManager.logger.log(errMsg);
                        continue;
                    }

                    BuiltInParameterGroup builtInParameterGroup = curParamToBeWritten.builtInParameterGroup;
                    Guid tmpguid = curParamToBeWritten.guid;
                    string tmpparamName = curParamToBeWritten.paramName;
                    if (SharedParametersManager.bDebugOutput)
                    {
                    }
                    addSingleParamDefinitionToFamilyIfNecessary(familyManager, tmpguid, externalDefinition, builtInParameterGroup, tmpparamName, familyNameDebug, curParamToBeWritten.typeOrInstanceParameter == ETypeOrInstance.eInstance);
                }
                txnFamDoc.commit();
            }
        }
        /// <summary>
        /// Groups the remaining entries per document. Entries on family instances that prefer
        /// family binding go to their family; all others go to the element's category. For each
        /// group the missing definitions are added once, and a later entry with the same name
        /// replaces an earlier one in the group. Runs in element mode only.
        /// </summary>
        private void addParamDefinitionsToFamilies()
        {
            if (this.curWritingMode != EWritingMode.eToElement) return;

            WritingTransactionDataStructure.ParamIterator iter = this.data.getIterator();

            foreach (Document doc in iter.iterate_1_OverDocs())
            {
                if (doc == null) continue;

                Dictionary<ElementId, Dictionary<string, ParamToBeWritten>> famId2TotalParamDef = new Dictionary<ElementId, Dictionary<string, ParamToBeWritten>>(101);
                Dictionary<ElementId, Dictionary<string, ParamToBeWritten>> builtInCat2TotalParamDef = new Dictionary<ElementId, Dictionary<string, ParamToBeWritten>>(101);
                Dictionary<ElementId, string> catFamId2Name = new Dictionary<ElementId, string>(101);


                foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                {

                    if (elemId == null) continue;
                    Element element = this.getElement(doc, elemId);
                    if (element == null) continue;

                    FamilyInstance fi = element as FamilyInstance;
                    // Both ids can be null: famId for elements that are not family instances, and
                    // bic for elements without a category.
                    ElementId famId = fi?.Symbol?.Family?.Id;
                    ElementId bic = element?.Category?.Id;

                    Dictionary<string, ParamToBeWritten> dictFam = null;
                    Dictionary<string, ParamToBeWritten> dictCat = null;
                    if (famId != null)
                    {
                        famId2TotalParamDef.TryGetValue(famId, out dictFam);
                        // The first family name seen for an id is kept and used in the replacement
                        // prompt. For categories, the id is cast to BuiltInCategory for its name.
                        if (!catFamId2Name.ContainsKey(famId)) catFamId2Name.Add(famId, fi?.Symbol?.Family?.Name);
                    }
                    if (bic != null)
                    {
                        builtInCat2TotalParamDef.TryGetValue(bic, out dictCat);
                        if (!catFamId2Name.ContainsKey(bic)) catFamId2Name.Add(bic, ((BuiltInCategory)(bic.IntegerValue)).ToString());
                    }

                    foreach (ParamToBeWritten curParamToBeWritten in iter.iterate_3_OverParams())
                    {
                        if (fi != null && curParamToBeWritten.PreferFamilyBindingOnCreation)
                        {
                            if (dictFam == null) { dictFam = new Dictionary<string, ParamToBeWritten>(); famId2TotalParamDef.Add(famId, dictFam); }
                            dictFam[curParamToBeWritten.paramName] = curParamToBeWritten;
                        }
                        else
                        {
                            if (dictCat == null) { dictCat = new Dictionary<string, ParamToBeWritten>(); builtInCat2TotalParamDef.Add(bic, dictCat); }
                            dictCat[curParamToBeWritten.paramName] = curParamToBeWritten;
                        }
                    }
                }

                // Progress counts families first and then categories, each as its own batch.
                ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Erweitere Familiendefinitionen"), famId2TotalParamDef.Count());
                foreach (var pair in famId2TotalParamDef)
                {
                    ProgressIndicatorWrapper.IncrementProgressValue();
                    Family fam = getElement(doc, pair.Key) as Family;
                    if (fam == null) continue;
                    // The interruptor surrounds the edit and reload, because Revit does not allow
                    // EditFamily while a transaction is open on the document.
                    using (new LinTransactionInterruptor(doc))
                    {
                        string famName = "";
                        catFamId2Name.TryGetValue(pair.Key, out famName);

                        // The family is edited in a separate document, reloaded into the project
                        // so existing instances gain the new parameters, and then closed without
                        // saving. Load failures are swallowed, and that family then keeps its old
                        // definition.
                        Document famDoc = doc.EditFamily(fam);

                        addParamDefinitionsToFamily(famDoc, famName, pair.Value.Values);

                        FamilyLoadOptions famLoadOptions = new FamilyLoadOptions(true, true);
                        try
                        {
                            famDoc.LoadFamily(doc, famLoadOptions);
                        } catch(Exception)
                        {

                        };
                        
                        famDoc.Close(false);
                    }
                }


                ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Erweitere Familiendefinitionen"), builtInCat2TotalParamDef.Count());
                foreach (var catPair in builtInCat2TotalParamDef)
                {
                    ProgressIndicatorWrapper.IncrementProgressValue();
                    BuiltInCategory builtInCategory = (BuiltInCategory)(catPair.Key.IntegerValue);

                    // One transaction per category covers all of its entries.
                    using (LinTransaction txnNonFamDoc = TransactionManager.getTransaction(doc, i18n._TR("Fehlende Parameter in Familie anlegen"), true))
                    {

                        foreach (ParamToBeWritten curParamToBeWritten in catPair.Value.Values)
                        {

                            ExternalDefinition externalDefinition = getExternalDefinition(curParamToBeWritten.guid);
                            // A missing definition is logged and skipped, as for families.
                            if (externalDefinition == null)
                            {
                                string errMsg = String.Format("ERROR: Cannot find external definition for GUID '{0}'", curParamToBeWritten.guid);
                                SharedParametersManager.logger.log(errMsg);
                                continue;
                            }

                            BuiltInParameterGroup builtInParameterGroup = curParamToBeWritten.builtInParameterGroup;

                            addSingleParamDefinitionToSystemFamilyIfNecessary(builtInCategory, externalDefinition, builtInParameterGroup, curParamToBeWritten.PreferFamilyBindingOnCreation, curParamToBeWritten.typeOrInstanceParameter);
                        }
                        txnNonFamDoc.commit();
                    }
                }
            }
        }

        /// <summary>
        /// Converts a value from the source unit into internal units through the parameter's
        /// display unit. A null unit returns the value unchanged. The lookup may also adjust dValue
        /// through ref before conversion. If the unit maps to DUT_UNDEFINED, the value is returned
        /// as is. For example, if the unit maps to millimetres and the parameter displays metres,
        /// 2500 becomes 2.5 and then about 8.2021 internal feet.
        /// </summary>
        private double convertUnit(Nullable<EUnit> fromUnit, Parameter parameter, double dValue)
        {
            if (fromUnit == null) return dValue;

            DisplayUnitType toUnit = parameter.DisplayUnitType;
            DisplayUnitType fromUnitRevit = LinUnitUtils.getRevitUnitFromPelrivioUnit(fromUnit.Value, ref dValue);
            if ((int)fromUnitRevit == 160 && toUnit == DisplayUnitType.DUT_DECIMAL_DEGREES) fromUnitRevit = DisplayUnitType.DUT_DECIMAL_DEGREES;
            bool bIsAnnotationScalingFactor = fromUnitRevit == DisplayUnitType.DUT_UNDEFINED;
            if (bIsAnnotationScalingFactor)
            {
                return dValue;
            }
            else
            {
                double toInternal = 0.0;
                double toExternal = 0.0;
                try
                {
                    toExternal = UnitUtils.Convert(dValue, fromUnitRevit, toUnit);
                    toInternal = UnitUtils.ConvertToInternalUnits(toExternal, toUnit);
                }
                catch (ArgumentsInconsistentException e)
                {
                    throw e;
                }
                return toInternal;
            }
        }
        /// <summary>
        /// For entries that carry both a linear and a custom entity, the linear entity's DataType
        /// is copied from the document's internal definition with the same GUID. A missing
        /// definition or an Invalid type leaves the entry unchanged.
        /// </summary>
        private void fillParamTypeFromExistingInternalDefinition()
        {
            Dictionary<Guid, InternalDefinition> dict = SharedParametersManager.getInstance().writingCache.getMapGuid2InternalDefinitions(this.uiApp);
            foreach (ParamToBeWritten p in this.data.iterateOverAllParams())
            {
                if (p.liNearParamEntity == null || p.customParamEntity == null) continue;
                

                InternalDefinition internalDefinition = null;
                dict.TryGetValue(p.guid, out internalDefinition);
                ParameterType type = ParameterType.Invalid;
                if (internalDefinition != null) type = internalDefinition.ParameterType;
                if (type == ParameterType.Invalid) continue;

                p.liNearParamEntity.DataType = type;
            }
        }

        /// <summary>
        /// Hands every entry named IfcExportAs, in any letter case, to the collector together with
        /// its document and element, and removes the entry from the queue.
        /// </summary>
        private void extractIfcExportAs(IfcExportAs ifcExportAs)
        {
            this.data.iterateOverAllParamsAdvanced(true, (Document doc, ElementId elemId, ParamToBeWritten curParamToBeWritten) =>
            {
                if(String.Compare(curParamToBeWritten.paramName, "IfcExportAs", true) == 0)
                {
                    ifcExportAs.add(doc, elemId, curParamToBeWritten.sValue);
                    return true;
                } else return false;
            });
        }
        /// <summary>
        /// Asks the mapper of the current project only on a cache miss and caches even a null
        /// answer, so a name with no mapping is queried once.
        /// </summary>
        private SharedParamsMapper.MultiParameterMapping getMultiParameterMapping(string sGroupName, string sParamName)
        {
            if(this.mappings.ContainsKey(sParamName)) return this.mappings[sParamName];

            //do query
            SharedParamsMapper.MultiParameterMapping mapping = SharedParamsMapper.SharedParamsMapper.getInstance(this.uiApp, this.activeUIDocument).GetMappingFromCurrentProject(sGroupName, sParamName);

            this.mappings.Add(sParamName, mapping);
            return mapping;
        }
        /// <summary>
        /// Replaces mapped source entries by entries for their targets. Located built-in targets
        /// are written directly. A mapping definition with the source's own name keeps the source
        /// entry. BuiltIn and read-only targets are skipped. Create targets inherit the source's
        /// creation mode, and Write targets get eDontCreate, so they are filled only where the
        /// parameter exists. Sources without a mapping stay untouched; mapped sources without a
        /// same-named target are removed at the end.
        /// </summary>
        private void mapSharedParameters_writeBuiltInParams()
        {
            int countOfParams = this.data.iterateOverAllParams().Count();
            ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Ermittle Parameter-Mappings"),countOfParams);

            WritingTransactionDataStructure dataAdded = new WritingTransactionDataStructure(this);
            WritingTransactionDataStructure.ParamIterator iter = this.data.getIterator();

            foreach(Document activeDoc in iter.iterate_1_OverDocs())
            {
                // Only element mode opens a transaction; otherwise the using scope holds null and
                // nothing is committed.
                using (LinTransaction transaction = this.curWritingMode == EWritingMode.eToElement ? TransactionManager.getTransaction(activeDoc, i18n._TR("Objekt-Parameter ergänzen"), true) : null)
                {

                    foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                    {
                        Element element = null;
                        if (elemId != null) element = activeDoc.GetElement(elemId);
                        List<ParamToBeWritten> paramsToBeWritten = new List<ParamToBeWritten>();

                        foreach (ParamToBeWritten curParamToBeWritten in iter.iterate_3_OverParams())
                         {
                            ProgressIndicatorWrapper.IncrementProgressValue();
                            // Entries without a linear entity have no group and name to look up
                            // and stay as they are.
                            if (curParamToBeWritten.liNearParamEntity == null) continue;
                            string groupName = curParamToBeWritten.liNearParamEntity.Group.sGroupName;
                            string paramName = curParamToBeWritten.liNearParamEntity.Name;
                            SharedParamsMapper.MultiParameterMapping mapping = this.getMultiParameterMapping(groupName, paramName);
                            // With no mapping the entry is kept, because bDelete is only used
                            // after the mapping loop.
                            if (mapping == null) continue;

                            bool bDelete = true;
                            foreach (SharedParamsMapper.ParameterDefinition paramDef in mapping.Mappings)
                            {
                                // Built-in targets found by a locator are written at once and then
                                // skipped. A locator that cannot write, or finds nothing, also
                                // ends processing of that definition. A located target that is not
                                // built in falls through and gets a queued entry.
                                if(this.curWritingMode == EWritingMode.eToElement && element != null)
                                {
                                    SharedParamsMapper.IParameterLocator locator = null;
                                    // Located built-in targets are written directly; any other
                                    // mapping that has a locator is finished here and creates no
                                    // entry, but a located target that is not built in goes on to
                                    // the code below.
                                    if (ParameterLocatorService.TryGetLocator(paramDef.Id, out locator))
                                    {
                                        bool bOtherTarget = false;
                                        if(locator.CanWrite)
                                        {
                                            Parameter location = locator.Locate(element);
                                            if(location != null)
                                            {
                                                InternalDefinition targetDef = location.Definition as InternalDefinition;
                                                if (targetDef == null || targetDef.BuiltInParameter == BuiltInParameter.INVALID) bOtherTarget = true; //here: only built in; others are handled in the below code and initially created

                                                if (targetDef != null && targetDef.BuiltInParameter != BuiltInParameter.INVALID)
                                                {
                                                    this.setValue(location, curParamToBeWritten.sValue, curParamToBeWritten.eUnit);
                                                }
                                            }
                                            
                                        }
                                        if (!bOtherTarget) continue;
                                    }
                                }


                                // A target with the source's own name keeps the source entry
                                // instead of creating a duplicate. For example, mapping "LIN_X" to
                                // "LIN_X" and "Y" keeps LIN_X and adds an entry for Y; mapping it
                                // only to "Y" removes LIN_X.
                                if (paramDef.Name == paramName)
                                {
                                    bDelete = false;
                                    continue;
                                }

                                ECreationMode creationMode = ECreationMode.eDontCreate;
                                switch (paramDef.Type)
                                {
                                    case SharedParamsMapper.ParameterDefinitionType.BuiltInParameter:
                                        continue;
                                    case SharedParamsMapper.ParameterDefinitionType.SharedParameterReadOnly:
                                        continue;
                                    case SharedParamsMapper.ParameterDefinitionType.SharedParameterCreate:
                                        creationMode = curParamToBeWritten.creationMode;
                                        break;
                                    case SharedParamsMapper.ParameterDefinitionType.SharedParameterWrite:
                                        break;
                                }
                                ETypeOrInstance typeOrInstance = curParamToBeWritten.typeOrInstanceParameter;
                                // eDefault is resolved here from the linear entity, so mapped
                                // entries are always eType or eInstance.
                                if (typeOrInstance == ETypeOrInstance.eDefault) typeOrInstance = curParamToBeWritten.liNearParamEntity.IsTypeParam ? ETypeOrInstance.eType : ETypeOrInstance.eInstance;

                                ParamToBeWritten paramToBeWrittenNewMapped = new ParamToBeWritten(this, paramDef.Group, paramDef.Name, curParamToBeWritten.sValue, new Guid(paramDef.Id), curParamToBeWritten.liNearParamEntity.DataType,
                                        curParamToBeWritten.liNearParamEntity.BuiltInParameterGroup, curParamToBeWritten.liNearParamEntity.Description,
                                        curParamToBeWritten.eUnit.Value, typeOrInstance, creationMode, true, true);


                                paramToBeWrittenNewMapped.PreferFamilyBindingOnCreation = curParamToBeWritten.liNearParamEntity.PreferFamilyBinding;

                                // Marks the entry for the by-name write pass, which skips unmapped
                                // entries.
                                paramToBeWrittenNewMapped.ParamWasMapped = true;

                                if (!paramToBeWrittenNewMapped.IsInvalid) paramsToBeWritten.Add(paramToBeWrittenNewMapped);
                            }
                            if (bDelete) curParamToBeWritten.MarkedForDeletion = true;
                        }
                        // New entries are appended after the entry loop, so the list is not
                        // changed while it is being enumerated.
                        foreach(ParamToBeWritten curParamToBeWrittenChanged in paramsToBeWritten)
                        {
                            iter.curParamsList.Add(curParamToBeWrittenChanged);
                        }
                    }
                    if (transaction != null) transaction.commit();
                }
            }
            //delete all mapped params
            this.data.iterateOverAllParamsAdvanced(true, (Document doc, ElementId elemId, ParamToBeWritten param) => param.MarkedForDeletion);
        }
    
        private bool purgeIfNecessary()
        {
            return true;
        }
        /// <summary>
        /// Only entries named LIN_VE_AIRFLOWRATE are written here, into a built-in parameter chosen
        /// by a fixed id, and only when it is writable. The entries are not removed, so they
        /// continue through the later stages.
        /// </summary>
        private void writeBuiltInParameters()
        {
            if (this.curWritingMode != EWritingMode.eToElement) return;


            WritingTransactionDataStructure.ParamIterator iter = this.data.getIterator();

            foreach (Document doc in iter.iterate_1_OverDocs())
            {
                using (LinTransaction transaction = TransactionManager.getTransaction(doc, i18n._TR("Objekt-Parameter ergänzen"), true))
                {
                    foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                    {
                        foreach (ParamToBeWritten paramToBeWritten in iter.iterate_3_OverParams())
                        {
                            
                        if (paramToBeWritten.paramName == "LIN_VE_AIRFLOWRATE")
                        {
                            Element element = this.getElement(doc, elemId);
                            if (element == null) continue;
                            Parameter existingParam = element.get_Parameter((BuiltInParameter)(-1013405));
                            bool exists = existingParam != null && !existingParam.IsReadOnly;

                            if (exists)
                            {
                                    try
                                    {
                                        this.setValue(existingParam, paramToBeWritten.sValue, paramToBeWritten.eUnit);
                                    }
                                    catch (ArgumentsInconsistentException)
                                    {
                                    }
                                    catch (Exception)
                                    {
                                    }
                             }
                        }
                        }
                    }
                    transaction.commit();
                }
            }
        }

        /// <summary>
        /// OmniClass number and title entries are written to the family of the queued instance, but
        /// only for value batches. In every mode those entries are then removed, so they never
        /// reach the mapping or definition stages. Names are compared in lower case.
        /// </summary>
        private void writeBuiltInParametersFamily_PreMapped(bool bOnlyDelete)
        {
            HashSet<string> paramsToBeDeleted = new HashSet<string>();
            paramsToBeDeleted.Add("omniclassnumber");
            paramsToBeDeleted.Add("omniclasstitle");

            if (!bOnlyDelete)
            {
                WritingTransactionDataStructure.ParamIterator iter = this.data.getIterator();
                foreach (Document doc in iter.iterate_1_OverDocs())
                {
                    using (LinTransaction transaction = TransactionManager.getTransaction(doc, i18n._TR("Objekt-Parameter ergänzen"), true))
                    {
                        foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                        {
                            foreach (ParamToBeWritten paramToBeWritten in iter.iterate_3_OverParams())
                            {
                                Family fam = null;
                                if (paramToBeWritten.paramName.ToLower() == "omniclassnumber" || paramToBeWritten.paramName.ToLower() == "omniclasstitle")
                                {
                                    FamilyInstance elem = getElement(doc, elemId) as FamilyInstance;
                                    if (elem == null || elem.Symbol == null || elem.Symbol.Family == null)
                                    {
                                        continue;
                                    }
                                    fam = getElement(doc, elem.Symbol.Family.Id) as Family;
                                    if (fam == null)
                                    {
                                        continue;
                                    }

                                }

                                if (paramToBeWritten.paramName.ToLower() == "omniclassnumber")
                                {
                                    Parameter pr = fam.get_Parameter(BuiltInParameter.OMNICLASS_CODE);
                                    if (pr == null || pr.IsReadOnly) continue;
                                    if (paramToBeWritten.sValue.Count(char.IsDigit) >= 8)
                                    {
                                        string sValueNew = "";
                                        int cntDigits = 0;
                                        foreach (char c in paramToBeWritten.sValue)
                                        {
                                            if (!char.IsDigit(c)) continue;
                                            sValueNew += c;
                                            cntDigits++;
                                            if (cntDigits % 2 == 0) sValueNew += ".";
                                        }
                                        sValueNew = sValueNew.TrimEnd(new char[] { '.' });

                                        try
                                        {
                                            this.setValue(pr, sValueNew, EUnit.eUnitText);
                                        }
                                        catch (ArgumentsInconsistentException)
                                        {
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                else if (paramToBeWritten.paramName.ToLower() == "omniclasstitle")
                                {
                                    // The title is passed as text, unchanged, to the family's
                                    // OmniClass description.
                                    Parameter pr = fam.get_Parameter(BuiltInParameter.OMNICLASS_DESCRIPTION);
                                    if (pr == null || pr.IsReadOnly) continue;
                                    try
                                    {
                                        this.setValue(pr, paramToBeWritten.sValue, EUnit.eUnitText);
                                    }
                                    catch (ArgumentsInconsistentException)
                                    {
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        transaction.commit();
                    }
                }
            }

            // Removal happens whether or not a write succeeded above.
            this.data.iterateOverAllParamsAdvanced(true, (Document doc, ElementId elemId, ParamToBeWritten paramToBeWritten) =>
            {
                bool b = paramsToBeDeleted.Contains(paramToBeWritten.paramName.ToLower());
                return b;
            });
        }
        /// <summary>
        /// Returns the previous file name, or "" when the pelriVio file is already active, so that
        /// the caller knows whether to switch back.
        /// </summary>
        internal static string switchToPelrivioParamDefFile(UIApplication uiApp)
        {
            // Read before the check, but returned only when a switch actually happens.
            string sOldSharedParameterFile = uiApp.Application.SharedParametersFilename;

            if (SharedParametersManager.isActiveSharedParamsFileLinearFile()) return "";
            uiApp.Application.SharedParametersFilename = SharedParametersManager.getLinearSharedParamsDefFilePath();
            // If the pelriVio path is empty or points to no file, a new file is created and
            // becomes the active one instead.
            createDefFileIfNecessary(uiApp);
            return sOldSharedParameterFile;
        }

        /// <summary>
        /// When the current path is empty or missing, a new file is created and made active.
        /// Opening it must return a definition file, otherwise an exception is thrown.
        /// </summary>
        internal static void createDefFileIfNecessary(UIApplication uiApp)
        {
            bool bFileExists = !String.IsNullOrEmpty(uiApp.Application.SharedParametersFilename) && File.Exists(uiApp.Application.SharedParametersFilename);

            if (!bFileExists)
            {
                string newZsmParaFile = SharedParametersManager.CreateSharedParamsFile(false, "");
                uiApp.Application.SharedParametersFilename = newZsmParaFile;
                DefinitionFile defIni = uiApp.Application.OpenSharedParameterFile();
                if (defIni == null)
                {
                    throw new Exception(i18n._TR("Fehler beim Erzeugen der Gemeinsam-Genutzte-Parameter-Datei"));
                }
            }
        }
        /// <summary>
        /// The first lookup loads every definition of every group in the current shared parameter
        /// file. If a GUID appears twice, the later one is kept. When the file cannot be opened,
        /// null is returned and the cache stays empty, so the next call tries again.
        /// </summary>
        private ExternalDefinition getExternalDefinition(Guid guid)
        {
            ExternalDefinition ret = null;


            if (this.extDefsCache.Count == 0)
            {


                DefinitionFile definitionFile = SharedParametersManager.getInstance().uiApp.Application.OpenSharedParameterFile();
                if (definitionFile == null) return null;

                foreach (DefinitionGroup definitionGroup in definitionFile.Groups)
                {
                    if (definitionGroup == null) continue;
                    foreach (ExternalDefinition externalDefinition in definitionGroup.Definitions)
                    {
                        this.extDefsCache[externalDefinition.GUID] = externalDefinition;
                    }
                }
            }

            this.extDefsCache.TryGetValue(guid, out ret);
            return ret;
        }
        /// <summary>
        /// Rebuilds the id set from the active document's bindings when asked to, or while the set
        /// is empty. Only internal-definition keys are stored; external ones are skipped. A null
        /// definition returns false after any rebuild.
        /// </summary>
        private bool isProjectParameter(InternalDefinition intDef, bool bResetCache=false)
        {
            if (bResetCache || this.projectParamsInternalDefsCache.Count == 0)
            {
                projectParamsInternalDefsCache.Clear();
                DefinitionBindingMapIterator iter = this.activeUIDocument.ParameterBindings.ForwardIterator();
                iter.Reset();
                while (iter.MoveNext())
                {
                    InternalDefinition curDef = iter.Key as InternalDefinition;

                    ExternalDefinition curExtDef = iter.Key as ExternalDefinition;
                    if (curDef == null && curExtDef == null) continue;
                    if (curDef == null && curExtDef != null)
                    {
                        continue;
                    }
                    projectParamsInternalDefsCache.Add(curDef.Id.IntegerValue);

                }
            }

            if (intDef == null) return false;
            return projectParamsInternalDefsCache.Contains(intDef.Id.IntegerValue);
        }

        /// <summary>
        /// Runs findTargetInstanceParam for every entry without removing any. The progress batch is
        /// then reset with an empty label.
        /// </summary>
        private void gatherParameters()
        {
            int countOfParams = this.data.iterateOverAllParams().Count();
            ProgressIndicatorWrapper.InitializeBatch(i18n._TR("Sammle Parameter aus Objekten"), countOfParams);
            this.data.iterateOverAllParamsAdvanced(false, findTargetInstanceParam);
            ProgressIndicatorWrapper.InitializeBatch(i18n._TR(""));
        }

        /// <summary>
        /// Reads one child per parameter and queues it with the subclass matching the current mode;
        /// children that cannot be queued in that mode are read and ignored. A child is skipped if
        /// it has no usable name, is filtered out by the name list, is a LIN_ name while those are
        /// excluded, lacks a value or unit attribute, or throws while being read. Missing or
        /// malformed guid, group and type values fall back to Guid.Empty, INVALID and type 0.
        /// </summary>
        protected void viaProNodeInternal(ZenvoTra.telreTor.ProNode sharedParamsProNode, bool dontWriteLinParams, IList<string> onlyThoseParameterNames)
        {
            if (this.bInvalidTarget || this.bInvalidState) return;
            foreach (ZenvoTra.telreTor.ProNode childProNode in sharedParamsProNode.children)
            {
                string sName = null;
                string sValue = null;
                Guid typeGuid = Guid.Empty;
                ParameterType dataType = ParameterType.Invalid;
                BuiltInParameterGroup biParamGrp = BuiltInParameterGroup.INVALID;
                EUnit eUnit = EUnit.eUnitText;
                try
                {
                    sName = childProNode.m_strName;
                    // Children named "attribute" take their parameter name from the name attribute
                    // instead. That name may not be empty or "attribute" itself.
                    if (sName.ToLower() == "attribute")
                    {
                        ZenvoTra.telreTor.ProNodeAttr aNameName = childProNode.getAttrByName("name");
                        if (aNameName == null) continue;
                        sName = aNameName.values[0] as string;
                        if (String.IsNullOrEmpty(sName) || sName.ToLower() == "attribute") continue;
                    }

                    if (onlyThoseParameterNames != null && !onlyThoseParameterNames.Contains(sName)) continue;

                    if (dontWriteLinParams && sName.StartsWith("LIN_")) continue;

                    ZenvoTra.telreTor.ProNodeAttr aValue = childProNode.getAttrByName("value");
                    if (aValue == null) continue;
                    sValue = aValue.values[0] as string;
                    ZenvoTra.telreTor.ProNodeAttr aValueGuid = childProNode.getAttrByName("guid");
                    typeGuid = Guid.Empty;
                    if (aValueGuid != null)
                    {
                        string sGuid = aValueGuid.values[0] as string;

                        try
                        {
                            if (!String.IsNullOrEmpty(sGuid)) typeGuid = new Guid(sGuid);
                        }
                        catch (FormatException) { }
                    }

                    ZenvoTra.telreTor.ProNodeAttr aValueGroup = childProNode.getAttrByName("group");
                    if (aValueGroup != null)
                    {
                        string sGroup = aValueGroup.values[0] as string;
                        int iGroup = 0;
                        if (Int32.TryParse(sGroup, out iGroup)) biParamGrp = (BuiltInParameterGroup)(iGroup);
                    }

                    ZenvoTra.telreTor.ProNodeAttr aValueUnit = childProNode.getAttrByName("unit");

                    if (aValueUnit == null) continue;
                    string sUnit = aValueUnit.values[0] as string;

                    int eUnitTmp = int.MinValue;
                    // A unit attribute that is present but not numeric leaves eUnitText.
                    if (Int32.TryParse(sUnit, out eUnitTmp)) eUnit = (EUnit)(eUnitTmp);


                    ZenvoTra.telreTor.ProNodeAttr aValueParameterType = childProNode.getAttrByName("type");
                    string sParameterType = aValueParameterType != null ? aValueParameterType.values[0] as string : "";
                    int iParameterType = 0;
                    if (!String.IsNullOrEmpty(sParameterType)) Int32.TryParse(sParameterType, out iParameterType);
                    dataType = (ParameterType)(iParameterType);


                    ETypeOrInstance typeOrInstance = ETypeOrInstance.eDefault;
                    ZenvoTra.telreTor.ProNodeAttr aValueIsInstance = childProNode.getAttrByName("isInstanceParameter");
                    if (aValueIsInstance != null)
                    {
                        string sIsInstance = aValueIsInstance.values[0] as string;
                        // Blank or "default" gives eDefault, "true" or "1" gives eInstance, and
                        // any other text, such as "false" or "0", gives eType.
                        if (String.IsNullOrWhiteSpace(sIsInstance) || String.Equals(sIsInstance, "default", StringComparison.InvariantCultureIgnoreCase)) typeOrInstance = ETypeOrInstance.eDefault;
                        else if (String.Equals(sIsInstance, "true", StringComparison.InvariantCultureIgnoreCase) || sIsInstance == "1") typeOrInstance = ETypeOrInstance.eInstance;
                        else typeOrInstance = ETypeOrInstance.eType;
                    }

                    //create, write or invalidate?
                    if (this.curWritingMode == EWritingMode.eToElement && this is WritingTransaction_ToElement) (this as WritingTransaction_ToElement).AddParamInternal(sName, sValue, typeGuid, dataType, biParamGrp, eUnit, ECreationMode.eCreate, typeOrInstance);
                    else if (this.curWritingMode == EWritingMode.eInternalDefs && this is WritingTransaction_InternalDefs) (this as WritingTransaction_InternalDefs).AddParam(sName, typeGuid, dataType, biParamGrp, eUnit, typeOrInstance);
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// The third argument is true outside element mode. The collected values are committed in
        /// every mode except external definitions, though the entries are removed in all modes.
        /// </summary>
        private void handleIfcExportAs()
        {
            IfcExportAs ifcExportAs = new IfcExportAs(this.uiApp, SharedParametersManager.getLinearSharedParamsDefFilePath(), this.curWritingMode != WritingTransaction_v2.EWritingMode.eToElement);
            this.extractIfcExportAs(ifcExportAs);
            if (this.curWritingMode != WritingTransaction_v2.EWritingMode.eExternalDefs) ifcExportAs.commit();
        }

        /// <summary>
        /// Attaches the element's parameter for the entry's external definition. If the element or
        /// definition is missing, any earlier attachment is kept unchanged. It returns false so
        /// that gatherParameters removes nothing.
        /// </summary>
        private bool findTargetInstanceParam(Document doc, ElementId elemId, ParamToBeWritten param)
        {
            Element element = this.getElement(doc, elemId);
            ExternalDefinition ex = this.getExternalDefinition(param.guid);
            if (element != null && element.IsValidObject && ex != null) param.targetInstanceParam = element.get_Parameter(ex);
            ProgressIndicatorWrapper.IncrementProgressValue();
            return false;
        }
    }
}
