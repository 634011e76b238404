// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    // The entities (extensible storage) of an element, one per schema.
    public partial class Element
    {
        public Entity GetEntity(Schema schema)
        {
            if (schema == null)
                throw new Exceptions.ArgumentNullException("schema");
            Entity entity;
            return entities.TryGetValue(schema.GUID, out entity) && schema.IsValidObject ? entity.Copy() : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
                throw new Exceptions.ArgumentException("The entity is not valid.");
            Guid guid = entity.Schema.GUID;
            Entity old;
            entities.TryGetValue(guid, out old);
            Document.RecordChange(() => RestoreEntity(guid, old), ChangeKind.Modified, Id);
            entities[guid] = entity.Copy();
        }

        public bool DeleteEntity(Schema schema)
        {
            if (schema == null)
                throw new Exceptions.ArgumentNullException("schema");
            Entity old;
            if (!entities.TryGetValue(schema.GUID, out old))
                return false;
            Document.RecordChange(() => RestoreEntity(schema.GUID, old), ChangeKind.Modified, Id);
            entities.Remove(schema.GUID);
            return true;
        }

        public IList<Guid> GetEntitySchemaGuids()
        {
            return entities.Keys.Where(g => Schema.Lookup(g) != null).ToList();
        }

        private void RestoreEntity(Guid guid, Entity old)
        {
            if (old == null)
                entities.Remove(guid);
            else
                entities[guid] = old;
        }
    }

    public partial class Document
    {
        // Removes the entities of the schema from the document's elements (changes of the document).
        internal void EraseEntities(Schema schema)
        {
            foreach (Element element in Elements.ToList())
                element.DeleteEntity(schema);
        }

        // Removes the schema's entities from this document; the schema itself leaves the session
        // when no open document holds entities of it any more.
        public void EraseSchemaAndAllEntities(Schema schema)
        {
            if (schema == null)
                throw new Exceptions.ArgumentNullException("schema");
            EraseEntities(schema);
            if (!ApplicationServices.Application.OpenDocuments().Any(d => d.Elements.Any(e => e.GetEntitySchemaGuids().Contains(schema.GUID))))
                Schema.Unregister(schema);
        }
    }
}
