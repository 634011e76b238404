/*
 * Checks how ElementGetters resolves elements from an ElementId, an integer id, a unique id or a
 * handle string, first in the host document and then in each loaded linked document, and how it
 * collects family instance ids by family name. A hit in a link also yields that link instance's
 * transform through the out parameter, a host hit one with zero translation, and a miss null for
 * both. Handle strings are trimmed and cut at '|' and '#' before the id is read, so one lookup
 * accepts both integer and unique ids.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using pelriVio.UtilsMirror.Revit;
using Xunit;

namespace UtilsMirrorRevit.Tests
{
    public class ElementGettersTests
    {
        [Fact]
        public void Lookup_ByIdUniqueIdAndHandle_InHostAndLoadedLinks()
        {
            Document host = StandIn.NewProject();
            Document link = new Document(host.Application, "");
            Element inLink = null;
            StandIn.Change(link, () =>
            {
                // Five materials give the link a last id that the host does not hold, so the
                // host-only lookup below misses it. The link's lower ids still overlap the host's,
                // which the shared-id check relies on.
                for (int i = 0; i < 5; i++)
                    inLink = link.GetElement(Material.Create(link, "M" + i));
                return 0;
            });
            Element inHost = host.GetElement(StandIn.Change(host, () => Material.Create(host, "Host")));
            // The link is placed 10 units along X, and a linked hit reports this translation, so
            // its Origin.X is 10.
            Transform placed = Transform.CreateTranslation(new XYZ(10, 0, 0));
            StandIn.Change(host, () => new RevitLinkInstance(host, link, placed));
            Assert.Null(host.GetElement(inLink.Id));

            Transform transform;
            Assert.Same(inLink, ElementGetters.getElementAlsoFromLinkedDocs(host, inLink.Id, out transform));
            Assert.Equal(10, transform.Origin.X);
            Assert.Same(inLink, ElementGetters.getElementAlsoFromLinkedDocs(host, inLink.UniqueId, out transform));
            Assert.Equal(10, transform.Origin.X);
            // The leading space and the '|host#1' tail are stripped, leaving the integer id of the
            // linked material.
            Assert.Same(inLink, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, " " + inLink.Id.IntegerValue + "|host#1", out transform));
            Assert.Same(inLink, ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, inLink.UniqueId + "#x"));
            // the host comes first: an id held by both finds the host's element, untransformed
            Assert.Same(inHost, ElementGetters.getElementAlsoFromLinkedDocs(host, inHost.Id.IntegerValue, out transform));
            Assert.Equal(0, transform.Origin.X);
            Assert.NotNull(link.GetElement(inHost.Id));
            // A miss sets the out transform to null as well, not to an identity transform.
            Assert.Null(ElementGetters.getElementAlsoFromLinkedDocs(host, 999, out transform));
            Assert.Null(transform);
            Assert.Null(ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(host, " ", out transform));
            Assert.Null(transform);

            // an unloaded link is not searched
            link.Close(false);
            // After Close the link is no longer loaded, so even its unique id finds nothing.
            Assert.Null(ElementGetters.getElementAlsoFromLinkedDocs(host, inLink.UniqueId));
        }

        [Fact]
        public void Lookup_WithAnyId_SearchesOnlyTheDocument()
        {
            Document doc = StandIn.NewProject();
            Element element = doc.GetElement(StandIn.Change(doc, () => Material.Create(doc, "Stahl")));

            // Trimming and cutting before '|' and '#' turns ' 12|a#b ' into '12'.
            Assert.Equal("12", ElementGetters.GetIdFromHandle(" 12|a#b "));
            Assert.Same(element, ElementGetters.getElementWithAnyId(doc, element.Id.IntegerValue + "#7"));
            Assert.Same(element, ElementGetters.getElementWithAnyId(doc, element.UniqueId + "|x"));
            Assert.Null(ElementGetters.getElementWithAnyId(doc, "999"));
            Assert.Null(ElementGetters.getElementWithAnyId(doc, ""));
        }
            [Fact]
        public void FamilyInstanceIds_ByFamilyNameIgnoringCase()
        {
            Document doc = StandIn.NewProject();
            string template = System.IO.Path.GetTempFileName();
            Document familyDoc = doc.Application.NewFamilyDocument(template);
            System.IO.File.Delete(template);
            // The type is named 'Ventil DN 20', which the name search below must not match,
            // because only the family name counts.
            StandIn.Change(familyDoc, () => familyDoc.FamilyManager.NewType("Ventil DN 20"));
            Family family = familyDoc.LoadFamily(doc, null);
            var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single());
            var ids = StandIn.Change(doc, () =>
            {
                symbol.Activate();
                return new[] { doc.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural).Id,
                               doc.Create.NewFamilyInstance(XYZ.BasisX, symbol, StructuralType.NonStructural).Id };
            });

            // The upper-cased family name still finds both instances, in creation order.
            Assert.Equal(ids, ElementGetters.getFamilyInstanceIdsByFamilyName(doc, family.Name.ToUpperInvariant()));
            Assert.Empty(ElementGetters.getFamilyInstanceIdsByFamilyName(doc, "Ventil DN 20"));
        }
    }
}
