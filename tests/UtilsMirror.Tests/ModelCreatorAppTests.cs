using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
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
                Assert.True(CmdHandler.m_WrCbList.TryGetValue(name, out CmdHandler.WrapperCallbackDsc dsc), name);
                Assert.Equal("DTDrawModelRevit", dsc.m_WrapperCallback.Method.DeclaringType.Name);
                Assert.Equal(name, dsc.m_WrapperCallback.Method.Name);
            }
            Assert.True(CmdHandler.m_WrCbList.ContainsKey("WriteMetaDataToElem"));

            Assert.Equal(Result.Succeeded, app.OnShutdown(application));
            foreach (string name in CallbackNames)
                Assert.False(CmdHandler.m_WrCbList.ContainsKey(name), name);
            Assert.Null(ModelCreatorApp.uiControlledApp);
            // RevitConn registers it too and keeps serving it.
            Assert.True(CmdHandler.m_WrCbList.ContainsKey("WriteMetaDataToElem"));
        }
    }
}
