/*
 * Checks the model-creator app against Revit API objects: startup registers web-command callbacks
 * in the static CmdHandler.m_WrCbList table and publishes the UI application, and shutdown removes
 * both. Family creation must apply preset parameter strings whatever the current culture, and a
 * failed export download must be reported as failure. The callback table and
 * ModelCreatorApp.uiControlledApp are static, so these facts share state.
 */
using System;
using System.Globalization;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.ResourceHandling;
using Xunit;
using ZenvoTra.ModelCreator;
using ZenvoTra.telreTor;

namespace UtilsMirror.Tests
{
    public class ModelCreatorAppTests
    {
        // The names the client sends with CALLWRAPPER ("drawModel") and that App.HandleWebCommand
        // looks up ("linWebCmd_" + the web command).
        private static readonly string[] CallbackNames = { "drawModel", "linWebCmd_export", "linWebCmd_annotate", "linWebCmd_collect" };

        [Fact]
        public void OnStartup_RegistersTheCallbacksWithRevitConn_OnShutdownRemovesThem()
        {
            var application = new UIControlledApplication(new Application());
            var app = new ModelCreatorApp();

            Assert.Equal(Result.Succeeded, app.OnStartup(application));
            Assert.Same(application, ModelCreatorApp.uiControlledApp);
            foreach (string name in CallbackNames)
            {
                // Each name must map to a descriptor whose delegate is the method of that same
                // name on DTDrawModelRevit.
                Assert.True(CmdHandler.m_WrCbList.TryGetValue(name, out CmdHandler.WrapperCallbackDsc dsc), name);
                Assert.Equal("DTDrawModelRevit", dsc.m_WrapperCallback.Method.DeclaringType.Name);
                Assert.Equal(name, dsc.m_WrapperCallback.Method.Name);
            }
            Assert.True(CmdHandler.m_WrCbList.ContainsKey("WriteMetaDataToElem"));

            Assert.Equal(Result.Succeeded, app.OnShutdown(application));
            foreach (string name in CallbackNames)
                Assert.False(CmdHandler.m_WrCbList.ContainsKey(name), name);
            // The static application reference is cleared on shutdown, so code reading it
            // afterwards finds null.
            Assert.Null(ModelCreatorApp.uiControlledApp);
            // RevitConn registers it too and keeps serving it.
            Assert.True(CmdHandler.m_WrCbList.ContainsKey("WriteMetaDataToElem"));
        }

        [Fact]
        public void CreateFamilyDocument_SetsPresetDecimalsWithAPointAndIdsAsIds()
        {
            UIApplication uiApp = StandIn.NewProject();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // Templates live in a new GUID-named temp folder set as the family template path; the
            // empty .rft is what NewFamilyDocument opens first.
            uiApp.Application.FamilyTemplatePath = folder;
            File.WriteAllText(Path.Combine(folder, "empty.rft"), "");
            // The work-plane-based template carries a number and a material parameter.
            Document template = uiApp.Application.NewFamilyDocument(Path.Combine(folder, "empty.rft"));
            using (var t = new Transaction(template, "Template"))
            {
                t.Start();
                template.OwnerFamily.AddParameter(new InternalDefinition(BuiltInParameter.RBS_DUCT_PRESSURE_LOSS_ZETA_PARAM, "Zeta", ParameterType.Number));
                template.OwnerFamily.AddParameter(new InternalDefinition(BuiltInParameter.MATERIAL_ID_PARAM, "Material", ParameterType.Material));
                t.Commit();
            }
            // The file name comes from the prefix FamilyTemplateLoader gives the work-plane-based
            // template, matching the entity's WorkplaneBased choice below.
            template.SaveAs(Path.Combine(folder, FamilyTemplateLoader.getFileNamePrefix(FamilyTemplateLoader.FamilyTemplate._WORKPLANE_BASED) + ".rft"), new SaveAsOptions());
            var entity = new FamilyCreatorEntity { familyTemplate = FamilyCreatorEntity.EFamilyTemplate.WorkplaneBased, builtInCategory = BuiltInCategory.OST_PipeAccessory, partType = PartType.Normal };
            // Preset values are strings: the number uses a point as its decimal separator and the
            // material is given as an element id.
            entity.builtInParameters[BuiltInParameter.RBS_DUCT_PRESSURE_LOSS_ZETA_PARAM] = "1.5";
            entity.builtInParameters[BuiltInParameter.MATERIAL_ID_PARAM] = "7";

            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the comma is the decimal separator, so "1.5" must still become 1.5; the
            // finally block restores the culture even when creation throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Document family;
            try
            {
                family = FamilyCreator.CreateFamilyDocument(uiApp, entity);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(1.5, family.OwnerFamily.get_Parameter(BuiltInParameter.RBS_DUCT_PRESSURE_LOSS_ZETA_PARAM).AsDouble());
            // The material string must become an ElementId with value 7, not a numeric value.
            Assert.Equal(new ElementId(7), family.OwnerFamily.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).AsElementId());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LinWebCmdExport_ReportsAFailedDownloadAsFailure()
        {
            var proNode = new ProNode("linWebCmd");
            proNode.addAttr(new ProNodeAttr("uuid", "1"));
            // The portal URL is a file URI to a GUID path that was never created, so the download
            // cannot succeed.
            proNode.addAttr(new ProNodeAttr("cadPortalUrl", new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).AbsoluteUri));
            // The failure shows in the returned node's name, not as an exception.
            Assert.Equal("Failure", DTDrawModelRevit.linWebCmd_export(StandIn.NewProject(), proNode).m_strName);
        }
    }
}
