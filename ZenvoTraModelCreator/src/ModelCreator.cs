/*
 * Builds a Revit family for one product model and either saves it to an export path or loads it
 * into the active project as the "Standard" type. getFamily first looks for an already loaded
 * family whose name equals an id computed from the model, and returns that family's "Standard"
 * symbol if it finds one. Otherwise it creates a family document and imports one DWG per detail
 * level or space. It aligns and converts that geometry, sets the visibility per detail level,
 * writes parameters, and adds connectors in separate transactions. All helpers share one
 * dictionary of GeoInfo records keyed by GeoInfo.GI. The call order matters, because the rotation
 * and centering steps rewrite the model's connector data, which connector creation reads later.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.LevelOfGeometry;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using static pelriVio.UtilsMirror.General.Logging.Logger;

namespace ZenvoTra.ModelCreator
{
    /// <summary>
    /// Owns no document state of its own: each getFamily call works on a fresh family document and
    /// a per-call GeoInfo dictionary, so only the UI application is kept between calls.
    /// </summary>
    class ModelCreator
    {
        /// <summary>
        /// Used to reach the Revit application for document creation, geometry factories and the
        /// active project that receives the loaded family.
        /// </summary>
        private UIApplication uiApp { get; set; }
        public ModelCreator(UIApplication uiApp)
        {
            this.uiApp = uiApp;
        }

        /// <summary>
        /// Holds the per-DWG state of one geometry layer: its source path, the import it produced,
        /// the free-form solids or model curves derived from it, and the visibility and subcategory
        /// chosen for them.
        /// </summary>
        class GeoInfo
        {
            /// <summary>
            /// Full path of the DWG for this layer; an empty or null path means tryToImport imports
            /// nothing and the layer stays absent.
            /// </summary>
            public string dwgPath;
            /// <summary>
            /// Set by tryToImport; null when nothing was imported, which importDwgs uses to skip
            /// the rest of the setup for this layer.
            /// </summary>
            public ElementId elementId = null;
            /// <summary>
            /// Created only once something exists for the layer (an import or the product-space
            /// box); the visibility methods check it for null before they touch the detail-level
            /// flags.
            /// </summary>
            public FamilyElementVisibility visibility = null;
            /// <summary>
            /// Null means the geometry stays in the family's main category; otherwise setVisibility
            /// moves the free-form solids into this subcategory.
            /// </summary>
            public Category targetCategory = null;
            public ImportInstance importInstance = null;
            /// <summary>
            /// Solids made from the import; for the space and symbol layers these replace the
            /// import, which deleteImportInstances then removes.
            /// </summary>
            public IEnumerable<GenericForm> freeFormElements = null;
            public ModelCurveArray modelCurves = null;
            /// <summary>
            /// Keys of the geometry dictionary: Fein, Grob and Symbol map to fine, medium and
            /// coarse display, the space kinds and Herstellerdetail to their own subcategories.
            /// </summary>
            public enum GI { Fein, Grob, Symbol, Produktraum, Bedienraum, Einbringraum, Montageraum, Herstellerdetail };
            public GeoInfo(string dwgPath) { this.dwgPath = dwgPath; }
            public GeoInfo(GeoInfo other)
            {
                dwgPath = other.dwgPath;
                elementId = other.elementId;
                dwgPath = other.dwgPath;
                dwgPath = other.dwgPath;
                dwgPath = other.dwgPath;
                dwgPath = other.dwgPath;
                dwgPath = other.dwgPath;
                dwgPath = other.dwgPath;
            }
            /// <summary>
            /// Deletes every element this layer owns from its document and clears the references,
            /// so later isPresent calls report false and setVisibility skips the layer; must run
            /// inside an open transaction.
            /// </summary>
            public void deleteFromDoc()
            {
                if (importInstance != null)
                {
                    importInstance.Document.Delete(importInstance.Id);
                    importInstance = null;
                }
                if (freeFormElements != null)
                {
                    foreach (var e in freeFormElements)
                    {
                        e.Document.Delete(e.Id);
                    }
                    freeFormElements = null;
                }
                if (modelCurves != null)
                {
                    foreach (DetailCurve e in modelCurves)
                    {
                        e.Document.Delete(e.Id);
                    }
                    modelCurves = null;
                }

            }
            /// <summary>
            /// True when the layer has any geometry in the document: an import, at least one
            /// free-form solid, or at least one model curve. Null and empty collections both count
            /// as absent.
            /// </summary>
            public bool isPresent()
            {
                return importInstance != null || (freeFormElements != null && freeFormElements.Count() > 0) || (modelCurves != null && modelCurves.Size > 0);
            }
        }

        /// <summary>
        /// Name of the one family type that is created, searched for on reuse, and loaded from the
        /// saved file.
        /// </summary>
        private const String DEFAULT_TYPE_NAME = "Standard";
        /// <summary>
        /// Returns the "Standard" symbol of the family for this model, either reused from the
        /// document or newly built and loaded. It returns null when no family document could be
        /// created, when the geometry step throws, when an export path is set, or when loading
        /// fails on every attempt. With bGeometryLowDetailOnly the fine DWG is not imported, and
        /// the flag also goes into the family id.
        /// </summary>
        public FamilySymbol getFamily(ModelEntity model, Document uiDoc, bool bGeometryLowDetailOnly = false)
        {

            // Whatever is registered with the cleaner (the family document and the temporary .rfa
            // files) is handed to its Dispose, which runs on every return path out of this block.
            using (Cleaner cleaner = new Cleaner())
            {
                String sHstName = model.hstName;
                String sArtNr = model.artikelnummer;
                String sLangtext = model.langtext;
                String sDwgPath = model.fullDwgPath;
                String sDwgPathEinfach = model.fullDwgPathEinfach;
                String sDwgPathSymbol = model.fullDwgPathSymbol;
                String sDwgPathProduktraum = model.fullDwgPath_11_Produktraum;
                String sDwgPathBedienraum = model.fullDwgPath_12_Bedienraum;
                String sDwgPathEinbringraum = model.fullDwgPath_13_Einbringraum;
                String sDwgPathMontageraum = model.fullDwgPath_14_Montageraum;
                String sDwgPathHerstellerdetail = model.fullDwgPath_20_Herstellerdetail;

                String sDwgFileName = Path.GetFileName(sDwgPath);
                String sDwgFileNameSingle = Path.GetFileName(sDwgPathEinfach);
                String sDwgFileNameSymbol = Path.GetFileName(sDwgPathSymbol);
                String sDwgFileNameProduct = Path.GetFileName(sDwgPathProduktraum);
                String sDwgFileNameOperator = Path.GetFileName(sDwgPathBedienraum);
                String sDwgFileNameInsert = Path.GetFileName(sDwgPathEinbringraum);
                String sDwgFileNameAssembly = Path.GetFileName(sDwgPathMontageraum);
                String sDwgFileNameDetail = Path.GetFileName(sDwgPathHerstellerdetail);
                String sAccessoryList = model.artikelnummernAccessories;

                // The id becomes the family name for reuse and the base of the temporary file
                // name, so any field that goes into it separates otherwise equal families.
                String sId = LinFamilyId.createId(sHstName,
                                                  sArtNr,
                                                  model.kurztextOneLineDashSeparated,
                                                  sAccessoryList,
                                                  sDwgFileName,
                                                  sDwgFileNameSingle,
                                                  sDwgFileNameSymbol,
                                                  model.geometryHash,
                                                  bGeometryLowDetailOnly);
                //  See if the family is already loaded and if a new type file was saved earlier:

                if (!String.IsNullOrEmpty(sHstName))
                {
                    // Reuse is attempted only when a manufacturer name is set; without one a new
                    // family is always built.
                    var filter = new FilteredElementCollector(uiDoc).OfClass(typeof(Family));

                    var resultingFamilies = filter.Where(element => element.Name == sId);

                    var familiesFound = resultingFamilies.ToList();

                    foreach (Element element in familiesFound)
                    {
                        Family family = element as Family;

                        if (family != null)
                        {
                            var symbolIds = family.GetFamilySymbolIds();

                            foreach (ElementId symbolId in symbolIds)
                            {
                                // Only the type named "Standard" is returned; a family with a
                                // matching name but no such type falls through to building a new
                                // family.
                                FamilySymbol curSymbol = uiDoc.GetElement(symbolId) as FamilySymbol;
                                if (curSymbol.Name == DEFAULT_TYPE_NAME)
                                {
                                    return curSymbol;
                                }
                            }
                        }
                    }
                }



                // The entity-based creation is preferred; the legacy path is tried when the entity
                // is invalid or that creation returns null.
                Document familyDocument = null;
                if( model.familyCreatorEntity.IsValid )
                    familyDocument = FamilyCreator.CreateFamilyDocument(uiApp, model.familyCreatorEntity);
                if(null == familyDocument)
                    familyDocument = FamilyCreator.CreateFamilyDocumentLegacy(uiApp, model);
                if (familyDocument == null)
                {
                    return null;
                }
                // Registering here ties the family document's cleanup to the using block,
                // including the early returns below.
                cleaner.addRevitDocument(familyDocument);

                // A missing reference-level view is only logged; the later steps still run, with a
                // null view passed to the imports and bounding-box calls.
                View view = getView(familyDocument);
                if (view == null)
                {
                    Logger.getByEnum(ELogFile.eCsModelCreator).log("ERROR: getView() failed getting the reference plane. No plane with name \"Referenzebene\", \"Ref.-Ebene\" or \"Ref. Level\" found");
                }

                Autodesk.Revit.Creation.FamilyItemFactory factory = familyDocument.FamilyCreate;
                Autodesk.Revit.Creation.Application app = uiApp.Application.Create;
                // Seven layers are set up; Einbringraum has no entry, and importDwgs skips it as
                // well.
                Dictionary<GeoInfo.GI, GeoInfo> geoInfos = new Dictionary<GeoInfo.GI, GeoInfo>();
                geoInfos[GeoInfo.GI.Fein] = new GeoInfo(sDwgPath);
                geoInfos[GeoInfo.GI.Grob] = new GeoInfo(sDwgPathEinfach);
                geoInfos[GeoInfo.GI.Symbol] = new GeoInfo(sDwgPathSymbol);
                geoInfos[GeoInfo.GI.Produktraum] = new GeoInfo(sDwgPathProduktraum);
                geoInfos[GeoInfo.GI.Bedienraum] = new GeoInfo(sDwgPathBedienraum);
                geoInfos[GeoInfo.GI.Montageraum] = new GeoInfo(sDwgPathMontageraum);
                geoInfos[GeoInfo.GI.Herstellerdetail] = new GeoInfo(sDwgPathHerstellerdetail);
                // Pipe accessories get special handling twice below: their product space is taken
                // from the coarse DWG, and an empty conversion result drops the product-space
                // import.
                bool isPipeAccessory = familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory;
                using (LinTransaction transaction = TransactionManager.getTransaction(familyDocument, "Create Model", true))
                {
                    try
                    {
                        // Makes sure the "Standard" type exists before any geometry or parameter
                        // is written, so values set through the family manager land on that type.
                        createType(ref familyDocument);

                        // For a pipe accessory the coarse DWG is imported a second time as the
                        // product space, but only when a coarse path is set.
                        if (isPipeAccessory && !string.IsNullOrWhiteSpace(geoInfos[GeoInfo.GI.Grob].dwgPath))
                            geoInfos[GeoInfo.GI.Produktraum].dwgPath = geoInfos[GeoInfo.GI.Grob].dwgPath;

                        // The order of the next steps matters: rotation and centering move the
                        // imports before they are turned into solids, and both rewrite the model's
                        // first connector, which createAnschluss reads later.
                        importDwgs(familyDocument, view, geoInfos, bGeometryLowDetailOnly);

                        rotateIfNecessary(familyDocument, geoInfos, model);
                        centerOnOnlyConnectorIfNecessary(familyDocument, geoInfos, model);

                        // Only the space and symbol layers become free-form solids here; fine and
                        // coarse stay as imports.
                        transformImportInstanceToGeometry(geoInfos);
                        deleteImportInstances(geoInfos);

                        // If the product-space DWG yielded no solids, its import is removed so
                        // that ensureProductSpace can decide about a replacement.
                        if (isPipeAccessory && ( geoInfos[GeoInfo.GI.Produktraum].freeFormElements == null || geoInfos[GeoInfo.GI.Produktraum].freeFormElements.Count() == 0))
                        {
                            geoInfos[GeoInfo.GI.Produktraum].importInstance?.Document?.Delete(geoInfos[GeoInfo.GI.Produktraum].importInstance.Id);
                            geoInfos[GeoInfo.GI.Produktraum].importInstance = null;
                        }

                        // Adds a box around the fine or coarse geometry when the product space
                        // still has neither an import nor solids.
                        ensureProductSpace(familyDocument, view, geoInfos, model);

                        // Manufacturer-browser models drop the space layers and use the fallback
                        // visibility scheme; all others keep the spaces in their own
                        // subcategories.
                        if (model.isHerstellerBrowser)
                            determineVisibilityHersteller(familyDocument, geoInfos);
                        else
                            determineVisibilityLinear(familyDocument, geoInfos);
                        // Applies the flags and subcategories chosen above; it has to follow the
                        // determine step, which only fills in the GeoInfo records.
                        setVisibility(familyDocument, geoInfos);

                        if (!model.dontWriteLinParameters)
                        {
                            DTDrawModelRevit.addSharedParameterInternalDefinitions(uiApp, familyDocument, model);
                            if (model.sharedParametersProNode != null)
                            {
                                SharedParametersManager.WriteInternalDefs(uiApp, familyDocument)
                                    .ViaProNode(model.sharedParametersProNode)
                                    .Submit(true);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in the geometry steps ends the whole call with null after a
                        // message box and a log entry; the transaction is left without a commit.
                        string msg = string.Format("Dwg import failed for art.no. \"{0}\"  with short description \"{1}\"", sArtNr, model.kurztextOneLineDashSeparated);
                        MessageBox.Show(msg, "ProductTool - Error", MessageBoxButton.OK);
                        Logger.getByEnum(ELogFile.eCsModelCreator).log(e.Message);
                        Logger.getByEnum(ELogFile.eCsModelCreator).log(e.StackTrace);
                        return null;
                    }
                    // The manufacturer name and article number go into the two built-in family
                    // parameters given by these numeric ids, and each is written only when
                    // non-empty.
                    FamilyManager mgr = familyDocument.FamilyManager;
                    BuiltInParameter R = (BuiltInParameter)(-1010108);
                    BuiltInParameter A = (BuiltInParameter)(-1010109);
                    FamilyParameter nameParam = mgr.get_Parameter(R);
                    FamilyParameter artNrParam = mgr.get_Parameter(A);
                    if (!String.IsNullOrEmpty(sHstName))
                        mgr.Set(nameParam, sHstName);
                    if (!String.IsNullOrEmpty(sArtNr))
                        mgr.Set(artNrParam, sArtNr);
                    // The condition reduces to: the model is an air terminal, or its entity
                    // category is duct terminal, or the downward room-calculation-point option is
                    // set, or the opposing-connector option is set.
                    if ( !(model.revitFamilyCategory != ModelEntity.RevitFamilyCategories.AIR_TERMINAL && model.familyCreatorEntity.builtInCategory != BuiltInCategory.OST_DuctTerminal
                           && !model.familyCreatorEntity.IsOptionSet(FamilyCreatorEntity.ELinearOptions.eOptionSetRoomCalculationPointDownwards))
                         || model.familyCreatorEntity.IsOptionSet(FamilyCreatorEntity.ELinearOptions.eOptionSetRoomCalculationPointOpposingConnector))
                    {
                        // The family parameter with this numeric id is set to 1, and then the
                        // first spatial calculation point in the family is moved.
                        var roomCalcParam = familyDocument.OwnerFamily.get_Parameter((BuiltInParameter)(-1114399));
                        if (roomCalcParam != null)
                        {
                            roomCalcParam.Set(1);
                            var point = new FilteredElementCollector(familyDocument).OfClass(typeof(SpatialElementCalculationPoint)).Cast<SpatialElementCalculationPoint>().ToList().FirstOrDefault();
                            if (point != null)
                            {
                                // Default position is one foot straight below the family origin.
                                point.Position = new XYZ(0, 0, -1);
                                // With the opposing option and exactly one connector, the point
                                // goes to the negated connector normal. For example, x axis
                                // (1,0,0) and y axis (0,1,0) give the cross product (0,0,1) and
                                // the point (0,0,-1).
                                if (model.familyCreatorEntity.IsOptionSet(FamilyCreatorEntity.ELinearOptions.eOptionSetRoomCalculationPointOpposingConnector) && model.anschluesse.Count == 1)
                                {
                                    point.Position = -(model.anschluesse[0].xAchse.CrossProduct(model.anschluesse[0].yAchse));
                                }
                            }
                        }
                    }
                    // The handler is attached only for this commit, so lost-ACIS-object warnings
                    // from the DWG conversion are dropped here and nowhere else.
                    ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing += handleWarningEvents;
                    transaction.commit();
                    ModelCreatorApp.uiControlledApp.ControlledApplication.FailuresProcessing -= handleWarningEvents;
                }

                // Counts connectors that could not be built; createAnschluss increments it through
                // the ref parameter.
                int iErrorCounter = 0;

                XYZ normalVectorOfConnectionOne = null;
                XYZ normalVectorOfConnectionTwo = null;
                XYZ originOfConnectionOne = null;
                XYZ originOfConnectionTwo = null;
                ConnectorElement connectorElementOne = null;
                ConnectorElement connectorElementTwo = null;
                // Counts connectors that were actually created, whatever their number; the linking
                // step below needs exactly two.
                int connectorCounter = 0;

                // Each connector is created and committed in its own transaction inside
                // createAnschluss, after the geometry transaction has been committed.
                foreach (AnschlussEntity curAnschluss in model.anschluesse)
                {
                    XYZ normalVector = null;
                    XYZ origin = null;
                    int iConnectorId = 0;
                    // The last argument tells createAnschluss whether this is the only connector,
                    // which enables the air-terminal parameter setup.
                    ConnectorElement connectorElement = createAnschluss(curAnschluss, familyDocument, factory, app, ref iErrorCounter, ref normalVector, ref origin, ref iConnectorId, model, model.anschluesse.Count == 1);
                    // Only connectors whose point number is 1 or 2 are remembered; a connector
                    // that failed inside the factory keeps the id 0 and is not recorded.
                    if (iConnectorId == 1)
                    {
                        normalVectorOfConnectionOne = normalVector;
                        originOfConnectionOne = origin;
                        connectorElementOne = connectorElement;
                    }
                    if (iConnectorId == 2)
                    {
                        normalVectorOfConnectionTwo = normalVector;
                        originOfConnectionTwo = origin;
                        connectorElementTwo = connectorElement;
                    }
                    if (connectorElement != null)
                        connectorCounter++;
                }

                // Lines are drawn only when the symbol import still exists. deleteImportInstances
                // removed it if solids were made from it, and a fine or coarse import is also
                // required.
                using (LinTransaction transaction = TransactionManager.getTransaction(familyDocument, "Extend connector connections", true))
                {
                    if (geoInfos[GeoInfo.GI.Fein].importInstance != null || geoInfos[GeoInfo.GI.Grob].importInstance != null)
                    {
                        if (geoInfos[GeoInfo.GI.Symbol].importInstance != null)
                        {
                            extendConnectorConnection(familyDocument, model, geoInfos[GeoInfo.GI.Symbol].importInstance, geoInfos[GeoInfo.GI.Symbol].visibility);
                        }
                    }
                    transaction.commit();
                }

                // Compares the normals of connectors 1 and 2 at their origins; any of them can be
                // null here when a connector was missing or had no face.
                bool bNormalsAreOpposite = Utils.areNormalsOpposite(originOfConnectionOne,
                    normalVectorOfConnectionOne,
                    originOfConnectionTwo,
                    normalVectorOfConnectionTwo);

                // Mechanical equipment and pipe accessories with opposite connector normals get
                // their part-type parameter, given by this numeric id, set to 4.
                if ((model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT || model.familyCreatorEntity.builtInCategory == BuiltInCategory.OST_PipeAccessory) && bNormalsAreOpposite)
                {
                    //  Set family part type:
                    using (LinTransaction transaction = TransactionManager.getTransaction(familyDocument, "Set Family PartType", true))
                    {
                        FamilyManager mgr = familyDocument.FamilyManager;

                        Parameter PartTypeParameter = familyDocument.OwnerFamily.get_Parameter((BuiltInParameter)(-1114206));

                        PartTypeParameter.Set(4);

                        transaction.commit();
                    }
                }

                using (LinTransaction transaction = TransactionManager.getTransaction(familyDocument, "Set Family PartType", true))
                {
                    // Linking needs exactly two connectors that were actually created, and they
                    // must be connectors 1 and 2.
                    if (connectorCounter == 2 && connectorElementOne != null && connectorElementTwo != null)
                    {
                        // A model with this insulation name is linked whatever its category or
                        // connector directions.
                        if (model.tecInsNameHz == "H_14")
                        {
                            connectorElementOne.SetLinkedConnectorElement(connectorElementTwo);
                        }
                        else
                        {
                            // In all other cases the connectors are linked only for duct or pipe
                            // accessory families whose two normals point in opposite directions.
                            ElementId af = familyDocument?.OwnerFamily?.FamilyCategoryId;
                            bool b1 = bNormalsAreOpposite && af == new ElementId(BuiltInCategory.OST_DuctAccessory);
                            bool b2 = bNormalsAreOpposite && af == new ElementId(BuiltInCategory.OST_PipeAccessory);
                            if (b1 || b2)
                            {
                                connectorElementOne.SetLinkedConnectorElement(connectorElementTwo);
                            }
                        }
                    }
                    transaction.commit();
                }

                // Reports the failed connectors once, after all were attempted; the family is
                // still saved and loaded.
                if (iErrorCounter > 0)
                    MessageBox.Show(iErrorCounter.ToString() + " Anschlüsse konnten nicht erstellt werden.", "ProductTool - Warnung", MessageBoxButton.OK);

                Random rnd = new Random();

                String sTargetPath = "";
                FamilySymbol loadingResult = null;
                int iCounter = 0;
                // Without an article number up to five save-and-load attempts are made, with one
                // only one.
                int iMax = String.IsNullOrEmpty(sArtNr) ? 5 : 1;
                String sSuggestedFamilyName = sId;
                SaveAsOptions saveAsOptions = new SaveAsOptions();
                // Overwriting lets a leftover temporary file from an earlier run with the same
                // name be replaced.
                saveAsOptions.OverwriteExistingFile = true;
                // An export path switches from loading into the project to writing an .rfa file;
                // in that case loadingResult stays null and the method returns null.
                if (!String.IsNullOrEmpty(model.rfaExportPath))
                {
                    saveAsOptions.MaximumBackups = 1;
                    sTargetPath = model.rfaExportPath + ".rfa";
                    familyDocument.SaveAs(sTargetPath, saveAsOptions);
                    // PathName is read back after SaveAs: the path the document actually got. The
                    // exported file is the result, so it is not handed to the cleaner.
                    sTargetPath = familyDocument.PathName;
                    if (!String.IsNullOrEmpty(sTargetPath))
                    {
                        //  That worked; just leave ahead.
                    }
                    else
                    {
                        // An empty path after saving clears the model's export path, so callers
                        // can see that the export did not happen.
                        model.rfaExportPath = "";
                    }
                }
                else
                {
                    // Each retry appends one more '#', so an id "X" is tried as X.rfa, then
                    // X#.rfa, then X##.rfa, up to the attempt limit.
                    while (loadingResult == null && iCounter < iMax)
                    {
                        if (iCounter > 0)
                            sSuggestedFamilyName += "#";
                        iCounter++;
                        sTargetPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), sSuggestedFamilyName + ".rfa");
                        familyDocument.SaveAs(sTargetPath, saveAsOptions);
                        sTargetPath = familyDocument.PathName;
                        // The temporary file is registered for cleanup right away, so it is handed
                        // to the cleaner whether or not the load succeeds.
                        cleaner.addFile(sTargetPath);
                        // Loading needs a transaction on the active project; it is committed only
                        // when a symbol came back, otherwise it is disposed uncommitted and the
                        // loop tries again.
                        using (LinTransaction transaction = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Modell laden", true))
                        {
                            uiDoc.LoadFamilySymbol(sTargetPath, DEFAULT_TYPE_NAME, out loadingResult);
                            if (loadingResult != null)
                                transaction.commit();
                        }
                    }
                }

                return loadingResult;
            }
        }

        /// <summary>
        /// Draws a straight model line between two points on a sketch plane that contains it, with
        /// the given detail-level visibility. Coincident points draw nothing.
        /// </summary>
        private void createModelLine(Document familyDocument, XYZ point1, XYZ point2, FamilyElementVisibility visibility)
        {
            Autodesk.Revit.Creation.FamilyItemFactory factory = familyDocument.FamilyCreate;
            if (point2.PointIsAlmostEqualTo(point1))
                return;
            XYZ zAxis = (point2 - point1).Normalize();
            // Sum of the direction's horizontal parts; near zero means the line is almost
            // vertical.
            double dBetrag = Math.Abs(zAxis.X) + Math.Abs(zAxis.Y);
            // The helper axis must not be parallel to the line, or the cross product below would
            // be zero. Vertical lines use Y instead of Z.
            XYZ baseLine = (dBetrag > 0.001) ? XYZ.BasisZ : XYZ.BasisY;
            XYZ xAxis = zAxis.CrossProduct(baseLine).Normalize();
            // The plane's normal is perpendicular to the line, so the line lies in the plane. For
            // example, a line along X gives (1,0,0)×(0,0,1) = (0,-1,0), the XZ plane; a line along
            // Z gives (0,0,1)×(0,1,0) = (-1,0,0), the YZ plane.
            Plane newSketchPlane = Plane.CreateByNormalAndOrigin(xAxis, point1);
            SketchPlane skplane = SketchPlane.Create(familyDocument, newSketchPlane);
            Line connectionLine = Line.CreateBound(point1, point2);
            ModelCurve modelCurve = factory.NewModelCurve(connectionLine, skplane);
            modelCurve.SetVisibility(visibility);
        }
        /// <summary>
        /// For each connector lying outside the symbol's bounding box, draws a model line from the
        /// box face back to the connector, so the coarse symbol visibly reaches its connectors. The
        /// caller must have an open transaction.
        /// </summary>
        private void extendConnectorConnection(Document familyDocument, ModelEntity model, ImportInstance symbolInstance, FamilyElementVisibility visibility)
        {
            if (familyDocument == null || symbolInstance == null)
                return;
            var app = uiApp.Application.Create;
            View view = getView(familyDocument);
            // The box is taken in the reference-level view that getView finds, which is the same
            // lookup the imports used.
            BoundingBoxXYZ bbox = symbolInstance.get_BoundingBox(view);
            XYZ mitte = 0.5 * (bbox.Max + bbox.Min);

            // dEps rejects directions nearly parallel to a face, which would give a huge step
            // length; dEps2 (0.01 ft) is the tolerance for "outside" and for the hit point lying
            // on the face.
            double dEps = 0.001;
            double dEps2 = 0.01;
            foreach (AnschlussEntity curAnschluss in model.anschluesse)
            {
                // Fastening points get no extension line.
                if (curAnschluss.rohrKanalElektro == AnschlussEntity.ERohrKanalElektro.eBefestigung)
                    continue;
                // Connector origins are stored in millimetres; the box is in feet.
                XYZ anschlussOrigin = new XYZ(Utils.MMtoFT(curAnschluss.ursprung.X), Utils.MMtoFT(curAnschluss.ursprung.Y), Utils.MMtoFT(curAnschluss.ursprung.Z));
                // The X faces are tried first. A hit draws a line and moves on to the next
                // connector, and a hit point off the face skips the connector. A direction almost
                // perpendicular to X falls through to the Y checks.
                if (anschlussOrigin.X > bbox.Max.X + dEps2)
                {
                    // Connector direction is the normal of its x and y axes; only the direction
                    // matters here, so the axes need no unit conversion.
                    XYZ zRichtung = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse).Normalize();
                    if (Math.Abs(zRichtung.X) > dEps)
                    {
                        // Distance along the direction from the origin back to the face plane.
                        // Example: origin X 1.5 ft, box max X 1.0 ft, direction (1,0,0): length
                        // 0.5, end point on the X = 1.0 face.
                        double dLaenge = Math.Abs((anschlussOrigin.X - bbox.Max.X) / zRichtung.X);
                        double yPunkt = anschlussOrigin.Y - zRichtung.Y * dLaenge;
                        // The hit point must lie within the face's Y range, with tolerance;
                        // otherwise the connector is skipped rather than tried against another
                        // face.
                        if (yPunkt > bbox.Max.Y + dEps2 || yPunkt < bbox.Min.Y - dEps2)
                            continue;
                        // The end point is the origin stepped back against the direction, with X
                        // snapped exactly onto the face.
                        var xyzLinienEnde = app.NewXYZ(bbox.Max.X, yPunkt, anschlussOrigin.Z - zRichtung.Z * dLaenge);
                        createModelLine(familyDocument, xyzLinienEnde, anschlussOrigin, visibility);
                        continue;
                    }
                }
                else if (anschlussOrigin.X < bbox.Min.X - dEps2)
                {
                    XYZ zRichtung = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse).Normalize();
                    if (Math.Abs(zRichtung.X) > dEps)
                    {
                        double dLaenge = Math.Abs((anschlussOrigin.X - bbox.Min.X) / zRichtung.X);
                        double yPunkt = anschlussOrigin.Y - zRichtung.Y * dLaenge;
                        if (yPunkt > bbox.Max.Y + dEps2 || yPunkt < bbox.Min.Y - dEps2)
                            continue;
                        var xyzLinienEnde = app.NewXYZ(bbox.Min.X, yPunkt, anschlussOrigin.Z - zRichtung.Z * dLaenge);
                        createModelLine(familyDocument, xyzLinienEnde, anschlussOrigin, visibility);
                        continue;
                    }
                }

                // The Y faces follow the same scheme, checking the hit point's X range.
                if (anschlussOrigin.Y > bbox.Max.Y + dEps2)
                {
                    XYZ zRichtung = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse).Normalize();
                    if (Math.Abs(zRichtung.Y) > dEps)
                    {
                        double dLaenge = Math.Abs((anschlussOrigin.Y - bbox.Max.Y) / zRichtung.Y);
                        double xPunkt = anschlussOrigin.X - zRichtung.X * dLaenge;
                        if (xPunkt > bbox.Max.X + dEps2 || xPunkt < bbox.Min.X - dEps2)
                            continue;
                        var xyzLinienEnde = app.NewXYZ(xPunkt, bbox.Max.Y, anschlussOrigin.Z - zRichtung.Z * dLaenge);
                        createModelLine(familyDocument, xyzLinienEnde, anschlussOrigin, visibility);
                        continue;
                    }
                }
                else if (anschlussOrigin.Y < bbox.Min.Y - dEps2)
                {
                    XYZ zRichtung = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse).Normalize();
                    if (Math.Abs(zRichtung.Y) > dEps)
                    {
                        double dLaenge = Math.Abs((anschlussOrigin.Y - bbox.Min.Y) / zRichtung.Y);
                        double xPunkt = anschlussOrigin.X - zRichtung.X * dLaenge;
                        if (xPunkt > bbox.Max.X + dEps2 || xPunkt < bbox.Min.X - dEps2)
                            continue;
                        var xyzLinienEnde = app.NewXYZ(xPunkt, bbox.Min.Y, anschlussOrigin.Z - zRichtung.Z * dLaenge);
                        createModelLine(familyDocument, xyzLinienEnde, anschlussOrigin, visibility);
                        continue;
                    }
                }

                // The Z faces are tried last and check both X and Y of the hit point, because they
                // are the last fallback.
                if (anschlussOrigin.Z > bbox.Max.Z + dEps2)
                {
                    XYZ zRichtung = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse).Normalize();
                    if (Math.Abs(zRichtung.Z) > dEps)
                    {
                        double dLaenge = Math.Abs((anschlussOrigin.Z - bbox.Max.Z) / zRichtung.Z);
                        double xPunkt = anschlussOrigin.X - zRichtung.X * dLaenge;
                        if (xPunkt > bbox.Max.X + dEps2 || xPunkt < bbox.Min.X - dEps2)
                            continue;
                        double yPunkt = anschlussOrigin.Y - zRichtung.Y * dLaenge;
                        if (yPunkt > bbox.Max.Y + dEps2 || yPunkt < bbox.Min.Y - dEps2)
                            continue;
                        var xyzLinienEnde = app.NewXYZ(xPunkt, yPunkt, bbox.Max.Z);
                        createModelLine(familyDocument, xyzLinienEnde, anschlussOrigin, visibility);
                    }
                }
                else if (anschlussOrigin.Z < bbox.Min.Z - dEps2)
                {
                    XYZ zRichtung = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse).Normalize();
                    if (Math.Abs(zRichtung.Z) > dEps)
                    {
                        double dLaenge = Math.Abs((anschlussOrigin.Z - bbox.Min.Z) / zRichtung.Z);
                        double xPunkt = anschlussOrigin.X - zRichtung.X * dLaenge;
                        if (xPunkt > bbox.Max.X + dEps2 || xPunkt < bbox.Min.X - dEps2)
                            continue;
                        double yPunkt = anschlussOrigin.Y - zRichtung.Y * dLaenge;
                        if (yPunkt > bbox.Max.Y + dEps2 || yPunkt < bbox.Min.Y - dEps2)
                            continue;
                        var xyzLinienEnde = app.NewXYZ(xPunkt, yPunkt, bbox.Min.Z);
                        createModelLine(familyDocument, xyzLinienEnde, anschlussOrigin, visibility);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a new family document from the first listed template file that exists in Revit's
        /// family template folder; returns null if none of them exists or the list is empty.
        /// </summary>
        private Document createFamilyDocumentViaTemplateFromRevitDir(List<string> mechanicalTemplates)
        {
            Document document = null;
            string familyTemplatePath = uiApp.Application.FamilyTemplatePath;

            foreach (string mechTemplate in mechanicalTemplates)
            {
                string inUse = System.IO.Path.Combine(familyTemplatePath, mechTemplate);
                if (System.IO.File.Exists(inUse))
                {
                    document = uiApp.Application.NewFamilyDocument(inUse);
                    break;
                }
            }

            return document;
        }

        /// <summary>
        /// Returns the first non-template floor plan named like a reference level in one of the
        /// three spellings it checks, or null when there is none.
        /// </summary>
        private View getView(Document familyDocument)
        {
            View view = null;
            List<Element> allElements = new List<Element>();
            Autodesk.Revit.DB.FilteredElementCollector collector = new Autodesk.Revit.DB.FilteredElementCollector(familyDocument);
            allElements.AddRange(collector.OfClass(typeof(View)).ToElements());

            foreach (View curView in allElements)
            {
                // Template views and other view types are skipped even if their name matches.
                if (curView.IsTemplate || curView.ViewType != ViewType.FloorPlan)
                    continue;
                if ((curView.Name == "Ref. Level") || (curView.Name == "Referenzebene") || (curView.Name == "Ref.-Ebene"))
                {
                    view = curView;
                    break;
                }
            }
            return view;
        }

        /// <summary>
        /// Failure-processing handler attached only during the model commit in getFamily.
        /// </summary>
        private void handleWarningEvents(object sender, FailuresProcessingEventArgs e)
        {
            Autodesk.Revit.DB.FailuresAccessor fa = e.GetFailuresAccessor();
            IList<Autodesk.Revit.DB.FailureMessageAccessor> failures = fa.GetFailureMessages();
            foreach (FailureMessageAccessor failure in failures)
            {
                FailureDefinitionId fId = failure.GetFailureDefinitionId();
                // Only this import warning is removed; every other failure is left to Revit's
                // normal processing.
                if (fId == BuiltInFailures.ImportFailures.LostAcisObjectsOnImport)
                    fa.DeleteWarning(failure);
            }
        }

        /// <summary>
        /// Creates one connector in its own transaction. A 1 mm disk is extruded so that its front
        /// face lies on the connector origin, and the connector is hosted on that face and then
        /// turned to the requested axes. It returns the connector, or null on failure, and writes
        /// the normal, origin and point number back through the ref parameters.
        /// </summary>
        private ConnectorElement createAnschluss(AnschlussEntity curAnschluss, Document familyDocument, Autodesk.Revit.Creation.FamilyItemFactory factory, Autodesk.Revit.Creation.Application app, ref int iErrorCounter, ref XYZ normalVector, ref XYZ connectorOrigin, ref int iConnectorId, ModelEntity model, bool bOnlyConnector)
        {
            ConnectorElement out_Connector = null;
            using (LinTransaction transaction = TransactionManager.getTransaction(familyDocument, "Anschluss einfuegen", true))
            {

                // The connector position and axes are converted from millimetres to feet; the axes
                // are normalized right after, so their scaling has no effect.
                XYZ origin = new XYZ(Utils.MMtoFT(curAnschluss.ursprung.X), Utils.MMtoFT(curAnschluss.ursprung.Y), Utils.MMtoFT(curAnschluss.ursprung.Z));
                XYZ xAxis = new XYZ(Utils.MMtoFT(curAnschluss.xAchse.X), Utils.MMtoFT(curAnschluss.xAchse.Y), Utils.MMtoFT(curAnschluss.xAchse.Z));
                XYZ yAxis = new XYZ(Utils.MMtoFT(curAnschluss.yAchse.X), Utils.MMtoFT(curAnschluss.yAchse.Y), Utils.MMtoFT(curAnschluss.yAchse.Z));

                // The connector's outward direction; the extrusion and the face choice below both
                // depend on it.
                XYZ zAxis = xAxis.CrossProduct(yAxis);

                xAxis = xAxis.Normalize();
                yAxis = yAxis.Normalize();
                zAxis = zAxis.Normalize();

                // Create a sketch plane:
                Plane anschlussKreisPlane = Plane.CreateByOriginAndBasis(origin - (zAxis * Utils.MMtoFT(1.0)), xAxis, yAxis);
                // The circle plane sits 1 mm behind the origin against the direction, so the 1 mm
                // extrusion ends exactly at the origin.
                SketchPlane anschlussSketchPlane = SketchPlane.Create(familyDocument, anschlussKreisPlane);

                //  Now create the arc:
                Arc anschlussArc = Arc.Create(anschlussKreisPlane, Utils.MMtoFT(1.0), 0, 2.0 * Math.PI);

                //  Just for the profile creation, create an array of curves:
                CurveArray drawarray = app.NewCurveArray();
                drawarray.Append(anschlussArc);

                //  And a array of array of curves as well:
                CurveArrArray profile = app.NewCurveArrArray();
                profile.Append(drawarray);

                //  And extrude the shape. After the transaction:
                Extrusion anschlussExtrude = factory.NewExtrusion(true, profile, anschlussSketchPlane, Utils.MMtoFT(1.0));

                // Face-based back-side families get the same two quarter turns that
                // rotateIfNecessary applied to their imports, so the connector body matches the
                // geometry.
                if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
                {
                    //  Get rotated:
                    anschlussExtrude?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI / 2.0);
                    anschlussExtrude?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2.0);
                }


                //  In order to retrieve a face, we need to specify the target view:
                Autodesk.Revit.DB.Options options = familyDocument.Application.Create.NewGeometryOptions();
                // A face reference is requested, so geometry is read with references enabled in
                // the reference-level view.
                options.View = getView(familyDocument);
                options.ComputeReferences = true;


                //  Get the right planar face:
                PlanarFace theFace = null;
                GeometryElement geom = anschlussExtrude.get_Geometry(options);
                // The inner break leaves only the face loop; if the geometry held another solid, a
                // matching face of it would replace the one found.
                foreach (GeometryObject geomObj in geom)
                {
                    Solid solid = geomObj as Solid;
                    if (solid == null)
                        continue;
                    foreach (Face curFace in solid.Faces)
                    {
                        if (!(curFace is PlanarFace))
                            continue;
                        PlanarFace curPlanarFace = curFace as PlanarFace;
                        // Faces whose normal is more than 90 degrees from the direction are
                        // skipped; of the two disk faces this keeps the front face at the origin
                        // and drops the back face.
                        if (curPlanarFace.FaceNormal.AngleTo(zAxis) > Math.PI / 2)
                            continue;
                        theFace = curPlanarFace;
                        break;
                    }
                }

                if (theFace != null)
                {
                    // The connector is hosted on the chosen face; its kind and size come from the
                    // factory and the connector data.
                    out_Connector = AnschlussFactory.createAnschluss(curAnschluss, familyDocument, theFace.Reference);
                    if (out_Connector == null)
                    {
                        // A fastening point that yields no connector is not counted as an error.
                        // Returning here skips the ref outputs, so the caller sees point number 0.
                        if (curAnschluss.rohrKanalElektro != AnschlussEntity.ERohrKanalElektro.eBefestigung)
                            iErrorCounter++;
                        return null;
                    }
                    // Target frame built from the requested axes; the rotation difference between
                    // it and the connector's current frame is applied below.
                    Transform t = out_Connector.CoordinateSystem;
                    Transform TransformationToDesiredDirection = Transform.Identity;
                    TransformationToDesiredDirection.BasisX = curAnschluss.xAchse;
                    TransformationToDesiredDirection.BasisY = curAnschluss.yAchse;
                    TransformationToDesiredDirection.BasisZ = curAnschluss.xAchse.CrossProduct(curAnschluss.yAchse);
                    TransformationToDesiredDirection.BasisX = TransformationToDesiredDirection.BasisX.Normalize();
                    TransformationToDesiredDirection.BasisY = TransformationToDesiredDirection.BasisY.Normalize();
                    TransformationToDesiredDirection.BasisZ = TransformationToDesiredDirection.BasisZ.Normalize();

                    pelriVio.UtilsMirror.Revit.Transformations.Rotation absoluteRotationOfDesired = pelriVio.UtilsMirror.Revit.Transformations.getAbsoluteRotation(TransformationToDesiredDirection);
                    pelriVio.UtilsMirror.Revit.Transformations.Rotation absoluteRotationOfAnschluss = pelriVio.UtilsMirror.Revit.Transformations.getAbsoluteRotation(t);
                    pelriVio.UtilsMirror.Revit.Transformations.Rotation relativeRotation = new pelriVio.UtilsMirror.Revit.Transformations.Rotation();

                    // The difference is taken per axis, and each turn below runs about a world
                    // axis through the origin, in the order X, Y, Z; zero angles are skipped.
                    relativeRotation.rotationOverXAxis = absoluteRotationOfDesired.rotationOverXAxis - absoluteRotationOfAnschluss.rotationOverXAxis;
                    relativeRotation.rotationOverYAxis = absoluteRotationOfDesired.rotationOverYAxis - absoluteRotationOfAnschluss.rotationOverYAxis;
                    relativeRotation.rotationOverZAxis = absoluteRotationOfDesired.rotationOverZAxis - absoluteRotationOfAnschluss.rotationOverZAxis;
                    if (relativeRotation.rotationOverXAxis != 0.0)
                        out_Connector?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), relativeRotation.rotationOverXAxis);
                    if (relativeRotation.rotationOverYAxis != 0.0)
                        out_Connector?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisY), relativeRotation.rotationOverYAxis);
                    if (relativeRotation.rotationOverZAxis != 0.0)
                        out_Connector?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), relativeRotation.rotationOverZAxis);

                    XYZ baseZ = out_Connector.CoordinateSystem.BasisZ;
                    XYZ otherZ = zAxis;
                    baseZ = baseZ.Normalize();


                    // Air-terminal setup runs only when this is the family's only connector.
                    if ((model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.AIR_TERMINAL
                        || model.familyCreatorEntity.builtInCategory == BuiltInCategory.OST_DuctTerminal) && bOnlyConnector)
                    {
                        // Three connector parameters given by raw numeric ids; the third is set to
                        // 1, and the other two get a value pair chosen from the supply/extract-air
                        // string.
                        Parameter airFlowDirParam = out_Connector?.get_Parameter((BuiltInParameter)(-1133408));
                        Parameter systemtypeParam = out_Connector?.get_Parameter((BuiltInParameter)(-1140219));
                        Parameter rbsSedPortType = out_Connector?.get_Parameter((BuiltInParameter)(-1140221));

                        rbsSedPortType?.Set(1);
                        // The string maps to pairs as follows: supplyAir (1,1), extractAir (2,2),
                        // exhaustAir (3,1), outdoorAir (1,2), and any other value, including null,
                        // (0,0).
                        if (model.sSupplyAirExtractAir == "supplyAir")
                        {
                            airFlowDirParam?.Set(1);
                            systemtypeParam?.Set(1);
                        }
                        else if (model.sSupplyAirExtractAir == "extractAir")
                        {
                            airFlowDirParam?.Set(2);
                            systemtypeParam?.Set(2);
                        }
                        else if (model.sSupplyAirExtractAir == "exhaustAir")
                        {
                            airFlowDirParam?.Set(3);
                            systemtypeParam?.Set(1);
                        }
                        else if (model.sSupplyAirExtractAir == "outdoorAir")
                        {
                            airFlowDirParam?.Set(1);
                            systemtypeParam?.Set(2);
                        }
                        else
                        {
                            airFlowDirParam?.Set(0);
                            systemtypeParam?.Set(0);
                        }
                    }

                    // The commit happens only on the success path; the failure return above and
                    // the no-face branch leave the transaction uncommitted.
                    transaction.commit();
                }
                else
                {
                    // No usable face counts as an error for every connector kind, fastening points
                    // included.
                    iErrorCounter++;
                }
                // The normal is null when no face was found, and the caller passes it to the
                // normal comparison.
                normalVector = theFace?.FaceNormal;
                connectorOrigin = origin;
                iConnectorId = curAnschluss.switchPunktNummer;
            }
            // Null here also when no face was found, even though the point number was written.
            return out_Connector;
        }

        /// <summary>
        /// Visibility scheme for manufacturer-browser models: the space layers are deleted, and the
        /// fine, coarse and symbol layers share the three detail levels with fallbacks.
        /// </summary>
        private void determineVisibilityHersteller(Document doc, Dictionary<GeoInfo.GI, GeoInfo> geoInfos)
        {
            // Manufacturer detail, if imported, goes into its own subcategory and is shown in fine
            // only.
            if (geoInfos[GeoInfo.GI.Herstellerdetail].visibility != null)
            {
                geoInfos[GeoInfo.GI.Herstellerdetail].targetCategory = LoGUtils.GetOrCreateSubcategory(doc, doc.OwnerFamily.FamilyCategory, SubcategoryType.ManufacturerDetail);
                geoInfos[GeoInfo.GI.Herstellerdetail].visibility.IsShownInFine = true;
                geoInfos[GeoInfo.GI.Herstellerdetail].visibility.IsShownInMedium = false;
                geoInfos[GeoInfo.GI.Herstellerdetail].visibility.IsShownInCoarse = false;
            }

            // Deleting here also removes a box that ensureProductSpace may have just created.
            geoInfos[GeoInfo.GI.Bedienraum].deleteFromDoc();
            geoInfos[GeoInfo.GI.Montageraum].deleteFromDoc();
            geoInfos[GeoInfo.GI.Produktraum].deleteFromDoc();

            // With none of the three main layers present there is nothing to assign, and only the
            // manufacturer detail keeps settings.
            if (!geoInfos[GeoInfo.GI.Fein].isPresent() && !geoInfos[GeoInfo.GI.Grob].isPresent() && !geoInfos[GeoInfo.GI.Symbol].isPresent())
                return;

            // First each present layer gets only its own level: fine for Fein, medium for Grob,
            // coarse for Symbol.
            if (geoInfos[GeoInfo.GI.Fein].isPresent())
            {
                geoInfos[GeoInfo.GI.Fein].visibility.IsShownInFine = true;
                geoInfos[GeoInfo.GI.Fein].visibility.IsShownInMedium = false;
                geoInfos[GeoInfo.GI.Fein].visibility.IsShownInCoarse = false;
            }
            if (geoInfos[GeoInfo.GI.Grob].isPresent())
            {
                geoInfos[GeoInfo.GI.Grob].visibility.IsShownInMedium = true;
                geoInfos[GeoInfo.GI.Grob].visibility.IsShownInFine = false;
                geoInfos[GeoInfo.GI.Grob].visibility.IsShownInCoarse = false;
            }
            if (geoInfos[GeoInfo.GI.Symbol].isPresent())
            {
                geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInCoarse = true;
                geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInFine = false;
                geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInMedium = false;
            }
            // Then each level whose own layer is missing borrows one. For example, with only Grob
            // present, Grob ends up shown in fine, medium and coarse; with only Fein and Symbol,
            // the medium level goes to Symbol rather than Fein.
            if (!geoInfos[GeoInfo.GI.Fein].isPresent())
            {
                if (geoInfos[GeoInfo.GI.Grob].isPresent())
                    geoInfos[GeoInfo.GI.Grob].visibility.IsShownInFine = true;
                else if (geoInfos[GeoInfo.GI.Symbol].isPresent())
                    geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInFine = true;
            }
            if (!geoInfos[GeoInfo.GI.Grob].isPresent())
            {
                if (geoInfos[GeoInfo.GI.Symbol].isPresent())
                    geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInMedium = true;
                else if (geoInfos[GeoInfo.GI.Fein].isPresent())
                    geoInfos[GeoInfo.GI.Fein].visibility.IsShownInMedium = true;
            }
            if (!geoInfos[GeoInfo.GI.Symbol].isPresent())
            {
                if (geoInfos[GeoInfo.GI.Grob].isPresent())
                    geoInfos[GeoInfo.GI.Grob].visibility.IsShownInCoarse = true;
                else if (geoInfos[GeoInfo.GI.Fein].isPresent())
                    geoInfos[GeoInfo.GI.Fein].visibility.IsShownInCoarse = true;
            }
        }
        /// <summary>
        /// Visibility scheme for all other models: spaces go into their own subcategories, fine and
        /// coarse fill each other's gaps, and the symbol and product space cover the coarse level.
        /// </summary>
        private void determineVisibilityLinear(Document doc, Dictionary<GeoInfo.GI, GeoInfo> geoInfos)
        {
            // Manufacturer detail: own subcategory, fine level only.
            if (geoInfos[GeoInfo.GI.Herstellerdetail].visibility != null)
            {
                geoInfos[GeoInfo.GI.Herstellerdetail].targetCategory = LoGUtils.GetOrCreateSubcategory(doc, doc.OwnerFamily.FamilyCategory, SubcategoryType.ManufacturerDetail);
                geoInfos[GeoInfo.GI.Herstellerdetail].visibility.IsShownInFine = true;
                geoInfos[GeoInfo.GI.Herstellerdetail].visibility.IsShownInMedium = false;
                geoInfos[GeoInfo.GI.Herstellerdetail].visibility.IsShownInCoarse = false;
            }
            // Operating and installation spaces are shown at every detail level, each in its own
            // subcategory.
            if (geoInfos[GeoInfo.GI.Bedienraum].visibility != null)
            {
                geoInfos[GeoInfo.GI.Bedienraum].targetCategory = LoGUtils.GetOrCreateSubcategory(doc, doc.OwnerFamily.FamilyCategory, SubcategoryType.OperatingSpace);
                geoInfos[GeoInfo.GI.Bedienraum].visibility.IsShownInFine = true;
                geoInfos[GeoInfo.GI.Bedienraum].visibility.IsShownInMedium = true;
                geoInfos[GeoInfo.GI.Bedienraum].visibility.IsShownInCoarse = true;
            }
            if (geoInfos[GeoInfo.GI.Montageraum].visibility != null)
            {
                geoInfos[GeoInfo.GI.Montageraum].targetCategory = LoGUtils.GetOrCreateSubcategory(doc, doc.OwnerFamily.FamilyCategory, SubcategoryType.InstallationSpace);
                geoInfos[GeoInfo.GI.Montageraum].visibility.IsShownInFine = true;
                geoInfos[GeoInfo.GI.Montageraum].visibility.IsShownInMedium = true;
                geoInfos[GeoInfo.GI.Montageraum].visibility.IsShownInCoarse = true;
            }
            // Fine geometry shows in medium too when there is no coarse import; the test looks at
            // the import, not at derived solids.
            if (geoInfos[GeoInfo.GI.Fein].visibility != null)
            {
                geoInfos[GeoInfo.GI.Fein].targetCategory = null;
                geoInfos[GeoInfo.GI.Fein].visibility.IsShownInFine = true;
                // Example: if both fine and coarse were imported, fine is shown only in fine and
                // coarse only in medium.
                geoInfos[GeoInfo.GI.Fein].visibility.IsShownInMedium = geoInfos[GeoInfo.GI.Grob].importInstance == null;
                geoInfos[GeoInfo.GI.Fein].visibility.IsShownInCoarse = false;
            }
            if (geoInfos[GeoInfo.GI.Grob].visibility != null)
            {
                geoInfos[GeoInfo.GI.Grob].targetCategory = null;
                geoInfos[GeoInfo.GI.Grob].visibility.IsShownInMedium = true;
                // Coarse geometry also fills the fine level when there is no fine import.
                geoInfos[GeoInfo.GI.Grob].visibility.IsShownInFine = geoInfos[GeoInfo.GI.Fein].importInstance == null;
                geoInfos[GeoInfo.GI.Grob].visibility.IsShownInCoarse = false;
            }
            // Only when a symbol is present (as an import or as the solids made from it) is the
            // product space moved to its own subcategory. Without a symbol it stays in the main
            // category but keeps the same level settings.
            if (geoInfos[GeoInfo.GI.Symbol].isPresent())
            {
                // Symbol: own subcategory, coarse level only.
                if (geoInfos[GeoInfo.GI.Symbol].visibility != null)
                {
                    geoInfos[GeoInfo.GI.Symbol].targetCategory = LoGUtils.GetOrCreateSubcategory(doc, doc.OwnerFamily.FamilyCategory, SubcategoryType.Symbol);
                    geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInCoarse = true;
                    geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInFine = false;
                    geoInfos[GeoInfo.GI.Symbol].visibility.IsShownInMedium = false;
                }
                // Product space is shown in coarse, and also in medium when there is no coarse
                // import.
                if (geoInfos[GeoInfo.GI.Produktraum].visibility != null)
                {
                    geoInfos[GeoInfo.GI.Produktraum].targetCategory = LoGUtils.GetOrCreateSubcategory(doc, doc.OwnerFamily.FamilyCategory, SubcategoryType.ProductSpace);
                    geoInfos[GeoInfo.GI.Produktraum].visibility.IsShownInCoarse = true;
                    geoInfos[GeoInfo.GI.Produktraum].visibility.IsShownInMedium = geoInfos[GeoInfo.GI.Grob].importInstance == null;
                    geoInfos[GeoInfo.GI.Produktraum].visibility.IsShownInFine = false;
                }
            }
            else
            {
                if (geoInfos[GeoInfo.GI.Produktraum].visibility != null)
                {
                    geoInfos[GeoInfo.GI.Produktraum].targetCategory = null;
                    geoInfos[GeoInfo.GI.Produktraum].visibility.IsShownInCoarse = true;
                    geoInfos[GeoInfo.GI.Produktraum].visibility.IsShownInMedium = geoInfos[GeoInfo.GI.Grob].importInstance == null;
                    geoInfos[GeoInfo.GI.Produktraum].visibility.IsShownInFine = false;
                }
            }
        }

        /// <summary>
        /// Returns the family type named "Standard", creating it if the document has none; it needs
        /// an open transaction for the creation case.
        /// </summary>
        private FamilyType createType(ref Document familyDocument)
        {
            FamilyManager mgr = familyDocument.FamilyManager;
            FamilyType firstType = null;
            foreach (FamilyType fT in mgr.Types)
            {
                if (fT.Name == DEFAULT_TYPE_NAME)
                {
                    firstType = fT;
                    break;
                }
            }
            // A newly created type becomes the family manager's current type, which the parameter
            // writes in getFamily rely on.
            if (firstType == null)
                firstType = mgr.NewType(DEFAULT_TYPE_NAME);
            return firstType;
        }

        /// <summary>
        /// Imports one DWG centered, oriented to the view and read in millimetres. elementId is
        /// null for an empty path, a failed import or any exception, so callers only test for null.
        /// </summary>
        private void tryToImport(out ElementId elementId, string sDwgPath, Document familyDocument, View view)
        {
            elementId = null;
            DWGImportOptions opt = new DWGImportOptions();
            opt.Placement = ImportPlacement.Centered;
            opt.OrientToView = true;
            opt.Unit = ImportUnit.Millimeter;
            try
            {
                if (!String.IsNullOrEmpty(sDwgPath) && !familyDocument.Import(sDwgPath, opt, view, out elementId))
                    elementId = null;
            }
            catch (Exception)
            {
                // Exceptions are swallowed and reported only as a null id, so one bad file does
                // not stop the other layers.
                elementId = null;
            }
        }

        /// <summary>
        /// Replaces the imported geometry of the space layers and the symbol with free-form solids
        /// in the same document; the imports remain until deleteImportInstances runs.
        /// </summary>
        private void transformImportInstanceToGeometry(Dictionary<GeoInfo.GI, GeoInfo> geoInfos)
        {
            foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
            {
                // Fine, coarse and manufacturer-detail imports are left as they are.
                if (cur.Value.importInstance == null
                    || !(cur.Key == GeoInfo.GI.Bedienraum
                       || cur.Key == GeoInfo.GI.Einbringraum
                       || cur.Key == GeoInfo.GI.Montageraum
                       || cur.Key == GeoInfo.GI.Produktraum
                       || cur.Key == GeoInfo.GI.Symbol))
                    continue;
                // Only visible geometry is read; references are not needed for making solids.
                GeometryElement geomElement = cur.Value.importInstance.get_Geometry(
                            new Autodesk.Revit.DB.Options { IncludeNonVisibleObjects = false, ComputeReferences = false });

                // ToList creates the solids once. A lazy query would create a new set of elements
                // every time it was enumerated, for example in the Count() calls later.
                cur.Value.freeFormElements = geomElement
                        .SelectMany(EnumerateSolids)
                        .Select(s => FreeFormElement.Create(cur.Value.importInstance.Document, s))
                        .ToList();
            }
        }
        /// <summary>
        /// Gives the product space a box around the fine geometry (or the coarse geometry if fine
        /// is missing) when it has neither an import nor a solids list.
        /// </summary>
        private void ensureProductSpace(Document doc, View view, Dictionary<GeoInfo.GI, GeoInfo> geoInfos, ModelEntity model)
        {
            foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
            {
                if (cur.Key != GeoInfo.GI.Produktraum)
                    continue;
                else if (cur.Value.importInstance == null && cur.Value.freeFormElements == null)
                {
                    // Without a fine or coarse import there is nothing to measure, and the product
                    // space stays empty.
                    var boundImportInstance = geoInfos[GeoInfo.GI.Fein].importInstance ?? geoInfos[GeoInfo.GI.Grob].importInstance;
                    if (boundImportInstance == null)
                    {
                        return;
                    }
                    // The box spans the import's bounding box in the given view.
                    var boxForm = LoGUtils.CreateBoxForm(doc, boundImportInstance.get_BoundingBox(view),
                        true, true, true);
                    if (boxForm == null)
                    {
                        return;
                    }
                    var forms = new List<GenericForm>();
                    forms.Add(boxForm);
                    // Model visibility is created here because no import set one for this layer.
                    cur.Value.visibility = new FamilyElementVisibility(FamilyElementVisibilityType.Model);
                    cur.Value.freeFormElements = forms;
                }
                // Only the product-space entry is handled, so the loop stops after it.
                return;
            }
        }
        /// <summary>
        /// Deletes each import whose layer already has at least one free-form solid and clears the
        /// reference.
        /// </summary>
        private void purgeImportInstances(Document doc, Dictionary<GeoInfo.GI, GeoInfo> geoInfos)
        {
            foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
            {
                if (cur.Value.importInstance != null && cur.Value.freeFormElements != null && cur.Value.freeFormElements.Count() > 0)
                {
                    doc.Delete(cur.Value.importInstance.Id);
                    cur.Value.importInstance = null;
                }
            }
        }
        /// <summary>
        /// Imports the DWG of every layer except Einbringraum and sets up an import's visibility
        /// and pin state.
        /// </summary>
        private void importDwgs(Document familyDocument, View view, Dictionary<GeoInfo.GI, GeoInfo> geoInfos, bool bGeometryLowDetailOnly)
        {
            foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
            {
                if (cur.Key == GeoInfo.GI.Einbringraum)
                    continue;
                // In low-detail-only mode the fine DWG is not imported; its elementId stays at the
                // constructor's null and the layer is skipped below.
                if (!bGeometryLowDetailOnly || cur.Key != GeoInfo.GI.Fein)
                    tryToImport(out cur.Value.elementId, cur.Value.dwgPath, familyDocument, view);
                if (cur.Value.elementId == null)
                    continue;
                // Each imported layer starts with a fresh model visibility, which the determine
                // methods then adjust.
                cur.Value.visibility = new FamilyElementVisibility(FamilyElementVisibilityType.Model);
                cur.Value.importInstance = familyDocument.GetElement(cur.Value.elementId) as ImportInstance;
                // Unpinning lets the later rotate and move steps change the import.
                cur.Value.importInstance.Pinned = false;
            }
        }
        /// <summary>
        /// Writes the chosen visibility onto each layer's import and solids, and moves solids into
        /// the target subcategory when one was chosen.
        /// </summary>
        private void setVisibility(Document doc, Dictionary<GeoInfo.GI, GeoInfo> geoInfos)
        {
            foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
            {
                // Imports only get visibility; subcategories apply to free-form solids alone.
                if (cur.Value.importInstance != null)
                {
                    if (cur.Value.visibility != null)
                        cur.Value.importInstance.SetVisibility(cur.Value.visibility);
                }
                if (cur.Value.freeFormElements != null)
                {
                    foreach (GenericForm e in cur.Value.freeFormElements)
                    {

                        if (cur.Value.visibility != null)
                            e.SetVisibility(cur.Value.visibility);
                        // Solids in a subcategory other than product space or symbol also get
                        // bound to a visibility parameter named after their category.
                        if (cur.Value.targetCategory != null)
                        {
                            e.Subcategory = cur.Value.targetCategory;
                            if (cur.Key != GeoInfo.GI.Produktraum && cur.Key != GeoInfo.GI.Symbol)
                                e.BindToVisibilityParameter(e.Category.Name, true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With the centering option and exactly one connector, moves every non-symbol import so
        /// the connector sits at the family origin, then sets the connector origin to zero so
        /// createAnschluss places it there.
        /// </summary>
        private void centerOnOnlyConnectorIfNecessary(Document doc, Dictionary<GeoInfo.GI, GeoInfo> geoInfos, ModelEntity model)
        {
            if (model.familyCreatorEntity.IsOptionSet(FamilyCreatorEntity.ELinearOptions.eOptionCenterOnOnlyConnector) && model.anschluesse.Count == 1)
            {
                // Example: a connector at (100, 0, 50) mm moves the imports by (-100, 0, -50) mm,
                // converted to feet.
                Transform translateAnschlussposition = Transform.CreateTranslation(Utils.XYZ_MMtoFT(model.anschluesse[0].ursprung.Negate()));
                foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
                {
                    if (cur.Key == GeoInfo.GI.Symbol)
                        continue;
                    if (cur.Value.importInstance != null)
                        pelriVio.UtilsMirror.Revit.Transformations.transform(cur.Value.importInstance, translateAnschlussposition, doc);
                }
                // The model is changed in place; later connector creation and anything reading the
                // model afterwards see the zeroed origin.
                model.anschluesse[0].ursprung = XYZ.Zero;
            }
        }
        /// <summary>
        /// Turns the non-symbol imports for two kinds of families: face-based back-side equipment,
        /// and damper or face-based duct terminals with one connector. The second kind is also
        /// reoriented and moved so its connector ends at the origin.
        /// </summary>
        private void rotateIfNecessary(Document doc, Dictionary<GeoInfo.GI, GeoInfo> geoInfos, ModelEntity model)
        {
            // A quarter turn about X followed by one about Z; createAnschluss turns the connector
            // disks the same way.
            if (model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK)
            {
                foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
                {
                    if (cur.Key == GeoInfo.GI.Symbol)
                        continue;
                    cur.Value.importInstance?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisX), -Math.PI / 2.0);
                    cur.Value.importInstance?.Location.Rotate(Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2.0);
                }
            }
            if ((model.revitFamilyCategory == ModelEntity.RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE
                 || (model.familyCreatorEntity.builtInCategory == BuiltInCategory.OST_DuctTerminal
                    && model.familyCreatorEntity.familyTemplate == FamilyCreatorEntity.EFamilyTemplate.FaceBased
                    && model.familyCreatorEntity.partType == PartType.Undefined)
                 )
                && model.anschluesse.Count == 1)
            {
                // This step needs exactly one connector. The bounding box below comes from the
                // fine or coarse import; without either there is no box and no quarter turn.
                Transform rotateToHorizontalDirection = pelriVio.UtilsMirror.Revit.Transformations.fromVectorToVector(model.anschluesse[0].xAchse.CrossProduct(model.anschluesse[0].yAchse), new XYZ(0, 0, -1));
                // First turn: the connector normal is rotated onto -Z.
                foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
                {
                    if (cur.Key == GeoInfo.GI.Symbol)
                        continue;
                    if (cur.Value.importInstance != null)
                        pelriVio.UtilsMirror.Revit.Transformations.rotate(cur.Value.importInstance, rotateToHorizontalDirection, doc);
                }
                // The box is taken from geometry after the first turn, so it describes the rotated
                // product.
                ImportInstance boundImportInstance = geoInfos[GeoInfo.GI.Fein].importInstance ?? geoInfos[GeoInfo.GI.Grob].importInstance;
                GeometryElement geomElem = boundImportInstance?.get_Geometry(new Autodesk.Revit.DB.Options());
                BoundingBoxXYZ bbox = geomElem?.GetBoundingBox();
                // Box size with no fine or coarse import is zero, which keeps the identity
                // transform.
                XYZ szRect = bbox == null ? XYZ.Zero : bbox.Max - bbox.Min;
                Transform tf = Transform.Identity;
                // When the footprint is longer in Y than in X, a further quarter turn about Z lays
                // the long side along X. Example: size (2, 5, 1) turns; size (5, 2, 1) does not.
                if (szRect.Y > szRect.X)
                    tf = Transform.CreateRotation(new XYZ(0, 0, 1), -Math.PI / 2.0);
                foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
                {
                    if (cur.Key == GeoInfo.GI.Symbol)
                        continue;
                    if (cur.Value.importInstance != null)
                        pelriVio.UtilsMirror.Revit.Transformations.rotate(cur.Value.importInstance, tf, doc);
                }
                // Combined rotation, with the first turn applied before the footprint turn, used
                // to bring the connector data into the rotated frame.
                Transform rotationtotal = tf * rotateToHorizontalDirection;
                // OfVector applies only the rotation, which works on the millimetre origin because
                // a rotation does not depend on units.
                model.anschluesse[0].ursprung = rotationtotal.OfVector(model.anschluesse[0].ursprung);
                model.anschluesse[0].xAchse = rotationtotal.OfVector(model.anschluesse[0].xAchse);
                model.anschluesse[0].yAchse = rotationtotal.OfVector(model.anschluesse[0].yAchse);

                // Then the imports are moved so the rotated connector origin lands on the family
                // origin, as in the centering step.
                Transform translateAnschlussposition = Transform.CreateTranslation(Utils.XYZ_MMtoFT(model.anschluesse[0].ursprung.Negate()));
                foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
                {
                    if (cur.Key == GeoInfo.GI.Symbol)
                        continue;
                    if (cur.Value.importInstance != null)
                        pelriVio.UtilsMirror.Revit.Transformations.transform(cur.Value.importInstance, translateAnschlussposition, doc);
                }
                model.anschluesse[0].ursprung = XYZ.Zero;
            }
        }
        /// <summary>
        /// Turns the symbol import's 2D linework into model curves: polylines are split into lines,
        /// and curves at or below the short-curve tolerance are dropped. It stops early when there
        /// is no symbol import.
        /// </summary>
        private void transformImportInstanceToGeometrySymbol2d(Dictionary<GeoInfo.GI, GeoInfo> geoInfos)
        {
            foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
            {
                if (cur.Key != GeoInfo.GI.Symbol)
                    continue;
                if (cur.Value.importInstance == null)
                    break;
                Document doc = cur.Value.importInstance.Document;
                // Revit rejects curves shorter than this tolerance, so it is the cut-off for both
                // segment filters below.
                double tol = doc.Application.ShortCurveTolerance;
                CurveArray curves = new CurveArray();
                GeometryElement geomElement = cur.Value.importInstance.get_Geometry(new Autodesk.Revit.DB.Options());
                // Non-curve objects also pass through here; the OfType filter on the next line
                // drops them.
                var lines = geomElement.SelectMany(o => EnumerateSymbol(o, tol)).ToList();
                foreach (Curve curve in lines.OfType<Curve>().Where(cc => cc.Length > tol))
                    curves.Append(curve);

                // Curves go on the first floor plan's sketch plane when it has one, otherwise on a
                // new horizontal plane through the origin.
                ViewPlan v = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).OfType<ViewPlan>().FirstOrDefault(vp => vp.ViewType == ViewType.FloorPlan);
                SketchPlane plane = v?.SketchPlane ?? SketchPlane.Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
                cur.Value.modelCurves = doc.FamilyCreate.NewModelCurveArray(curves, plane);
                break;
            }
        }
        /// <summary>
        /// Yields every solid in a geometry object, descending into instances through their
        /// instance geometry; other object kinds yield nothing.
        /// </summary>
        public static IEnumerable<Solid> EnumerateSolids(GeometryObject g)
        {
            if (g is Solid)
            {
                yield return g as Solid;
            }
            else if (g is GeometryInstance)
            {
                foreach (var s in (g as GeometryInstance).GetInstanceGeometry().SelectMany(go => EnumerateSolids(go)))
                    yield return s;
            }
        }

        /// <summary>
        /// Flattens a geometry object into drawable objects: polylines become line segments,
        /// instances are expanded recursively, and everything else is passed through unchanged.
        /// </summary>
        static IEnumerable<GeometryObject> EnumerateSymbol(GeometryObject g, double tol)
        {
            if (g is PolyLine p)
            {
                IList<XYZ> coords = p.GetCoordinates();
                XYZ p1 = coords.First();
                // Each consecutive point pair becomes one line if it is longer than the tolerance.
                foreach (XYZ p2 in coords.Skip(1))
                {
                    if (p1.DistanceTo(p2) > tol)
                        yield return Line.CreateBound(p1, p2);
                    // The start point advances even when a segment is dropped. With points A, B, C
                    // and a short AB, only BC is produced, so the short gap is left open rather
                    // than merged.
                    p1 = p2;
                }
            }
            else if (g is GeometryInstance gi)
            {
                foreach (var e in gi.GetInstanceGeometry().SelectMany(go => EnumerateSymbol(go, tol)))
                    yield return e;
            }
            else
                yield return g;
        }
        /// <summary>
        /// Removes each import whose layer now has solids or model curves, so only the derived
        /// geometry remains in the family.
        /// </summary>
        private void deleteImportInstances(Dictionary<GeoInfo.GI, GeoInfo> geoInfos)
        {
            foreach (KeyValuePair<GeoInfo.GI, GeoInfo> cur in geoInfos)
            {
                bool isFreeFormCreated = cur.Value.freeFormElements != null && cur.Value.freeFormElements.Count() > 0;
                bool isModelCurvesCreated = cur.Value.modelCurves != null && cur.Value.modelCurves.Size > 0;
                // Imports with nothing derived from them are kept, which covers fine and coarse as
                // well as any layer whose conversion produced nothing.
                if (cur.Value.importInstance != null && (isFreeFormCreated || isModelCurvesCreated))
                {
                    cur.Value.importInstance.Document.Delete(cur.Value.importInstance.Id);
                    cur.Value.importInstance = null;
                }
            }
        }

    }
}
