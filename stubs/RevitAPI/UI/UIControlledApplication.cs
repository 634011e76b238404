// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    // The application as add-ins see it in OnStartup/OnShutdown; the host raises its events.
    public partial class UIControlledApplication
    {
        private readonly UIApplication uiApplication;

        // host side: the application handed to the add-ins at startup
        public UIControlledApplication(Application application)
        {
            uiApplication = new UIApplication(application);
            ControlledApplication = application.ControlledApplication;
        }

        public ControlledApplication ControlledApplication { get; }

        public event EventHandler<IdlingEventArgs> Idling;

        public event EventHandler<ViewActivatingEventArgs> ViewActivating;

        // host side: one idle turn: raises Idling, then runs the raised external events
        public void Idle()
        {
            Idling?.Invoke(uiApplication, new IdlingEventArgs());
            ExternalEvent.RunRaised(uiApplication);
        }

        // host side: the user activates the view (its document becomes the active one)
        public void ActivateView(View view)
        {
            Document document = view.Document;
            ViewActivating?.Invoke(uiApplication, new ViewActivatingEventArgs(document, document.ActiveView, view));
            document.ActiveView = view;
            uiApplication.ActiveUIDocument = new UIDocument(document);
        }
    }
}
