/*
 * Holds per-document lookups that shared-parameter writing reuses between calls. These are the
 * document's shared parameter definitions, the definitions from the shared parameter file keyed
 * both by a group-and-name key and by GUID, and which tags point at which elements. Caching is
 * active only between enable and disable. While cacheData is null, every getter rebuilds its map
 * and the isXToBeY checks report that the work is still needed. The tag getters need enable to
 * have run, because they read cacheData without a null check.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.Exceptions;
using System;
using System.Linq;
using System.Windows.Controls;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    class WritingCache
    {
        /// <summary>
        /// Per-document store. Each map stays null until it is first requested, so a null map means
        /// not yet built rather than empty.
        /// </summary>
        internal class WritingCacheData
        {
            internal Document doc = null;
            internal bool sharedParamsFileSyncedInitially = false;
            internal bool groupsReadIn = false;
            internal Dictionary<Guid, InternalDefinition> mpGuid2InternalDefinition = null;
            internal Dictionary<Guid, ExternalDefinition> mpGuid2ExternalDefinition = null;
            internal Dictionary<string, ExternalDefinition> mpName2ExternalDefinition = null;
            /// <summary>
            /// Records the GUIDs already synced to the shared parameter file. Only the keys are
            /// read, and the stored value is always true.
            /// </summary>
            internal Dictionary<Guid, bool> mpParamGuidsAlreadyWrittenToSharedParamsFile = new Dictionary<Guid, bool>(5001 + 1);
            internal Dictionary<string, ElementId> uniqueIdStringToElementId = null;
            internal Dictionary<string, ElementId> idStringToElementId = null;
            internal Dictionary<ElementId, HashSet<ElementId>> familyInstanceIdToTagIds = null;
            internal Dictionary<ElementId, HashSet<ElementId>> familyInstanceIdToTagFamilyIds = null;
            internal WritingCacheData(Document doc)
            {
                this.doc = doc;
            }
        }

        private WritingCacheData cacheData = null;
        /// <summary>
        /// Static, so every WritingCache instance counts toward the same total, while cacheData
        /// belongs to a single instance.
        /// </summary>
        private static int iCacheCounter = 0;

        /// <summary>
        /// Always replaces cacheData with a fresh, empty store, even when it is already enabled.
        /// Anything cached before a nested enable is therefore dropped.
        /// </summary>
        internal void enable(Document doc)
        {
            cacheData = new WritingCacheData(doc);
            iCacheCounter++;
        }

        /// <summary>
        /// Two enables followed by one disable keep the store, and the second disable drops it. A
        /// disable without a matching enable leaves the counter clamped at zero.
        /// </summary>
        internal void disable()
        {
            iCacheCounter--;
            if(iCacheCounter == 0) cacheData = null;
            if(iCacheCounter < 0) iCacheCounter = 0;
        }

        private bool isCacheEnabled()
        {
            return cacheData != null;
        }

        internal bool isGroupsToBeReadIn()
        {
            // Without a cache this always asks for the groups to be read again, since nothing is
            // remembered between calls.
            if (cacheData == null) return true;
            else return !cacheData.groupsReadIn;
        }

        internal bool isSharedParametersFileToBeSynced(IEnumerable<ParamEntity> paramEntities)
        {
            // After the initial sync, this returns true as soon as one GUID was not recorded by
            // setSharedParametersFileSyncedInitially, and an empty sequence returns false. Without
            // a cache, or before the first sync, it is always true.
            if (cacheData == null) return true;
            else if (!cacheData.sharedParamsFileSyncedInitially) return true;
            else
            {
                foreach (ParamEntity param in paramEntities)
                {
                    if (!cacheData.mpParamGuidsAlreadyWrittenToSharedParamsFile.ContainsKey(param.Guid)) return true;
                }
                return false;
            }
        }

        internal void setGroupsReadIn()
        {
            if (cacheData == null) return;
            cacheData.groupsReadIn = true;
        }

        internal void setSharedParametersFileSyncedInitially(IEnumerable<ParamEntity> paramEntities)
        {
            // Like setGroupsReadIn, this does nothing without a cache, so the checks above keep
            // returning true.
            if (cacheData == null) return;
            cacheData.sharedParamsFileSyncedInitially = true;
            foreach (ParamEntity param in paramEntities)
            {
                cacheData.mpParamGuidsAlreadyWrittenToSharedParamsFile[param.Guid] = true;
            }
        }

        /// <summary>
        /// Erzeugt eine Liste aller relevanten Parameter im aktuellen Dokument unter Nutzung des Links (Guids und Parameter).
        /// </summary>
        internal Dictionary<Guid, InternalDefinition> getMapGuid2InternalDefinitions(UIApplication uiApp)
        {
            // Reads SharedParameterElements from the active UI document, not from cacheData.doc. A
            // later element with a GUID already seen overwrites the earlier entry. The map is kept
            // only when caching is enabled.
            if (isCacheEnabled() && cacheData.mpGuid2InternalDefinition != null) return cacheData.mpGuid2InternalDefinition;
            else
            {
                Dictionary<Guid, InternalDefinition> mpGuid2InternalDefinition = new Dictionary<Guid, InternalDefinition>(5001 + 1);
                FilteredElementCollector parameters = new FilteredElementCollector(uiApp.ActiveUIDocument.Document).OfClass(typeof(SharedParameterElement));
                foreach (Element element in parameters)
                {
                    SharedParameterElement parameterFounded = element as SharedParameterElement;
                    mpGuid2InternalDefinition[parameterFounded.GuidValue] = parameterFounded.GetDefinition();
                }
                if (isCacheEnabled()) cacheData.mpGuid2InternalDefinition = mpGuid2InternalDefinition;
                return mpGuid2InternalDefinition;
            }
        }

        /// <summary>
        /// Erzeugt eine Liste aller relevanten Parameter in der Parameter-Datei unter Nutzung des Links (String der Form Gruppenname.Paramname und Parameter).
        /// </summary>
        internal Dictionary<string, ExternalDefinition> getMapString2ExternalDefinitions(UIApplication uiApp)
        {
            if (isCacheEnabled() && cacheData.mpName2ExternalDefinition != null) return cacheData.mpName2ExternalDefinition;
            else
            {
                Dictionary<string, ExternalDefinition> mpName2ExternalDefinition = null;

                // With caching enabled, gatherExternalDefinitions builds both file maps together,
                // so a later getMapGuid2ExternalDefinitions call returns the stored map without
                // reading the file again. Without a cache, only the name map is built, on every
                // call.
                if (isCacheEnabled())
                {
                    gatherExternalDefinitions(uiApp);
                    mpName2ExternalDefinition = cacheData.mpName2ExternalDefinition;
                }
                else
                {
                    mpName2ExternalDefinition = new Dictionary<string, ExternalDefinition>(5001 + 1);
                    DefinitionFile definitionFile = uiApp.Application.OpenSharedParameterFile();
                    // When no shared parameter file is available, an empty map is returned.
                    if (definitionFile != null)
                    {
                        foreach (DefinitionGroup definitionGroup in definitionFile.Groups)
                        {
                            foreach (ExternalDefinition parameterFromFile in definitionGroup.Definitions)
                            {
                                string key = GuidGenerator.getKeyTwoPart(definitionGroup.Name, parameterFromFile.Name);
                                // For a duplicate key the first definition stays, and a message
                                // box is shown for each extra entry while loading continues.
                                if (mpName2ExternalDefinition.ContainsKey(key))
                                {
                                    MessageBox.Show(i18n._TR("Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name."));
                                }
                                else
                                {
                                    mpName2ExternalDefinition.Add(key, parameterFromFile);
                                }
                            }
                        }
                    }
                }
                return mpName2ExternalDefinition;
            }
        }

        /// <summary>
        /// Erzeugt eine Liste aller relevanten Parameter in der Parameter-Datei unter Nutzung des Links (Guid-String + Parameter).
        /// </summary>
        internal Dictionary<Guid, ExternalDefinition> getMapGuid2ExternalDefinitions(UIApplication uiApp)
        {
            if (isCacheEnabled() && cacheData.mpGuid2ExternalDefinition != null) return cacheData.mpGuid2ExternalDefinition;
            else
            {
                Dictionary<Guid, ExternalDefinition> mpGuid2ExternalDefinition = null;
                // Same flow as the name map, but keyed by the definition GUID. A duplicate GUID
                // shows the same message text as a duplicate group and name.
                if (isCacheEnabled())
                {
                    gatherExternalDefinitions(uiApp);
                    mpGuid2ExternalDefinition = cacheData.mpGuid2ExternalDefinition;
                }
                else
                {
                    mpGuid2ExternalDefinition = new Dictionary<Guid, ExternalDefinition>(5001 + 1);
                    DefinitionFile definitionFile = uiApp.Application.OpenSharedParameterFile();
                    if (definitionFile != null)
                    {
                        foreach (DefinitionGroup definitionGroup in definitionFile.Groups)
                        {
                            foreach (ExternalDefinition parameterFromFile in definitionGroup.Definitions)
                            {
                                if (mpGuid2ExternalDefinition.ContainsKey(parameterFromFile.GUID))
                                {
                                    MessageBox.Show(i18n._TR("Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name."));
                                }
                                else
                                {
                                    mpGuid2ExternalDefinition.Add(parameterFromFile.GUID, parameterFromFile);
                                }
                            }
                        }
                    }
                }
                return mpGuid2ExternalDefinition;
            }
        }

        /// <summary>
        /// Needs cacheData to be set, which both callers check. One pass over the file fills both
        /// maps, and each duplicate is reported separately, so a definition repeated in both name
        /// and GUID shows two message boxes. Without a shared parameter file both maps stay empty
        /// and are reused until the store is dropped.
        /// </summary>
        private void gatherExternalDefinitions(UIApplication uiApp)
        {
            cacheData.mpGuid2ExternalDefinition = new Dictionary<Guid, ExternalDefinition>(5001 + 1);
            cacheData.mpName2ExternalDefinition = new Dictionary<string, ExternalDefinition>(5001 + 1);
            DefinitionFile definitionFile = uiApp.Application.OpenSharedParameterFile();
            if (definitionFile != null)
            {
                foreach (DefinitionGroup definitionGroup in definitionFile.Groups)
                {
                    foreach (ExternalDefinition parameterFromFile in definitionGroup.Definitions)
                    {
                        string key = GuidGenerator.getKeyTwoPart(definitionGroup.Name, parameterFromFile.Name);
                        if (cacheData.mpName2ExternalDefinition.ContainsKey(key))
                        {
                            MessageBox.Show(i18n._TR("Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name."));
                        }
                        else
                        {
                            cacheData.mpName2ExternalDefinition.Add(key, parameterFromFile);
                        }

                        if (cacheData.mpGuid2ExternalDefinition.ContainsKey(parameterFromFile.GUID))
                        {
                            MessageBox.Show(i18n._TR("Fehler in der Shared-Parameter-Datei. Es existieren zwei Einträge mit identischer Kombination aus Gruppe und Name."));
                        }
                        else
                        {
                            cacheData.mpGuid2ExternalDefinition.Add(parameterFromFile.GUID, parameterFromFile);
                        }
                    }
                }
            }
        }

        internal IEnumerable<ElementId> getTagsElementIds(string bauteilIdOrUniqueId)
        {
            // Needs enable to have run, since cacheData is read directly. The key is tried first
            // as a UniqueId string and then as the decimal integer id. Null is returned when
            // neither matches or the element has no tag, otherwise the cached set itself.
            if (cacheData.uniqueIdStringToElementId == null || cacheData.idStringToElementId == null || cacheData.familyInstanceIdToTagIds == null) initTags();
            ElementId elemId = null;
            if (elemId == null) cacheData.uniqueIdStringToElementId.TryGetValue(bauteilIdOrUniqueId, out elemId);
            if (elemId == null) cacheData.idStringToElementId.TryGetValue(bauteilIdOrUniqueId, out elemId);
            if (elemId == null) return null;

            if (!cacheData.familyInstanceIdToTagIds.ContainsKey(elemId)) return null;

            return cacheData.familyInstanceIdToTagIds[elemId];
        }

        internal IEnumerable<ElementId> getTagsFamilyIds(string bauteilIdOrUniqueId)
        {
            // Same lookup as getTagsElementIds, but returns the ids of the tag families. initTags
            // fills all four maps together, so checking the three maps is enough to know this map
            // exists too.
            if (cacheData.uniqueIdStringToElementId == null || cacheData.idStringToElementId == null || cacheData.familyInstanceIdToTagIds == null) initTags();
            ElementId elemId = null;
            if (elemId == null) cacheData.uniqueIdStringToElementId.TryGetValue(bauteilIdOrUniqueId, out elemId);
            if (elemId == null) cacheData.idStringToElementId.TryGetValue(bauteilIdOrUniqueId, out elemId);
            if (elemId == null) return null;

            if (!cacheData.familyInstanceIdToTagFamilyIds.ContainsKey(elemId)) return null;

            return cacheData.familyInstanceIdToTagFamilyIds[elemId];
        }

        /// <summary>
        /// Builds all tag maps in one pass over the IndependentTags of cacheData.doc. For example,
        /// an element with id 12345 can be found by its UniqueId and by "12345", and both keys map
        /// to the tagged local id.
        /// </summary>
        private void initTags()
        {
            cacheData.uniqueIdStringToElementId = new Dictionary<string, ElementId>(100000 + 1);
            cacheData.idStringToElementId = new Dictionary<string, ElementId>(100000 + 1);
            cacheData.familyInstanceIdToTagIds = new Dictionary<ElementId, HashSet<ElementId>>(100000 + 1);
            cacheData.familyInstanceIdToTagFamilyIds = new Dictionary<ElementId, HashSet<ElementId>>(100000 + 1);
            IEnumerable<IndependentTag> tags = new FilteredElementCollector(cacheData.doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>();
            foreach (IndependentTag tag in tags)
            {
                ElementId eid = tag.TaggedLocalElementId;
                // A tag of an element that is not local has an invalid id and is left out.
                if (eid == null || eid == ElementId.InvalidElementId) continue;
                // The element found here supplies the UniqueId key and the integer id key for the
                // tagged element.
                Element elem = ElementGetters.getElementAlsoFromLinkedDocs(cacheData.doc, eid);
                cacheData.uniqueIdStringToElementId[elem.UniqueId] = eid;
                cacheData.idStringToElementId[$"{elem.Id.IntegerValue}"] = eid;
                {
                    HashSet<ElementId> ids = null;
                    if (!cacheData.familyInstanceIdToTagIds.TryGetValue(eid, out ids) || ids == null)
                    {
                        ids = new HashSet<ElementId>();
                        cacheData.familyInstanceIdToTagIds[eid] = ids;
                    }
                    ids.Add(tag.Id);
                }
                {
                    HashSet<ElementId> ids = null;
                    // The set is created before the family is looked up. An element whose tag type
                    // is not a FamilySymbol therefore gets an empty set, and getTagsFamilyIds
                    // returns that set instead of null.
                    if (!cacheData.familyInstanceIdToTagFamilyIds.TryGetValue(eid, out ids) || ids == null)
                    {
                        ids = new HashSet<ElementId>();
                        cacheData.familyInstanceIdToTagFamilyIds[eid] = ids;
                    }
                    FamilySymbol fs = cacheData.doc.GetElement(tag.GetTypeId()) as FamilySymbol;
                    var f = fs?.Family;
                    if (f != null) ids.Add(f.Id);
                }
            }
        }
    }
}
