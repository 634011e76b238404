using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.DataStorage;
using ZenvoTra.telreTor;

namespace ZenvoTra.ModelCreator
{
    /// <summary>
    /// The ModelCreator add-in. Its commands reach it through RevitConn: the client's CALLWRAPPER
    /// names drawModel, and App.HandleWebCommand looks up "linWebCmd_" + the web command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ModelCreatorApp : IExternalApplication
    {
        /// <summary>
        /// The application of the running session; the placement and import code attaches its
        /// failure handlers to its ControlledApplication.
        /// </summary>
        public static UIControlledApplication uiControlledApp = null;

        public Result OnStartup(UIControlledApplication application)
        {
            uiControlledApp = application;

            //--- Definition of the Callback-Handler
            CmdHandler.defWrapperCallback("drawModel", DTDrawModelRevit.drawModel);
            CmdHandler.defWrapperCallback("linWebCmd_export", DTDrawModelRevit.linWebCmd_export);
            CmdHandler.defWrapperCallback("linWebCmd_annotate", DTDrawModelRevit.linWebCmd_annotate);
            CmdHandler.defWrapperCallback("linWebCmd_collect", DTDrawModelRevit.linWebCmd_collect);
            SharedParametersManager.registerCommandWrapperWithRevitConn();

            return Result.Succeeded;
        }

        /// <summary>
        /// Removes the add-in's own callbacks. "WriteMetaDataToElem" stays: RevitConn registers it
        /// as well, and it serves RevitConn's client.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            CmdHandler.defWrapperCallback("drawModel", null);
            CmdHandler.defWrapperCallback("linWebCmd_export", null);
            CmdHandler.defWrapperCallback("linWebCmd_annotate", null);
            CmdHandler.defWrapperCallback("linWebCmd_collect", null);
            uiControlledApp = null;

            return Result.Succeeded;
        }
    }
}
