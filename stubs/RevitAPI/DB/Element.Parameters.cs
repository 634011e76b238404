// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // The parameters of an element: the ones put on it (built-in ones by the host, family
    // parameters, ...) and the ones the document's parameter bindings give its category.
    public partial class Element
    {
        // host side: puts a parameter on the element (a change of the document); value is a double,
        // int, string or ElementId in internal units, or null for none
        public Parameter AddParameter(Definition definition, bool isReadOnly = false, object value = null)
        {
            if (definition == null)
                throw new Exceptions.ArgumentNullException("definition");
            Guid guid = (definition as ExternalDefinition)?.GUID ?? Guid.Empty;
            var parameter = new Parameter(this, definition, Parameter.StorageTypeOf(definition.ParameterType), isReadOnly, guid);
            parameter.InitValue(value);
            AttachParameter(parameter);
            return parameter;
        }

        internal void AttachParameter(Parameter parameter)
        {
            Document.RecordChange(() => ownParameters.Remove(parameter), ChangeKind.Modified, Id);
            ownParameters.Add(parameter);
        }

        internal void DetachParameter(Parameter parameter)
        {
            int index = ownParameters.IndexOf(parameter);
            if (index < 0)
                return;
            Document.RecordChange(() => ownParameters.Insert(index, parameter), ChangeKind.Modified, Id);
            ownParameters.RemoveAt(index);
        }

        // Whether the element is an element type (FamilySymbol, WallType, ...).
        internal virtual bool IsType => false;

        internal IEnumerable<Parameter> AllParameters()
        {
            foreach (Parameter parameter in ownParameters)
                yield return parameter;
            foreach (Parameter parameter in BoundParameters())
                yield return parameter;
        }

        // Parameters of the bindings whose categories hold the element's category: instance
        // bindings for elements, type bindings for element types.
        private IEnumerable<Parameter> BoundParameters()
        {
            if (Category == null)
                yield break;
            foreach (KeyValuePair<InternalDefinition, Binding> pair in Document.ParameterBindings.Entries.ToList())
            {
                ElementBinding binding = pair.Value as ElementBinding;
                if (binding == null || !binding.Categories.Contains(Category))
                    continue;
                if ((binding is TypeBinding) != IsType)
                    continue;
                Parameter parameter;
                if (!boundParameters.TryGetValue(pair.Key, out parameter))
                {
                    Guid guid = (Document.GetElement(pair.Key.Id) as SharedParameterElement)?.GuidValue ?? Guid.Empty;
                    parameter = new Parameter(this, pair.Key, Parameter.StorageTypeOf(pair.Key.ParameterType), false, guid);
                    boundParameters.Add(pair.Key, parameter);
                }
                yield return parameter;
            }
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return AllParameters().FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);
        }

        public Parameter get_Parameter(Guid guid)
        {
            return AllParameters().FirstOrDefault(p => p.IsShared && p.GUID == guid);
        }

        public Parameter get_Parameter(Definition definition)
        {
            if (definition == null)
                throw new Exceptions.ArgumentNullException("definition");
            ExternalDefinition external = definition as ExternalDefinition;
            if (external != null)
                return get_Parameter(external.GUID);
            InternalDefinition internalDefinition = (InternalDefinition)definition;
            return AllParameters().FirstOrDefault(p => p.Definition == definition || (p.Definition as InternalDefinition)?.Id == internalDefinition.Id);
        }

        public Parameter LookupParameter(string name)
        {
            return AllParameters().FirstOrDefault(p => p.Definition.Name == name);
        }

        public IList<Parameter> GetParameters(string name)
        {
            return AllParameters().Where(p => p.Definition.Name == name).ToList();
        }

        public IList<Parameter> GetOrderedParameters()
        {
            return AllParameters().ToList();
        }

        public ParameterSet Parameters
        {
            get
            {
                var set = new ParameterSet();
                foreach (Parameter parameter in AllParameters())
                    set.Insert(parameter);
                return set;
            }
        }
    }
}
