// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    // The values of one schema's fields. Get hands out copies (a changed map or list takes effect
    // only when set again); an element keeps a copy of what SetEntity gave it.
    public class Entity : IDisposable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Entity()
        {
        }

        public Entity(Schema schema)
        {
            Schema = schema ?? throw new Exceptions.ArgumentNullException("schema");
        }

        private Entity(Entity other)
        {
            Schema = other.Schema;
            foreach (KeyValuePair<string, object> pair in other.values)
                values.Add(pair.Key, pair.Value);
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null && Schema.IsValidObject;

        public T Get<T>(Field field) => GetValue<T>(field, null);

        public T Get<T>(string fieldName) => GetValue<T>(FieldNamed(fieldName), null);

        public T Get<T>(Field field, DisplayUnitType unitType) => GetValue<T>(field, Unit(unitType));

        public T Get<T>(string fieldName, DisplayUnitType unitType) => GetValue<T>(FieldNamed(fieldName), Unit(unitType));

        public T Get<T>(Field field, ForgeTypeId unitTypeId) => GetValue<T>(field, Unit(unitTypeId));

        public T Get<T>(string fieldName, ForgeTypeId unitTypeId) => GetValue<T>(FieldNamed(fieldName), Unit(unitTypeId));

        public void Set<T>(Field field, T value) => SetValue(field, value, null);

        public void Set<T>(string fieldName, T value) => SetValue(FieldNamed(fieldName), value, null);

        public void Set<T>(Field field, T value, DisplayUnitType unitType) => SetValue(field, value, Unit(unitType));

        public void Set<T>(string fieldName, T value, DisplayUnitType unitType) => SetValue(FieldNamed(fieldName), value, Unit(unitType));

        public void Set<T>(Field field, T value, ForgeTypeId unitTypeId) => SetValue(field, value, Unit(unitTypeId));

        public void Set<T>(string fieldName, T value, ForgeTypeId unitTypeId) => SetValue(FieldNamed(fieldName), value, Unit(unitTypeId));

        /// <summary>
        /// Dispose does nothing in this stub, unlike Revit, where disposing an Entity releases the
        /// native object behind it.
        /// </summary>
        public void Dispose()
        {
        }

        internal Entity Copy() => new Entity(this);

        private static Func<double, double, bool, double> Unit(DisplayUnitType unitType)
        {
            if (unitType == DisplayUnitType.DUT_UNDEFINED)
                return null;
            return (v, _, toInternal) => toInternal ? UnitUtils.ConvertToInternalUnits(v, unitType) : UnitUtils.ConvertFromInternalUnits(v, unitType);
        }

        private static Func<double, double, bool, double> Unit(ForgeTypeId unitTypeId)
        {
            if (unitTypeId == null || unitTypeId.Empty())
                return null;
            return (v, _, toInternal) => toInternal ? UnitUtils.ConvertToInternalUnits(v, unitTypeId) : UnitUtils.ConvertFromInternalUnits(v, unitTypeId);
        }

        private Field FieldNamed(string fieldName)
        {
            if (!IsValid())
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            return Schema.GetField(fieldName) ?? throw new Exceptions.ArgumentException("The schema has no field named " + fieldName + ".");
        }

        private void Check<T>(Field field, Func<double, double, bool, double> unit)
        {
            if (!IsValid())
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema)
                throw new Exceptions.ArgumentException("The field does not belong to the entity's schema.");
            if (typeof(T) != ExpectedType(field))
                throw new Exceptions.ArgumentException("The field " + field.FieldName + " does not hold values of " + typeof(T) + ".");
            // This stub only checks whether a unit is given, unlike Revit, which also throws when
            // the given unit does not suit the field's unit type.
            if (field.HasUnit && unit == null)
                throw new Exceptions.ArgumentException("The field " + field.FieldName + " needs a unit.");
            if (!field.HasUnit && unit != null)
                throw new Exceptions.ArgumentException("The field " + field.FieldName + " has no unit.");
        }

        private static Type ExpectedType(Field field)
        {
            switch (field.ContainerType)
            {
                case ContainerType.Array:
                    return typeof(IList<>).MakeGenericType(field.ValueType);
                case ContainerType.Map:
                    return typeof(IDictionary<,>).MakeGenericType(field.KeyType, field.ValueType);
                default:
                    return field.ValueType;
            }
        }

        private T GetValue<T>(Field field, Func<double, double, bool, double> unit)
        {
            Check<T>(field, unit);
            object stored;
            values.TryGetValue(field.FieldName, out stored);
            if (stored == null && field.ContainerType == ContainerType.Simple)
                return default(T);
            return (T)CopyOf(field, stored, unit, false);
        }

        private void SetValue<T>(Field field, T value, Func<double, double, bool, double> unit)
        {
            Check<T>(field, unit);
            if (value == null)
                throw new Exceptions.ArgumentNullException("value");
            values[field.FieldName] = CopyOf(field, value, unit, true);
        }

        // A fresh list/dictionary (or the simple value), doubles converted to or from internal units.
        private static object CopyOf(Field field, object value, Func<double, double, bool, double> unit, bool toInternal)
        {
            Func<object, object> convert = v => unit != null && v is double d ? unit(d, 0.0, toInternal) : v;
            switch (field.ContainerType)
            {
                case ContainerType.Array:
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
                    if (value != null)
                        foreach (object item in (IEnumerable)value)
                            list.Add(convert(item));
                    return list;
                }
                case ContainerType.Map:
                {
                    var map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
                    if (value != null)
                        foreach (object item in (IEnumerable)value)
                        {
                            Type pairType = item.GetType();
                            object key = pairType.GetProperty("Key").GetValue(item);
                            map[key] = convert(pairType.GetProperty("Value").GetValue(item));
                        }
                    return map;
                }
                default:
                    return convert(value);
            }
        }
    }
}
