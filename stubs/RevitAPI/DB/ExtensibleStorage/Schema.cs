// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public,
        Vendor,
        Application,
    }

    // A schema lives in the session (not in a document): Finish registers it, Lookup finds it.
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        private readonly List<Field> fields;

        internal Schema(SchemaBuilder builder)
        {
            GUID = builder.Guid;
            SchemaName = builder.SchemaName;
            VendorId = builder.VendorId;
            ReadAccessLevel = builder.ReadAccessLevel;
            WriteAccessLevel = builder.WriteAccessLevel;
            fields = builder.Fields.Select(f => new Field(this, f)).ToList();
        }

        public Guid GUID { get; }

        internal string SchemaName { get; }

        internal string VendorId { get; }

        internal AccessLevel ReadAccessLevel { get; }

        internal AccessLevel WriteAccessLevel { get; }

        public bool IsValidObject => registry.TryGetValue(GUID, out Schema registered) && registered == this;

        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);

        public static Schema Lookup(Guid guid)
        {
            Schema schema;
            return registry.TryGetValue(guid, out schema) ? schema : null;
        }

        internal static void Register(Schema schema)
        {
            if (registry.ContainsKey(schema.GUID))
                throw new Exceptions.ArgumentException("A schema with the GUID " + schema.GUID + " already exists.");
            registry.Add(schema.GUID, schema);
        }

        // Removes the schema from the session and its entities from the elements of every open
        // document (changes of those documents).
        public static void EraseSchemaAndAllEntities(Schema schema, bool overrideWriteAccessWithUserPermission)
        {
            if (schema == null)
                throw new Exceptions.ArgumentNullException("schema");
            foreach (Document document in ApplicationServices.Application.OpenDocuments().ToList())
                document.EraseEntities(schema);
            Unregister(schema);
        }

        internal static void Unregister(Schema schema)
        {
            registry.Remove(schema.GUID);
        }
    }

    public class SchemaBuilder
    {
        internal readonly List<FieldBuilder> Fields = new List<FieldBuilder>();
        private bool finished;

        public SchemaBuilder(Guid guid)
        {
            Guid = guid;
        }

        internal Guid Guid { get; }
        internal string SchemaName { get; private set; }
        internal string VendorId { get; private set; }
        internal AccessLevel ReadAccessLevel { get; private set; } = AccessLevel.Public;
        internal AccessLevel WriteAccessLevel { get; private set; } = AccessLevel.Public;

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            SchemaName = schemaName;
            return this;
        }

        public SchemaBuilder SetVendorId(string vendorId)
        {
            VendorId = vendorId;
            return this;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel)
        {
            ReadAccessLevel = readAccessLevel;
            return this;
        }

        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel)
        {
            WriteAccessLevel = writeAccessLevel;
            return this;
        }

        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(new FieldBuilder(fieldName, ContainerType.Array, null, fieldType));

        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(new FieldBuilder(fieldName, ContainerType.Map, keyType, valueType));

        private FieldBuilder Add(FieldBuilder field)
        {
            if (Fields.Any(f => f.FieldName == field.FieldName))
                throw new Exceptions.ArgumentException("The schema already has a field named " + field.FieldName + ".");
            Fields.Add(field);
            return field;
        }

        /// <summary>
        /// This Finish accepts a builder with no schema name or vendor id, while Revit's Finish
        /// throws when the builder is not in a valid state.
        /// </summary>
        public Schema Finish()
        {
            if (finished)
                throw new Exceptions.InvalidOperationException("The schema builder has already finished.");
            var schema = new Schema(this);
            Schema.Register(schema);
            finished = true;
            return schema;
        }
    }

    internal enum ContainerType
    {
        Simple,
        Array,
        Map,
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string fieldName, ContainerType containerType, Type keyType, Type valueType)
        {
            FieldName = fieldName;
            ContainerType = containerType;
            KeyType = keyType;
            ValueType = valueType;
        }

        internal string FieldName { get; }
        internal ContainerType ContainerType { get; }
        internal Type KeyType { get; }
        internal Type ValueType { get; }
        internal string Documentation { get; private set; } = "";
        internal UnitType UnitType { get; private set; } = UnitType.UT_Undefined;
        internal ForgeTypeId Spec { get; private set; }

        public FieldBuilder SetDocumentation(string documentation)
        {
            Documentation = documentation;
            return this;
        }

        public FieldBuilder SetUnitType(UnitType unitType)
        {
            UnitType = unitType;
            return this;
        }

        public FieldBuilder SetSpec(ForgeTypeId specTypeId)
        {
            Spec = specTypeId;
            return this;
        }
    }

    public class Field
    {
        internal Field(Schema schema, FieldBuilder builder)
        {
            Schema = schema;
            FieldName = builder.FieldName;
            ContainerType = builder.ContainerType;
            KeyType = builder.KeyType;
            ValueType = builder.ValueType;
            Documentation = builder.Documentation;
            UnitType = builder.UnitType;
            Spec = builder.Spec;
        }

        internal Schema Schema { get; }

        internal string FieldName { get; }

        internal ContainerType ContainerType { get; }

        internal Type KeyType { get; }

        internal Type ValueType { get; }

        internal string Documentation { get; }

        internal UnitType UnitType { get; }

        internal ForgeTypeId Spec { get; }

        // Double fields that have a unit are read and written with a unit; all others without.
        internal bool HasUnit => ValueType == typeof(double) && (UnitType != UnitType.UT_Undefined || Spec != null);

        public override string ToString() => FieldName;
    }
}
