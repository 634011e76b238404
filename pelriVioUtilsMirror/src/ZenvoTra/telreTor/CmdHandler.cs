/*
 * Serves a command protocol over a shared memory view for a Revit add-in: handleCmd reads a
 * command code and its arguments from the view at pMapView, writes the reply into the same view
 * and then sets AcadDoneEvent. Wrapper commands dispatch by name through m_WrCbList, which
 * defWrapperCallback fills with handlers such as the GTech*, GatherMaterial, ProcessCommandBatch
 * and UpdateHandleMap methods below. A handler may return a node named "AsyncStarted" after
 * registering a follow-up with registerAsyncFollowupFunction. In that case no reply is signalled,
 * and the next COM_CALLWRAPPER runs the stored follow-up instead of the named handler. All state
 * is static: the view address, the handler table, the nesting counter, the pending follow-up and
 * the batch counter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using pelriVio.UtilsMirror.Revit.DataStorage;


/*
 Revit-Slang vs. Auto-Slang ein paar Hinweise:
 ==============================================
 Model = Dokument, wie z.B. FamilyDocument
 Idling = Application, nach dem Laden ist eine Revit-Applikation im aktiven Zustand
 */

namespace ZenvoTra.telreTor
{
    /// <summary>
    /// Static dispatcher for the shared-memory protocol and a host for wrapper handlers; nothing in
    /// it is per instance.
    /// </summary>
    public class CmdHandler
    {
        /// <summary>
        /// Divides Revit's internal foot lengths into metres, as GTechGetDistance does: 3.28084 ft
        /// / 3.28084 = 1.0 m.
        /// </summary>
        public const double dFussPerMeter = (1 / 0.3048); // 1 Meter = 3.280839895013123 Fuss

        #region Komunikationsvariablen
        /// <summary>
        /// All four handles are auto-reset: each Set releases one waiter and the handle then
        /// returns to non-signalled. Of these, only AcadDoneEvent is set here, once at the end of
        /// handleCmd.
        /// </summary>
        public static EventWaitHandle AcadStartEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        public static EventWaitHandle AcadDoneEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        public static EventWaitHandle AcaBreakEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        public static EventWaitHandle linWebCmdStart = new EventWaitHandle(false, EventResetMode.AutoReset);
        #endregion

        #region Revit Extensible Storage Felder

        #endregion

        #region Wrappercallback-Definition

        static pelriVio.UtilsMirror.General.Logging.Logger LOGGER = pelriVio.UtilsMirror.General.Logging.Logger.getByEnum(Logger.ELogFile.eCsRevitConn);

        /// <summary>
        /// Signature every wrapper handler must have: it receives the application and the argument
        /// node and returns the reply node, or null when there is nothing to write.
        /// </summary>
        public delegate ProNode WrapperCallback(UIApplication uiApp, ProNode pNode);
        /// <summary>
        /// Maps command names to handlers using the default string comparer, so a lookup matches
        /// only the exact name with the same case.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, WrapperCallbackDsc> m_WrCbList = new System.Collections.Generic.Dictionary<string, WrapperCallbackDsc>();

        /// <summary>
        /// Holds one handler per entry; handleCmd and ProcessCommandBatch read m_WrapperCallback
        /// after a successful TryGetValue.
        /// </summary>
        public struct WrapperCallbackDsc
        {
            public WrapperCallback m_WrapperCallback;    // Der Handler zum Kommando
        }


        /// <summary>
        /// Erlaubt das Registrieren eines Callbacks zu einen KommandoNamen. Wird ein Kommando mit
        /// dem Namen vom Client ausgelöst wird dieser Callback mit geeigneten Arguments aufgerufen.
        /// </summary>
        /// <param name="strName">Name des Kommandos.</param>
        /// <param name="callBack">Der Callback (null, da wird der Eintrag gelöscht).</param>
        public static void defWrapperCallback(string strName, WrapperCallback callBack)
        {
            // zu löschen??
            if (callBack == null)
                m_WrCbList.Remove(strName);
            else
            {
                // Assignment through the indexer replaces any handler already registered under the
                // same name. Removing an unknown name above does nothing.
                WrapperCallbackDsc EvCbDsc = new WrapperCallbackDsc();
                EvCbDsc.m_WrapperCallback = callBack;
                m_WrCbList[strName] = EvCbDsc;
            }
        }
        #endregion


        /// <summary>
        /// Address of the mapped view that holds the command and its reply. handleCmd and
        /// currentCommandNeedsDocumentContext turn it into a byte pointer for ParBuff, so it must
        /// be set before either of them runs.
        /// </summary>
        public static nuint pMapView = 0;
        /// <summary>
        /// Wire codes as read by getUInt. Values that no case of handleCmd lists, such as the
        /// negative ones or COM_LINEAR_READY, go to the default branch.
        /// </summary>
        private enum CmdType
        {
            COM_LINEAR_ERROR = -1,			// Linear hat gestört
            COM_LINEAR_CANCEL = -2,          // Animation gecancelt. Ohne Rückkopplung.
            COM_LINEAR_QUIT = -3,
            COM_LINEAR_BEGIN = 0,			// Linear kann die Maske aufbauen ...
            COM_LINEAR_END = 1,				// Linear signalisiert das Ende ...
            COM_LINEAR_READY = 2,			// Linear ist bereit ... 
            COM_LINEAR_NEWDWG = 3,			// Linear meldet ein neues Dokument ...
            COM_LINEAR_XXSTARTED = 4,		// Linear quittiert den Start...
            COM_DELETE_INSTANCE = 193,
            COM_CALLWRAPPER = 0xF1,
            COM_CHECKWRAPPER = 0xF2,
            COM_KNOWNENTITY = 0xF3,
            COM_GETDOCNAME = 0xF6,
            COM_REVITVER = 0xF7,
        };

        public static bool m_bCmdAvailable = false;

        /// <summary>
        /// Reads one command from the view, handles it and writes its reply at the current ParBuff
        /// position. It then sets AcadDoneEvent, except on the "AsyncStarted" path, which returns
        /// without signalling.
        /// </summary>
        public static unsafe void handleCmd(UIApplication uiApp)
        {
            // iRecCnt is nonzero only when a handler re-enters handleCmd. Such a call is logged
            // but still handled.
            if (iRecCnt != 0)
                LOGGER.log("verschachtelter Aufruf!!!!! " + iRecCnt);
            iRecCnt++;

            // A new ParBuff starts reading at the view address each time, so the command code is
            // the first value it yields.
            ParBuff pMap = new ParBuff((byte*)((UIntPtr)pMapView).ToPointer());
            try
            {
                // The uint is cast to the int-based enum without checks. 0xFFFFFFFF becomes
                // COM_LINEAR_ERROR (-1), and any code with no case below lands in default.
                CmdType type = (CmdType)pMap.getUInt();
                #region Cases      
                switch (type)
                {
                    case CmdType.COM_LINEAR_BEGIN:  // Linear ist gestartet und teilt uns mit, daß die Eingabemaske und der PipeServer bereit sind.
                        // The reply to a start notice is the code 4, written back into the same
                        // view.
                        pMap.setUint((uint)CmdType.COM_LINEAR_XXSTARTED);  // Linear skal COM_LINEAR_XXSTARTED bekommen.
                        break;

                    case CmdType.COM_GETDOCNAME:
                        // Each null link in the chain gives null, and null is then replaced by "",
                        // so a missing document still yields a reply.
                        string sName = uiApp?.ActiveUIDocument?.Document?.Title;
                        if (sName == null)
                        {
                            sName = "";
                        }

                        ProjectInfo p = uiApp?.ActiveUIDocument?.Document?.ProjectInformation;

                        // The reply always holds two strings: the title, then either the project
                        // information's UniqueId or the title once more.
                        pMap.setString(sName);

                        if (p != null)
                        {
                            var prfId = p.UniqueId;
                            pMap.setString(prfId);
                        }
                        else
                        {
                            pMap.setString(sName);
                        }
                        break;

                    case CmdType.COM_CHECKWRAPPER:
                        string strName = pMap.getString();
                        WrapperCallbackDsc EvCbDsc;
                        // The reply is 1 when a handler is registered under that exact name and 0
                        // otherwise. No handler is called.
                        if (m_WrCbList.TryGetValue(strName, out EvCbDsc))
                        {
                            pMap.setUint(1);
                        }
                        else
                        {
                            pMap.setUint(0);  // Rückmeldung ob Kommando implizit akzeptiert wird.
                        }
                        break;

                    case CmdType.COM_CALLWRAPPER:
                        {
                            // Name des Wrapper-Kommandos ist im Protokoll
                            string strWrapperCmdName = pMap.getString();
                            WrapperCallbackDsc EvCbDsc2;
                            if (m_WrCbList.TryGetValue(strWrapperCmdName, out EvCbDsc2))
                            {
                                // The argument node follows the command name in the view. It is
                                // only read once the name is known to be registered.
                                ProNode pNode = pMap.getProNode();

                                string RevitLogMsg = "";
                                if (pNode != null)
                                {
                                    RevitLogMsg = pNode.ToString(true, 0);

                                }
                                ProNode pRet = null;
                                // A pending follow-up takes precedence over the named handler. The
                                // name must still be registered, but whichever registered name is
                                // sent, the stored follow-up runs.
                                if (s_tempWrapperCallback == null)
                                {
                                    LOGGER.log("######################### CallWrapper: " + strWrapperCmdName + " #####################################");
                                    LOGGER.log("------------------------- INPUT -----------------------------------------------------------");
                                    LOGGER.log(RevitLogMsg);
                                    pRet = EvCbDsc2.m_WrapperCallback(uiApp, pNode);
                                }
                                else
                                {
                                    LOGGER.log("------------------------- Async Followup --------------------------------------------------");
                                    // The field is cleared before the call, so the follow-up can
                                    // itself register a further follow-up without that one being
                                    // wiped afterwards.
                                    TempWrapperCallback followup = s_tempWrapperCallback;
                                    s_tempWrapperCallback = null;
                                    pRet = followup();
                                }
                                // This early return skips both the reply and AcadDoneEvent.Set.
                                // The other side gets its answer only from a later COM_CALLWRAPPER
                                // that runs the follow-up.
                                if (pRet != null && pRet.m_strName == "AsyncStarted")
                                {
                                    iRecCnt--;
                                    return;
                                }
                                string logoutput = pRet == null ? "null" : pRet.ToString(true, 0);
                                LOGGER.log("------------------------- OUTPUT ----------------------------------------------------------");
                                LOGGER.log(logoutput);
                                // A null result is answered with the uint 0 in place of a node.
                                if (pRet != null)
                                    pMap.setProNode(pRet);
                                else
                                    pMap.setUint(0);  // Rückmeldung falls doch keine Callback vorhanden ist!
                            }
                            else
                            {
                                // An unregistered name only shows a message. Nothing is written to
                                // the view, but the done event is still set below.
                                MessageBox.Show(string.Format("CallWrapper( {0} ), kein Handler", strWrapperCmdName));
                            }

                        }
                        break;

                    case CmdType.COM_DELETE_INSTANCE:
                        {
                            // Name der Instanze ist im Protokoll
                            string elementName = pMap.getString();
                            Document document = uiApp.ActiveUIDocument.Document;
                            // Only the host's own elements: a link's id would delete the host element of that id.
                            ElementId elementId = ElementGetters.getElementWithAnyId(document, elementName)?.Id;

                            // A missing element shows a message in the else branch; the view gets
                            // no reply data for this command in either branch.
                            if (elementId != null)
                            {
                                try
                                {
                                    // The transaction comes from the getTransaction extension.
                                    // Leaving the using block without commit or rollback is left
                                    // to that wrapper's Dispose.
                                    using (var transaction = document.getTransaction(string.Format("Deleting Element {0} ", elementName)))
                                    {
                                        var deleted = document.Delete(elementId);
                                        if (deleted.Count == 0)
                                        {
                                            MessageBox.Show(string.Format("Löschen von Instanz {0} fehlgeschlagen", elementName), "RevitConn", MessageBoxButton.OK, MessageBoxImage.Information);
                                            // Nothing was deleted: roll back, commit only a deletion.
                                            transaction.rollback();
                                        }
                                        else
                                            transaction.commit(false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string why = ex.Message;
                                    MessageBox.Show(string.Format("Löschen von Instanz {0} fehlgeschlagen - Ausnahme: {1}", elementName, why), "RevitConn", MessageBoxButton.OK, MessageBoxImage.Information);
                                }



                            }
                            else
                            {
                                MessageBox.Show(string.Format("Löschen von Instanz {0} fehlgeschlagen - Element nicht gefunden", elementName), "RevitConn", MessageBoxButton.OK, MessageBoxImage.Information);
                            }

                        }
                        break;

                    case CmdType.COM_REVITVER:
                        {
                            // App.sVersion must parse as an unsigned integer. If it does not, the
                            // exception reaches the outer catch and 0 is written instead.
                            uint ver = uint.Parse(App.sVersion);
                            pMap.setUint(ver);
                            break;
                        }

                    case CmdType.COM_KNOWNENTITY:
                        {
                            string elementName = pMap.getString();
                            ElementId elementId;
                            // The id or handle is looked up in the model and its links, as the
                            // other commands find elements; 1 only when an element is found.
                            elementId = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, elementName)?.Id;
                            pMap.setUint(elementId != null ? (uint)1 : (uint)0);
                        };
                        break;

                    default:
                        // The code is printed as uint, so COM_LINEAR_ERROR appears as 4294967295.
                        string strMsg = string.Format("handleCmd({0}) - Nicht implementierter Schnittstellenbefehl", (uint)type);
                        MessageBox.Show(strMsg, "RevitConn", MessageBoxButton.OK, MessageBoxImage.Information);
                        LOGGER.log(strMsg);
                        break;
                }
                #endregion
            }
            catch (Exception e)
            {
                // Every exception from a case or handler ends here. It is logged, the uint 0 is
                // written as the reply and the done event is still set.
                LOGGER.log("Hier ist was schiefgelaufen!!!!! " + iRecCnt + "\r\n" + e);
                LOGGER.log(e.StackTrace);
                pMap.setUint(0);
            }
            // Signals the waiting side that the reply in the view is complete. On an auto-reset
            // handle this releases one waiter.
            AcadDoneEvent.Set();
            iRecCnt--;
        }

        /// <summary>
        /// Pre-Check, ob das nächste entsprechende Command eine definierte Applikation und Document benötigt
        /// </summary>
        /// <returns></returns>
        public static unsafe bool currentCommandNeedsDocumentContext()
        {
            // Peeks at the pending command code through its own ParBuff instance; handleCmd builds
            // another one and reads the code again.
            ParBuff pMap = new ParBuff((byte*)((UIntPtr)pMapView).ToPointer());

            CmdType Acmd = (CmdType)pMap.getUInt();

            // Only the delete, wrapper-call and known-entity commands report true. COM_GETDOCNAME
            // reports false because it tolerates a missing document through its null checks.
            switch (Acmd)
            {
                case CmdType.COM_DELETE_INSTANCE:
                case CmdType.COM_CALLWRAPPER:
                case CmdType.COM_KNOWNENTITY:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Nesting depth of handleCmd: incremented on entry and decremented on both the normal exit
        /// and the "AsyncStarted" exit.
        /// </summary>
        public static int iRecCnt = 0;


        /// <summary>
        /// CallbackDelegate, der der aktuell nächste ausgeführt werden soll
        /// </summary>
        /// <returns></returns>
        public delegate ProNode TempWrapperCallback();

        /// <summary>
        /// One-shot follow-up consumed by the next COM_CALLWRAPPER. At most one is pending, and a
        /// second registration overwrites the first.
        /// </summary>
        public static TempWrapperCallback s_tempWrapperCallback = null;

        /// <summary>
        /// Registriert den Delegate, der beim nächsten Wrapper-Aufruf ausgeführt werden soll
        /// </summary>
        /// <param name="tempWrapperCallback"></param>
        public static void registerAsyncFollowupFunction(TempWrapperCallback tempWrapperCallback)
        {
            s_tempWrapperCallback = tempWrapperCallback;
        }

        /// <summary>
        /// Incremented once per ProcessCommandBatch call; not reset here.
        /// </summary>
        public static int CurrentCommandBatchId = 0;

        /// <summary>
        /// Turns the SharedParametersManager cache on for the lifetime of a using block and off
        /// again on Dispose, so the cache covers exactly the handler calls of one batch.
        /// </summary>
        private class ScopeWorker :
            IDisposable
        {
            private UIApplication uiApp;

            public ScopeWorker(UIApplication uiApp)
            {
                this.uiApp = uiApp;
                SharedParametersManager.getInstance(uiApp).enableCache();
            }

            public void Dispose()
            {
                SharedParametersManager.getInstance(uiApp).disableCache();
            }
        }

        /// <summary>
        /// Runs many handler calls as one undo step. Each child of par is a batch named after a
        /// registered command, and each of that batch's children is one argument node. Example:
        /// batch "A" with two argument nodes and an unregistered batch "B" give a root with two
        /// children; "B" and any empty batch add nothing.
        /// </summary>
        public static ProNode ProcessCommandBatch(UIApplication uiApp, ProNode par)
        {
            CurrentCommandBatchId++;
            ProNode rootNode = new ProNode("Success");
            try
            {
                // The transaction group and the transaction both take par.m_strName as their name,
                // and they nest in this fixed order around the handler calls.
                using (var trans = uiApp.ActiveUIDocument.Document.getTransactionGroup(par.m_strName))
                {
                    using (SharedParametersManager.UseGlobalWritingTransaction(uiApp))
                    {
                        using (var trans2 = uiApp.ActiveUIDocument.Document.getTransaction(par.m_strName))
                        {
                            using (var worker = new ScopeWorker(uiApp))
                            {
                                // Results are appended in batch order and then in argument order,
                                // so the reply's children line up with the registered argument
                                // nodes.
                                foreach (ProNode batch in par.children)
                                {
                                    string strName = batch.m_strName;
                                    WrapperCallbackDsc EvCbDsc2;

                                    // Empty batches are skipped before the name lookup, so they
                                    // add nothing to the reply.
                                    if (batch.children.Count == 0)
                                        continue;

                                    if (m_WrCbList.TryGetValue(strName, out EvCbDsc2))
                                    {
                                        foreach (ProNode LineArgs in batch.children)
                                        {
                                            try
                                            {

                                                Document document = uiApp.ActiveUIDocument.Document;
                                                bool notInTransactionGroup = !TransactionManager.isTransactionGroupExisting(document);
                                                // Every handler runs inside the shared transaction
                                                // opened above, with the shared-parameter cache
                                                // turned on.
                                                rootNode.addChild(EvCbDsc2.m_WrapperCallback(uiApp, LineArgs));
                                            }
                                            catch
                                            {
                                                // One failing call marks the whole root "Failure"
                                                // and adds a "Failure" child in its place. The
                                                // remaining calls still run and the transaction is
                                                // still committed.
                                                rootNode.m_strName = "Failure";
                                                rootNode.addChild(new ProNode("Failure"));
                                            }
                                        }

                                    }
                                }
                            }
                            // The commit happens after the ScopeWorker is disposed, so the cache
                            // is already off when the transaction is committed.
                            trans2.commit(false);
                        }
                    }
                    // Assimilate merges the group into a single undo step, after the global
                    // writing transaction has submitted its deferred writes on Dispose; if an
                    // exception escapes earlier, the using blocks dispose without commit and only
                    // "Failure" is returned.
                    trans.assimilate();
                }
            }
            catch
            {
                // An exception outside a single call, such as a failed commit or a missing active
                // document, renames the root. Children added before the exception stay in the
                // reply.
                rootNode.m_strName = "Failure";
            }
            return rootNode;
        }

        /// <summary>
        /// Lets the user pick elements and returns one "Product" node for each element that has
        /// ProductData, followed by one for each of its accessories. Example: three picks, where
        /// the first has no accessories, the second has two and the third has no data, give four
        /// Product children and NbrOfSelectedItems 3.
        /// </summary>
        public static ProNode GatherMaterial(UIApplication uiApp, ProNode par)
        {
            ProNode rootNode = new ProNode("GatherMaterialResult");
            IList<Reference> selectedObjectsRef = null;
            // The pick runs inside a transaction that changes nothing and is committed. Cancelling
            // the pick throws out of this method before any node is built.
            using (var t = new Transaction(uiApp.ActiveUIDocument.Document, "Select Elements"))
            {
                t.Start();
                Selection selection = uiApp.ActiveUIDocument.Selection;
                selectedObjectsRef = selection.PickObjects(ObjectType.Element, "Objekte wählen:");
                t.Commit();
            }

            if (selectedObjectsRef == null)
                return rootNode;

            foreach (Reference reference in selectedObjectsRef)
            {
                // The picked id is resolved in the active document and its links, but the storage
                // reads below use the active document with that element's Id.
                Element element = uiApp.ActiveUIDocument.Document.getElementAlsoFromLinkedDocs(reference.ElementId);
                FamilyInstance instance = element as FamilyInstance;

                /* Die extensiblen Daten in den Parametern des Exemplars haben Vorrang */
                var productDataStr = ExtensibleStorageManager.getStringFromElement(uiApp.ActiveUIDocument.Document, element.Id, "ProductData");
                /* Ohne Parameter für die Exemplare verwende die des Typs */
                if (string.IsNullOrEmpty(productDataStr) && instance != null)
                    productDataStr = ExtensibleStorageManager.getStringFromElement(uiApp.ActiveUIDocument.Document, instance.Symbol.Id, "ProductData");

                // Elements without product data on either the instance or its type are skipped,
                // yet they still count in NbrOfSelectedItems.
                if (string.IsNullOrEmpty(productDataStr))
                    continue;

                ProNode productData1 = new ProNode("");
                // The stored string is parsed into a node whose attributes carry the product
                // fields, and whose "Accessories" child, if present, lists further products.
                productData1.readFromString(productDataStr);

                string dbk = "";
                string dest = "";
                string dekt = "";
                string dlkt = "";
                string dzm = "";
                string dzk = "";
                string dmenge = "";
                string emenge = "";
                string verpkg = "";
                string gewerk = "";
                string titel = "";

                // Each known attribute keeps its first value. A later attribute with the same name
                // overwrites an earlier one, an attribute with no values gives "", and a value
                // that is not a string gives null.
                foreach (ProNodeAttr attr in productData1.m_attrs)
                {
                    if (attr.m_strName == "Artikelnummer")
                        dbk = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "HstName")
                        dest = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "Kurztext")
                        dekt = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "Langtext")
                        dlkt = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "MmdKzl")
                        dzm = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "KatalogKzl")
                        dzk = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "Menge")
                        dmenge = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "Mengeneinheit")
                        emenge = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "Verpackungseinheit")
                        verpkg = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "Gewerk")
                        gewerk = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                    else if (attr.m_strName == "Titel")
                        titel = attr.m_values.Count > 0 ? attr.m_values[0] as string : "";
                }
                // A missing quantity defaults to "1" for the main product only. The accessory loop
                // below keeps "" in that case.
                if (dmenge == "")
                    dmenge = "1";

                ProNode nd = new ProNode("Product");

                nd.addAttr(new ProNodeAttr("MmdKzl", dzm));
                nd.addAttr(new ProNodeAttr("KatalogKzl", dzk));
                nd.addAttr(new ProNodeAttr("HstName", dest));
                nd.addAttr(new ProNodeAttr("Artikelnummer", dbk));
                nd.addAttr(new ProNodeAttr("Kurztext", dekt));
                nd.addAttr(new ProNodeAttr("Langtext", dlkt));
                nd.addAttr(new ProNodeAttr("Menge", dmenge));
                nd.addAttr(new ProNodeAttr("Mengeneinheit", emenge));
                nd.addAttr(new ProNodeAttr("Verpackungseinheit", verpkg));
                nd.addAttr(new ProNodeAttr("Gewerk", gewerk));
                nd.addAttr(new ProNodeAttr("Titel", titel));

                // Every emitted product carries the fixed quantity mode "GLIEDER" and scaling 1,
                // whatever the stored data says.
                nd.addAttr(new ProNodeAttr("MengeModus", "GLIEDER"));
                nd.addAttr(new ProNodeAttr("Skalierung", 1));
                rootNode.addChild(nd);
                // Accessories become siblings of the main product under the root, not children of
                // it.
                ProNode accessories = productData1.findChild("Accessories", null);

                if (accessories != null)
                {
                    foreach (ProNode accessorie in accessories.m_children)
                    {
                        string adbk = "";
                        string adest = "";
                        string adekt = "";
                        string adlkt = "";
                        string adzm = "";
                        string adzk = "";
                        string admenge = "";
                        string aemenge = "";
                        string averpkg = "";
                        string agewerk = "";
                        string atitel = "";
                        foreach (ProNodeAttr aattr in accessorie.m_attrs)
                        {
                            if (aattr.m_strName == "Artikelnummer")
                                adbk = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "HstName")
                                adest = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "Kurztext")
                                adekt = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "Langtext")
                                adlkt = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "MmdKzl")
                                adzm = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "KatalogKzl")
                                adzk = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "Menge")
                                admenge = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "Mengeneinheit")
                                aemenge = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "Verpackungseinheit")
                                averpkg = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "Gewerk")
                                agewerk = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                            else if (aattr.m_strName == "Titel")
                                atitel = aattr.m_values.Count > 0 ? aattr.m_values[0] as string : "";
                        }
                        // Built with the same eleven fields and the same two fixed attributes as
                        // the main product node.
                        ProNode nda = new ProNode("Product");

                        nda.addAttr(new ProNodeAttr("MmdKzl", adzm));
                        nda.addAttr(new ProNodeAttr("KatalogKzl", adzk));
                        nda.addAttr(new ProNodeAttr("HstName", adest));
                        nda.addAttr(new ProNodeAttr("Artikelnummer", adbk));
                        nda.addAttr(new ProNodeAttr("Kurztext", adekt));
                        nda.addAttr(new ProNodeAttr("Langtext", adlkt));
                        nda.addAttr(new ProNodeAttr("Menge", admenge));
                        nda.addAttr(new ProNodeAttr("Mengeneinheit", aemenge));
                        nda.addAttr(new ProNodeAttr("Verpackungseinheit", averpkg));
                        nda.addAttr(new ProNodeAttr("Gewerk", agewerk));
                        nda.addAttr(new ProNodeAttr("Titel", atitel));
                        nda.addAttr(new ProNodeAttr("MengeModus", "GLIEDER"));
                        nda.addAttr(new ProNodeAttr("Skalierung", 1));
                        rootNode.addChild(nda);
                    }
                }
            }

            // Counts every picked reference, including those that produced no Product node.
            rootNode.addAttr(new ProNodeAttr("NbrOfSelectedItems", selectedObjectsRef.Count));
            return rootNode;
        }

        /// <summary>
        /// Ignores its inputs and always reports scale code "0" (1:1 in the table below) and
        /// drawing unit code "1" (mm and m).
        /// </summary>
        public static ProNode GTechGetDesktopSettings(UIApplication uiApp, ProNode par)
        {
            // MASSSTAB: Zeichnungsmassstab
            // Geben Sie den Zeichnungsmassstab an.
            // MASSSTAB 
            // 0 = 1:1 (M-real)  
            // 1 = 1:100
            // 2 = 1:10
            // 3 = 1:20
            // 4 = 1:25
            // 5 = 1:30
            // 6 = 1:40
            // 7 = 1:50
            ProNode rootNode = new ProNode("");
            var attr = new ProNodeAttr("MASSSTAB");
            rootNode.addAttr(attr);
            attr.setValue("0");

            // ZEICHNUNGSEINHEIT: Zeichnungsmassstab
            // Der Wert für ZEICHNUNGSEINHEIT wird über 
            // render:Desktop:ZEICHNUNGSEINHEIT abgefragt
            // ZEICHNUNGSEINHEIT
            // 0 = cm und m
            // 1 = mm und m
            attr = new ProNodeAttr("ZEICHNUNGSEINHEIT");
            rootNode.addAttr(attr);
            // Code 1 selects millimetres and metres, as the table above lists.
            attr.setValue("1");
            return rootNode;
        }


        /// <summary>
        /// Has the user pick two points and returns their straight-line distance in metres as
        /// RetCode. The first two values of par's first attribute are shown as the prompts for the
        /// two picks.
        /// </summary>
        public static ProNode GTechGetDistance(UIApplication uiApp, ProNode par)
        {
            Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(uiApp.ActiveUIDocument.Document, "getDistance");
            trans.Start();
            try
            {
                // par must have a first attribute with at least two values. Otherwise e.Current
                // throws and the catch rolls back.
                ProNodeAttr attr = par.getFirstAttr();
                var e = attr.m_values.GetEnumerator();
                e.MoveNext();
                var p1 = e.Current.ToString();

                Selection selection = uiApp.ActiveUIDocument.Selection;
                // Each pick returns a point on an element's face in model coordinates, so the
                // difference is a true 3D distance.
                Reference reference = selection.PickObject(ObjectType.PointOnElement, p1);
                XYZ point1 = reference.GlobalPoint;

                e.MoveNext();
                var p2 = e.Current.ToString();

                double length = 0.0;
                reference = selection.PickObject(ObjectType.PointOnElement, p2);
                // Example: picks at (0,0,0) and (3.28084,0,0) feet give a length of 1.0 metre.
                length += (new XYZ(reference.GlobalPoint.X, reference.GlobalPoint.Y, reference.GlobalPoint.Z) - new XYZ(point1.X, point1.Y, point1.Z)).GetLength() / dFussPerMeter;
                ProNode rootNode = new ProNode("");
                ProNodeAttr outAttr = new ProNodeAttr("RetCode");
                rootNode.addAttr(outAttr);
                // ToString uses the current culture, so the decimal separator follows the system
                // settings.
                outAttr.setValue(length.ToString());

                trans.Commit();
                return rootNode;
            }
            catch (Exception e)
            {
                // A cancelled pick, missing prompt values or any other failure rolls back, shows
                // the message and returns null. handleCmd answers null with the uint 0.
                trans.RollBack();
                MessageBox.Show(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Always answers RetCode "eOk", whatever the input.
        /// </summary>
        public static ProNode GTechGetEprops(UIApplication uiApp, ProNode par)
        {
            ProNode rootNode = new ProNode("");
            ProNodeAttr outAttr = new ProNodeAttr("RetCode");
            rootNode.addAttr(outAttr);
            outAttr.setValue("eOk");
            return rootNode;
        }
        /// <summary>
        /// par.m_strName is an element id or handle, looked up in the model and its links. The
        /// reply is "Failure" unless it is a family instance hosted on a wall.
        /// </summary>
        public static ProNode GTechRadiatorCoordSys(UIApplication uiApp, ProNode par)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            FamilyInstance thisRadiator = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(doc, par.m_strName) as FamilyInstance;

            if (thisRadiator == null)
                return new ProNode("Failure");


            Wall host = thisRadiator.Host as Wall;

            if (host == null)
                return new ProNode("Failure");

            Location thisRadiatorLocation = thisRadiator.Location;
            Location hostLocation = host.Location;

            ProNode rootNode = new ProNode("");
            ProNodeAttr outAttr = new ProNodeAttr("COORD_SYS");
            rootNode.addAttr(outAttr);
            // On success COORD_SYS is returned as an empty string.
            outAttr.setValue("");
            return rootNode;
        }
        /// <summary>
        /// Answers RetCode "OK" or "Error" depending on whether ModelUtil.setRoomLabelingParams
        /// reports success for par. GTechUpdateRoomLabel does the same.
        /// </summary>
        public static ProNode GTechRoomLabel(UIApplication uiApp, ProNode par)
        {
            ProNode rootNode = new ProNode("");
            ProNodeAttr outAttr = new ProNodeAttr("RetCode");
            if (ModelUtil.setRoomLabelingParams(uiApp, par))
            {
                rootNode.addAttr(outAttr);
                outAttr.setValue("OK");
                return rootNode;
            }
            else
            {
                rootNode.addAttr(outAttr);
                outAttr.setValue("Error");
                return rootNode;
            }
        }
        /// <summary>
        /// Returns the UniqueId of a picked element as RetCode. For a picked link instance it asks
        /// for a second pick inside the link and returns that linked element's UniqueId.
        /// </summary>
        public static ProNode GTechSelectElement(UIApplication uiApp, ProNode par)
        {
            try
            {
                ProNode rootNode = new ProNode("");
                Selection selection = uiApp.ActiveUIDocument.Selection;
                Reference reference = selection.PickObject(ObjectType.Element);
                var id = reference?.ElementId;
                if (id != null && id != ElementId.InvalidElementId)
                {
                    Element elem = uiApp.ActiveUIDocument.Document.GetElement(id);
                    // A link instance in the host stands for a whole linked model, so the element
                    // is resolved from the link's own document.
                    if (elem is RevitLinkInstance)
                    {
                        // The second pick uses LinkedElementId, which is valid only within the
                        // link document.
                        reference = selection.PickObject(ObjectType.LinkedElement);
                        id = reference?.LinkedElementId;
                        Document linkDoc = (elem as RevitLinkInstance)?.GetLinkDocument();
                        elem = linkDoc?.GetElement(id);
                    }
                    if (elem != null)
                    {
                        ProNodeAttr outAttr = new ProNodeAttr("RetCode");
                        rootNode.addAttr(outAttr);
                        outAttr.setValue(elem.UniqueId);
                        return rootNode;
                    }

                }
            }
            catch { }
            // Reached on cancel, on any exception (the empty catch swallows it) or when no element
            // resolves. handleCmd then writes the uint 0.
            return null;  // no eleemnt selected
        }

        /// <summary>
        /// Selects one element, given by id or handle, in the active view. It returns RetCode "OK",
        /// or null when the id is empty or unknown, or when anything throws.
        /// </summary>
        public static ProNode GTechShowElements(UIApplication uiApp, ProNode par)
        {
            try
            {
                // Im Import sind Metadaten versteckt, die leider in der ElementId mit durchgeschleift werden  # LV - LabelValue ...
                string idStr = par.m_strName;
                // Only the part before '#' and then before '|' is used. Example: "4711|3-15-7#LV"
                // becomes "4711|3-15-7" and then "4711".
                int labelValuePos = idStr.IndexOf("#");
                string id2 = labelValuePos >= 0 ? idStr.Substring(0, labelValuePos) : idStr;

                string id;
                int dashPos = id2.IndexOf('|');
                id = dashPos >= 0 ? id2.Substring(0, dashPos) : id2;

                if (string.IsNullOrWhiteSpace(id))
                    return null;

                Autodesk.Revit.DB.Transform transform;
                // Resolved once with its document and transform (its integer id may be a host element's too).
                var element = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, id, out transform);
                Document linkedDocument = element?.Document;
                if (element == null || linkedDocument == null)
                    return null;

                /* Verschieben auf die aktuelle Front */
                if (!App.HighlightElement(uiApp.ActiveUIDocument, element, transform) && !linkedDocument.Equals(uiApp.ActiveUIDocument.Document))
                {
                    // Reached when the highlight call returns false and the element lives in a
                    // linked document. The reply is then "OK", but the selection is not changed.
                    ProNode rootNode = new ProNode("");
                    ProNodeAttr outAttr = new ProNodeAttr("RetCode");
                    rootNode.addAttr(outAttr);
                    outAttr.setValue("OK");
                    return rootNode;
                }

                // The selection change runs inside a transaction that is committed right after the
                // reply is built.
                using (var t = new Autodesk.Revit.DB.Transaction(uiApp.ActiveUIDocument.Document, "showElement"))
                {
                    t.Start();
                    var ids = uiApp.ActiveUIDocument.Selection.GetElementIds();
                    // The current selection is replaced, not extended: afterwards only element.Id
                    // is selected.
                    ids.Clear();
                    ids.Add(element.Id);
                    uiApp.ActiveUIDocument.Selection.SetElementIds(ids);

                    ProNode rootNode = new ProNode("");
                    ProNodeAttr outAttr = new ProNodeAttr("RetCode");
                    rootNode.addAttr(outAttr);
                    outAttr.setValue("OK");
                    t.Commit();

                    return rootNode;
                }

            }
            catch (Exception)
            {
                //do nothing
                return null;
            }

        }
        /// <summary>
        /// Same logic as GTechRoomLabel: the RetCode is "OK" or "Error" from
        /// ModelUtil.setRoomLabelingParams.
        /// </summary>
        public static ProNode GTechUpdateRoomLabel(UIApplication uiApp, ProNode par)
        {

            ProNode rootNode = new ProNode("");
            ProNodeAttr outAttr = new ProNodeAttr("RetCode");

            if (ModelUtil.setRoomLabelingParams(uiApp, par))
            {
                rootNode.addAttr(outAttr);
                outAttr.setValue("OK");
                return rootNode;
            }
            else
            {
                rootNode.addAttr(outAttr);
                outAttr.setValue("Error");
                return rootNode;
            }

        }

        public static ProNode GTechZoomElements(UIApplication uiApp, ProNode par)
        {
            try
            {
                // The id is cut exactly as in GTechShowElements: first at '#', then at '|'.
                string idStr = par.m_strName;
                int labelValuePos = idStr.IndexOf("#");
                string id2 = labelValuePos >= 0 ? idStr.Substring(0, labelValuePos) : idStr;

                string id;
                int dashPos = id2.IndexOf('|');
                id = dashPos >= 0 ? id2.Substring(0, dashPos) : id2;

                if (string.IsNullOrWhiteSpace(id))
                    return null;

                // Uses the same lookup over the model and its links. Any exception below is
                // swallowed and null is returned.
                Element elementToZoom = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, id);
    

                /* Diese Funktion fokusiert ggf. auch das Revitfenster. In diesem Falle wird der Befehl wiederholt
                 * im Document neu ausgeführt und hat dann die koorrekte Front.
                 */
                if (!elementToZoom.Document.Equals(uiApp.ActiveUIDocument.Document))
                {
                    ProNode rootNode = new ProNode("");
                    ProNodeAttr outAttr = new ProNodeAttr("RetCode");
                    rootNode.addAttr(outAttr);
                    outAttr.setValue("OK");
                    return rootNode;
                }

                // Zooming happens only for elements of the active document. Elements in other
                // documents were answered "OK" above without zooming.
                if (elementToZoom != null)
                {
                    uiApp.ActiveUIDocument.ShowElements(elementToZoom);
                    ProNode rootNode = new ProNode("");
                    ProNodeAttr outAttr = new ProNodeAttr("RetCode");
                    rootNode.addAttr(outAttr);
                    outAttr.setValue("OK");

                    return rootNode;
                }
            }
            catch (Exception)
            {
                //do nothing
            }
            return null;
        }

        /// <summary>
        /// Setzt die Revit-Kategorie- und Parameter auf das Dwg/Handleobjekt wenn dabei ein Aliasmapping angegeben ist,
        /// ist der Name in Autocad schon transformiert
        /// </summary>
        /// <returns></returns>
        public static ProNode UpdateHandleMap(UIApplication uiApp, ProNode par)
        {
            // The reply is a bare "Failure" node unless there is an active project document and
            // the request node is named "DwgHdlMap".
            var doc = uiApp?.ActiveUIDocument?.Document;
            if (doc?.ProjectInformation == null || par.m_strName != "DwgHdlMap")
                return new ProNode("Failure");

            // The document list is built once and reused by every FindById call below.
            var allDocs = doc.EnumerateAllDocuments(false).ToList();

            // sid: Eine Id als Zeichenfolge
            var FindById = new Func<string, Element>((sid) =>
            {
                // Only whole decimal int ids resolve. "" (for example an empty regex group),
                // "1318223883|3-15-7" or a number above int.MaxValue give null.
                int id;
                if (!int.TryParse(sid, out id))
                    return null;

                var eid = new ElementId(id);
                Element e = null;

                // The first document in enumeration order that has an element with this id wins.
                foreach (var subdoc in allDocs)
                {
                    e = subdoc.Document.GetElement(eid);
                    if (e != null)
                        return e;
                }

                return null;
            });




            string drwg = null;
            string ddoc = null;


            // The first attribute must be "Drawing". Its second value must equal the active
            // project's UniqueId, so mappings meant for another project are refused.
            ProNodeAttr arg = par.getFirstAttr(); // Erster Attribut Wert ist das Drawing
            if (arg == null || arg.m_strName != "Drawing")
                return new ProNode("Failure");


            // After the reset, the two getSubString calls fill drwg and then ddoc, in that order.
            arg.getSubStringReset();
            arg.getSubString(ref drwg);
            arg.getSubString(ref ddoc);

            // The comparison is an exact string match against ProjectInformation.UniqueId.
            bool bUsedByThisDocument = ddoc == doc.ProjectInformation.UniqueId;
            if (!bUsedByThisDocument)
                return new ProNode("Failure");

            // 2015-04-15 Lessons learned:
            //    Die Zahl muss nicht unbedingt vollständig sein!
            //    Eg: 1318223883|3-15-7, das LID ist abgekürzt!

            var regex1 = new System.Text.RegularExpressions.Regex(@"(?:(\d+)?([#]?[\w]+)?)(?:[|](\d+)-(\d*)-(\d+))");
            // regex1 (above) matches an optional number and an optional suffix, then '|' with
            // three dash-separated numbers. regex2 matches a number with an optional suffix.
            // Neither is anchored, so each matches anywhere in lid.
            var regex2 = new System.Text.RegularExpressions.Regex(@"(?:(\d+)([#]?[\w]+)?)");

            // The reply repeats the drawing and document values, followed by the constant 1, ahead
            // of the mapped entries.
            ProNode rootNode = new ProNode("DwgHdlMap");
            ProNodeAttr outAttr = new ProNodeAttr("Drawing");
            outAttr.setValue(drwg);
            outAttr.setValue(ddoc);
            outAttr.setValue(1);
            rootNode.addAttr(outAttr);
            // Every remaining attribute holds an alias and an id string, and produces at most one
            // output attribute.
            while ((arg = par.getNextAttr()) != null)
            {
                string ald = null;
                string lid = null;
                arg.getSubStringReset();
                arg.getSubString(ref ald);
                arg.getSubString(ref lid);
                // Entries with an empty id string are dropped without any output.
                if (string.IsNullOrEmpty(lid))
                    continue;
                outAttr = new ProNodeAttr(arg.m_strName);
                outAttr.setValue(ald);
                Element e = null;
                string de = null;

                // A direct numeric lookup is tried first whatever the attribute name, so an EH2D
                // or EH3D entry holding a plain resolvable id maps like a normal element.
                if ((e = FindById(lid)) != null) // Normales Element
                {
                    // Materials are answered with their numeric id as text. All other elements are
                    // answered with their UniqueId.
                    de = (e is Material) ? ((e.Id).ToString()) : e?.UniqueId;
                }
                else if (arg.m_strName == "EH2D") // Einzelelement im 2D-Array, getrennt mit '|' 
                {
                    // lid is known to be non-empty here, so its last character exists. A trailing
                    // 'i' is removed and appended again to the result.
                    bool imode = lid[lid.Length - 1] == 'i';
                    if (imode)
                        lid = lid.Substring(0, lid.Length - 1);

                    // Example: "12|a|34|b" keeps "a" and "b" and replaces 12 and 34 with their
                    // UniqueIds.
                    var eles = lid.Split(new char[] { '|' });
                    for (int i = 0; i != eles.Length; ++i)
                    {
                        // Only even positions are looked up as ids; odd positions are copied
                        // unchanged.
                        if (i % 2 == 0)
                            eles[i] = FindById(eles[i])?.UniqueId;
                    }

                    // If any id fails to resolve, de stays null and the whole entry is skipped.
                    if (!eles.Contains(null))
                        de = string.Join("|", eles) + (imode ? "i" : "");
                }
                else if (arg.m_strName == "EH3D")  // Leistungsverzeichnis-Ausschreibung 
                {
                    // Example: "1318223883|3-15-7" gives group 1 = 1318223883, group 2 empty, and
                    // groups 3, 4 and 5 = 3, 15 and 7.
                    var mr1 = regex1.Match(lid);
                    if (mr1.Success) // Fall "1318223883|3-15-7" (eine numerische LID, die es evtl. in den meisten Dokumenten nicht gibt)
                    {
                        // Die ID kann im einzelnen fehlen: *|3-15-7, 1234|3-15-7 oder *
                        string lidfixed = FindById(mr1.Groups[1].Value)?.UniqueId ?? "";
                        // Die Düse ist ein abgrenzender character der gejointen Id Elemente
                        string duese = mr1.Groups[2].Value ?? "";

                        // Groups 3 and 4 count only if they resolve to spatial elements such as
                        // rooms. Group 4 may be empty, and then sbis is null.
                        var a = FindById(mr1.Groups[3].Value) as SpatialElement;
                        var svon = a?.UniqueId;
                        var b = FindById(mr1.Groups[4].Value) as SpatialElement;
                        var sbis = b?.UniqueId;
                        var vZeile = mr1.Groups[5].Value;
                        // Needs a resolved start element and either a resolved id or the
                        // "#UNKNOWN" suffix. A null sbis concatenates as "", for example
                        // "<lid>|<von>==7".
                        if ((lidfixed != "" || duese == "#UNKNOWN") && svon != null)
                            de = lidfixed + duese + "|" + svon + "=" + sbis + "=" + vZeile;

                    }
                    else if ((mr1 = regex2.Match(lid)).Success) // Das selbe ohne Bauteile zuzuordnen
                    {
                        // Example: "1234#abc" gives group 1 = 1234 and group 2 = "#abc", and the
                        // result is the UniqueId of 1234 followed by "#abc".
                        string lidfixed = FindById(mr1.Groups[1].Value)?.UniqueId;
                        if (lidfixed != null)
                            de = lidfixed + mr1.Groups[2].Value;
                    }

                }
                else
                    outAttr = arg;

                // Any entry that did not map, including one whose plain id was not found, leaves
                // no trace in the reply.
                if (de == null)
                {
                    continue;
                }
                // The output attribute holds the alias first and the mapped value second, under
                // the input attribute's name.
                outAttr.setValue(de);
                rootNode.addAttr(outAttr);
            }
            return rootNode;
        }

    }
}
