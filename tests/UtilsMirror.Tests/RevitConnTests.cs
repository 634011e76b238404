/*
 * Calls the CmdHandler entry points directly with ProNode requests and checks the ProNode answers
 * against projects from StandIn.NewProject. NewScene gives a host with a wall and a box hosted by
 * it, plus a shifted link holding a second wall and box, so picking, zooming, highlighting and
 * coordinate systems can be tested inside and outside the link. Other tests rewrite a handle map
 * into unique ids, run command batches as one undoable group through callbacks registered with
 * defWrapperCallback, and read back the bytes ParBuff writes. Each test removes its callback
 * registrations again in finally, so other tests see the registry unchanged. Change wraps each
 * setup step in its own committed transaction.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Xunit;
using ZenvoTra.telreTor;

namespace UtilsMirror.Tests
{
    // The RevitConn callbacks, called as the command channel calls them: CmdHandler.X(uiApp, node).
    public class RevitConnTests
    {
        // A project with a wall and a box family instance hosted by it, and a linked document
        // (placed 10 ft along x) with a wall and a free-standing box.
        private sealed class Scene
        {
            /// <summary>
            /// Filled in by NewScene in order: first the documents, then the link content, then the
            /// host content and the link instance.
            /// </summary>
            internal UIApplication UiApp;
            internal Document Host, Link;
            internal Wall Wall, LinkedWall;
            internal FamilyInstance Box, LinkedBox;
            internal RevitLinkInstance LinkInstance;
            internal UIDocument Ui => UiApp.ActiveUIDocument;
        }

        private static Scene NewScene()
        {
            var s = new Scene { UiApp = StandIn.NewProject() };
            s.Host = s.Ui.Document;
            s.Link = new Document(s.Host.Application, "");
            // A type belongs to one document, so host and link each load their own box family.
            FamilySymbol linkBox = BoxType(s.Link), hostBox = BoxType(s.Host);
            Change(s.Link, () =>
            {
                s.LinkedWall = NewWall(s.Link);
                linkBox.Activate();
                s.LinkedBox = s.Link.Create.NewFamilyInstance(XYZ.Zero, linkBox, StructuralType.NonStructural);
            });
            Change(s.Host, () =>
            {
                s.Wall = NewWall(s.Host);
                hostBox.Activate();
                // The host box is hosted by the wall; the radiator coordinate test relies on this.
                s.Box = s.Host.Create.NewFamilyInstance(XYZ.Zero, hostBox, s.Wall, StructuralType.NonStructural);
                // The link is moved 10 along x, which is why the linked box is expected to be
                // highlighted with its corner at x 10.
                s.LinkInstance = new RevitLinkInstance(s.Host, s.Link, Transform.CreateTranslation(new XYZ(10, 0, 0)));
            });
            return s;
        }

        private static Wall NewWall(Document doc) => new Wall(doc, Line.CreateBound(new XYZ(0, -1, 0), new XYZ(5, -1, 0)), ElementId.InvalidElementId);

        // A family with one type: a box of 1 ft from the origin, loaded into the document.
        private static FamilySymbol BoxType(Document doc)
        {
            // GetTempFileName creates an empty file, used as the template path; it is deleted once
            // the family document is open.
            string template = Path.GetTempFileName();
            Document family = doc.Application.NewFamilyDocument(template);
            File.Delete(template);
            Change(family, () =>
            {
                // The four corners of a 1 × 1 square; (i + 1) % 4 closes the loop, so i = 3 joins
                // (0,1,0) back to the origin.
                XYZ[] c = { XYZ.Zero, new XYZ(1, 0, 0), new XYZ(1, 1, 0), new XYZ(0, 1, 0) };
                var loop = new CurveArray();
                for (int i = 0; i < 4; i++)
                    loop.Append(Line.CreateBound(c[i], c[(i + 1) % 4]));
                var profile = new CurveArrArray();
                profile.Append(loop);
                // A solid extrusion 1 high on the ground plane makes a unit cube from the origin,
                // so the highlighted box spans x to x + 1.
                family.FamilyCreate.NewExtrusion(true, profile, SketchPlane.Create(family, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)), 1.0);
            });
            // Loads the family into doc and returns the first of its types.
            return (FamilySymbol)doc.GetElement(family.LoadFamily(doc, null).GetFamilySymbolIds().First());
        }

        private static void Change(Document doc, Action change)
        {
            // When change throws, the transaction is disposed without being committed.
            using (var t = new Transaction(doc, "Test"))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        /// <summary>
        /// Gives null when the answer has no RetCode attribute.
        /// </summary>
        private static string RetCode(ProNode node) => node.getStrAttrValue("RetCode", null);

        [Fact]
        public void GetEprops_AnswersOk()
        {
            Assert.Equal("eOk", RetCode(CmdHandler.GTechGetEprops(StandIn.NewProject(), new ProNode(""))));
        }

        [Fact]
        public void GetDesktopSettings_ScaleOneToOneInMillimetres()
        {
            ProNode settings = CmdHandler.GTechGetDesktopSettings(StandIn.NewProject(), new ProNode(""));
            // Only the exact strings returned are checked here.
            Assert.Equal("0", settings.getStrAttrValue("MASSSTAB"));
            Assert.Equal("1", settings.getStrAttrValue("ZEICHNUNGSEINHEIT"));
        }

        [Fact]
        public void SelectElement_GivesThePickedElementAlsoInsideALink()
        {
            Scene s = NewScene();
            // QueuePick supplies the results of the next picks in the order they are queued.
            s.Ui.QueuePick(new Reference(s.Wall.Id, null, null));
            Assert.Equal(s.Wall.UniqueId, RetCode(CmdHandler.GTechSelectElement(s.UiApp, new ProNode(""))));

            // A pick on the link instance asks for the pick inside the link.
            s.Ui.QueuePick(new Reference(s.LinkInstance.Id, null, null));
            // The second pick is the one made inside the link: a reference to the link instance
            // that also carries the linked wall's id.
            s.Ui.QueuePick(new Reference(s.LinkInstance.Id, s.LinkedWall.Id, null));
            Assert.Equal(s.LinkedWall.UniqueId, RetCode(CmdHandler.GTechSelectElement(s.UiApp, new ProNode(""))));

            // Nothing picked (Esc).
            Assert.Null(CmdHandler.GTechSelectElement(s.UiApp, new ProNode("")));
        }

        [Fact]
        public void ZoomElements_ShowsTheElementOfTheHandle()
        {
            Scene s = NewScene();
            // A handle with text after the id still resolves to the wall, which becomes the only
            // shown element.
            Assert.Equal("OK", RetCode(CmdHandler.GTechZoomElements(s.UiApp, new ProNode(s.Wall.Id + "|3#LV"))));
            Assert.Equal(new[] { s.Wall.Id }, s.Ui.ShownElementIds);

            // An element of a link is answered without zooming; unknown or empty handles get null.
            Assert.Equal("OK", RetCode(CmdHandler.GTechZoomElements(s.UiApp, new ProNode(s.LinkedWall.UniqueId))));
            // The shown elements are unchanged, so the linked wall was answered without any zoom.
            Assert.Equal(new[] { s.Wall.Id }, s.Ui.ShownElementIds);
            // A text that is no element and a handle with no id both give a null answer instead of
            // a failure node.
            Assert.Null(CmdHandler.GTechZoomElements(s.UiApp, new ProNode("kein-Element")));
            Assert.Null(CmdHandler.GTechZoomElements(s.UiApp, new ProNode("#LV")));
        }

        [Fact]
        public void ShowElements_HighlightsTheElementUntilAViewIsActivated()
        {
            Scene s = NewScene();
            var uiControlled = new UIControlledApplication(s.UiApp.Application);
            // The add-in's startup must succeed first, because the highlight checks below read
            // what DrawView draws in the 3D view.
            Assert.Equal(Result.Succeeded, new App().StartupExtensions(uiControlled));
            View3D view = null;
            Change(s.Host, () => view = new View3D(s.Host, "3D"));

            // Showing the host box selects it and draws it in the highlight at its place, x 0.
            Assert.Equal("OK", RetCode(CmdHandler.GTechShowElements(s.UiApp, new ProNode(s.Box.UniqueId + "|1#LV"))));
            Assert.Equal(new[] { s.Box.Id }, s.Ui.Selection.GetElementIds());
            AssertHighlightedBoxAt(0.0, DrawContext.DrawView(view, DisplayStyle.Shading));

            // An element of the link is highlighted where the link places it, in place of the first.
            Assert.Equal("OK", RetCode(CmdHandler.GTechShowElements(s.UiApp, new ProNode(s.LinkedBox.UniqueId))));
            // The drawn box now starts at x 10, the link offset, and the Single in the helper
            // shows that the first highlight was removed.
            AssertHighlightedBoxAt(10.0, DrawContext.DrawView(view, DisplayStyle.Shading));

            // Activating a view removes the highlight; an unknown element is not shown.
            uiControlled.ActivateView(view);
            // After activation nothing is drawn at all.
            Assert.Empty(DrawContext.DrawView(view, DisplayStyle.Shading));
            Assert.Null(CmdHandler.GTechShowElements(s.UiApp, new ProNode("kein-Element")));
        }

        // The box drawn in the highlight colour, its corner at x.
        private static void AssertHighlightedBoxAt(double x, System.Collections.Generic.IList<FlushedBuffer> drawn)
        {
            // The highlight is a single buffer of 12 triangles, which are the 6 faces of the cube
            // at 2 triangles each.
            FlushedBuffer box = Assert.Single(drawn);
            Assert.Equal(PrimitiveType.TriangleList, box.PrimitiveType);
            Assert.Equal(12, box.PrimitiveCount);
            // Every vertex carries the same colour and transparency.
            Assert.All(box.Vertices, v => Assert.Equal(new uint[] { 0, 128, 255, 64 }, new[] { v.Color.Red, v.Color.Green, v.Color.Blue, v.Color.Transparency }));
            // The x extent proves where the box is: from x to x + 1 for the unit cube.
            Assert.Equal(x, box.Vertices.Min(v => v.Position.X), 9);
            Assert.Equal(x + 1.0, box.Vertices.Max(v => v.Position.X), 9);
        }

        [Fact]
        public void UpdateHandleMap_MapsIdsAndHandlesToUniqueIds()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document host = uiApp.ActiveUIDocument.Document, link = new Document(host.Application, "");
            Level far = null;
            // Twenty levels go into the link only; far, the last one, is looked up later by an id
            // the host does not know.
            Change(link, () => { for (int i = 0; i < 20; i++) far = new Level(link, "L" + i, i); });
            Wall wall = null;
            Room from = null, to = null;
            ElementId material = null;
            Change(host, () =>
            {
                wall = NewWall(host);
                material = Material.Create(host, "Stahl");
                from = new Room(host, "Bad", "1");
                to = new Room(host, "Flur", "2");
                // The link instance gets a null transform here; only its presence lets the map
                // find link elements.
                new RevitLinkInstance(host, link, null);
            });
            // Far's id does not resolve in the host, so its mapping below must come from the link.
            Assert.Null(host.GetElement(far.Id));

            var par = new ProNode("DwgHdlMap");
            par.addAttr(Attr("Drawing", "Plan.dwg", host.ProjectInformation.UniqueId));
            par.addAttr(Attr("E", "A1", wall.Id.ToString()));
            par.addAttr(Attr("M", "A2", material.ToString()));
            par.addAttr(Attr("L", "A3", far.Id.ToString()));
            // EH2D holds two ids with text between them; both ids are to be swapped and the
            // trailing "i" kept.
            par.addAttr(Attr("EH2D", "A4", wall.Id + "|x|" + from.Id + "i"));
            // An id that resolves to nothing (999) drops the whole entry from the answer.
            par.addAttr(Attr("EH2D", "A5", wall.Id + "|x|999"));
            // In the expected answer, each "-" between the ids of an EH3D value is written as "=".
            par.addAttr(Attr("EH3D", "A6", wall.Id + "|" + from.Id + "-" + to.Id + "-7"));
            // A leading "#UNKNOWN" part is passed through as it is, and the empty id between two
            // dashes gives "==".
            par.addAttr(Attr("EH3D", "A7", "#UNKNOWN|" + from.Id + "--3"));
            par.addAttr(Attr("EH3D", "A8", wall.Id + "#K2"));
            // The unknown leading id 999 drops this entry, even though the ids after it exist.
            par.addAttr(Attr("EH3D", "A9", "999|" + wall.Id + "-" + to.Id + "-1"));
            // An empty value and a text that is no element are both left out of the answer.
            par.addAttr(Attr("E", "A10", ""));
            par.addAttr(Attr("E", "A11", "kein-Element"));
            ProNode map = CmdHandler.UpdateHandleMap(uiApp, par);

            Assert.Equal("DwgHdlMap", map.m_strName);
            string[] lines = map.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Expected answer: the Drawing line gains ":1", each other kept entry has its ids
            // replaced by unique ids, and A5, A9, A10 and A11 are gone.
            Assert.Equal(new[]
            {
                "[DwgHdlMap]",
                "Drawing:Plan.dwg:" + host.ProjectInformation.UniqueId + ":1",
                "E:A1:" + wall.UniqueId,
                "M:A2:" + material,
                "L:A3:" + far.UniqueId,
                "EH2D:A4:" + wall.UniqueId + "|x|" + from.UniqueId + "i",
                "EH3D:A6:" + wall.UniqueId + "|" + from.UniqueId + "=" + to.UniqueId + "=7",
                "EH3D:A7:#UNKNOWN|" + from.UniqueId + "==3",
                "EH3D:A8:" + wall.UniqueId + "#K2",
                "[ENDE_DwgHdlMap]",
            }, lines);
        }

        [Fact]
        public void UpdateHandleMap_RefusesOtherRequestsAndDrawingsOfAnotherProject()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document other = new Document(uiApp.Application, "");
            var par = new ProNode("DwgHdlMap");
            par.addAttr(Attr("Drawing", "Plan.dwg", other.ProjectInformation.UniqueId));
            // A drawing tied to another project's unique id is refused with a node named Failure.
            Assert.Equal("Failure", CmdHandler.UpdateHandleMap(uiApp, par).m_strName);

            string project = uiApp.ActiveUIDocument.Document.ProjectInformation.UniqueId;
            // The request node must be named DwgHdlMap; the next cases need a Drawing attribute
            // first and any attribute at all.
            var wrongName = new ProNode("HdlMap");
            wrongName.addAttr(Attr("Drawing", "Plan.dwg", project));
            Assert.Equal("Failure", CmdHandler.UpdateHandleMap(uiApp, wrongName).m_strName);
            var noDrawing = new ProNode("DwgHdlMap");
            noDrawing.addAttr(Attr("E", "Plan.dwg", project));
            Assert.Equal("Failure", CmdHandler.UpdateHandleMap(uiApp, noDrawing).m_strName);
            Assert.Equal("Failure", CmdHandler.UpdateHandleMap(uiApp, new ProNode("DwgHdlMap")).m_strName);
        }

        /// <summary>
        /// Each value is appended in order, which appears in the text form as name:v1:v2.
        /// </summary>
        private static ProNodeAttr Attr(string name, params string[] values)
        {
            var attr = new ProNodeAttr(name);
            foreach (string value in values)
                attr.setValue(value);
            return attr;
        }

        // A batch: one child per command name, holding one child per argument line.
        private static ProNode Batch(params ProNode[] commands)
        {
            var batch = new ProNode("Batch");
            foreach (ProNode command in commands)
                batch.addChild(command);
            return batch;
        }

        private static ProNode Command(string name, params string[] lines)
        {
            var command = new ProNode(name);
            foreach (string line in lines)
                command.addChild(new ProNode(line));
            return command;
        }

        /// <summary>
        /// Level names sorted, so checks do not depend on creation order.
        /// </summary>
        private static string[] Levels(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(Level)).Select(e => e.Name).OrderBy(n => n).ToArray();

        // A command that changes the model: a level named after the line.
        private static ProNode AddLevel(UIApplication uiApp, ProNode line)
        {
            // No transaction is opened here; creating the level works only inside the one the
            // batch runs this command in.
            new Level(uiApp.ActiveUIDocument.Document, line.m_strName, 0.0);
            return new ProNode(line.m_strName);
        }

        [Fact]
        public void ProcessCommandBatch_RunsTheRegisteredCommandsOfEachLine()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;
            // Only TestAddLevel is removed in finally; the GTechGetEprops registration stays.
            CmdHandler.defWrapperCallback("GTechGetEprops", CmdHandler.GTechGetEprops);
            CmdHandler.defWrapperCallback("TestAddLevel", AddLevel);
            try
            {
                ProNode result = CmdHandler.ProcessCommandBatch(uiApp, Batch(
                    Command("GTechGetEprops", "a"), Command("Unbekannt", "x"), Command("TestAddLevel", "E1", "E2")));

                Assert.Equal("Success", result.m_strName);
                // The unknown command adds no child at all; GTechGetEprops answers with an unnamed
                // node and each AddLevel line with its level name.
                Assert.Equal(new[] { "", "E1", "E2" }, result.children.Select(c => c.m_strName));
                Assert.Equal("eOk", RetCode(result.children[0]));
                Assert.Equal(new[] { "E1", "E2" }, Levels(doc));
                // Neither a transaction nor a transaction group is left open after the batch.
                Assert.False(doc.IsModifiable);
                Assert.False(TransactionManager.isTransactionGroupExisting(doc));
            }
            finally
            {
                CmdHandler.defWrapperCallback("TestAddLevel", null);
            }
        }

        [Fact]
        public void ProcessCommandBatch_FailingLineMarksFailureAndTheBatchIsUndoneAsAUnit()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;
            CmdHandler.defWrapperCallback("TestAddLevel", AddLevel);
            // A callback that throws, standing for a line whose command fails.
            CmdHandler.defWrapperCallback("TestFails", (app, line) => throw new InvalidOperationException(line.m_strName));
            // As ModelCreator's commands do when a step fails: the whole group is to be rolled back.
            CmdHandler.defWrapperCallback("TestRollBack", (app, line) =>
            {
                using (LinTransaction t = app.ActiveUIDocument.Document.getTransaction(line.m_strName))
                    t.rollbackGroupWhenFinished();
                return new ProNode("Failure");
            });
            try
            {
                // The failing line sits between two AddLevel lines, to see whether the batch goes
                // on after it.
                ProNode result = CmdHandler.ProcessCommandBatch(uiApp, Batch(Command("TestAddLevel", "E1"), Command("TestFails", "x"), Command("TestAddLevel", "E2")));
                Assert.Equal("Failure", result.m_strName);
                // The exception turns its line into a Failure child and marks the whole batch
                // Failure, but the other lines still run.
                Assert.Equal(new[] { "E1", "Failure", "E2" }, result.children.Select(c => c.m_strName));
                // A thrown line does not undo the batch: E1 and E2 stay.
                Assert.Equal(new[] { "E1", "E2" }, Levels(doc));

                // rollbackGroupWhenFinished undoes the whole group, E3 before it and E4 after it
                // alike.
                CmdHandler.ProcessCommandBatch(uiApp, Batch(Command("TestAddLevel", "E3"), Command("TestRollBack", "abbrechen"), Command("TestAddLevel", "E4")));
                Assert.Equal(new[] { "E1", "E2" }, Levels(doc));
                Assert.False(doc.IsModifiable);
                Assert.False(TransactionManager.isTransactionGroupExisting(doc));
            }
            finally
            {
                CmdHandler.defWrapperCallback("TestAddLevel", null);
                CmdHandler.defWrapperCallback("TestFails", null);
                CmdHandler.defWrapperCallback("TestRollBack", null);
            }
        }

        [Fact]
        public void RoomLabel_TakesAnAttributeWithoutValue()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;
            Room room = null;
            Change(doc, () => room = new Room(doc, "Bad", "1"));
            var par = new ProNode("");
            par.addAttr(Attr("ElementId", room.Id.ToString()));
            var attributes = new ProNode("Attributes");
            // The attribute is added without any value; the label must still be made.
            attributes.addAttr(new ProNodeAttr("LIN_ROOM_NAME"));
            par.addChild(attributes);
            Assert.Equal("OK", RetCode(CmdHandler.GTechRoomLabel(uiApp, par)));
        }

        [Fact]
        public void GatherMaterial_SkipsPickedElementsWithoutProductData()
        {
            Scene s = NewScene();
            // Both picks are answered by one selection, so the command sees two elements.
            s.Ui.QueuePick(new Reference(s.Wall.Id, null, null), new Reference(s.Box.Id, null, null));
            ProNode result = CmdHandler.GatherMaterial(s.UiApp, new ProNode(""));
            Assert.Equal("GatherMaterialResult", result.m_strName);
            // Neither the wall nor the box yields product data, so no result children are made,
            // yet both count as selected.
            Assert.Empty(result.children);
            Assert.Equal(2, result.getIntAttrValue("NbrOfSelectedItems"));

            // Esc ends the command with the cancellation, the selection transaction closed.
            Assert.Throws<Autodesk.Revit.Exceptions.OperationCanceledException>(() => CmdHandler.GatherMaterial(s.UiApp, new ProNode("")));
            // The cancelled run leaves the host not modifiable.
            Assert.False(s.Host.IsModifiable);
        }

        [Fact]
        public void RadiatorCoordSys_OnlyForWallHostedInstances()
        {
            Scene s = NewScene();
            // For the wall-hosted box, the answer node has an empty name and an empty COORD_SYS
            // attribute.
            ProNode result = CmdHandler.GTechRadiatorCoordSys(s.UiApp, new ProNode(s.Box.UniqueId));
            Assert.Equal("", result.m_strName);
            Assert.Equal("", result.getStrAttrValue("COORD_SYS", null));

            // A box in the link and a wall are both answered with Failure; the wall is given by
            // its id, not its unique id.
            Assert.Equal("Failure", CmdHandler.GTechRadiatorCoordSys(s.UiApp, new ProNode(s.LinkedBox.UniqueId)).m_strName);
            Assert.Equal("Failure", CmdHandler.GTechRadiatorCoordSys(s.UiApp, new ProNode(s.Wall.Id.ToString())).m_strName);
        }

        [Fact]
        public unsafe void ParBuff_WritesNumbersStringsAndNodesAsTheClientReadsThem()
        {
            var node = new ProNode("Ergebnis");
            node.addAttr(new ProNodeAttr("Pfad", @"C:\Temp"));
            node.addAttr(new ProNodeAttr("Anzahl", 3));
            // A second value with a line break is added to Anzahl, to check how breaks inside
            // values are written.
            node.m_attrs.Cast<ProNodeAttr>().Last().setValue("Zeile 1\r\nZeile 2");
            node.addChild(new ProNode("Kind"));
            // The 512 zeroed bytes leave zeros after the node text, so its end can be found at the
            // first '\0'.
            byte[] view = new byte[512];
            fixed (byte* p = view)
            {
                var writer = new ParBuff(p);
                // Written in order: a 32-bit number, a string, then the node; the reader below
                // takes the first two back in the same order.
                writer.setUint(0xF1u);
                writer.setString("GTechGetEprops");
                writer.setProNode(node);

                // The add-in reads a request the client wrote in the same form.
                var reader = new ParBuff(p);
                // Reading starts again from p, so each get has to match the matching set.
                Assert.Equal(0xF1u, reader.getUInt());
                Assert.Equal("GTechGetEprops", reader.getString());
            }

            // The client: a 32-bit number, a string as its byte length (with the length field and
            // the closing zero) and UTF-16 characters, the node as zero-terminated UTF-16 text.
            Assert.Equal(0xF1u, BitConverter.ToUInt32(view, 0));
            // The string's length field is a 16-bit number at byte 4, right after the 32-bit
            // value.
            short length = BitConverter.ToInt16(view, 4);
            // 14 characters plus the closing zero make 15 UTF-16 units, 30 bytes, plus the 2-byte
            // field: 32.
            Assert.Equal(2 + 15 * 2, length);
            // The characters start at byte 6, and length - 2 = 30 bytes hold the 15 units, the
            // zero included.
            Assert.Equal("GTechGetEprops\0", Encoding.Unicode.GetString(view, 6, length - 2));
            // The node text begins right after the string, at 4 + 32 = 36.
            string text = Encoding.Unicode.GetString(view, 4 + length, view.Length - 4 - length);
            // The expected text writes the colon inside the path as ® and the CRLF inside a value
            // as &r&n, so only real line ends use CRLF.
            Assert.Equal("[Ergebnis]\r\nPfad:C®\\Temp\r\nAnzahl:3:Zeile 1&r&nZeile 2\r\n[Kind]\r\n[ENDE_Kind]\r\n[ENDE_Ergebnis]\r\n",
                text.Substring(0, text.IndexOf('\0')));
        }
    }
}
