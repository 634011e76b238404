// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId,
    }

    // A value slot of an element; Set stores through the document's change log, As… reads back.
    public partial class Parameter
    {
        private object value;
        private readonly Guid guid;

        internal Parameter(Element element, Definition definition, StorageType storageType, bool isReadOnly, Guid guid)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = isReadOnly;
            this.guid = guid;
            DisplayUnitType = UnitUtils.GetDisplayUnit(definition.ParameterType);
        }

        public Element Element { get; }

        public Definition Definition { get; }

        public StorageType StorageType { get; }

        public bool IsReadOnly { get; }

        public bool IsShared => guid != Guid.Empty;

        // Only a shared parameter has a GUID; Revit throws for any other.
        public Guid GUID => IsShared ? guid : throw new Exceptions.InvalidOperationException("The parameter is not a shared parameter.");

        public ElementId Id => (Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId;

        public bool HasValue => value != null;

        internal object Value => value;

        public bool UserModifiable => !IsReadOnly;

        // Values are held in internal units and shown in the display unit.
        public DisplayUnitType DisplayUnitType { get; }

        public bool Set(double value) => Store(StorageType.Double, value);

        public bool Set(int value) => Store(StorageType.Integer, value);

        public bool Set(string value) => Store(StorageType.String, value ?? "");

        public bool Set(ElementId value) => Store(StorageType.ElementId, value ?? throw new Exceptions.ArgumentNullException("value"));

        private bool Store(StorageType type, object newValue)
        {
            if (IsReadOnly)
                throw new Exceptions.InvalidOperationException("The parameter '" + Definition.Name + "' is read-only.");
            if (type != StorageType)
                return false;
            object old = value;
            Element.Document.RecordChange(() => value = old, ChangeKind.Modified, Element.Id);
            value = newValue;
            return true;
        }

        // The value a parameter has from its creation on (read-only ones included).
        internal void InitValue(object initialValue)
        {
            value = initialValue;
        }

        public double AsDouble() => value is double d ? d : 0.0;

        public int AsInteger() => value is int i ? i : 0;

        public string AsString() => StorageType == StorageType.String ? value as string : null;

        public ElementId AsElementId()
        {
            if (StorageType != StorageType.ElementId)
                return null;
            return value as ElementId ?? ElementId.InvalidElementId;
        }

        // The value as shown to the user: doubles in the display unit, ids by the element's name.
        public string AsValueString()
        {
            if (value == null)
                return null;
            switch (StorageType)
            {
                case StorageType.Double:
                    // A double is written as its full invariant-culture number in the display
                    // unit, with no rounding and no unit symbol, whereas Revit formats it with the
                    // document's unit settings.
                    double shown = DisplayUnitType == DisplayUnitType.DUT_UNDEFINED ? (double)value : UnitUtils.ConvertFromInternalUnits((double)value, DisplayUnitType);
                    return shown.ToString(CultureInfo.InvariantCulture);
                case StorageType.Integer:
                    if (Definition.ParameterType == ParameterType.YesNo)
                        return (int)value != 0 ? "Yes" : "No";
                    return ((int)value).ToString(CultureInfo.InvariantCulture);
                case StorageType.String:
                    return (string)value;
                case StorageType.ElementId:
                    return Element.Document.GetElement((ElementId)value)?.Name ?? "";
                default:
                    return null;
            }
        }

        // The storage a parameter of the type has.
        internal static StorageType StorageTypeOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Invalid:
                    return StorageType.None;
                case ParameterType.Text:
                case ParameterType.MultilineText:
                case ParameterType.URL:
                    return StorageType.String;
                case ParameterType.Integer:
                case ParameterType.YesNo:
                case ParameterType.NumberOfPoles:
                    return StorageType.Integer;
                case ParameterType.Material:
                case ParameterType.FamilyType:
                case ParameterType.Image:
                case ParameterType.LoadClassification:
                    return StorageType.ElementId;
                default:
                    return StorageType.Double;
            }
        }
    }
}
