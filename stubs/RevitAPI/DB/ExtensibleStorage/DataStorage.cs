// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    // An element that only holds entities.
    public class DataStorage : Element
    {
        private DataStorage(Document document) : base(document)
        {
        }

        public static DataStorage Create(Document document)
        {
            return new DataStorage(document);
        }
    }

    public class ExtensibleStorageFilter : ElementQuickFilter
    {
        public ExtensibleStorageFilter(Guid schemaGuid) : base(false)
        {
            SchemaGuid = schemaGuid;
        }

        internal Guid SchemaGuid { get; }

        internal override bool Matches(Element element) => element.GetEntitySchemaGuids().Contains(SchemaGuid);
    }
}
