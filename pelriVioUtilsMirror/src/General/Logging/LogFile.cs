/*
 * Holds a log file's path and whether the logger deletes that file when it first creates its
 * instance.
 */
namespace pelriVio.UtilsMirror.General.Logging
{
    public class LogFile
    {
        public string sPath;
        public bool bClearOnFirstUse;

        internal LogFile(string in_sPath, bool in_bClearOnFirstUse)
        {
            sPath = in_sPath;
            bClearOnFirstUse = in_bClearOnFirstUse;
        }

    }
}
