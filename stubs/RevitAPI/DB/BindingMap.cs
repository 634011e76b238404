// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories)
        {
            Categories = categories ?? new CategorySet();
        }

        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categorySet) : base(categorySet) { }
    }

    public class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categorySet) : base(categorySet) { }
    }

    // The project parameters of a document: definitions bound to categories. Binding a shared
    // (external) definition adds a SharedParameterElement that holds the document's definition.
    public class BindingMap : IEnumerable
    {
        private readonly Document document;
        private readonly List<KeyValuePair<InternalDefinition, Binding>> entries = new List<KeyValuePair<InternalDefinition, Binding>>();

        internal BindingMap(Document document)
        {
            this.document = document;
        }

        internal IEnumerable<KeyValuePair<InternalDefinition, Binding>> Entries => entries;

        public int Size => entries.Count;

        public bool IsEmpty => entries.Count == 0;

        private int IndexOf(Definition key)
        {
            if (key == null)
                throw new Exceptions.ArgumentNullException("key");
            ExternalDefinition external = key as ExternalDefinition;
            for (int i = 0; i < entries.Count; i++)
            {
                InternalDefinition definition = entries[i].Key;
                if (definition == key)
                    return i;
                if (external != null && (document.GetElement(definition.Id) as SharedParameterElement)?.GuidValue == external.GUID)
                    return i;
                if (key is InternalDefinition other && other.Id == definition.Id)
                    return i;
            }
            return -1;
        }

        public bool Contains(Definition key) => IndexOf(key) >= 0;

        public Binding this[Definition key]
        {
            get
            {
                int index = IndexOf(key);
                return index >= 0 ? entries[index].Value : null;
            }
        }

        public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.INVALID);

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (item == null)
                throw new Exceptions.ArgumentNullException("item");
            if (Contains(key))
                return false;
            InternalDefinition definition = InternalDefinitionFor(key, parameterGroup);
            var entry = new KeyValuePair<InternalDefinition, Binding>(definition, item);
            document.RecordChange(() => entries.Remove(entry));
            entries.Add(entry);
            return true;
        }

        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, BuiltInParameterGroup.INVALID);

        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (item == null)
                throw new Exceptions.ArgumentNullException("item");
            int index = IndexOf(key);
            if (index < 0)
                return Insert(key, item, parameterGroup);
            var old = entries[index];
            var entry = new KeyValuePair<InternalDefinition, Binding>(old.Key, item);
            document.RecordChange(() => entries[entries.IndexOf(entry)] = old);
            entries[index] = entry;
            return true;
        }

        public bool Remove(Definition key)
        {
            int index = IndexOf(key);
            if (index < 0)
                return false;
            var old = entries[index];
            document.RecordChange(() => entries.Insert(index, old));
            entries.RemoveAt(index);
            return true;
        }

        // The document's definition for a key: a shared one gets its SharedParameterElement.
        private InternalDefinition InternalDefinitionFor(Definition key, BuiltInParameterGroup parameterGroup)
        {
            InternalDefinition definition = key as InternalDefinition;
            if (definition != null)
                return definition;
            ExternalDefinition external = (ExternalDefinition)key;
            SharedParameterElement element = SharedParameterElement.Lookup(document, external.GUID)
                ?? SharedParameterElement.Create(document, external);
            definition = element.GetDefinition();
            if (parameterGroup != BuiltInParameterGroup.INVALID)
                definition.ParameterGroup = parameterGroup;
            return definition;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(entries.ToList());

        public IEnumerator GetEnumerator() => entries.Select(e => e.Value).ToList().GetEnumerator();
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<KeyValuePair<InternalDefinition, Binding>> entries;
        private int position = -1;

        internal DefinitionBindingMapIterator(List<KeyValuePair<InternalDefinition, Binding>> entries)
        {
            this.entries = entries;
        }

        public Definition Key => entries[position].Key;

        public object Current => entries[position].Value;

        public bool MoveNext() => ++position < entries.Count;

        public void Reset() => position = -1;
    }

    public class ParameterElement : Element
    {
        internal InternalDefinition definition;

        internal ParameterElement(Document document) : base(document)
        {
        }

        // The family whose (not shared) family parameter this is, in a project.
        internal Family OwnerFamily { get; private set; }

        // The project's element for a family parameter of a loaded family: the shared parameter's
        // element, else one per family and parameter name.
        internal static ParameterElement ForFamilyParameter(Family family, FamilyParameter familyParameter)
        {
            Document document = family.Document;
            Definition source = familyParameter.Definition;
            if (familyParameter.IsShared)
                return SharedParameterElement.Lookup(document, familyParameter.GUID)
                    ?? SharedParameterElement.Create(document, new ExternalDefinition(source.Name, source.ParameterType, familyParameter.GUID, null, true, "", true));
            ParameterElement element = document.Elements.OfType<ParameterElement>().FirstOrDefault(p => p.OwnerFamily == family && p.Name == source.Name);
            if (element == null)
            {
                element = new ParameterElement(document) { OwnerFamily = family };
                element.definition = new InternalDefinition(element.Id, source.Name, source.ParameterType, source.ParameterGroup);
            }
            return element;
        }

        public override string Name
        {
            get => definition.Name;
            set => Change(definition.Name, value ?? throw new Exceptions.ArgumentNullException("value"), v => definition.Name = v);
        }

        public InternalDefinition GetDefinition() => definition;
    }

    public class SharedParameterElement : ParameterElement
    {
        private SharedParameterElement(Document document, Guid guid) : base(document)
        {
            GuidValue = guid;
        }

        public Guid GuidValue { get; }

        public static SharedParameterElement Lookup(Document document, Guid guid)
        {
            return document.Elements.OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);
        }

        public static SharedParameterElement Create(Document document, ExternalDefinition sharedParameterDefinition)
        {
            if (Lookup(document, sharedParameterDefinition.GUID) != null)
                throw new Exceptions.ArgumentException("The shared parameter is already in the document.");
            var element = new SharedParameterElement(document, sharedParameterDefinition.GUID);
            element.definition = new InternalDefinition(element.Id, sharedParameterDefinition.Name, sharedParameterDefinition.ParameterType, BuiltInParameterGroup.INVALID);
            return element;
        }
    }
}
