/*
 * Exercises ExtensibleStorageManager's key-value store of string, int and double entries, kept per
 * trade storage on either the whole document or a single element. Document-level data lives on one
 * DataStorage element per storage kind, while element data is attached to the element itself, so
 * project information holds its own entries apart from the document's. Each write commits its own
 * transaction unless the caller already has one open, in which case it joins it and shares its
 * rollback. Writes report true only when something changed, and a storage can be copied wholesale
 * into another to rebuild a schema.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using ESM = pelriVio.UtilsMirror.Revit.DataStorage.ExtensibleStorageManager;
using DataStorageElement = Autodesk.Revit.DB.ExtensibleStorage.DataStorage;

namespace UtilsMirrorRevit.Tests
{
    public class ExtensibleStorageManagerTests
    {
        [Fact]
        public void Document_StoresStringIntAndDoubleMapsAndDeletesThem()
        {
            Document doc = StandIn.NewProject();

            Assert.True(ESM.appendToDocument(doc, "name", "Heizung"));
            // Zero is a real value here: it is stored and read back as 0, not treated as missing.
            Assert.True(ESM.appendToDocument(doc, "count", 0));
            Assert.True(ESM.appendToDocument(doc, "length", 2.5));
            // an unchanged value is not written again
            Assert.False(ESM.appendToDocument(doc, "count", 0));

            Assert.Equal("Heizung", ESM.getStringFromDocument(doc, "name"));
            Assert.Equal(0, ESM.getIntFromDocument(doc, "count"));
            Assert.Equal(2.5, ESM.getDoubleFromDocument(doc, "length"));
            // A key that was never written reads as null, not as 0.
            Assert.Null(ESM.getIntFromDocument(doc, "missing"));
            // The dump lists each key in write order as 'key:', its value and a blank line, all
            // with CRLF. The double uses the current culture's ToString, so the expected text is
            // built the same way.
            Assert.Equal("name:\r\nHeizung\r\n\r\ncount:\r\n0\r\n\r\nlength:\r\n" + 2.5.ToString() + "\r\n\r\n", ESM.getAllAsStringFromDocument(doc));

            // the data sits on one DataStorage element of the project, not on its project information
            var storage = new FilteredElementCollector(doc).OfClass(typeof(DataStorageElement)).Single();
            Assert.Equal("liNear DataStorage ", storage.Name);
            // All three document entries are held on that storage element and can be read through
            // the element API with its id.
            Assert.Equal(3, ESM.getAllFromElement(doc, ESM.EProjectStorage.eGeneral, storage.Id).Count);
            Assert.False(doc.ProjectInformation.GetEntity(ESM.getSchema(ESM.EProjectStorage.eGeneral)).IsValid());
            // Each write above committed its own transaction, so none is left open.
            Assert.False(doc.IsModifiable);

            ESM.deleteStringFromDocument(doc, "name");
            ESM.deleteIntFromDocument(doc, "count");
            ESM.deleteDoubleFromDocument(doc, "length");
            Assert.Null(ESM.getStringFromDocument(doc, "name"));
            Assert.Null(ESM.getIntFromDocument(doc, "count"));
            Assert.Null(ESM.getDoubleFromDocument(doc, "length"));

            // a null string deletes the entry
            ESM.appendToDocument(doc, "name", "x");
            // Null removes the stored 'x' but still returns false, so the result does not report
            // the deletion.
            Assert.False(ESM.appendToDocument(doc, "name", (string)null));
            Assert.Null(ESM.getStringFromDocument(doc, "name"));
            Assert.False(doc.IsModifiable);
        }

        [Fact]
        public void Document_TradeStoragesAreSeparateAndFallBackToGeneralOnlyForListedKeys()
        {
            Document doc = StandIn.NewProject();
            ESM.appendToDocument(doc, ESM.EProjectStorage.eHeating, "flow", 1.5);
            // This key is written to the general storage yet is read back through the heating
            // storage below, because it is one of the keys that fall back to general.
            ESM.appendToDocument(doc, "LINEAR_BLOCKNAMEMAP_HZ", "map");
            ESM.appendToDocument(doc, "other", "general");

            Assert.Equal(1.5, ESM.getDoubleFromDocument(doc, ESM.EProjectStorage.eHeating, "flow"));
            Assert.Null(ESM.getDoubleFromDocument(doc, "flow"));
            Assert.Equal("map", ESM.getStringFromDocument(doc, ESM.EProjectStorage.eHeating, "LINEAR_BLOCKNAMEMAP_HZ"));
            // 'other' is not such a key, so the heating read does not look in general.
            Assert.Null(ESM.getStringFromDocument(doc, ESM.EProjectStorage.eHeating, "other"));
            // Writing to heating added a second DataStorage element whose name carries the trade
            // suffix.
            Assert.Equal(new[] { "liNear DataStorage ", "liNear DataStorage Heating" },
                new FilteredElementCollector(doc).OfClass(typeof(DataStorageElement)).Select(e => e.Name).OrderBy(n => n).ToArray());

            // nothing is written into a liNear project template
            Document template = StandIn.NewProject("C:\\ProgramData\\Autodesk\\RVT 2020\\Revit Project Templates\\liNear.rte");
            // A document whose path is the liNear.rte template refuses the write and returns
            // false, and nothing can be read back.
            Assert.False(ESM.appendToDocument(template, "name", "x"));
            Assert.Null(ESM.getStringFromDocument(template, "name"));
        }

        [Fact]
        public void Element_StoresStringIntAndDoubleMapsAndDeletesThem()
        {
            Document doc = StandIn.NewProject();
            ElementId id = StandIn.Change(doc, () => Material.Create(doc, "Stahl"));
            ElementId other = StandIn.Change(doc, () => Material.Create(doc, "Kupfer"));

            Assert.True(ESM.appendToElement(doc, id, "name", "Rohr"));
            Assert.True(ESM.appendToElement(doc, id, "count", 3));
            Assert.True(ESM.appendToElement(doc, id, "length", 0.25));
            Assert.Equal("Rohr", ESM.getStringFromElement(doc, id, "name"));
            Assert.Equal(3, ESM.getIntFromElement(doc, id, "count"));
            Assert.Equal(0.25, ESM.getDoubleFromElement(doc, id, "length"));
            // Entries come grouped by type: strings first, then doubles, then ints, each with its
            // value as text.
            Assert.Equal(new[] { "name=Rohr:string", "length=0.25:double", "count=3:int" },
                ESM.getAllFromElement(doc, ESM.EProjectStorage.eGeneral, id).Select(e => e.Key + "=" + e.Value + ":" + e.Type).ToArray());
            Assert.Null(ESM.getStringFromElement(doc, other, "name"));
            // An element that never received data gives null, whereas one whose entries were all
            // deleted gives an empty list.
            Assert.Null(ESM.getAllFromElement(doc, ESM.EProjectStorage.eGeneral, other));
            Assert.Null(ESM.getStringFromDocument(doc, "name"));

            ESM.deleteStringFromElement(doc, id, "name");
            ESM.deleteIntFromElement(doc, id, "count");
            ESM.deleteDoubleFromElement(doc, id, "length");
            Assert.Null(ESM.getStringFromElement(doc, id, "name"));
            Assert.Null(ESM.getIntFromElement(doc, id, "count"));
            Assert.Null(ESM.getDoubleFromElement(doc, id, "length"));
            Assert.Empty(ESM.getAllFromElement(doc, ESM.EProjectStorage.eGeneral, id));
            // deleting from an element without data creates nothing
            ESM.deleteStringFromElement(doc, other, "name");
            Assert.Null(ESM.getAllFromElement(doc, ESM.EProjectStorage.eGeneral, other));
            Assert.False(doc.IsModifiable);
        }

        [Fact]
        public void Element_ProjectInformationKeepsItsOwnDataBesideTheStorage()
        {
            Document doc = StandIn.NewProject();
            ElementId info = doc.ProjectInformation.Id;
            ESM.appendToDocument(doc, "name", "Projekt");

            // Project information takes element entries of its own, apart from the document entry
            // 'name' written just above.
            Assert.True(ESM.appendToElement(doc, info, "count", 1));
            Assert.True(ESM.appendToElement(doc, info, "length", 2.5));
            ESM.deleteIntFromElement(doc, info, "count");
            Assert.Null(ESM.getIntFromElement(doc, info, "count"));
            Assert.Equal(2.5, ESM.getDoubleFromElement(doc, info, "length"));
            // The element read on project information does not see the document-level 'name',
            // while the document read still does.
            Assert.Null(ESM.getStringFromElement(doc, info, "name"));
            Assert.Equal("Projekt", ESM.getStringFromDocument(doc, "name"));
        }

        [Fact]
        public void Element_WriteInsideCallersTransactionJoinsIt()
        {
            Document doc = StandIn.NewProject();
            ElementId id = StandIn.Change(doc, () => Material.Create(doc, "Stahl"));

            using (var t = new Transaction(doc, "caller"))
            {
                t.Start();
                // Inside the caller's open transaction the write joins it instead of starting one,
                // so the caller's rollback also undoes it.
                Assert.True(ESM.appendToElement(doc, id, "count", 7));
                Assert.Equal(7, ESM.getIntFromElement(doc, id, "count"));
                Assert.True(doc.IsModifiable);
                t.RollBack();
            }
            Assert.Null(ESM.getIntFromElement(doc, id, "count"));
        }

        [Fact]
        public void SchemaTransfer_CopiesTheDataOfEveryElementOntoTheSameElement()
        {
            Document doc = StandIn.NewProject();
            ElementId id = StandIn.Change(doc, () => Material.Create(doc, "Stahl"));
            ESM.appendToDocument(doc, "name", "Projekt");
            ESM.appendToElement(doc, id, "length", 1.5);

            // the steps of repairSchema: save to the backup schema, erase, copy back
            Assert.True(ESM.transferDataFromSchemaToSchema(doc, ESM.EProjectStorage.eGeneral, ESM.EProjectStorage.eBackup));
            Assert.Equal("Projekt", ESM.getStringFromDocument(doc, ESM.EProjectStorage.eBackup, "name"));
            // Element entries come back as text, written so that an invariant-culture parse gives
            // 1.5 again.
            Assert.Equal(1.5, ESM.getAllFromElement(doc, ESM.EProjectStorage.eBackup, id).Select(e => double.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture)).Single());
            // Erasing the general schema drops the document entry and the element entry alike, as
            // the null read shows.
            StandIn.Change(doc, () => { doc.EraseSchemaAndAllEntities(ESM.getSchema(ESM.EProjectStorage.eGeneral)); return 0; });
            Assert.Null(ESM.getStringFromDocument(doc, "name"));
            // Copying back from backup restores both the document entry and the element entry onto
            // the same element.
            Assert.True(ESM.transferDataFromSchemaToSchema(doc, ESM.EProjectStorage.eBackup, ESM.EProjectStorage.eGeneral));
            Assert.Equal("Projekt", ESM.getStringFromDocument(doc, "name"));
            Assert.Equal(1.5, ESM.getDoubleFromElement(doc, id, "length"));
            Assert.False(doc.IsModifiable);
        }

        [Fact]
        public void CanAppend_UnlessAWorksharedDocumentsStorageCannotBeEdited()
        {
            Document doc = StandIn.NewProject();
            // A null document is rejected with ArgumentNullException rather than answered with
            // false.
            Assert.Throws<System.ArgumentNullException>(() => ESM.canAppendToDocument(null));
            doc.SetCheckoutStatus(doc.ProjectInformation.Id, CheckoutStatus.OwnedByOtherUser);
            // Without worksharing the checkout status does not matter, so project information
            // owned by another user still allows writing.
            Assert.True(ESM.canAppendToDocument(doc));
            doc.IsWorkshared = true;
            // Once the document is workshared, project information owned by another user blocks
            // writing, and owning it again allows it.
            Assert.False(ESM.canAppendToDocument(doc));
            doc.SetCheckoutStatus(doc.ProjectInformation.Id, CheckoutStatus.OwnedByCurrentUser);
            Assert.True(ESM.canAppendToDocument(doc));
        }
    }
}
