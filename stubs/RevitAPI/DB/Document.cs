// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Creation = Autodesk.Revit.Creation;

namespace Autodesk.Revit.DB
{
    // The document's element table: elements by ElementId and by UniqueId.
    public partial class Document
    {
        private static int untitledCount = 0;

        private readonly Dictionary<int, Element> elementsById = new Dictionary<int, Element>();
        private readonly Dictionary<string, Element> elementsByUniqueId = new Dictionary<string, Element>();
        private int nextId = 1;
        private readonly string title;
        private bool closed;

        // Every UniqueId of this document starts with this; the element id follows in 8 hex digits.
        internal readonly Guid Episode = Guid.NewGuid();

        // host side: a new, empty project document (as Revit creates one when a project is opened)
        public Document(Application application, string pathName) : this(application, pathName, false)
        {
            application.ControlledApplication.RaiseDocumentOpened(this);
        }

        // A family document (or, with register false, one only read and not opened).
        internal Document(Application application, string pathName, bool isFamilyDocument, string title = null, bool register = true)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            PathName = pathName ?? "";
            IsFamilyDocument = isFamilyDocument;
            this.title = title ?? (string.IsNullOrEmpty(PathName)
                ? (isFamilyDocument ? "Family" : "Project") + (++untitledCount)
                : System.IO.Path.GetFileNameWithoutExtension(PathName));
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            Create = new Creation.Document(this);
            FamilyCreate = isFamilyDocument ? new Creation.FamilyItemFactory(this) : null;
            if (register)
                application.AddDocument(this);
            InitializeContent();
        }

        public Application Application { get; }

        public string PathName { get; internal set; }

        public string Title => string.IsNullOrEmpty(PathName) ? title : System.IO.Path.GetFileNameWithoutExtension(PathName);

        public bool IsFamilyDocument { get; }

        public bool IsLinked { get; internal set; }

        // host side: whether the document is workshared (a central model or a local copy of one)
        public bool IsWorkshared { get; set; }

        // Documents loaded as links cannot be changed.
        public bool IsReadOnly => IsLinked;

        public bool IsValidObject => !closed;

        public Settings Settings { get; }

        public BindingMap ParameterBindings { get; }

        public Creation.Document Create { get; }

        public Creation.FamilyItemFactory FamilyCreate { get; }

        public bool Close(bool saveModified)
        {
            if (closed)
                return false;
            if (openTransaction != null || openGroups.Count > 0 || openSubTransactions.Count > 0)
                throw new Exceptions.InvalidOperationException("The document cannot be closed while a transaction or transaction group is open.");
            Application.ControlledApplication.RaiseDocumentClosing(this);
            closed = true;
            Application.RemoveDocument(this);
            return true;
        }

        public Element GetElement(ElementId id)
        {
            if (id == null)
                throw new Exceptions.ArgumentNullException("id");
            Element element;
            return elementsById.TryGetValue(id.IntegerValue, out element) ? element : null;
        }

        public Element GetElement(string uniqueId)
        {
            if (uniqueId == null)
                throw new Exceptions.ArgumentNullException("uniqueId");
            Element element;
            return elementsByUniqueId.TryGetValue(uniqueId, out element) ? element : null;
        }

        public Element GetElement(Reference reference)
        {
            if (reference == null)
                throw new Exceptions.ArgumentNullException("reference");
            return GetElement(reference.ElementId);
        }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            if (elementId == null)
                throw new Exceptions.ArgumentNullException("elementId");
            return Delete(new List<ElementId> { elementId });
        }

        // Deletes the elements and the elements that depend on them (instances of a deleted type,
        // types of a deleted family, ...); returns the ids of all deleted elements.
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            if (elementIds == null)
                throw new Exceptions.ArgumentNullException("elementIds");
            var deleted = new List<Element>();
            var pending = new Queue<Element>();
            foreach (ElementId id in elementIds)
            {
                Element element = GetElement(id);
                if (element == null)
                    throw new Exceptions.ArgumentException("The element " + id + " does not exist in the document.");
                pending.Enqueue(element);
            }
            while (pending.Count > 0)
            {
                Element element = pending.Dequeue();
                if (deleted.Contains(element))
                    continue;
                deleted.Add(element);
                foreach (Element dependent in elementsById.Values.Where(e => !deleted.Contains(e) && e.DependsOn(element)))
                    pending.Enqueue(dependent);
            }
            foreach (Element element in deleted)
            {
                ConnectorManager connectors = (element as MEPCurve)?.ConnectorManager ?? (element as FamilyInstance)?.MEPModel.ConnectorManager;
                connectors?.connectors.ForEach(c => c.DisconnectAll());
                RemoveElement(element);
            }
            return deleted.Select(e => e.Id).ToList();
        }

        public void Regenerate()
        {
            if (!IsModifiable)
                throw new Exceptions.InvalidOperationException("The document can only be regenerated inside a transaction.");
        }

        internal IEnumerable<Element> Elements => elementsById.Values;

        // Registers a new element under a fresh id (a change: it is undone by a roll back).
        internal void AddElement(Element element)
        {
            RecordChange(() => Unregister(element), ChangeKind.Added, new ElementId(nextId));
            Register(element, nextId++);
        }

        // Content a document has from its start, before any transaction (project information, ...).
        internal void AddInitialElement(Element element)
        {
            Register(element, nextId++);
        }

        private void Register(Element element, int id)
        {
            element.Id = new ElementId(id);
            element.UniqueId = Episode.ToString() + "-" + id.ToString("x8");
            elementsById.Add(id, element);
            elementsByUniqueId.Add(element.UniqueId, element);
        }

        private void Unregister(Element element)
        {
            elementsById.Remove(element.Id.IntegerValue);
            elementsByUniqueId.Remove(element.UniqueId);
        }

        private void RemoveElement(Element element)
        {
            RecordChange(() =>
            {
                elementsById.Add(element.Id.IntegerValue, element);
                elementsByUniqueId.Add(element.UniqueId, element);
            }, ChangeKind.Deleted, element.Id);
            Unregister(element);
        }

        internal bool Contains(Element element)
        {
            Element stored;
            return element.Id != null && elementsById.TryGetValue(element.Id.IntegerValue, out stored) && ReferenceEquals(stored, element);
        }
    }
}
