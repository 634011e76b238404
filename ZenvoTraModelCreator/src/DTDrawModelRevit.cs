/*
 * Places a Revit family instance described by a request node, then writes product data onto what
 * was placed. drawModel reads the request into a ModelEntity and resolves a family symbol in one
 * of three ways: it builds one with ModelCreator, finds it by name in the document, or loads it
 * from an .rfa file. It then either lets the user place new instances or replaces picked or
 * matching existing elements, all inside one transaction group. A postprocessing callback writes
 * shared parameters, extensible storage and EED onto each placed instance and attaches anbauteile
 * at offsets; it runs at once, or later when an external placement interface finishes.
 * linWebCmd_export turns fetched portal JSON into such a request, and the static addedInstances
 * list is shared between the document-changed handlers and drawModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.Piping;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit;
using ZenvoTra.telreTor;
using Autodesk;
using Autodesk.Windows;
using System.Net;

namespace ZenvoTra.ModelCreator
{
    /// <summary>
    /// Holds only static members, so the instance list and logger below are shared by every call
    /// into this class.
    /// </summary>
    class DTDrawModelRevit
    {
        /// <summary>
        /// Windows key-down message and Escape virtual-key code, posted to the Revit main window by
        /// OnDocumentChanged so that a running placement prompt ends after the first instance has
        /// been added.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int VK_ESCAPE = 0x1B;

        /// <summary>
        /// Ids gathered during one drawModel run: by the document-changed handlers while the
        /// placement prompt is open, or copied from the replacements in the synchronous path.
        /// drawModel clears it at the start and passes it to the postprocessing callback.
        /// </summary>
        private static List<ElementId> addedInstances = new List<ElementId>();
        private static Logger LOGGER = Logger.getByEnum(Logger.ELogFile.eCsModelCreator);

        /// <summary>
        /// Returns "Failure" for a family document, unreadable request data, a symbol that cannot
        /// be found or loaded, or a failed placement. It returns "AsyncStarted" when placement is
        /// handed to CreateSimilarInterface. Otherwise it returns "Success", carrying one elementId
        /// attribute per placed main instance once the callback has run synchronously. In the async
        /// case the callback later builds its own result node, which goes to the command-handler
        /// scope rather than back to this method's caller.
        /// </summary>
        public static ProNode drawModel(UIApplication uiApp, ProNode proNode)
        {
            ProNode returnNode;
            // Instances cannot be placed into a family document, so the run stops here with a
            // message whose language follows Revit's UI language.
            if (uiApp.ActiveUIDocument.Document.IsFamilyDocument)
            {
                if (uiApp.Application.Language == Autodesk.Revit.ApplicationServices.LanguageType.German)
                    MessageBox.Show("Bauteile können nicht in einem Familien-Dokument platziert werden.", "Velmora");
                else
                    MessageBox.Show("Components cannot be placed inside a family document.", "Velmora");

                returnNode = new ProNode("Failure");
            }
            else
            {
                // Default result; the callback replaces it with a fresh node that collects the
                // element ids, and the rfaExportPath branch returns it unchanged.
                returnNode = new ProNode("Success");

                ModelEntity model = new ModelEntity();
                // Set only when placement is delegated to CreateSimilarInterface. It decides
                // whether the callback is invoked at the end of this method or by that interface,
                // and whether the command handler is signalled.
                bool bCreateSimilarCalled = false;
                // Cleared before any event handler is attached, so ids left from a previous run
                // never reach this run's callback.
                DTDrawModelRevit.addedInstances.Clear();
                // Filled by the replace branches and by the callback. It is cleared before a
                // synchronous callback call, so each instance is handled once.
                List<FamilyInstance> insertedFamilyInstances = new List<FamilyInstance>();
                ModelCreator modelCreator = new ModelCreator(uiApp);
                // Captured by the callback, which filters the added elements by this symbol's
                // family name. It must therefore be assigned before the callback can run.
                FamilySymbol familySymbol = null;

                LOGGER.log(proNode.ToString(true, 0));
                try
                {
                    // Any parse error ends the run before a transaction or group is started, so
                    // there is nothing in the document to undo.
                    model.readInViaProNode(proNode);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Corrupt data: " + e.Message, "Velmora - Error");
                    return new ProNode("Failure");
                }

                // A non-empty .rfa path means the family is looked up in the document or loaded
                // from disk instead of being generated by ModelCreator.
                bool rfsExists = !string.IsNullOrEmpty(model.fullRfaPath);
                bool bCreateSharedParamsViaProNode = model.sharedParametersProNode != null;
                // An article number is what triggers the ProductData entries in extensible storage
                // for the main instances.
                bool bCreateExtensibleStorageData = !string.IsNullOrEmpty(model.artikelnummer);

                // Groups the placement transaction and, in the synchronous case, the
                // postprocessing into a single undo step once assimilated. An early return
                // disposes the group without Assimilate, and Revit rolls back a group that is
                // still open on disposal.
                using (TransactionGroup tg = new TransactionGroup(uiApp.ActiveUIDocument.Document, "Create Model"))
                {
                    tg.Start();

                    // Total transform of each placed main instance, used as the parent frame when
                    // its anbauteile are positioned.
                    Dictionary<FamilyInstance, Transform> mainObjectWorldTransforms = new Dictionary<FamilyInstance, Transform>();
                    // A positive recursion counter of CmdHandler marks a call made through it.
                    // Together with bCreateSimilarCalled it enables the signalling scope in the
                    // callback.
                    bool bCalledFromCmdHandler = CmdHandler.iRecCnt > 0;

                    // Postprocessing of the placed elements, given the ids of everything added. It
                    // opens its own transaction group, because in the async case the outer group
                    // has already been assimilated by the time it runs.
                    CreateSimilarInterface.CallWhenFinished callWhenFinished = delegate (List<ElementId> cbElementIds)
                    {
                        // A new node per callback run, so the elementId attributes describe only
                        // this run.
                        returnNode = new ProNode("Success");
                        // The flag is true only for a delegated placement that started from
                        // CmdHandler; in every other case the scope gets false along with the
                        // result node.
                        using (new ScopeWorker_SignalCmdHandler(uiApp, bCreateSimilarCalled && bCalledFromCmdHandler, returnNode))
                        {
                            using (TransactionGroup tg2 = new TransactionGroup(uiApp.ActiveUIDocument.Document, "Create Model Postprocessing"))
                            {
                                tg2.Start();

                                // Keeps only family instances of the placed family. For example,
                                // if the ids contain a new instance of that family plus an element
                                // of another kind or family, only the first id remains.
                                cbElementIds.RemoveAll(x =>
                                {
                                    Element e = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(x);
                                    if (!(e is FamilyInstance))
                                        return true;
                                    return ((FamilyInstance)e).Symbol.FamilyName != familySymbol.FamilyName;
                                });

                                // Looks the ids up in the active document only; an id that does
                                // not resolve there to a family instance is skipped.
                                foreach (ElementId elementId in cbElementIds)
                                {
                                    FamilyInstance insertedFamilyInstance = uiApp.ActiveUIDocument.Document.GetElement(elementId) as FamilyInstance;
                                    if (insertedFamilyInstance != null)
                                    {
                                        // An instance without a location ends the whole
                                        // postprocessing before any data is written. tg2 is then
                                        // disposed without Assimilate.
                                        if (insertedFamilyInstance.Location == null)
                                        {
                                            MessageBox.Show("Failure inserting the object.", "Velmora - Error");
                                            return;
                                        }

                                        // The total transform includes the instance's position and
                                        // rotation, which is what the anbauteile offsets are
                                        // composed with.
                                        Transform objectWorldTransform = insertedFamilyInstance.GetTotalTransform();

                                        insertedFamilyInstances.Add(insertedFamilyInstance);
                                        mainObjectWorldTransforms[insertedFamilyInstance] = objectWorldTransform;
                                    }
                                }

                                // With no matching instance left there is nothing to annotate, and
                                // the result stays a "Success" node with no elementId attributes.
                                if (cbElementIds.Count < 1)
                                    return;

                                // One transaction covers the data writing and anbauteil creation
                                // for every placed instance.
                                using (LinTransaction t = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Create Model Postprocessing", true))
                                {
                                    foreach (FamilyInstance insertedFamilyInstance in insertedFamilyInstances)
                                    {
                                        // The transform of every instance in the list was
                                        // recorded above, replacements included.
                                        Transform parentWorldTransform = Transform.Identity;
                                        if (mainObjectWorldTransforms.ContainsKey(insertedFamilyInstance))
                                            parentWorldTransform = mainObjectWorldTransforms[insertedFamilyInstance];

                                        // dontWriteLinParameters suppresses both this write and
                                        // the LIN flag passed to the ProNode-based writes below.
                                        if (!model.dontWriteLinParameters)
                                            addSharedParameters(uiApp, insertedFamilyInstance, model);

                                        if (bCreateSharedParamsViaProNode)
                                        {
                                            // Air terminals, recognised by the model's own
                                            // category or by the duct-terminal built-in category
                                            // of its family-creator entity, get an extra write.
                                            // That write passes the airflow parameter name, and
                                            // the parameter is then associated with the instance.
                                            if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL ||
                                                model.familyCreatorEntity.builtInCategory == BuiltInCategory.OST_DuctTerminal)
                                            {
                                                // A blank custom name falls back to the fixed LIN
                                                // airflow parameter name, so the write and the
                                                // association always use the same non-empty name.
                                                string sAirFlowParameterName = model.customAirFlowParameterName;
                                                if (string.IsNullOrWhiteSpace(sAirFlowParameterName))
                                                    sAirFlowParameterName = "LIN_VE_AIRFLOWRATE";

                                                SharedParametersManager.WriteToElements(uiApp)
                                                    .ViaProNode(model.sharedParametersProNode, insertedFamilyInstance, model.dontWriteLinParameters, new List<string> { sAirFlowParameterName })
                                                    .Submit(true);

                                                // Runs after the airflow write has been submitted,
                                                // so the parameter it refers to has already been
                                                // written.
                                                Utils.associateAirFlowParam(uiApp, insertedFamilyInstance, sAirFlowParameterName);
                                            }

                                            // The general write runs for every instance with
                                            // request parameters, air terminals included, with no
                                            // name list.
                                            SharedParametersManager.WriteToElements(uiApp)
                                                .ViaProNode(model.sharedParametersProNode, insertedFamilyInstance, model.dontWriteLinParameters, null)
                                                .Submit(true);
                                        }

                                        // Passes the original request so that its Accessories
                                        // child, if present, is embedded in the ProductData entry.
                                        if (bCreateExtensibleStorageData)
                                            addExtensibleStorageData(uiApp.ActiveUIDocument.Document, insertedFamilyInstance, model, proNode);

                                        // Written to the instance's type, not the instance. When
                                        // several placed instances share a type, each pair is
                                        // appended once per instance to the same symbol.
                                        foreach (KeyValuePair<string, string> keyValuePair in model.extendedData)
                                        {
                                            ExtensibleStorageManager.appendToElement(uiApp.ActiveUIDocument.Document, insertedFamilyInstance.Symbol.Id, keyValuePair.Key, keyValuePair.Value);
                                        }

                                        if (model.proNodeEed != null)
                                        {
                                            EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document, insertedFamilyInstance, model.proNodeEed);
                                        }

                                        // Each anbauteil gets its own family from ModelCreator;
                                        // one whose family cannot be produced is skipped without
                                        // affecting the others.
                                        foreach (ModelEntity anbauteil in model.anbauteile)
                                        {
                                            FamilySymbol anbauteilFamilySymbol = modelCreator.getFamily(anbauteil, uiApp.ActiveUIDocument.Document, model.geometryLowDetailOnly);
                                            if (anbauteilFamilySymbol == null)
                                                continue;

                                            // attachTranslation is in millimetres and Revit works
                                            // in feet; 304.8 mm becomes 1 ft.
                                            XYZ translation = new XYZ(Utils.MMtoFT(anbauteil.attachTranslation.X),
                                                                      Utils.MMtoFT(anbauteil.attachTranslation.Y),
                                                                      Utils.MMtoFT(anbauteil.attachTranslation.Z));
                                            Transform anbauteilTransform = Transform.CreateTranslation(translation);
                                            // The offset is applied in the parent's local frame.
                                            // Example: a parent at (10,0,0) ft rotated 90° about Z
                                            // with an offset of (304.8,0,0) mm puts the anbauteil
                                            // at (10,1,0) ft, since local X maps to world Y.
                                            Transform anbauteilObjectWorldTransform = parentWorldTransform * anbauteilTransform;

                                            FamilyInstance anbauteilFamilyInstance = null;
                                            try
                                            {
                                                // A symbol must be activated before Revit can create
                                                // an instance of it. The instance is created at the
                                                // origin and regenerated first, so the absolute
                                                // setters below start from current geometry.
                                                anbauteilFamilySymbol.Activate();
                                                anbauteilFamilyInstance = uiApp.ActiveUIDocument.Document.Create.NewFamilyInstance(new XYZ(0, 0, 0), anbauteilFamilySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                                uiApp.ActiveUIDocument.Document.Regenerate();

                                                XYZ absolutePosition = anbauteilObjectWorldTransform.getAbsolutePosition();
                                                Transformations.Rotation absoluteRotation = anbauteilObjectWorldTransform.getAbsoluteRotation();

                                                anbauteilFamilyInstance.setAbsolutePosition(absolutePosition, uiApp.ActiveUIDocument.Document);
                                                anbauteilFamilyInstance.setAbsoluteRotation(absoluteRotation, uiApp.ActiveUIDocument.Document);
                                            }
                                            catch (Exception e2)
                                            {

                                            }

                                            // If creation itself threw, the instance is null and
                                            // no data is written. If a later positioning step
                                            // threw, the instance already exists and still gets
                                            // its data.
                                            if (anbauteilFamilyInstance != null)
                                            {
                                                // Uses the anbauteil's own model data, not the
                                                // parent's. Its ProductData is written without the
                                                // request, so it carries no Accessories child.
                                                if (!model.dontWriteLinParameters)
                                                    addSharedParameters(uiApp, anbauteilFamilyInstance, anbauteil);

                                                if (!String.IsNullOrEmpty(anbauteil.artikelnummer))
                                                    addExtensibleStorageData(uiApp.ActiveUIDocument.Document, anbauteilFamilyInstance, anbauteil);

                                                if (anbauteil.proNodeEed != null)
                                                {
                                                    EedManager.writeToElementViaProNode(uiApp.ActiveUIDocument.Document, anbauteilFamilyInstance, anbauteil.proNodeEed);
                                                }
                                            }
                                        }

                                        // One attribute per main instance, holding its UniqueId;
                                        // an instance that cannot be resolved adds an attribute
                                        // with a null value.
                                        ProNodeAttr elementIdAttr = new ProNodeAttr("elementId");
                                        elementIdAttr.setValue(uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(insertedFamilyInstance.Id)?.UniqueId);
                                        returnNode.addAttr(elementIdAttr);
                                    }

                                    t.commit();
                                }

                                // Merges the postprocessing transaction into a single undo step.
                                tg2.Assimilate();
                            }
                        }
                    };

                    // The main transaction covers symbol creation or loading, the placement-map
                    // registration and any replacements. Placement prompts run inside it.
                    using (LinTransaction t = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Create Model", true))
                    {
                        // Without an .rfa path the family is generated. When rfaExportPath is set
                        // the run ends after generation and nothing is placed, so a missing symbol
                        // is a failure only without an export path.
                        if (!rfsExists)
                        {
                            familySymbol = modelCreator.getFamily(model, uiApp.ActiveUIDocument.Document, model.geometryLowDetailOnly);
                            if (string.IsNullOrEmpty(model.rfaExportPath))
                            {
                                if (familySymbol == null)
                                    return new ProNode("Failure");
                            }
                            else
                            {
                                t.commit();
                                // tg is assimilated only after t and the group it opened have ended.
                                goto assimilateOuterGroup;
                            }
                        }
                        else
                        {
                            // An rfaName first selects a family already loaded in the document,
                            // then its type named rfaType. Both names are compared exactly and
                            // case-sensitively.
                            if (!string.IsNullOrEmpty(model.rfaName))
                            {
                                Document doc = uiApp.ActiveUIDocument.Document;
                                Family family = new FilteredElementCollector(doc).OfClass(typeof(Family)).OfType<Family>()
                                                                                 .FirstOrDefault(f => f.Name == model.rfaName);
                                if (family != null)
                                {
                                    familySymbol = family.GetFamilySymbolIds().Select(id => doc.GetElement(id)).OfType<FamilySymbol>()
                                                         .FirstOrDefault(fs => fs.Name == model.rfaType);
                                }
                            }

                            // Loading from disk is tried only when the document does not already
                            // hold the requested family type.
                            if (familySymbol == null && !string.IsNullOrWhiteSpace(model.fullRfaPath))
                            {
                                // At most two candidate files are tried. A version-specific
                                // subfolder comes first, and only when
                                // rfaFindFamilyForRunningInstance is set; the given path follows.
                                for (int attempt = 0; attempt < 2; attempt++)
                                {
                                    if (attempt == 0 && !model.rfaFindFamilyForRunningInstance)
                                        continue;

                                    string rfaPath = null;
                                    switch (attempt)
                                    {
                                        case 0:
                                            string versionNumber = uiApp.Application.VersionNumber;
                                            string rfaDirectory = Path.GetDirectoryName(model.fullRfaPath);
                                            string rfaFileName = Path.GetFileName(model.fullRfaPath);
                                            // Example: D:\lib\valve.rfa becomes
                                            // D:\lib\{VersionNumber}\valve.rfa, with the running
                                            // Revit version number as the folder name.
                                            rfaPath = Path.Combine(rfaDirectory, versionNumber, rfaFileName);
                                            break;
                                        case 1:
                                            rfaPath = model.fullRfaPath;
                                            break;
                                    }

                                    if (File.Exists(rfaPath))
                                    {
                                        try
                                        {
                                            FamilyLoadOptions loadOptions = new FamilyLoadOptions(true, false);
                                            // Loads only the requested type from the file into
                                            // familySymbol, then regenerates so the symbol can be
                                            // used at once.
                                            uiApp.ActiveUIDocument.Document.LoadFamilySymbol(rfaPath, model.rfaType, loadOptions, out familySymbol);
                                            uiApp.ActiveUIDocument.Document.Regenerate();
                                            // A file without the requested type gives no symbol,
                                            // so the next attempt is tried.
                                            if (familySymbol != null)
                                                break;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A load error is logged with path, type, message and
                                            // stack trace, and the loop goes on to the next
                                            // candidate instead of stopping.
                                            LOGGER.log(string.Format("ERROR: Cannot load family \"{0}\" with type \"{1}\"", rfaPath, model.rfaType));
                                            LOGGER.log(ex.Message);
                                            LOGGER.log(ex.StackTrace);
                                        }
                                    }
                                    else
                                    {
                                        LOGGER.log(string.Format("WARNING: Cannot load family \"{0}\" with type \"{1}\". File does not exist.", rfaPath, model.rfaType));
                                    }
                                }
                            }

                            // Both the name lookup and every file candidate gave no symbol, so
                            // nothing can be placed.
                            if (familySymbol == null)
                            {
                                MessageBox.Show("Family Symbol could not be loaded.", "Velmora - Error");
                                return new ProNode("Failure");
                            }
                        }

                        // Registers the family name in five block name maps, each with its own
                        // name from the model. These calls run for every resolved symbol, before
                        // placement and before replacement.
                        RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_HZ, familySymbol.FamilyName, model.tecInsNameHz);
                        RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_TW, familySymbol.FamilyName, model.tecInsNameTw);
                        RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_AW, familySymbol.FamilyName, model.tecInsNameAw);
                        RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_LU, familySymbol.FamilyName, model.tecInsNameLu);
                        RohrnetzUtils.registerFamilyWithTecInsName(uiApp.ActiveUIDocument.Document, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_GS, familySymbol.FamilyName, model.tecInsNameGs);

                        // Neither replace flag is set, so new instances are placed interactively.
                        if (!model.replace && !model.replaceAll)
                        {
                            using (new LinTransactionInterruptor(uiApp.ActiveUIDocument.Document))
                            {
                                // When the external placement interface is available, placement is
                                // delegated: the last flag requests a single insertion unless
                                // multipleInsertions is set. The callback is invoked by that
                                // interface, and drawModel returns "AsyncStarted".
                                if (CreateSimilarInterface.Exists_PlaceInstance())
                                {
                                    bCreateSimilarCalled = true;
                                    CreateSimilarInterface.PlaceInstance(uiApp, familySymbol, !model.multipleInsertions, x => { }, callWhenFinished);
                                }
                                else
                                {
                                    // The single-insertion handler ends the prompt after the first
                                    // addition. The multiple-insertion handler only collects ids
                                    // until the user cancels.
                                    EventHandler<DocumentChangedEventArgs> OnDocumentChangedHandler;
                                    if (model.multipleInsertions)
                                        OnDocumentChangedHandler = OnDocumentChangedForMultipleInsertions;
                                    else
                                        OnDocumentChangedHandler = OnDocumentChanged;
                                    uiApp.Application.DocumentChanged += OnDocumentChangedHandler;

                                    int placementErrCnt = 0;
                                    bool bSuccess = false;
                                    // Retries while Revit refuses the prompt with an
                                    // InvalidOperationException, pausing 200 ms each time. After
                                    // 25 refusals, about five seconds of waiting, the placement
                                    // counts as failed.
                                    while (!bSuccess && placementErrCnt < 25)
                                    {
                                        try
                                        {
                                            uiApp.ActiveUIDocument.PromptForFamilyInstancePlacement(familySymbol);
                                            bSuccess = true;
                                        }
                                        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                                        {
                                            // Cancelling is how the prompt normally ends, by the
                                            // user or by the posted Escape, so it counts as
                                            // success; the collected ids decide what gets
                                            // annotated.
                                            bSuccess = true;
                                        }
                                        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                                        {
                                            System.Threading.Thread.Sleep(200);
                                            placementErrCnt++;
                                        }
                                    }

                                    // Detached before the failure check, so that the handler
                                    // does not stay subscribed on the failure path.
                                    uiApp.Application.DocumentChanged -= OnDocumentChangedHandler;
                                    if (!bSuccess)
                                    {
                                        MessageBox.Show("Failure inserting the object.", "Velmora - Error");
                                        return new ProNode("Failure");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-replace mode: the user picks elements one by one, and each
                            // pick is replaced. The loop ends only when the user cancels a pick.
                            if (!model.replaceAll && model.replaceIds.Count == 0)
                            {
                                while (true)
                                {
                                    UIDocument uidoc = uiApp.ActiveUIDocument;
                                    Selection sel = uidoc.Selection;

                                    Reference r = null;
                                    try
                                    {
                                        r = sel.PickObject(ObjectType.Element);
                                    }
                                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                                    {
                                        break;
                                    }

                                    // A null reference ends the run with "Failure", while
                                    // replacements already committed in this loop stay in the open
                                    // group.
                                    if (r == null)
                                        return new ProNode("Failure");

                                    // Only family instances can be replaced; any other pick ends
                                    // the run.
                                    FamilyInstance selectedInstance = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(r.ElementId) as FamilyInstance;
                                    if (selectedInstance == null)
                                    {
                                        MessageBox.Show("Selected element is invalid.", "Velmora - Error");
                                        return new ProNode("Failure");
                                    }

                                    FamilyInstance insertedFamilyInstance = null;
                                    try
                                    {
                                        // The scope guarantees that the failure handler is
                                        // detached again even when the replacement throws. This
                                        // keeps it subscribed only for this replacement and its
                                        // commit.
                                        using (new ScopeCleaner(() =>
                                        {
                                            ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing -= rollbackOnFailure;
                                        }))
                                        {
                                            ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing += rollbackOnFailure;
                                            insertedFamilyInstance = PipingUtils.replacePipeOrDuctAccessory(selectedInstance, familySymbol, uiApp.ActiveUIDocument);
                                            // Each replacement is committed on its own, so
                                            // failures are processed per element by
                                            // rollbackOnFailure while it is subscribed.
                                            t.forceCommitAndRestart();
                                        }
                                    }
                                    catch (PipingUtils.NoOpposingConnectorsException ex)
                                    {
                                        MessageBox.Show(ex.Message, "Velmora");
                                        t.rollbackGroupWhenFinished();
                                        return new ProNode("Failure");
                                    }
                                    catch (Exception)
                                    {
                                        t.rollbackGroupWhenFinished();
                                        return new ProNode("Failure");
                                    }

                                    // A null replacement is reported, but the loop continues with
                                    // the next pick.
                                    if (insertedFamilyInstance != null)
                                        insertedFamilyInstances.Add(insertedFamilyInstance);
                                    else
                                        MessageBox.Show("Error replacing selected element.", "Velmora - Error");
                                }
                            }
                            else
                            {
                                // Replace-all mode: one pick selects the template, and every
                                // instance of the same type (and, where known, the same diameter)
                                // is replaced.
                                UIDocument uidoc = uiApp.ActiveUIDocument;
                                Selection sel = uidoc.Selection;

                                Reference r = sel.PickObject(ObjectType.Element);
                                if (r == null)
                                    return new ProNode("Failure");

                                FamilyInstance firstSelectionInstance = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(r.ElementId) as FamilyInstance;
                                if (firstSelectionInstance == null)
                                {
                                    MessageBox.Show("Selected element is invalid.", "Velmora - Error");
                                    return new ProNode("Failure");
                                }

                                // The template's diameter; null or zero disables the diameter
                                // filter, so every instance of the type matches.
                                double? pipeAccessoryDiameter = PipingUtils.getPipeAccessoryDiameter(uiApp.ActiveUIDocument.Document, firstSelectionInstance);

                                FamilySymbol familySymbolOld = firstSelectionInstance.Symbol;
                                // The collection scans the whole document, so it includes the
                                // picked template instance itself.
                                List<ElementId> elementIds = new List<ElementId>((from Element e in new FilteredElementCollector(uiApp.ActiveUIDocument.Document).OfClass(typeof(FamilyInstance))
                                                                                  where (e.GetTypeId() == firstSelectionInstance.GetTypeId())
                                                                                  where ((!pipeAccessoryDiameter.HasValue || pipeAccessoryDiameter.Value == 0) || hasMatchingDiameter(pipeAccessoryDiameter.Value, PipingUtils.getPipeAccessoryDiameter(uiApp.ActiveUIDocument.Document, e as FamilyInstance)))
                                                                                  select e.Id));

                                // All ids are resolved before any replacement. A single
                                // unresolvable id ends the run before anything is replaced.
                                List<FamilyInstance> fis = new List<FamilyInstance>();
                                for (int i = 0; i < elementIds.Count; i++)
                                {
                                    FamilyInstance fi = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(elementIds[i]) as FamilyInstance;
                                    if (fi == null)
                                    {
                                        MessageBox.Show("One of the selected elements is invalid.", "Velmora - Error");
                                        return new ProNode("Failure");
                                    }
                                    fis.Add(fi);
                                }

                                int failCnt = 0;
                                for (int i = 0; i < fis.Count; i++)
                                {
                                    // Skips an instance whose symbol no longer equals the
                                    // template's by the time the loop reaches it.
                                    if (fis[i].Symbol.Id != familySymbolOld.Id)
                                        continue;

                                    FamilyInstance insertedFamilyInstance = null;
                                    try
                                    {
                                        using (new ScopeCleaner(() =>
                                        {
                                            ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing -= rollbackOnFailure;
                                        }))
                                        {
                                            ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing += rollbackOnFailure;
                                            // Failures here are only counted: one failed element
                                            // does not stop the replacement of the rest.
                                            insertedFamilyInstance = PipingUtils.replacePipeOrDuctAccessory(fis[i], familySymbol, uiApp.ActiveUIDocument);
                                            t.forceCommitAndRestart();
                                        }
                                    }
                                    catch (PipingUtils.NoOpposingConnectorsException)
                                    {
                                        insertedFamilyInstance = null;
                                        failCnt++;
                                    }
                                    catch (Exception)
                                    {
                                        insertedFamilyInstance = null;
                                        failCnt++;
                                    }

                                    if (insertedFamilyInstance != null)
                                        insertedFamilyInstances.Add(insertedFamilyInstance);
                                }

                                // Example: three failures give the message "3 elements could not
                                // be replaced."; a single failure uses the singular wording.
                                if (failCnt == 1)
                                    MessageBox.Show("One element could not be replaced.", "Velmora - Error");
                                else if (failCnt > 1)
                                    MessageBox.Show(failCnt.ToString() + " elements could not be replaced.", "Velmora - Error");
                            }
                        }

                        t.commit();
                    }

                    // Synchronous path: the replacements are added to the ids already gathered by
                    // the event handlers, and the callback runs here, inside the outer group.
                    if (!bCreateSimilarCalled)
                    {
                        foreach (FamilyInstance insertedFamilyInstance in insertedFamilyInstances)
                            if (insertedFamilyInstance != null)
                                DTDrawModelRevit.addedInstances.Add(insertedFamilyInstance.Id);
                        // The callback collects the instances again from their ids.
                        insertedFamilyInstances.Clear();

                        callWhenFinished(DTDrawModelRevit.addedInstances);
                    }
                    else
                    {
                        // The callback will run later in its own group, after the outer group has
                        // been assimilated below.
                        returnNode = new ProNode("AsyncStarted");
                    }
                    // Also reached directly from the rfaExportPath branch once its transaction has
                    // been committed.
                    assimilateOuterGroup:
                    tg.Assimilate();
                }
            }

            return returnNode;
        }

        /// <summary>
        /// Treats an unknown or zero diameter as a match. Otherwise the values must differ by less
        /// than 1e-6; for example, 0.0833 and 0.08330000005 match, while 0.0833 and 0.0834 do not.
        /// </summary>
        private static bool hasMatchingDiameter(double referenceDiameter, double? diameter)
        {
            if (!diameter.HasValue || diameter.Value == 0)
                return true;
            return Math.Abs(referenceDiameter - diameter.Value) < 0.000001;
        }

        /// <summary>
        /// Fetches the portal JSON for the request's uuid and walks it as XML, where JSON object
        /// members become elements named by their keys and array entries become "item" elements. It
        /// builds a request node from it and hands that to drawModel. Any exception, including a
        /// fetch that produced no reader, returns "Failure".
        /// </summary>
        public static ProNode linWebCmd_export(UIApplication uiApp, ProNode proNode)
        {
            XmlDictionaryReader xmlDictRdr = getJsonData(proNode);

            try
            {
                xmlDictRdr.Read();
                // Positions the reader at the configuration element; the loop below reads every
                // node after it.
                xmlDictRdr.ReadToDescendant("configuration");
                ProNode metadataNode_linWebCmd = new ProNode("root");

                // The first dwg entry fills the root node. Each further dwg entry starts a
                // DtAnbauteilData child, and the fields that follow go to that child. Example: dwg
                // A, artNr 1, dwg B, artNr 2 puts A and 1 on the root and B and 2 on the child.
                int docCnt = 0;
                string dwgglLink = "";
                string positionX = "", positionY = "", positionZ = "", artikelnummer = "", vendorName = "", kurztext = "", langtext = "";
                ProNode metaDataNode = metadataNode_linWebCmd;

                while (xmlDictRdr.Read())
                {
                    // End tags carry the same names as start tags, so they are skipped to keep a
                    // key from being handled twice.
                    if (xmlDictRdr.NodeType == XmlNodeType.EndElement)
                        continue;

                    if (xmlDictRdr.Name == "dwg")
                    {
                        docCnt++;

                        if (docCnt > 1)
                        {
                            metaDataNode = new ProNode("DtAnbauteilData");
                            metadataNode_linWebCmd.addChild(metaDataNode);
                        }
                        else
                            metaDataNode = metadataNode_linWebCmd;

                        // Moves from the dwg element to its text node, which holds the link.
                        xmlDictRdr.Read();
                        dwgglLink = xmlDictRdr.Value;
                        // The last three link segments define the local file. A link ending in
                        // .../b/c/x.dwg is stored as linWebCmd\b\c\x.dwg under the temp folder; a
                        // link with fewer segments throws an index error and ends in "Failure".
                        string[] dwgglLinkSplit = dwgglLink.Split('/');
                        string baseFolder = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "linWebCmd")) + Path.DirectorySeparatorChar;
                        string folder = Path.GetFullPath(Path.Combine(baseFolder, dwgglLinkSplit[dwgglLinkSplit.Length - 3], dwgglLinkSplit[dwgglLinkSplit.Length - 2]));
                        if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            folder += Path.DirectorySeparatorChar;
                        string fileName = Path.GetFullPath(Path.Combine(folder, dwgglLinkSplit[dwgglLinkSplit.Length - 1]));
                        // Rejects a link whose segments resolve to a folder outside the base
                        // folder, a file outside that folder, or an empty file name, such as a
                        // link ending in '/'.
                        if (!folder.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) ||
                            !fileName.StartsWith(folder, StringComparison.OrdinalIgnoreCase) ||
                            fileName.Length == folder.Length)
                            throw new InvalidDataException("Invalid dwg link: " + dwgglLink);
                        Directory.CreateDirectory(folder);
                        // A file already present from an earlier run is reused instead of being
                        // downloaded again.
                        if (!File.Exists(fileName))
                        {
                            WebClient Client = new WebClient();
                            Client.DownloadFile(dwgglLink, fileName);
                        }

                        ProNodeAttr fileAttr = new ProNodeAttr("FullDwgPath");
                        fileAttr.m_values.Add(fileName);
                        metaDataNode.addAttr(fileAttr);
                        fileAttr = new ProNodeAttr("DwgBaseName");
                        fileAttr.m_values.Add(dwgglLinkSplit[dwgglLinkSplit.Length - 1]);
                        metaDataNode.addAttr(fileAttr);
                    }
                    else if (xmlDictRdr.Name == "position")
                    {
                        // The fixed Read counts assume a three-member object in X, Y, Z order,
                        // each member giving a start element, one text node and an end element.
                        // Two Reads reach the first text, and each further value lies three Reads
                        // on.
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionX = xmlDictRdr.Value;
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionY = xmlDictRdr.Value;
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionZ = xmlDictRdr.Value;
                        // Stored as AttachTranslation with the three coordinates as strings, on
                        // the node of the current dwg entry.
                        ProNodeAttr travelAttr = new ProNodeAttr("AttachTranslation");
                        travelAttr.m_values.Add(positionX);
                        travelAttr.m_values.Add(positionY);
                        travelAttr.m_values.Add(positionZ);
                        metaDataNode.addAttr(travelAttr);
                    }
                    else if (xmlDictRdr.Name == "XAchseXYZ")
                    {
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionX = xmlDictRdr.Value;
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionY = xmlDictRdr.Value;
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionZ = xmlDictRdr.Value;
                        ProNodeAttr travelAttr = new ProNodeAttr("XAchseXYZ");
                        travelAttr.m_values.Add(positionX);
                        travelAttr.m_values.Add(positionY);
                        travelAttr.m_values.Add(positionZ);
                        metaDataNode.addAttr(travelAttr);
                    }
                    else if (xmlDictRdr.Name == "YAchseXYZ")
                    {
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionX = xmlDictRdr.Value;
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionY = xmlDictRdr.Value;
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        xmlDictRdr.Read();
                        positionZ = xmlDictRdr.Value;
                        ProNodeAttr travelAttr = new ProNodeAttr("YAchseXYZ");
                        travelAttr.m_values.Add(positionX);
                        travelAttr.m_values.Add(positionY);
                        travelAttr.m_values.Add(positionZ);
                        metaDataNode.addAttr(travelAttr);
                    }
                    else if (xmlDictRdr.Name == "vendor")
                    {
                        xmlDictRdr.Read();
                        vendorName = xmlDictRdr.Value;
                    }
                    else if (xmlDictRdr.Name == "vendorName")
                    {
                        xmlDictRdr.Read();
                        vendorName = xmlDictRdr.Value;
                        ProNodeAttr vendorAttr = new ProNodeAttr("HstName");
                        vendorAttr.m_values.Add(vendorName);
                        metaDataNode.addAttr(vendorAttr);
                    }
                    else if (xmlDictRdr.Name == "artNr")
                    {
                        xmlDictRdr.Read();
                        artikelnummer = xmlDictRdr.Value;
                        ProNodeAttr attrArtikel = new ProNodeAttr("Artikelnummer");
                        attrArtikel.m_values.Add(artikelnummer);
                        metaDataNode.addAttr(attrArtikel);
                    }
                    else if (xmlDictRdr.Name == "shortText")
                    {
                        xmlDictRdr.Read();
                        // Restores the line breaks that getJsonData encoded as "&r&n" and
                        // unescapes backslash-quotes.
                        string shorttext = xmlDictRdr.Value.Replace("&r&n", "\r\n").Replace("\\\"", "\"");
                        kurztext = shorttext;
                        ProNodeAttr shorttextAttr = new ProNodeAttr("Kurztext");
                        shorttextAttr.m_values.Add(shorttext);
                        metaDataNode.addAttr(shorttextAttr);
                    }
                    else if (xmlDictRdr.Name == "longText")
                    {
                        xmlDictRdr.Read();
                        string longText = xmlDictRdr.Value.Replace("&r&n", "\r\n").Replace("\\\"", "\"");
                        langtext = longText;
                        ProNodeAttr longtextAttr = new ProNodeAttr("Langtext");
                        longtextAttr.m_values.Add(longText);
                        metaDataNode.addAttr(longtextAttr);
                    }
                    else if (xmlDictRdr.Name == "connectors")
                    {
                        ProNode anschlussNode = null;
                        string anschlusNodeName = null, anschlusNodeValue = "";
                        while (xmlDictRdr.Read())
                        {
                            if (xmlDictRdr.NodeType == XmlNodeType.EndElement && xmlDictRdr.Name == "connectors")
                                break;

                            if (xmlDictRdr.NodeType == XmlNodeType.Element && xmlDictRdr.Name == "item")
                                anschlussNode = new ProNode("Anschluss");
                            else if (xmlDictRdr.NodeType == XmlNodeType.EndElement && xmlDictRdr.Name == "item")
                            {
                                metaDataNode.addChild(anschlussNode);
                                anschlussNode = null;
                            }
                            else if (xmlDictRdr.NodeType == XmlNodeType.Element)
                                anschlusNodeName = xmlDictRdr.Name;
                            else if (xmlDictRdr.NodeType == XmlNodeType.Text)
                                anschlusNodeValue += xmlDictRdr.Value.Replace("\\\"", "\"");
                            else if (xmlDictRdr.NodeType == XmlNodeType.EndElement)
                            {
                                if (String.IsNullOrEmpty(anschlusNodeName) ||
                                    String.IsNullOrEmpty(anschlusNodeValue))
                                {
                                }
                                else
                                {
                                    ProNodeAttr anschlussAttr = new ProNodeAttr(anschlusNodeName);
                                    anschlussAttr.setValueRaw(anschlusNodeValue);
                                    anschlussNode.addAttr(anschlussAttr);
                                }

                                anschlusNodeName = null;
                                anschlusNodeValue = null;
                            }
                        }
                    }
                    else if (xmlDictRdr.Name == "sharedParams")
                    {
                        ProNode sharedParams_metadataNode = new ProNode("Metadata");
                        ProNode sharedParams_attributeNode = new ProNode("Attributes");
                        sharedParams_metadataNode.addChild(sharedParams_attributeNode);
                        metadataNode_linWebCmd.addChild(sharedParams_metadataNode);

                        ProNode sharedParamsNode = null;
                        string sharedParamNodeName = null, sharedParamNodeValue = "";
                        while (xmlDictRdr.Read())
                        {
                            if (xmlDictRdr.NodeType == XmlNodeType.EndElement && xmlDictRdr.Name == "sharedParams")
                                break;

                            // Each item becomes a node named by its sharedParamName member. An
                            // item without one keeps the empty name and is not added.
                            if (xmlDictRdr.NodeType == XmlNodeType.Element && xmlDictRdr.Name == "item")
                                sharedParamsNode = new ProNode("");
                            else if (xmlDictRdr.NodeType == XmlNodeType.EndElement && xmlDictRdr.Name == "item")
                            {
                                if (sharedParamsNode.m_strName != "")
                                {
                                    sharedParams_attributeNode.addChild(sharedParamsNode);
                                    sharedParamsNode = null;
                                }
                            }
                            else if (xmlDictRdr.NodeType == XmlNodeType.Element)
                                sharedParamNodeName = xmlDictRdr.Name;
                            else if (xmlDictRdr.NodeType == XmlNodeType.Text)
                                sharedParamNodeValue += xmlDictRdr.Value.Replace("\\\"", "\"");
                            else if (xmlDictRdr.NodeType == XmlNodeType.EndElement)
                            {
                                if (String.IsNullOrEmpty(sharedParamNodeName))
                                {
                                }
                                else
                                {
                                    // unitText and name are dropped, sharedParamName sets the node
                                    // name, and every other member becomes an attribute with its
                                    // raw text.
                                    switch (xmlDictRdr.Name)
                                    {
                                        case "sharedParamName":
                                            sharedParamsNode.m_strName = sharedParamNodeValue;
                                            break;
                                        case "unitText":
                                            break;
                                        case "name":
                                            break;
                                        default:
                                            ProNodeAttr sharedParamsAttr = new ProNodeAttr(sharedParamNodeName);
                                            sharedParamsAttr.setValueRaw(sharedParamNodeValue);
                                            sharedParamsNode.addAttr(sharedParamsAttr);
                                            break;
                                    }
                                }

                                sharedParamNodeName = null;
                                sharedParamNodeValue = null;
                            }
                        }
                    }
                }

                // The assembled node goes through the same path as a direct placement request, and
                // its result is this command's result.
                return drawModel(uiApp, metadataNode_linWebCmd);
            }
            catch (Exception e1)
            {
                return new ProNode("Failure");
            }
        }

        public static ProNode linWebCmd_annotate(UIApplication uiApp, ProNode proNode)
        {
            return new ProNode("");
        }

        public static ProNode linWebCmd_collect(UIApplication uiApp, ProNode proNode)
        {
            return new ProNode("");
        }

        /// <summary>
        /// Collects every added id while the single-insertion prompt is open. Once any id has been
        /// collected, it posts two Escape key-down messages to Revit's main window. The prompt then
        /// ends with a cancellation, which drawModel counts as success.
        /// </summary>
        private static void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            DTDrawModelRevit.addedInstances.AddRange(e.GetAddedElementIds());
            if (DTDrawModelRevit.addedInstances.Count < 1)
                return;

            if (ComponentManager.ApplicationWindow != System.IntPtr.Zero)
            {
                WindowsMessaging.PostWindowsMessage((int)ComponentManager.ApplicationWindow, WM_KEYDOWN, VK_ESCAPE, 0);
                WindowsMessaging.PostWindowsMessage((int)ComponentManager.ApplicationWindow, WM_KEYDOWN, VK_ESCAPE, 0);
            }
        }
        /// <summary>
        /// Collects ids only; in this mode the prompt stays open until the user cancels it.
        /// </summary>
        private static void OnDocumentChangedForMultipleInsertions(object sender, DocumentChangedEventArgs e)
        {
            DTDrawModelRevit.addedInstances.AddRange(e.GetAddedElementIds());
        }

        /// <summary>
        /// Builds the fetch address from the request's cadPortalUrl and uuid attributes and
        /// downloads the JSON. It then returns a JSON reader over it, or null if building the
        /// reader throws.
        /// </summary>
        private static XmlDictionaryReader getJsonData(ProNode proNode)
        {
            try
            {
                string uuid = (proNode.getAttrByName("uuid").m_values[0] as string);
                string cadPortalUrl = (proNode.getAttrByName("cadPortalUrl").m_values[0] as string);
                string urlStr = cadPortalUrl + "/autocad/fetch/" + uuid;

                byte[] data = null;
                try
                {
                    WebClient webClient = new WebClient();
                    data = webClient.DownloadData(urlStr);
                    string content = Encoding.Default.GetString(data);
                    // Replaces the two-character escape backslash-n with "&r&n", which the short
                    // and long texts convert back into CRLF.
                    content = content.Replace("\\n", "&r&n");
                    data = Encoding.Default.GetBytes(content);
                    Logger.getByEnum(Logger.ELogFile.eCsModelCreatorWeb).log(Encoding.Default.GetString(data));
                }
                catch { }

                // Default-constructed quotas, so the reader's standard size and depth limits apply
                // to the fetched JSON.
                var quota = new System.Xml.XmlDictionaryReaderQuotas();
                return (JsonReaderWriterFactory.CreateJsonReader(data, quota));
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Serialises ten product fields into one ProductData node, plus the request's Accessories
        /// child when a request is passed. The same string is appended both to the instance's type
        /// and to the instance itself.
        /// </summary>
        private static void addExtensibleStorageData(Document doc, FamilyInstance familyInstance, ModelEntity curModel, ProNode proNode = null)
        {
            ProNode eedNode = new ProNode("ProductData");
            eedNode.addAttr(new ProNodeAttr("Artikelnummer", curModel.artikelnummer));
            eedNode.addAttr(new ProNodeAttr("Kurztext", curModel.kurztextOneLineDashSeparated));
            eedNode.addAttr(new ProNodeAttr("Langtext", curModel.langtext));
            eedNode.addAttr(new ProNodeAttr("HstName", curModel.hstName));
            eedNode.addAttr(new ProNodeAttr("Gewerk", curModel.gewerk));
            eedNode.addAttr(new ProNodeAttr("Titel", curModel.titel));
            eedNode.addAttr(new ProNodeAttr("KatalogKzl", curModel.katalogKzl));
            eedNode.addAttr(new ProNodeAttr("MmdKzl", curModel.mmdKzl));
            eedNode.addAttr(new ProNodeAttr("TgaNumber", curModel.sTgaNumber));
            eedNode.addAttr(new ProNodeAttr("VdiBlattNr", curModel.vdiBlattNbr));

            if (proNode != null)
            {
                ProNode opitonalNode = proNode.findChild("Accessories");
                if (opitonalNode != null)
                    eedNode.addChild(opitonalNode);
            }

            string extraDataVal = eedNode.ToString(false);

            ExtensibleStorageManager.appendToElement(doc, familyInstance.Symbol.Id, "ProductData", extraDataVal);

            ExtensibleStorageManager.appendToElement(doc, familyInstance.Id, "ProductData", extraDataVal);
        }

        /// <summary>
        /// Defines the four text LIN parameters in a family document, plus the flange flag when any
        /// connector of the model is a flange; all are submitted together.
        /// </summary>
        internal static void addSharedParameterInternalDefinitions(UIApplication uiApp, Document familyDocument, ModelEntity model)
        {
            WritingTransaction_InternalDefs wtID = SharedParametersManager.WriteInternalDefs(uiApp, familyDocument)
                                                         .AddParam(ELinParams.LIN_MANUFACTURER, EUnit.eUnitText)
                                                         .AddParam(ELinParams.LIN_ARTICLE_NUMBER, EUnit.eUnitText)
                                                         .AddParam(ELinParams.LIN_SHORT_DESCRIPTION, EUnit.eUnitText)
                                                         .AddParam(ELinParams.LIN_LONG_DESCRIPTION, EUnit.eUnitText);
            // Find returns null when no connector is a flange, so the flange parameter is added
            // only when at least one is.
            if (model.anschluesse.Find(x => x.isFlansch) != null)
                wtID.AddParam(ELinParams.LIN_TYPE_HAS_FLANGES, EUnit.eUnitText);

            wtID
                .Submit(true);
        }
        /// <summary>
        /// Writes the model's manufacturer, article number, one-line short text and long text to
        /// the instance, submitted as one write.
        /// </summary>
        private static void addSharedParameters(UIApplication uiApp, FamilyInstance familyInstance, ModelEntity model)
        {
            WritingTransaction_ToElement wte = SharedParametersManager.WriteToElements(uiApp)
                                                   .AddParam(familyInstance.Id, ELinParams.LIN_MANUFACTURER.ToString(), model.hstName)
                                                   .AddParam(familyInstance.Id, ELinParams.LIN_ARTICLE_NUMBER.ToString(), model.artikelnummer)
                                                   .AddParam(familyInstance.Id, ELinParams.LIN_SHORT_DESCRIPTION.ToString(), model.kurztextOneLineDashSeparated)
                                                   .AddParam(familyInstance.Id, ELinParams.LIN_LONG_DESCRIPTION.ToString(), model.langtext);
            if (model.anschluesse.Find(x => x.isFlansch) != null)
                wte.AddParam(familyInstance.Id, ELinParams.LIN_TYPE_HAS_FLANGES.ToString(), "1", EUnit.eUnitInteger);

            wte.Submit(true);
        }

        /// <summary>
        /// Subscribed only around each replacement and its commit. It removes warnings, then
        /// deletes the elements of every remaining failure and forces a rollback. A commit with
        /// only warnings is let through: the list is empty after deletion, so processing continues.
        /// </summary>
        private static void rollbackOnFailure(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor faProvider = e.GetFailuresAccessor();
            faProvider.DeleteAllWarnings();
            System.Collections.Generic.IList<FailureMessageAccessor> failureMsgs = faProvider.GetFailureMessages();

            bool isViableCase = false;
            foreach (FailureMessageAccessor failure in failureMsgs)
            {
                // Every remaining message is an error, since warnings were deleted first; any one
                // of them makes the case viable for rollback.
                faProvider.DeleteElements(failure.GetFailingElementIds().Cast<ElementId>().ToList());
                isViableCase = true;
            }

            if (isViableCase)
            {
                // Trying to resolve the failure will normally lead to rollback in itself.
                // In some cases rollback needs to be enforced.
                FailureHandlingOptions failureHandlingOptions = faProvider.GetFailureHandlingOptions();
                failureHandlingOptions.SetClearAfterRollback(true);
                faProvider.SetFailureHandlingOptions(failureHandlingOptions);
                faProvider.ResolveFailures(failureMsgs);
                e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
            }
            else
            {
                // No errors remained, so Revit continues processing and the commit is kept.
                e.SetProcessingResult(FailureProcessingResult.Continue);
            }
        }
    }
}
