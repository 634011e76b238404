/*
 * Hosts a Revit add-in that lets another process drive Revit through named wait handles, a shared
 * memory block and a command file, and that draws element highlights through the DirectContext3D
 * service. OnStartup checks the version, creates per-process named events and a 64 MB named memory
 * mapping whose view pointer goes to CmdHandler, registers the command callbacks by name and
 * creates one ExternalEvent. Thread-pool waits react to the events, and work that needs the Revit
 * API context is queued with EnqueueTask and run later by ExternalEventHandler.Execute on Revit's
 * thread. Messages from any thread are queued and shown one per Idling call, and m_uiApp caches
 * whichever UIApplication a callback supplies.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using static Autodesk.Revit.DB.ExternalService.ExternalServices;
using Autodesk.Revit.Attributes;

using pelriVio.UtilsMirror;
using pelriVio.UtilsMirror.General.Logging;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.Con1;
using pelriVio.UtilsMirror.Revit.Views;

using System.Windows;
using Microsoft.Win32.SafeHandles;

#endregion

namespace ZenvoTra.telreTor
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class App : IExternalApplication
    {
        /// <summary>
        /// Set in OnStartup to the shared mapping whose raw view pointer is handed to
        /// CmdHandler.pMapView.
        /// </summary>
        public static MemoryMappedFile memoryMappedFile = null;
        private AppDocEvents m_appDocEvents;

        /// <summary>
        /// Assigned only after the version check passes, so once startup succeeds it always holds
        /// "2020".
        /// </summary>
        public static string sVersion;

        /// <summary>
        /// Cached UIApplication for commands that run outside an API callback. It is filled by the
        /// first Idling call or by a queued command handler, and stays null until one of them has
        /// run.
        /// </summary>
        public static UIApplication m_uiApp = null;
        public static string AddInPath = typeof(App).Assembly.Location;
        static string ExecutingAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// FIFO of texts waiting to be shown. showMessage fills it and app_IdlingMessageOutput
        /// drains it one item at a time.
        /// </summary>
        static Queue<string> messagesToBeDisplayed = new Queue<string>();
        /// <summary>
        /// Created once in OnStartup and reused for every task queued through EnqueueTask.
        /// </summary>
        private static ExternalEvent m_externalEvent = null;

        private static ExternalEventHandler m_externalEventHandler = null;

        /// <summary>
        /// Every DrawingServer this add-in registered, so UnregisterServers can drop them per
        /// document or all at once.
        /// </summary>
        private List<DrawingServer> drawingServers_ = null;
        /// <summary>
        /// Documents that received a highlight server, so their open views can be refreshed when
        /// servers are cleared for all documents.
        /// </summary>
        private HashSet<Document> documents_ = null;

        /// <summary>
        /// Set by StartupExtensions; HighlightElement dereferences it, so it must be non-null
        /// before any highlight is requested.
        /// </summary>
        public static App applicationInstance_;
        /// <summary>
        /// Sequential layout keeps the fields in the order the imported user32 functions fill them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int X, int Y);
        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Command file written by another process, located in the folder named by the user-scope
        /// TMP environment variable. HandleWebCommand reads it and deletes it.
        /// </summary>
        private static string m_sLinWebCmdFilePathName = System.Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User) + "\\linWebCmd.txt";

        // To emulate the wait for the Accoreconsole-Command to complete, we are using an Event-Handle
        public unsafe Result OnStartup(UIControlledApplication application)
        {
            // Any other Revit version makes startup return Result.Failed before any handle,
            // mapping or event subscription is created.
            string sSupportedRevitVersion = "2020";
            string sApiVersion = application.ControlledApplication.VersionNumber;
            if (sApiVersion != sSupportedRevitVersion)
            {
                MessageBox.Show("RevitConn: Wrong Revit Version: " + sApiVersion + ". Expected: " + sSupportedRevitVersion);
                return Result.Failed;
            }

            sVersion = sApiVersion;

            AddAppDocEvents(application.ControlledApplication);

            // Removed in OnShutdown with a new delegate for the same instance and method, which
            // compares equal and therefore detaches this subscription.
            application.Idling += new EventHandler<IdlingEventArgs>(this.app_IdlingMessageOutput);

            Process myProcess = Process.GetCurrentProcess();
            // Appending the process ID gives each Revit instance its own three event names, so
            // several running copies do not wake each other's handlers.
            string sNameExtend = myProcess.Id.ToString();
            string sEventName;

            sEventName = "lineAcadWait" + sNameExtend;
            CmdHandler.AcadStartEvent = new EventWaitHandle(false, EventResetMode.AutoReset, sEventName);
            sEventName = "lineAcadDone" + sNameExtend;
            CmdHandler.AcadDoneEvent = new EventWaitHandle(false, EventResetMode.AutoReset, sEventName);
            sEventName = "lineAcadBreak" + sNameExtend;
            CmdHandler.AcaBreakEvent = new EventWaitHandle(false, EventResetMode.AutoReset, sEventName);

            // This name carries no process ID, so every Revit instance opens the same event.
            // Because it auto-resets, each Set releases only one waiting handler.
            CmdHandler.linWebCmdStart = new EventWaitHandle(false, EventResetMode.AutoReset, "linWebCmdStartEvent");

            CmdHandler.AcadStartEvent.Reset();
            //--- Start Thread waiting for Events from the Autocad-subprocess
            ThreadPool.RegisterWaitForSingleObject(CmdHandler.AcadStartEvent, AcadStartEventHandler, this, Timeout.Infinite, false);
            // With executeOnlyOnce false each wait re-arms after a signal, so the handlers run on
            // a thread-pool thread every time the other process sets an event.
            ThreadPool.RegisterWaitForSingleObject(CmdHandler.linWebCmdStart, linWebCmdStartEventHandler, this, Timeout.Infinite, false);

            uint uTotSize = 0x4000000;   // 64M
            SecurityIdentifier currentUserSID = WindowsIdentity.GetCurrent().User;

            // Only the current user's SID gets access to the mapping.
            var rule = new AccessRule<MemoryMappedFileRights>(currentUserSID, MemoryMappedFileRights.FullControl, AccessControlType.Allow);
            var fileSecurity = new MemoryMappedFileSecurity();
            fileSecurity.AddAccessRule(rule);

            // CreateOrOpen attaches to an existing mapping of this name if another process created
            // it first, so both sides see the same 64 MB block.
            memoryMappedFile = MemoryMappedFile.CreateOrOpen("liNearFileMem2", uTotSize, MemoryMappedFileAccess.ReadWrite,
                                                            MemoryMappedFileOptions.None,
                                                            fileSecurity,
                                                            HandleInheritability.None);

            // The accessor spans the whole mapping. The pointer acquired from its handle marks the
            // start of the view and is stored as an unsigned integer for CmdHandler.
            MemoryMappedViewAccessor acc = memoryMappedFile.CreateViewAccessor();   // This'd be the whole file
            SafeMemoryMappedViewHandle handle = acc.SafeMemoryMappedViewHandle;
            byte* pTmp = null;
            handle.AcquirePointer(ref pTmp);
            CmdHandler.pMapView = (UIntPtr)pTmp;

            //--- Definition of the Callback-Handler
            CmdHandler.defWrapperCallback("GTechGetEprops", CmdHandler.GTechGetEprops);
            // Each callback is registered under a string key; HandleWebCommand later looks up
            // callbacks by key in CmdHandler.m_WrCbList.
            CmdHandler.defWrapperCallback("GetDesktopSettings", CmdHandler.GTechGetDesktopSettings);
            CmdHandler.defWrapperCallback("GTechSelectElement", CmdHandler.GTechSelectElement);
            CmdHandler.defWrapperCallback("GTechZoomElements", CmdHandler.GTechZoomElements);
            CmdHandler.defWrapperCallback("GTechShowElements", CmdHandler.GTechShowElements);
            CmdHandler.defWrapperCallback("GTechGetDistance", CmdHandler.GTechGetDistance);
            CmdHandler.defWrapperCallback("GTechRoomLabel", CmdHandler.GTechRoomLabel);
            CmdHandler.defWrapperCallback("GTechUpdateRoomLabel", CmdHandler.GTechUpdateRoomLabel);
            CmdHandler.defWrapperCallback("GatherMaterial", CmdHandler.GatherMaterial);
            CmdHandler.defWrapperCallback("ProcessCommandBatch", CmdHandler.ProcessCommandBatch);
            CmdHandler.defWrapperCallback("UpdateHandleMap", CmdHandler.UpdateHandleMap);
            CmdHandler.defWrapperCallback("GTechRadiatorCoordSys", CmdHandler.GTechRadiatorCoordSys);
            pelriVio.UtilsMirror.Revit.DataStorage.SharedParametersManager.registerCommandWrapperWithRevitConn();

            //--- Build External-event handler
            m_externalEventHandler = new ExternalEventHandler();
            // A single ExternalEvent serves all queued work. EnqueueTask pushes into this
            // handler's queue and raises it.
            m_externalEvent = ExternalEvent.Create(m_externalEventHandler);



            // The overall startup result comes from StartupExtensions, which prepares the
            // highlight bookkeeping.
            return StartupExtensions(application);
        }




        public Result OnShutdown(UIControlledApplication application)
        {
            RemoveAppDocEvents();
            application.Idling -= new EventHandler<IdlingEventArgs>(this.app_IdlingMessageOutput);
            // Signals the break event on shutdown so a process waiting on it is released.
            CmdHandler.AcaBreakEvent.Set();

            return ShutdownExtensions(application);
        }

        /// <summary>
        /// Can be called from any thread. The text is not shown here but on a later Idling event.
        /// </summary>
        public static void showMessage(string messageToBeDisplayed)
        {
            App.messagesToBeDisplayed.Enqueue(messageToBeDisplayed);
        }

        private void AddAppDocEvents(ControlledApplication app)
        {
            m_appDocEvents = new AppDocEvents(app);
            m_appDocEvents.EnableEvents();
        }

        private void RemoveAppDocEvents()
        {
            m_appDocEvents.DisableEvents();
        }

        /// <summary>
        /// Each Idling call shows at most one queued message, so three queued messages need three
        /// Idling events. The first call also caches the sender as m_uiApp.
        /// </summary>
        public void app_IdlingMessageOutput(Object obj, IdlingEventArgs args)
        {
            if (m_uiApp == null)
                m_uiApp = obj as UIApplication;

            if (messagesToBeDisplayed.Count > 0)
            {
                string messageToBeDisplayed = messagesToBeDisplayed.Dequeue();
                MessageBox.Show(messageToBeDisplayed, "liNear");
            }
        }

        /// <summary>
        /// Runs inside ExternalEventHandler.Execute, so CmdHandler receives a UIApplication in a
        /// valid API context, and the cache is refreshed for later direct calls.
        /// </summary>
        private static void HandleAcadCommand(UIApplication uiApp)
        {
            m_uiApp = uiApp;
            CmdHandler.handleCmd(uiApp);
        }

        /// <summary>
        /// Commands that need a document are queued for Revit's thread and the main window is
        /// brought to the front. Other commands run at once on this pool thread with the cached
        /// m_uiApp, which is still null if neither Idling nor a queued command has run yet.
        /// </summary>
        public void AcadStartEventHandler(Object stateInfo, bool timedOut)
        {
            if (!timedOut)
            {
                if (CmdHandler.currentCommandNeedsDocumentContext())
                {
                    EnqueueTask(HandleAcadCommand);
                    ActivateWindow(Process.GetCurrentProcess().MainWindowHandle);
                }
                else
                {
                    CmdHandler.handleCmd(m_uiApp);
                }
            }
            else
            {
                //--- Timeout
                CmdHandler.AcadDoneEvent.Set();
            }
            CmdHandler.AcadStartEvent.Reset();
        }

        /// <summary>
        /// Reads and deletes the command file, then runs the matching registered callback with a
        /// "linWebCmd" node carrying "uuid" and "cadPortalUrl" attributes.
        /// </summary>
        private static void HandleWebCommand(UIApplication uiApp)
        {
            try
            {
                string sCmd = File.ReadAllText(m_sLinWebCmdFilePathName, System.Text.Encoding.UTF8);
                File.Delete(m_sLinWebCmdFilePathName);

                string[] strParts = sCmd.Split(':');
                int iT0 = Convert.ToInt32(strParts[0]);
                // The file has already been deleted, so a command dropped by this check is gone.
                // If the writer recorded tick 5000 and TickCount is now 9000, the age is 4000 ms
                // and the command runs. A tick that is 10000 ms old or lies ahead of the current
                // one is ignored.
                int iTNow = System.Environment.TickCount - iT0;

                //--- Only use if falling within 10 sec.
                if (iTNow >= 0 && iTNow < 10000)
                {
                    CmdHandler.WrapperCallbackDsc wrCallbackDesc;
                    // Only names registered with the "linWebCmd_" prefix can run, and an unknown
                    // name is ignored without a log entry.
                    if (CmdHandler.m_WrCbList.TryGetValue("linWebCmd_" + strParts[1], out wrCallbackDesc))
                    {
                        ProNode proParameters = new ProNode("linWebCmd");
                        ProNodeAttr uuidPar = new ProNodeAttr("uuid");
                        uuidPar.setValue(strParts[2]);
                        proParameters.addAttr(uuidPar);
                        ProNodeAttr cadPortalUrlPar = new ProNodeAttr("cadPortalUrl");
                        string strCadPortal = strParts[3];
                        for (int i = 4; i < strParts.Length; i++)
                            strCadPortal += ":" + strParts[i];
                        cadPortalUrlPar.setValue(strCadPortal);
                        proParameters.addAttr(cadPortalUrlPar);

                        m_uiApp = uiApp;
                        wrCallbackDesc.m_WrapperCallback(uiApp, proParameters);
                    }
                }
            }
            catch (Exception e)
            {
                // A missing file, fewer than four parts or a non-numeric tick all end here as a
                // log entry, and no callback runs.
                Logger.getByEnum(Logger.ELogFile.eCsRevitConn).log("linWebCmd fehlgeschlagen: " + e);
            }
        }


        /// <summary>
        /// The file is checked before the window is touched, so a signal with no file present does
        /// nothing. The file is read later on Revit's thread.
        /// </summary>
        public void linWebCmdStartEventHandler(Object stateInfo, bool timedOut)
        {
            if (!File.Exists(m_sLinWebCmdFilePathName))
                return;

            ActivateWindow(Process.GetCurrentProcess().MainWindowHandle);
            EnqueueTask(HandleWebCommand);

        }

        /// <summary>
        /// Shows the window, sends synthetic key events and calls SetForegroundWindow. It then
        /// moves the cursor to the window centre and straight back, for example to (960,540) for a
        /// rectangle of 0,0,1920,1080, before restoring the saved position.
        /// </summary>
        public static void ActivateWindow(IntPtr mainWindowHandle)
        {
            ShowWindow(mainWindowHandle, 5);
            keybd_event(0xA4, 0x45, 1, 0);
            keybd_event(0xA4, 0x45, 1 | 2, 0);
            keybd_event(0xA4, 0x45, 1, 0);
            keybd_event(0xA4, 0x45, 1 | 2, 0);
            SetForegroundWindow(mainWindowHandle);

            RECT rect;
            if (GetWindowRect(mainWindowHandle, out rect))
            {
                POINT pt;

                if (GetCursorPos(out pt))
                {
                    SetCursorPos((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
                    SetCursorPos(pt.X, pt.Y);
                }

            }
        }




        /// <summary>
        /// Callable from pool threads because m_Actions is a ConcurrentQueue. Several calls made
        /// before Revit handles the event are all run by one Execute.
        /// </summary>
        public static void EnqueueTask(Action<UIApplication> task)
        {
            m_externalEventHandler.m_Actions.Enqueue(task);
            m_externalEvent.Raise();
        }

        /// <summary>
        /// If subscribing or allocating fails, Result.Failed becomes OnStartup's result.
        /// </summary>
        public Result StartupExtensions(UIControlledApplication application)
        {
            try
            {
                application.ControlledApplication.DocumentClosing += new EventHandler<DocumentClosingEventArgs>(OnDocumentClosing);
                application.ViewActivating += new EventHandler<ViewActivatingEventArgs>(OnViewActivating);
                drawingServers_ = new List<DrawingServer>();
                documents_ = new HashSet<Document>();
                applicationInstance_ = this;
            }
            catch (Exception)
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        public Result ShutdownExtensions(UIControlledApplication application)
        {
            application.ControlledApplication.DocumentClosing -=
              new EventHandler<DocumentClosingEventArgs>(
              OnDocumentClosing);
            application.ViewActivating -=
              new EventHandler<ViewActivatingEventArgs>(
              OnViewActivating);
            return Result.Succeeded;
        }
        /// <summary>
        /// Every view activation removes this add-in's highlight servers from the activating
        /// document and refreshes its open views.
        /// </summary>
        private void OnViewActivating(
          Object sender,
          ViewActivatingEventArgs args)
        {
            UnregisterServers(args.Document, true);
        }

        /// <summary>
        /// Views are not refreshed here because the document is being closed.
        /// </summary>
        public void OnDocumentClosing(
          object sender,
          DocumentClosingEventArgs args)
        {
            UnregisterServers(args.Document, false);
        }
        /// <summary>
        /// Triangulates the element at medium detail with the given transform, gives every face
        /// highlightColor_, registers a new DrawingServer and adds it to the active set. Returns
        /// false for geometry with neither faces nor curves, or on any exception.
        /// </summary>
        internal bool AddElementHighlightServer(
          UIDocument uidoc,
          Element element,
          Transform transform)
        {
            try
            {
                ExternalService service = ExternalServiceRegistry.GetService(
                  BuiltInExternalServices.DirectContext3DService);

                FacetGeometryElement facetGeom = new FacetGeometryElement(
                  element, transform, ViewDetailLevel.Medium, false);
                if (0 == facetGeom.Faces.Count && 0 == facetGeom.Curves.Count)
                {
                    return false;
                }

                RGBA fillColor = highlightColor_;
                foreach (TriangulatedFace tri in facetGeom.Faces)
                {
                    tri.Color = fillColor;
                }

                DrawingServer server = new DrawingServer(uidoc, facetGeom);
                service.AddServer(server); drawingServers_.Add(server);
                // toggle the application server as active
                // must preserve other active servers
                MultiServerService multiService = service
                  as MultiServerService;
                // Adding the new ID to the current active list keeps servers that other add-ins
                // activated.
                IList<Guid> serverIds =
                  multiService.GetActiveServerIds();
                serverIds.Add(server.GetServerId());
                multiService.SetActiveServers(serverIds);
                documents_.Add(uidoc.Document);
                // refresh the display
                uidoc.UpdateAllOpenViews();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A null document clears this add-in's servers in all documents, while a given document
        /// clears only its own. Any exception is swallowed, so a failure leaves the lists as they
        /// were at that point.
        /// </summary>
        internal void UnregisterServers(
          Document document,
          bool updateViews)
        {
            try
            {
                // get the registered service
                ExternalServiceId extServiceId =
                  BuiltInExternalServices.DirectContext3DService;
                MultiServerService multiService =
                  ExternalServiceRegistry.GetService(extServiceId)
                  as MultiServerService;
                if (null == multiService)
                {
                    return;
                }
                // loop through all of the servers
                IList<Guid> serverIds =
                  multiService.GetRegisteredServerIds();
                foreach (Guid serverId in serverIds)
                {
                    DrawingServer docServer = multiService.GetServer(
                      serverId) as DrawingServer;
                    // Servers of other add-ins are not DrawingServer instances and are skipped.
                    if (null == docServer) // filter just this app's servers
                    {
                        continue;
                    }
                    if (null != document)
                    {
                        if (!document.Equals(docServer.Document))
                        {
                            // only remove servers in the specified document
                            continue;
                        }
                    }
                    multiService.RemoveServer(serverId);
                }
                if (null != document) // clear all servers for a document
                {
                    // Keeps the local list consistent with the servers just removed from the
                    // service.
                    drawingServers_.RemoveAll(delegate (DrawingServer server)
                    {
                        return document.Equals(server.Document);
                    });
                    if (updateViews)
                    {
                        UIDocument uidoc = new UIDocument(document);
                        uidoc.UpdateAllOpenViews();
                    }
                    documents_.Remove(document);
                }
                else // clear all servers for all documents
                {
                    drawingServers_.Clear();
                    if (updateViews)
                    {
                        foreach (Document doc in documents_)
                        {
                            UIDocument uidoc = new UIDocument(doc);
                            uidoc.UpdateAllOpenViews();
                        }
                    }
                    documents_.Clear();
                }
            }
            catch (Exception)
            {
            }
        }




        /// <summary>
        /// Fill colour given to every triangulated face of a highlight.
        /// </summary>
        internal static RGBA highlightColor_ = new RGBA(0, 128, 255, 64);

        /// <summary>
        /// Replaces any earlier highlight in the same document: old servers are removed and views
        /// refreshed before the new one is added. A null document or element returns false without
        /// changing anything.
        /// </summary>
        public static bool HighlightElement(UIDocument uiDoc, Element element, Transform transform)
        {
            if (null == uiDoc || null == element)
                return false;
            applicationInstance_.UnregisterServers(uiDoc.Document, true);
            return applicationInstance_.AddElementHighlightServer(uiDoc, element, transform);
        }
    }

    /// <summary>
    /// Execute runs on Revit's thread when the ExternalEvent fires and drains the whole queue,
    /// including tasks added while it runs.
    /// </summary>
    public class ExternalEventHandler : IExternalEventHandler
    {
        public System.Collections.Concurrent.ConcurrentQueue<Action<UIApplication>> m_Actions = new System.Collections.Concurrent.ConcurrentQueue<Action<UIApplication>>();

        public virtual void Execute(UIApplication uiApp)
        {
            Action<UIApplication> action;
            while (m_Actions.TryDequeue(out action))
                action(uiApp);
        }

        public virtual string GetName()
        {
            // Name Revit reports for this external event.
            return "liNear task execution";
        }

    }
}
