// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FamilyParameter
    {
        internal FamilyParameter(Definition definition, bool isInstance, Guid guid, int id)
        {
            Definition = definition;
            IsInstance = isInstance;
            GUID = guid;
            Id = new ElementId(id);
        }

        public Definition Definition { get; }

        /// <summary>
        /// In Revit, IsInstance is public on FamilyParameter. Here it is internal, so add-ins
        /// cannot read it.
        /// </summary>
        internal bool IsInstance { get; }

        public bool IsShared => GUID != Guid.Empty;

        public Guid GUID { get; }

        public ElementId Id { get; }

        public StorageType StorageType => Parameter.StorageTypeOf(Definition.ParameterType);

        public bool IsReadOnly => false;

        // Element parameters whose values follow this family parameter.
        internal readonly List<Parameter> AssociatedParameters = new List<Parameter>();
    }

    // A type of the family (in the family document); holds a value per family parameter.
    public class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> values = new Dictionary<FamilyParameter, object>();

        internal FamilyType(string name)
        {
            Name = name;
        }

        public string Name { get; internal set; }

        public bool HasValue(FamilyParameter familyParameter) => values.ContainsKey(familyParameter);

        public double? AsDouble(FamilyParameter familyParameter) => values.TryGetValue(familyParameter, out object v) && v is double d ? d : (double?)null;

        public int? AsInteger(FamilyParameter familyParameter) => values.TryGetValue(familyParameter, out object v) && v is int i ? i : (int?)null;

        public string AsString(FamilyParameter familyParameter) => values.TryGetValue(familyParameter, out object v) ? v as string : null;

        public ElementId AsElementId(FamilyParameter familyParameter) => values.TryGetValue(familyParameter, out object v) ? v as ElementId : null;
    }

    public class FamilyTypeSet : IEnumerable
    {
        private readonly List<FamilyType> items;
        internal FamilyTypeSet(IEnumerable<FamilyType> items)
        {
            this.items = items.ToList();
        }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    // The parameters and types of a family document; all changes go through its change log.
    public class FamilyManager
    {
        private readonly Document document;
        private readonly List<FamilyParameter> parameters = new List<FamilyParameter>();
        private readonly List<FamilyType> types = new List<FamilyType>();
        private int nextParameterId = 1;

        internal FamilyManager(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Here CurrentType is internal and is set only by NewType and by undoing it. In Revit,
        /// FamilyManager.CurrentType is public, and add-ins can assign it to switch the current
        /// type.
        /// </summary>
        internal FamilyType CurrentType { get; private set; }

        public FamilyTypeSet Types => new FamilyTypeSet(types);

        public FamilyParameterSet Parameters => new FamilyParameterSet(parameters);

        public IList<FamilyParameter> GetParameters() => parameters.ToList();

        public FamilyParameter get_Parameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);

        public FamilyParameter get_Parameter(BuiltInParameter parameterId) => parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);

        public FamilyParameter get_Parameter(Guid guid) => parameters.FirstOrDefault(p => p.IsShared && p.GUID == guid);

        public FamilyParameter get_Parameter(Definition definition)
        {
            ExternalDefinition external = definition as ExternalDefinition;
            return external != null ? get_Parameter(external.GUID) : parameters.FirstOrDefault(p => p.Definition == definition);
        }

        public FamilyParameter AddParameter(ExternalDefinition familyDefinition, BuiltInParameterGroup parameterGroup, bool isInstance)
        {
            if (familyDefinition == null)
                throw new Exceptions.ArgumentNullException("familyDefinition");
            if (get_Parameter(familyDefinition.GUID) != null)
                throw new Exceptions.ArgumentException("The family already has the shared parameter " + familyDefinition.Name + ".");
            CheckName(familyDefinition.Name);
            var definition = new InternalDefinition(new ElementId(-(nextParameterId + 1000)), familyDefinition.Name, familyDefinition.ParameterType, parameterGroup);
            return Add(new FamilyParameter(definition, isInstance, familyDefinition.GUID, nextParameterId++));
        }

        public FamilyParameter AddParameter(string parameterName, BuiltInParameterGroup parameterGroup, ParameterType parameterType, bool isInstance)
        {
            CheckName(parameterName);
            var definition = new InternalDefinition(new ElementId(-(nextParameterId + 1000)), parameterName, parameterType, parameterGroup);
            return Add(new FamilyParameter(definition, isInstance, Guid.Empty, nextParameterId++));
        }

        // A built-in text parameter of the family's types.
        internal void AddBuiltInParameter(BuiltInParameter parameterId, string name) =>
            Add(new FamilyParameter(new InternalDefinition(parameterId, name, ParameterType.Text), false, Guid.Empty, nextParameterId++));

        private void CheckName(string name)
        {
            if (string.IsNullOrEmpty(name) || parameters.Any(p => p.Definition.Name == name))
                throw new Exceptions.InvalidOperationException("The family already has a parameter named " + name + ".");
        }

        private FamilyParameter Add(FamilyParameter parameter)
        {
            document.RecordChange(() => parameters.Remove(parameter));
            parameters.Add(parameter);
            return parameter;
        }

        public void RemoveParameter(FamilyParameter familyParameter)
        {
            int index = parameters.IndexOf(familyParameter);
            if (index < 0)
                throw new Exceptions.ArgumentException("The parameter is not a parameter of the family.");
            document.RecordChange(() => parameters.Insert(index, familyParameter));
            parameters.RemoveAt(index);
        }

        public FamilyType NewType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName) || types.Any(t => t.Name == typeName))
                throw new Exceptions.ArgumentException("The type name is empty or already used.");
            var type = new FamilyType(typeName);
            FamilyType previous = CurrentType;
            document.RecordChange(() => { types.Remove(type); CurrentType = previous; });
            types.Add(type);
            CurrentType = type;
            return type;
        }

        public void Set(FamilyParameter familyParameter, double value) => SetValue(familyParameter, StorageType.Double, value);

        public void Set(FamilyParameter familyParameter, int value) => SetValue(familyParameter, StorageType.Integer, value);

        public void Set(FamilyParameter familyParameter, string value) => SetValue(familyParameter, StorageType.String, value ?? "");

        public void Set(FamilyParameter familyParameter, ElementId value) => SetValue(familyParameter, StorageType.ElementId, value);

        // Sets the value of the parameter for the current type.
        private void SetValue(FamilyParameter familyParameter, StorageType storageType, object value)
        {
            if (CurrentType == null)
                throw new Exceptions.InvalidOperationException("The family has no current type.");
            if (familyParameter.StorageType != storageType)
                throw new Exceptions.ArgumentException("The value does not fit the parameter's storage type.");
            FamilyType type = CurrentType;
            object old;
            bool had = type.values.TryGetValue(familyParameter, out old);
            document.RecordChange(() => { if (had) type.values[familyParameter] = old; else type.values.Remove(familyParameter); });
            type.values[familyParameter] = value;
        }

        public void AssociateElementParameterToFamilyParameter(Parameter elementParameter, FamilyParameter familyParameter)
        {
            if (elementParameter == null)
                throw new Exceptions.ArgumentNullException("elementParameter");
            foreach (FamilyParameter other in parameters)
                if (other.AssociatedParameters.Contains(elementParameter))
                {
                    FamilyParameter previous = other;
                    document.RecordChange(() => previous.AssociatedParameters.Add(elementParameter));
                    previous.AssociatedParameters.Remove(elementParameter);
                }
            if (familyParameter != null)
            {
                document.RecordChange(() => familyParameter.AssociatedParameters.Remove(elementParameter));
                familyParameter.AssociatedParameters.Add(elementParameter);
            }
        }
    }

    public class FamilyParameterSet : IEnumerable
    {
        private readonly List<FamilyParameter> items;
        internal FamilyParameterSet(IEnumerable<FamilyParameter> items)
        {
            this.items = items.ToList();
        }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
