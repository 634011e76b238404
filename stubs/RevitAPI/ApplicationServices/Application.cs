// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        Unknown = -1,
        English_USA = 0,
        German = 1,
    }

    // The running Revit session: its open documents, settings and application events.
    public partial class Application
    {
        // All open documents of all applications of the process (schemas are session-wide).
        private static readonly List<Document> allOpenDocuments = new List<Document>();
        private readonly List<Document> documents = new List<Document>();

        // host side: the application Revit creates at its start
        public Application()
        {
            ControlledApplication = new ControlledApplication(this);
            Create = new Creation.Application();
        }

        internal ControlledApplication ControlledApplication { get; }

        // The document of the active window (UIApplication.ActiveUIDocument).
        internal Document ActiveDocument { get; set; }

        public string VersionNumber => "2020";

        // host side (set): the language Revit runs in
        public LanguageType Language { get; set; } = LanguageType.English_USA;

        public double ShortCurveTolerance => 1.0 / 256.0;

        public string SharedParametersFilename { get; set; } = "";

        public string FamilyTemplatePath { get; set; } = "";

        public Creation.Application Create { get; }

        public DocumentSet Documents
        {
            get
            {
                var set = new DocumentSet();
                foreach (Document document in documents)
                    set.Insert(document);
                return set;
            }
        }

        internal static IEnumerable<Document> OpenDocuments() => allOpenDocuments;

        internal void AddDocument(Document document)
        {
            documents.Add(document);
            allOpenDocuments.Add(document);
        }

        internal void RemoveDocument(Document document)
        {
            documents.Remove(document);
            allOpenDocuments.Remove(document);
            if (ActiveDocument == document)
                ActiveDocument = null;
        }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args)
        {
            DocumentChanged?.Invoke(this, args);
        }
    }

    // The application as add-ins see it while they start up.
    public partial class ControlledApplication
    {
        private readonly Application application;

        internal ControlledApplication(Application application)
        {
            this.application = application;
        }

        internal Application Application => application;

        public string VersionNumber => application.VersionNumber;

        public LanguageType Language => application.Language;

        public string SharedParametersFilename
        {
            get => application.SharedParametersFilename;
            set => application.SharedParametersFilename = value;
        }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        internal void RaiseDocumentOpened(Document document)
        {
            DocumentOpened?.Invoke(application, new DocumentOpenedEventArgs(document));
        }

        internal void RaiseDocumentClosing(Document document)
        {
            DocumentClosing?.Invoke(application, new DocumentClosingEventArgs(document));
        }

        // The handlers see the failures in turn; the first result other than Continue counts.
        internal FailureProcessingResult RaiseFailuresProcessing(FailuresAccessor failures)
        {
            if (FailuresProcessing == null)
                return FailureProcessingResult.Continue;
            foreach (EventHandler<FailuresProcessingEventArgs> handler in FailuresProcessing.GetInvocationList())
            {
                var args = new FailuresProcessingEventArgs(failures);
                handler(application, args);
                if (args.ProcessingResult != FailureProcessingResult.Continue)
                    return args.ProcessingResult;
            }
            return FailureProcessingResult.Continue;
        }
    }
}
