// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private string name = "";
        private bool pinned;
        private ElementId typeId = ElementId.InvalidElementId;
        private ElementId levelId = ElementId.InvalidElementId;
        private Location location;
        internal readonly List<Parameter> ownParameters = new List<Parameter>();
        private readonly Dictionary<Definition, Parameter> boundParameters = new Dictionary<Definition, Parameter>();
        private readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        internal readonly List<GeometryObject> geometry = new List<GeometryObject>();

        // A new element is added to the document's table; this is a change of the document.
        protected Element(Document document)
        {
            Document = document ?? throw new Exceptions.ArgumentNullException("document");
            document.AddElement(this);
        }

        // Elements a document has from its start (project information, ...).
        internal Element(Document document, bool initial)
        {
            Document = document;
            document.AddInitialElement(this);
        }

        public Document Document { get; }

        public ElementId Id { get; internal set; }

        public string UniqueId { get; internal set; }

        public bool IsValidObject => Document.IsValidObject && Document.Contains(this);

        public virtual string Name
        {
            get => name;
            set => Change(name, value ?? throw new Exceptions.ArgumentNullException("value"), v => name = v);
        }

        public virtual Category Category { get; internal set; }

        public virtual Location Location
        {
            get => location;
            internal set => location = value;
        }

        public ElementId LevelId
        {
            get => levelId;
            internal set => levelId = value;
        }

        public bool Pinned
        {
            get => pinned;
            set => Change(pinned, value, v => pinned = v);
        }

        // Groups are not made here, so no element is in one.
        public ElementId GroupId => ElementId.InvalidElementId;

        public ElementId GetTypeId() => typeId;

        // Sets the name of an element a document has from its start.
        internal void InitName(string name)
        {
            this.name = name;
        }

        // Sets the type id while the element is being created.
        internal void InitTypeId(ElementId typeId)
        {
            this.typeId = typeId;
        }

        // Whether deleting the other element deletes this one too.
        internal virtual bool DependsOn(Element other) => typeId == other.Id;

        // Changes a member through the document's change log, so that a roll back restores it.
        internal void Change<T>(T oldValue, T newValue, Action<T> assign)
        {
            Document.RecordChange(() => assign(oldValue), ChangeKind.Modified, Id);
            assign(newValue);
        }
    }
}
