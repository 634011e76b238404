using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    /// <summary>
    /// Configures transactions in a global syntax.
    /// 
    /// Dispose() alone sets DataStorageCommitAction.Submit, Cancel() before using triggers DataStorageCommitAction.Cancel.
    /// </summary>
    public class GlobalWritingTransaction : System.IDisposable
    {

        public GlobalWritingTransaction(
            UIApplication uiApp
            )
        {
            if (counter == 0)
            {
                // A cancel from a previous outer scope must not carry over into a new one.
                cancelled = false;
                instance = SharedParametersManager.WriteToElements(uiApp);
            }
            counter++;
        }

        private static int counter = 0;

        private static WritingTransaction_ToElement instance = null;
        private static bool cancelled = false;

        /// <summary>
        /// Whether a global writing transaction is currently in use.
        /// </summary>
        public static bool IsOpen => instance != null;

        /// <summary>
        /// May only be called from instance for Transaction. Determines whether transaction can be saved.
        /// </summary>
        internal static bool MayBeSubmitted => counter == 0;

        public static WritingTransaction_ToElement Transaction
        {
            get 
            {
                return instance;
            }
        }

        public void Dispose()
        {
            counter--;

            if (counter == 0)
            {
                // Any Cancel in any nested scope prevents the whole shared transaction from being
                // submitted.
                if (!cancelled)
                    instance.Submit(true);
                instance = null;
                cancelled = false;
            }
        }

        /// <summary>
        /// Sets command status to DataStorageCommitAction.Cancel.
        /// </summary>
        public void Cancel()
        {
            // Affects all nested scopes, since the flag is static.
            cancelled = true;
        }
    }

}
