using System;
using Autodesk.Revit.UI;
using ZenvoTra.telreTor;

namespace ZenvoTra.ModelCreator
{
    /// <summary>
    /// Answers the client's pending CALLWRAPPER when the scope ends, if signal is set. The callback
    /// answered "AsyncStarted" before, so the request is still in the shared view: handleCmd reads
    /// it again and runs the follow-up registered here instead of the named callback, writes its
    /// result into the view and releases the waiting client.
    /// </summary>
    class ScopeWorker_SignalCmdHandler : IDisposable
    {
        private UIApplication uiApp;
        private bool signal;
        private ProNode result;

        public ScopeWorker_SignalCmdHandler(UIApplication uiApp, bool signal, ProNode result)
        {
            this.uiApp = uiApp;
            this.signal = signal;
            this.result = result;
        }

        public void Dispose()
        {
            if (!signal)
                return;

            CmdHandler.registerAsyncFollowupFunction(() => result);
            CmdHandler.handleCmd(uiApp);
        }
    }
}
