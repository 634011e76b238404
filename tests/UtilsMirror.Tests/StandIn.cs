using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// The add-ins keep their state in statics (TransactionManager, CmdHandler, ParamDefinitions), as
// in Revit, where one add-in serves one session: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtilsMirror.Tests
{
    internal static class StandIn
    {
        /// <summary>
        /// A Revit session on the stand-in whose active document is a new, empty project.
        /// </summary>
        internal static UIApplication NewProject()
        {
            var app = new Application();
            var uiApp = new UIApplication(app);
            uiApp.ActiveUIDocument = new UIDocument(new Document(app, ""));
            return uiApp;
        }
    }
}
