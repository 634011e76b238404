/*
 * Exercises the data-storage helpers of UtilsMirror on projects from StandIn.NewProject. It covers
 * key/value storage on documents and elements through ESM, EED written from ProNode objects and
 * read back per application through EedManager, and block name maps per trade. It also covers the
 * registered shared parameters with their file and text form, parameter reads with unit
 * conversion, queued IfcExportAs values, and how the writers handle linked documents and tags.
 * Each test builds its own project and commits its setup in its own transactions, so the only
 * state tests can share is static, such as the ParamDefinitions registry. Tests that use
 * SharedParametersManager call getInstance with the application before its other methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using Xunit;
using ZenvoTra.telreTor;
using ESM = pelriVio.UtilsMirror.Revit.DataStorage.ExtensibleStorageManager;

namespace UtilsMirror.Tests
{
    public class DataStorageTests
    {
        /// <summary>
        /// The overloads without an EProjectStorage work on eGeneral: Height, written without one,
        /// is gone after deleting it from eGeneral. Keys of one storage are invisible in another,
        /// so Floors, written only to general, reads as null from heating.
        /// </summary>
        [Fact]
        public void ExtensibleStorage_DocumentKeepsStringsIntsAndDoublesPerStorage()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;

            Assert.True(ESM.appendToDocument(doc, "Name", "Haus A"));
            Assert.True(ESM.appendToDocument(doc, "Floors", 3));
            Assert.True(ESM.appendToDocument(doc, "Height", 12.5));
            Assert.True(ESM.appendToDocument(doc, ESM.EProjectStorage.eHeating, "Name", "Heizung"));

            Assert.Equal("Haus A", ESM.getStringFromDocument(doc, "Name"));
            Assert.Equal(3, ESM.getIntFromDocument(doc, "Floors"));
            Assert.Equal(12.5, ESM.getDoubleFromDocument(doc, "Height"));
            Assert.Equal("Heizung", ESM.getStringFromDocument(doc, ESM.EProjectStorage.eHeating, "Name"));
            Assert.Null(ESM.getIntFromDocument(doc, ESM.EProjectStorage.eHeating, "Floors"));
            // one DataStorage element per storage, found again by its schema
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).Count());

            ESM.deleteStringFromDocument(doc, "Name");
            ESM.deleteIntFromDocument(doc, "Floors");
            ESM.deleteDoubleFromDocument(doc, ESM.EProjectStorage.eGeneral, "Height");
            Assert.Null(ESM.getStringFromDocument(doc, "Name"));
            Assert.Null(ESM.getIntFromDocument(doc, "Floors"));
            Assert.Null(ESM.getDoubleFromDocument(doc, "Height"));
            Assert.Equal("Heizung", ESM.getStringFromDocument(doc, ESM.EProjectStorage.eHeating, "Name"));
            // Emptying general of all its keys leaves its DataStorage element in place, so the
            // count is still two, one for general and one for heating.
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(DataStorage)).Count());
        }

        [Fact]
        public void ExtensibleStorage_RulesOfWritingAndReading()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;

            // an unchanged value is reported as false and stays; a null string removes the key
            Assert.True(ESM.appendToDocument(doc, "Key", "a"));
            // Writing the same value again changes nothing, so false comes back and the stored
            // value stays.
            Assert.False(ESM.appendToDocument(doc, "Key", "a"));
            Assert.Equal("a", ESM.getStringFromDocument(doc, "Key"));
            Assert.False(ESM.appendToDocument(doc, "Key", (string)null));
            Assert.Null(ESM.getStringFromDocument(doc, "Key"));

            // inside an outer transaction the write joins it and is undone with it
            using (var outer = doc.getTransaction("outer"))
            {
                Assert.True(ESM.appendToDocument(doc, "Draft", 1));
                // Within the still open outer transaction the new value is already readable.
                Assert.Equal(1, ESM.getIntFromDocument(doc, "Draft"));
                outer.rollback();
            }
            Assert.Null(ESM.getIntFromDocument(doc, "Draft"));

            // values an older version kept on the project information are still read
            Schema general = ESM.getSchema(ESM.EProjectStorage.eGeneral);
            using (var t = new Transaction(doc, "legacy"))
            {
                t.Start();
                // The entity is set directly on the project information with the eGeneral schema's
                // stringMap field, not on a DataStorage element, so the reads below have to find
                // it there.
                var entity = new Entity(general);
                entity.Set<IDictionary<string, string>>("stringMap", new Dictionary<string, string> { { "Old", "alt" } });
                doc.ProjectInformation.SetEntity(entity);
                t.Commit();
            }
            Assert.Equal("alt", ESM.getStringFromDocument(doc, "Old"));
            // The eGas storage has nothing of its own, and the old project-information value
            // serves it too.
            Assert.Equal("alt", ESM.getStringFromDocument(doc, ESM.EProjectStorage.eGas, "Old"));

            // pelriVio's own project templates are not written to
            var template = new Document(uiApp.Application, @"C:\ProgramData\Revit Project Templates\pelriVio HLS.rte");
            Assert.False(ESM.appendToDocument(template, "Key", "a"));
            Assert.Null(ESM.getStringFromDocument(template, "Key"));
        }

        [Fact]
        public void ExtensibleStorage_ElementsKeepTheirOwnDataAndTypesServeTheirInstances()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;
            FamilyInstance instance = PlaceInstance(uiApp);
            ElementId typeId = instance.Symbol.Id;

            Assert.True(ESM.appendToElement(doc, instance.Id, "Text", "Exemplar"));
            Assert.True(ESM.appendToElement(doc, instance.Id, "Count", 2));
            Assert.True(ESM.appendToElement(doc, instance.Id, "Length", 0.25));
            Assert.Equal("Exemplar", ESM.getStringFromElement(doc, instance.Id, "Text"));
            Assert.Equal(2, ESM.getIntFromElement(doc, instance.Id, "Count"));
            Assert.Equal(0.25, ESM.getDoubleFromElement(doc, instance.Id, "Length"));
            // A key stored on an element does not show through the document's reads.
            Assert.Null(ESM.getStringFromDocument(doc, "Text"));
            // getAllFromElement lists strings first, then doubles, then ints, not the order of
            // writing: written Text, Count, Length, it gives Text, Length, Count.
            Assert.Equal(new[] { "Text", "Length", "Count" }, ESM.getAllFromElement(doc, ESM.EProjectStorage.eGeneral, instance.Id).Select(e => e.Key));

            ESM.deleteStringFromElement(doc, instance.Id, "Text");
            ESM.deleteIntFromElement(doc, instance.Id, "Count");
            ESM.deleteDoubleFromElement(doc, instance.Id, "Length");
            Assert.Null(ESM.getStringFromElement(doc, instance.Id, "Text"));
            Assert.Null(ESM.getIntFromElement(doc, instance.Id, "Count"));
            Assert.Null(ESM.getDoubleFromElement(doc, instance.Id, "Length"));
            // With all three keys deleted the element lists no entries at all.
            Assert.Empty(ESM.getAllFromElement(doc, ESM.EProjectStorage.eGeneral, instance.Id));

            // product data placed on the type (as the model creator does) is found through the
            // instance's type when the instance has none (as GatherMaterial reads it)
            Assert.True(ESM.appendToElement(doc, typeId, ESM.KEY_PRODUCT_DATA, "Artikelnummer=4711"));
            // The instance itself gives null: getStringFromElement does not fall back to the type,
            // so a reader has to ask with the symbol's id, as the next line does.
            Assert.Null(ESM.getStringFromElement(doc, instance.Id, ESM.KEY_PRODUCT_DATA));
            Assert.Equal("Artikelnummer=4711", ESM.getStringFromElement(doc, instance.Symbol.Id, ESM.KEY_PRODUCT_DATA));

            // an id that is not in the document gives nothing
            Assert.Null(ESM.getStringFromElement(doc, new ElementId(99999), ESM.KEY_PRODUCT_DATA));
            // Writing to an unknown id returns false rather than throwing.
            Assert.False(ESM.appendToElement(doc, new ElementId(99999), "Text", "x"));

            // the project information keeps its own data beside the document's storage element
            ElementId info = doc.ProjectInformation.Id;
            Assert.True(ESM.appendToDocument(doc, "Text", "Projekt"));
            Assert.True(ESM.appendToElement(doc, info, "Count", 1));
            Assert.True(ESM.appendToElement(doc, info, "Length", 2.5));
            // Deleting Count from the project information leaves its Length and the document's
            // Text untouched, so the two stores stay apart although both belong to the project.
            ESM.deleteIntFromElement(doc, info, "Count");
            Assert.Equal(2.5, ESM.getDoubleFromElement(doc, info, "Length"));
            Assert.Equal("Projekt", ESM.getStringFromDocument(doc, "Text"));
        }

        /// <summary>
        /// Each write names its application with code 1001 first; readEed then returns the codes as
        /// shorts and every value, numbers too, as text, with the application name as the first
        /// value.
        /// </summary>
        [Fact]
        public void Eed_WrittenFromProNodeReadBackPerApplication()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;
            Element wall = NewWall(doc);

            Assert.True(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "LINCAD", "1000", "Rohr", "1070", "5")));
            AssertEed(doc, "LINCAD", wall, new short[] { 1001, 1000, 1070 }, "LINCAD", "Rohr", "5");

            // "?" keeps the value stored at its position; past the stored data it becomes ""
            Assert.True(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "LINCAD", "1000", "?", "1070", "7", "1000", "?")));
            // Trace: the stored values are the app name, Rohr and 5; the ? in second place keeps
            // Rohr, 7 replaces 5, and the last ? finds no stored value in fourth place, so it
            // reads as empty.
            AssertEed(doc, "LINCAD", wall, new short[] { 1001, 1000, 1070, 1000 }, "LINCAD", "Rohr", "7", "");

            // another application's write leaves LINCAD's data alone; a rewrite replaces only its own
            Assert.True(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "ABC", "1000", "x")));
            // This second ABC write replaces the x written just before, so ABC ends with only its
            // 1040 pair.
            Assert.True(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "ABC", "1040", "1.5")));
            AssertEed(doc, "ABC", wall, new short[] { 1001, 1040 }, "ABC", "1.5");
            AssertEed(doc, "LINCAD", wall, new short[] { 1001, 1000, 1070, 1000 }, "LINCAD", "Rohr", "7", "");

            // refused: no application first, or a group code that is not a number (nothing is
            // stored, and the next writer is not locked out)
            Assert.False(EedManager.writeToElementViaProNode(doc, wall, Eed("1000", "LINCAD")));
            Assert.False(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "ABC", "x", "y")));
            AssertEed(doc, "ABC", wall, new short[] { 1001, 1040 }, "ABC", "1.5");
            // A write that names only the application is accepted and leaves ABC with the 1001
            // entry alone.
            Assert.True(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "ABC")));
            AssertEed(doc, "ABC", wall, new short[] { 1001 }, "ABC");
            // a write that a linked (read-only) document refuses does not lock out the next writer
            var link = new Document(uiApp.Application, "");
            Element linkedWall = NewWall(link);
            using (var t = new Transaction(doc, "Link")) { t.Start(); new RevitLinkInstance(doc, link, null); t.Commit(); }
            // Writing into the linked document raises an exception here rather than returning
            // false.
            Assert.ThrowsAny<Exception>(() => EedManager.writeToElementViaProNode(link, linkedWall, Eed("1001", "ABC", "1000", "x")));
            Assert.True(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "ABC", "1000", "y")));
            AssertEed(doc, "ABC", wall, new short[] { 1001, 1000 }, "ABC", "y");
            // the debug text lists the eed and passes over the element's other extensible storage
            Assert.True(ESM.appendToElement(doc, wall.Id, "Text", "x"));
            // Each EED entry is one line: four spaces, the code, a colon and a space, the value
            // and CRLF; the Text entry stored through ESM just before does not break the run of
            // EED lines the assert expects.
            Assert.Contains("    1001: ABC\r\n    1000: y\r\n", EedManager.getEedAsDebugText(wall));

            // a document of an earlier session brought the schema of its eed along (the Guid ends
            // with the product of the app name's characters, 'A' * 'L' * 'T' = 0x654F0)
            var builder = new SchemaBuilder(new Guid("c120d328-aae3-4afa-bc65-c2bf000654f0")).SetSchemaName("linResbufArray_ALT");
            foreach (var field in new[] { ("rbArrType", typeof(short)), ("rbArrInt", typeof(int)), ("rbArrString", typeof(string)) })
                builder.AddArrayField(field.Item1, field.Item2);
            var earlier = new Entity(builder.Finish());
            // Only rbArrType and rbArrString are filled; rbArrInt stays unset, and the read still
            // pairs the two codes with the two strings.
            earlier.Set<IList<short>>("rbArrType", new List<short> { 1001, 1000 });
            earlier.Set<IList<string>>("rbArrString", new List<string> { "ALT", "alt" });
            using (var t = new Transaction(doc, "Eed")) { t.Start(); wall.SetEntity(earlier); t.Commit(); }
            AssertEed(doc, "ALT", wall, new short[] { 1001, 1000 }, "ALT", "alt");
            // A new ALT write succeeds over the entity of the earlier schema and reads back as
            // neu.
            Assert.True(EedManager.writeToElementViaProNode(doc, wall, Eed("1001", "ALT", "1000", "neu")));
            AssertEed(doc, "ALT", wall, new short[] { 1001, 1000 }, "ALT", "neu");
        }

        [Fact]
        public void BlockNameMaps_StoredPerTradeInTheDocument()
        {
            Document doc = StandIn.NewProject().ActiveUIDocument.Document;
            const string HZ = "PELRIVIO_BLOCKNAMEMAP_HZ";

            RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_HZ, "Ventil", "V1");
            RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_HZ, "Heizkörper;Typ|||", "HK");
            RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_HZ, "Ventil", "V2");
            RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_HZ, "|||", "leer");
            // Trace: entries are family;name joined by |||; registering Ventil again drops V1 and
            // appends V2 behind Heizkörper, the trailing ||| of Heizkörper;Typ||| is cut off, and
            // the entry for a family given as ||| alone does not appear.
            Assert.Equal("Heizkörper;Typ;HK|||Ventil;V2|||", ESM.getStringFromDocument(doc, ESM.EProjectStorage.eHeating, HZ));
            // The map lives in the heating storage only, not in general.
            Assert.Null(ESM.getStringFromDocument(doc, HZ));

            // a map an older version kept in the general storage is read and carried on
            ESM.appendToDocument(doc, "PELRIVIO_BLOCKNAMEMAP_TW", "Spüle;SP|||");
            RohrnetzUtils.registerFamilyWithTecInsName(doc, RohrnetzUtils.BlocknameMap.PELRIVIO_BLOCKNAMEMAP_TW, "WC", "W");
            // The old general map comes first and the new entry follows it, now in the
            // potable-water storage.
            Assert.Equal("Spüle;SP|||WC;W|||", ESM.getStringFromDocument(doc, ESM.EProjectStorage.ePotableWater, "PELRIVIO_BLOCKNAMEMAP_TW"));
        }

        [Fact]
        public void ParamDefinitions_FindTheRegisteredParameters()
        {
            ParamEntity roomName = ParamDefinitions.GetParamEntityByName("LIN_ROOM_NAME");
            Assert.NotNull(roomName);
            // The case-insensitive lookup gives the very same entity object.
            Assert.Same(roomName, ParamDefinitions.GetParamEntityByNameCaseInsensitive("Lin_Room_Name"));
            Assert.Same(roomName, ParamDefinitions.GetParamEntityByGuid(roomName.Guid));
            // The plain lookup matches case exactly, and neither lookup matches a mere prefix of a
            // name.
            Assert.Null(ParamDefinitions.GetParamEntityByName("lin_room_name"));
            Assert.Null(ParamDefinitions.GetParamEntityByNameCaseInsensitive("LIN_ROOM"));
            Assert.Null(ParamDefinitions.GetParamEntityByGuid(Guid.NewGuid()));

            // Every name of the ELinParams enum is a registered parameter name.
            foreach (ELinParams p in Enum.GetValues(typeof(ELinParams)))
                Assert.NotNull(ParamDefinitions.GetParamEntityByName(p.ToString()));
            // the names the mapping migration, the default mappings and the writers look up
            foreach (string name in new[] { "BA_ROOM_TYPE", "BA_DESIGN_HEATING_TEMPERATURE", "BA_DESIGN_COOLING_TEMPERATURE", "BA_DESIGN_HEATING_LOAD",
                "BA_DESIGN_COOLING_LOAD", "BA_MECHANICAL_SUPPLY_AIR_TEMPERATURE", "BA_INFILTRATION_SUPPLY_AIR_TEMPERATURE", "BA_INFILTRATION_SUPPLY_AIR_FLOWRATE",
                "BA_OVERFLOW_SUPPLY_AIR_TEMPERATURE", "BA_OVERFLOW_SUPPLY_AIR_FLOWRATE", "BA_U_VALUE", "BA_THERMAL_BRIDGE_CORRECTION", "VE_AIRFLOWRATE", "CLASSIFICATION_IFC" })
                Assert.NotNull(ParamDefinitions.GetParamEntityByName("LIN_" + name));

            // the GUID follows from group, name and type, as mapping definitions derive it
            ParamEntity airflow = ParamDefinitions.GetParamEntityByName("LIN_VE_AIRFLOWRATE");
            Assert.Equal(SharedParamDefs.ParamGroups.LINEAR_LUFTKANAL, airflow.GroupName);
            Assert.Equal(ParameterType.HVACAirflow, airflow.DataType);
            // Id is compared as text with Guid.ToString(), which gives lowercase hex in 8-4-4-4-12
            // groups, so a derived Id must take that form to match.
            Assert.Equal(new ParameterDefinition(airflow.GroupName, airflow.Name, airflow.DataType, ParameterDefinitionType.SharedParameterCreate).Id, airflow.Guid.ToString());
        }

        [Fact]
        public void ParameterDefinition_PrintsAndParses()
        {
            var shared = new ParameterDefinition(ParamDefinitions.GetParamEntityByName("LIN_VE_AIRFLOWRATE"));
            string text = shared.ToString();
            // Shared definitions print as type letter, name, group and Id joined by colons, with C
            // for a definition that creates the parameter.
            Assert.Equal("C:LIN_VE_AIRFLOWRATE:liNear_Ventilation:" + shared.Id, text);
            Assert.True(ParameterDefinition.TryParse(text, out ParameterDefinition parsed));
            Assert.Equal(new[] { shared.Name, shared.Group, shared.Id }, new[] { parsed.Name, parsed.Group, parsed.Id });
            Assert.Equal(ParameterDefinitionType.SharedParameterCreate, parsed.Type);
            Assert.True(ParameterDefinition.TryParse("W:Name:Gruppe:1234", out parsed) && parsed.Type == ParameterDefinitionType.SharedParameterWrite);
            Assert.True(ParameterDefinition.TryParse("R:Name:Gruppe:1234", out parsed) && parsed.Type == ParameterDefinitionType.SharedParameterReadOnly);
            // W and R give write and read-only definitions; an unknown letter such as X falls back
            // to create.
            Assert.True(ParameterDefinition.TryParse("X:Name:Gruppe:1234", out parsed) && parsed.Type == ParameterDefinitionType.SharedParameterCreate);

            // the built-in parameters the default mappings name
            foreach (BuiltInParameter p in new[] { BuiltInParameter.ROOM_NAME, BuiltInParameter.ROOM_NUMBER, BuiltInParameter.ROOM_DESIGN_HEATING_TEMPERATURE,
                BuiltInParameter.ROOM_DESIGN_COOLING_TEMPERATURE, BuiltInParameter.ROOM_HEATING_LOAD, BuiltInParameter.ROOM_COOLING_LOAD, BuiltInParameter.ROOM_INFILTRATION_SUPPLY_AIR_FLOW })
            {
                var builtIn = new ParameterDefinition(p);
                Assert.False(builtIn.IsShared);
                // A built-in definition prints its Id alone, with no type letter or group.
                Assert.Equal(builtIn.Id, builtIn.ToString());
                Assert.True(ParameterDefinition.TryParse(builtIn.ToString(), out parsed));
                Assert.Equal(new object[] { ParameterDefinitionType.BuiltInParameter, builtIn.Name, builtIn.Id }, new object[] { parsed.Type, parsed.Name, parsed.Id });
            }

            // B:1 is refused, and the out value is set to null.
            Assert.False(ParameterDefinition.TryParse("B:1", out parsed));
            Assert.Null(parsed);
            Assert.False(ParameterDefinition.TryParse(null, out parsed));
            // xUnit's Throws wants exactly System.Exception, not a subtype, so the constructor
            // must refuse VIEW_PHASE with a plain Exception.
            Assert.Throws<Exception>(() => new ParameterDefinition(BuiltInParameter.VIEW_PHASE));
        }

        [Fact]
        public void MappingFile_ThatCannotBeReadIsNotGiven()
        {
            // TempFile only builds a fresh path, so the file does not exist and nothing can be
            // read from it.
            Assert.Null(MappingFile.CreateFromFilePath(TempFile(".txt")));
        }

        [Fact]
        public void SharedParamsFile_HoldsTheRegisteredParametersForRevit()
        {
            UIApplication uiApp = StandIn.NewProject();
            SharedParametersManager.getInstance(uiApp);
            // CreateSharedParamsFile returns the path it wrote, which the application is then told
            // to use so that OpenSharedParameterFile reads this file.
            string file = SharedParametersManager.CreateSharedParamsFile(true, TempFile(".txt"));
            uiApp.Application.SharedParametersFilename = file;

            var groupOf = new Dictionary<ExternalDefinition, string>();
            foreach (DefinitionGroup group in uiApp.Application.OpenSharedParameterFile().Groups)
                foreach (ExternalDefinition definition in group.Definitions)
                    groupOf.Add(definition, group.Name);
            // The counts match, and Single below throws unless each entity's GUID is found exactly
            // once, so the file holds every registered parameter once and nothing else.
            Assert.Equal(ParamDefinitions.Keys.Count, groupOf.Count);
            foreach (ParamEntity entity in ParamDefinitions.Entities)
            {
                ExternalDefinition definition = groupOf.Keys.Single(d => d.GUID == entity.Guid);
                Assert.Equal(entity.Name, definition.Name);
                Assert.Equal(entity.DataType, definition.ParameterType);
                // Name, data type and group of each definition must equal the registry's.
                Assert.Equal(entity.GroupName, groupOf[definition]);
            }
        }

        [Fact]
        public void ParameterValues_ReadInTheAskedUnitAndType()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;
            SharedParametersManager.getInstance(uiApp);
            uiApp.Application.SharedParametersFilename = SharedParametersManager.CreateSharedParamsFile(true, TempFile(".txt"));
            List<ExternalDefinition> definitions = uiApp.Application.OpenSharedParameterFile().Groups.Cast<DefinitionGroup>()
                .SelectMany(g => g.Definitions.Cast<ExternalDefinition>()).ToList();
            Space space;
            using (var t = new Transaction(doc, "Parameter"))
            {
                t.Start();
                var spaces = new CategorySet();
                spaces.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_MEPSpaces));
                foreach (string name in new[] { "LIN_BA_DESIGN_HEATING_LOAD", "LIN_BA_DESIGN_COOLING_LOAD", "LIN_ROOM_NAME", "LIN_TYPE_HAS_FLANGES" })
                    doc.ParameterBindings.Insert(definitions.Single(d => d.Name == name), uiApp.Application.Create.NewInstanceBinding(spaces));
                space = new Space(doc, "Büro", "1.01");
                // The value is stored in internal units, converted from 2500 W.
                space.LookupParameter("LIN_BA_DESIGN_HEATING_LOAD").Set(UnitUtils.ConvertToInternalUnits(2500, DisplayUnitType.DUT_WATTS));
                space.LookupParameter("LIN_ROOM_NAME").Set("Büro");
                space.LookupParameter("LIN_TYPE_HAS_FLANGES").Set(1);
                t.Commit();
            }
            string id = space.Id.IntegerValue.ToString();

            // Read in kW the 2500 W comes back as 2.5; the element is found by its UniqueId here
            // and by its integer id as text in the next read.
            Assert.Equal(2.5, SharedParametersManager.getParameterValueAsDouble(doc, space.UniqueId, "LIN_BA_DESIGN_HEATING_LOAD", EUnit.eUnitKW).Value, 9);
            Assert.Equal(2500, SharedParametersManager.getParameterValueAsDouble(doc, id, "LIN_BA_DESIGN_HEATING_LOAD", EUnit.eUnitW).Value, 6);
            // Millimetres measure another quantity than power, so no value comes back.
            Assert.Null(SharedParametersManager.getParameterValueAsDouble(doc, id, "LIN_BA_DESIGN_HEATING_LOAD", EUnit.eUnitMillimeter));
            // The cooling load is bound but was never set, and reads as null.
            Assert.Null(SharedParametersManager.getParameterValueAsDouble(doc, id, "LIN_BA_DESIGN_COOLING_LOAD", EUnit.eUnitKW));
            Assert.Equal("Büro", SharedParametersManager.getParameterValueAsString(doc, id, "LIN_ROOM_NAME"));
            // A text parameter read as an int gives null.
            Assert.Null(SharedParametersManager.getParameterValueAsInt(doc, id, "LIN_ROOM_NAME"));
            Assert.Equal(1, SharedParametersManager.getParameterValueAsInt(doc, id, "LIN_TYPE_HAS_FLANGES"));
            // The stored 1 reads as true through the bool getter.
            Assert.True(SharedParametersManager.getParameterValueAsBool(doc, id, "LIN_TYPE_HAS_FLANGES"));
            // A registered parameter not bound to spaces gives null, as does an id with no
            // element.
            Assert.Null(SharedParametersManager.getParameterValueAsString(doc, id, "LIN_APARTMENT_NAME"));
            Assert.Null(SharedParametersManager.getParameterValueAsString(doc, "99999", "LIN_ROOM_NAME"));
        }

        [Fact]
        public void IfcExportAs_EachQueuedElementGetsItsOwnValue()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document doc = uiApp.ActiveUIDocument.Document;
            SharedParametersManager.getInstance(uiApp);
            string file = TempFile(".txt");
            Element wall = NewWall(doc);
            Space space;
            using (var t = new Transaction(doc, "Raum"))
            {
                t.Start();
                space = new Space(doc, "Büro", "1.01");
                t.Commit();
            }

            // a wall and a space, neither has the parameter yet: one instance binding serves both
            var ifc = new IfcExportAs(uiApp, file);
            // add only queues an element with its value; commit writes them all and returns true.
            ifc.add(doc, wall.Id, "IfcWall");
            ifc.add(doc, space.Id, "IfcSpace");
            Assert.True(ifc.commit());
            // Both categories received the parameter, and each element kept its own value.
            Assert.Equal("IfcWall", wall.LookupParameter("IfcExportAs").AsString());
            Assert.Equal("IfcSpace", space.LookupParameter("IfcExportAs").AsString());

            // a project that binds it to types already: that binding takes the new category
            FamilyInstance instance = PlaceInstance(uiApp);
            // The first commit left the IfcExportAs definition, in group IFC, in this file, which
            // is why it can be opened and read here.
            uiApp.Application.SharedParametersFilename = file;
            ExternalDefinition definition = uiApp.Application.OpenSharedParameterFile().Groups["IFC"].Definitions["IfcExportAs"] as ExternalDefinition;
            using (var t = new Transaction(doc, "Typen"))
            {
                t.Start();
                // The parameter is rebound as a type binding with no categories, so the next
                // commit has to add the instance's category to it.
                doc.ParameterBindings.ReInsert(definition, uiApp.Application.Create.NewTypeBinding(new CategorySet()));
                t.Commit();
            }
            ifc = new IfcExportAs(uiApp, file);
            ifc.add(doc, instance.Id, "IfcValve");
            Assert.True(ifc.commit());
            // The value lands on the instance's type, not on the instance.
            Assert.Equal("IfcValve", instance.Symbol.LookupParameter("IfcExportAs").AsString());
        }

        [Fact]
        public void ParamToBeWritten_FromAParameterThatIsNotShared()
        {
            UIApplication uiApp = StandIn.NewProject();
            Element wall = NewWall(uiApp.ActiveUIDocument.Document);
            Parameter maker;
            using (var t = new Transaction(wall.Document, "Hersteller"))
            {
                t.Start();
                // A non-shared text parameter holding ACME, added inside its own transaction.
                maker = wall.AddParameter(new InternalDefinition(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Hersteller", ParameterType.Text), false, "ACME");
                t.Commit();
            }

            // no GUID to read: one is derived from group, name and type
            var param = new ParamToBeWritten(SharedParametersManager.WriteToElements(uiApp), maker);
            Assert.False(param.IsInvalid);
            Assert.Equal("ACME", param.sValue);
            // The GUID comes from the THIRD_PARTY group with the parameter's name and type.
            Assert.Equal(GuidGenerator.getGuid(SharedParamDefs.ParamGroups.THIRD_PARTY, "Hersteller", ParameterType.Text), param.guid);
        }

        [Fact]
        public void WriteToElements_ALinkedElementIsTargetedInItsOwnDocument()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document host = uiApp.ActiveUIDocument.Document;
            var linked = new Document(uiApp.Application, "");
            Element linkedWall = NewWall(linked), hostWall = NewWall(host);
            using (var t = new Transaction(host, "Link"))
            {
                t.Start();
                new RevitLinkInstance(host, linked, null);
                t.Commit();
            }
            // Each document numbers its own elements, so the host wall and the linked wall share
            // an ElementId, and only the UniqueId tells them apart.
            Assert.Equal(hostWall.Id, linkedWall.Id);

            var node = new ProNode("sharedParams");
            // The node names the element by its UniqueId.
            node.addAttr(new ProNodeAttr("elementId", linkedWall.UniqueId));
            foreach (WritingTransaction_ToElement trans in new[] { SharedParametersManager.WriteToElements(uiApp).ViaProNode(node),
                SharedParametersManager.WriteToElements(uiApp).ViaProNode(node, linkedWall) })
                Assert.Equal(new object[] { linked, linkedWall.Id }, new object[] { trans.curDocument, trans.curElementId });
        }

        [Fact]
        public void WritingCache_TagsOfElementsInALinkAreLeftOut()
        {
            UIApplication uiApp = StandIn.NewProject();
            Document host = uiApp.ActiveUIDocument.Document;
            var linked = new Document(uiApp.Application, "");
            Element linkedWall = NewWall(linked);
            FamilyInstance instance = PlaceInstance(uiApp);
            IndependentTag tag;
            using (var t = new Transaction(host, "Tags"))
            {
                t.Start();
                new RevitLinkInstance(host, linked, null);
                tag = new IndependentTag(host, instance.Symbol, instance);
                // This tag sits in the host but points at the wall of the linked document.
                new IndependentTag(host, instance.Symbol, linkedWall);
                t.Commit();
            }

            var cache = new WritingCache();
            cache.enable(host);
            // Tags are found by the tagged element's UniqueId.
            Assert.Equal(new[] { tag.Id }, cache.getTagsElementIds(instance.UniqueId));
            // Looked up by integer id as text, the tag's family is the instance's family, since
            // the tag was made with the instance's symbol as its type.
            Assert.Equal(new[] { instance.Symbol.Family.Id }, cache.getTagsFamilyIds(instance.Id.IntegerValue.ToString()));
            // The tag of the linked wall was left out, so the lookup gives null rather than an
            // empty list.
            Assert.Null(cache.getTagsElementIds(linkedWall.UniqueId));
            cache.disable();
        }

        /// <summary>
        /// Only builds a path under the temp folder with a new GUID in N form, 32 hex digits
        /// without hyphens; no file is created.
        /// </summary>
        private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), "DataStorageTests-" + Guid.NewGuid().ToString("N") + extension);

        /// <summary>
        /// A wall from the origin ten units along X with no level, created and committed in its own
        /// transaction.
        /// </summary>
        private static Element NewWall(Document doc)
        {
            using (var t = new Transaction(doc, "Wand"))
            {
                t.Start();
                var wall = new Wall(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), null);
                t.Commit();
                return wall;
            }
        }

        // An instance of a family loaded into the project.
        private static FamilyInstance PlaceInstance(UIApplication uiApp)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            // An empty .rft file is written so that the path given to NewFamilyDocument exists.
            string template = TempFile(".rft");
            File.WriteAllText(template, "");
            // The family document is loaded into the project, and its first symbol is the one
            // placed.
            Family family = uiApp.Application.NewFamilyDocument(template).LoadFamily(doc, null);
            var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().First());
            using (var t = new Transaction(doc, "Exemplar"))
            {
                t.Start();
                // A symbol must be activated before NewFamilyInstance places it, as Revit
                // requires.
                symbol.Activate();
                FamilyInstance instance = doc.Create.NewFamilyInstance(XYZ.Zero, symbol, StructuralType.NonStructural);
                t.Commit();
                return instance;
            }
        }

        // A node of EED: group code and value pairs.
        private static ProNode Eed(params string[] codesAndValues)
        {
            var node = new ProNode("EED");
            // Values come in pairs of group code and value; an odd count makes the last
            // codesAndValues[i + 1] read past the end and throw IndexOutOfRangeException.
            for (int i = 0; i < codesAndValues.Length; i += 2)
                node.addAttr(new ProNodeAttr(codesAndValues[i], codesAndValues[i + 1]));
            return node;
        }

        private static void AssertEed(Document doc, string regApp, Element element, short[] codes, params string[] values)
        {
            // readEed gives the codes and the string values of regApp's EED; both lists are
            // compared whole, so an extra or missing entry fails.
            EedManager.readEed(doc, regApp, element, out IList<short> types, out IList<string> strings);
            Assert.Equal(codes, types);
            Assert.Equal(values, strings);
        }
    }
}
