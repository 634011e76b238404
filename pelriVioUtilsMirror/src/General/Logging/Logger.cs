/*
 * Writes timestamped lines to per-purpose text files under the user's temp folder. The first
 * getByEnum call registers one LogFile for each ELogFile value. Each call then resolves the enum
 * to a path and returns one Logger per path, cached statically for the life of the process. When a
 * Logger is first created, its file is deleted if it is flagged for clearing, so each process
 * starts that log afresh. log appends to the file, creating its folder if needed, and swallows I/O
 * failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace pelriVio.UtilsMirror.General.Logging
{
    public class Logger
    {
        public enum ELogFile
        {
            eCsRevitConn,
            eCsModelCreator,
            eCsModelCreatorWeb,
            eCsRevitSharedParams,
        };

        //PRIVATE MEMBERS
        private static Dictionary<string, Logger> instances = new Dictionary<string, Logger>();
        private static Dictionary<ELogFile, LogFile> logFiles = new Dictionary<ELogFile, LogFile>();
        private static bool bInitialized = false;
        /// <summary>
        /// Texts this instance has written successfully, used to suppress repeats when
        /// bOnlyOncePerSession is set.
        /// </summary>
        private HashSet<string> alreadyLogged = new HashSet<string>();
        private LogFile logFile;

        //PRIVATE METHODS
        private Logger(LogFile logFile)
        {
            this.logFile = logFile;
        }
        private static void init()
        {
            // Runs only once. Without this guard, a second call would throw from Dictionary.Add on
            // the duplicate keys.
            if (bInitialized)
                return;

            //init logFiles hashMap based on Temp System variable path
            string sWindowsTempPATH = getWindowsTempPath();
            logFiles.Add(ELogFile.eCsRevitConn, new LogFile(sWindowsTempPATH + @"\liNear\log_revitConn.txt", true));
            logFiles.Add(ELogFile.eCsModelCreator, new LogFile(sWindowsTempPATH + @"\liNear\log_modelCreator.txt", true));
            logFiles.Add(ELogFile.eCsModelCreatorWeb, new LogFile(sWindowsTempPATH + @"\liNear\log_modelCreatorWeb.txt", true));
            logFiles.Add(ELogFile.eCsRevitSharedParams, new LogFile(sWindowsTempPATH + @"\liNear\log_sharedParams.txt", true));

            bInitialized = true;
        }
        private static string getPathByEnum(Logger.ELogFile eLogFile)
        {
            LogFile lf = null;
            logFiles.TryGetValue(eLogFile, out lf);
            // An enum value with no registered LogFile, or one with an empty path, falls back to a
            // shared log_std.txt in the same folder.
            if (lf == null || string.IsNullOrEmpty(lf.sPath))
            {
                return getWindowsTempPath() + @"\liNear\log_std.txt";
            }
            else
                return lf.sPath;
        }
        private static string getWindowsTempPath()
        {
            // Prefers the user-level TMP variable and uses the process temp path when it is unset
            // or blank. Callers append a backslash-separated subpath to the result.
            string sTempPath = Environment.GetEnvironmentVariable("TMP", EnvironmentVariableTarget.User);

            if (string.IsNullOrWhiteSpace(sTempPath))
                sTempPath = System.IO.Path.GetTempPath();

            return sTempPath;
        }
        private static bool getClearOnFirstUse(Logger.ELogFile eLogFile)
        {
            LogFile lf = null;
            logFiles.TryGetValue(eLogFile, out lf);
            // An unregistered enum value counts as not to be cleared.
            if (lf == null)
            {
                return false;
            }
            else
                return lf.bClearOnFirstUse;
        }

        //PUBLIC METHODS
        public static Logger getByEnum(Logger.ELogFile eLogFile)
        {
            init();

            string sPath = getPathByEnum(eLogFile);
            Logger instance = null;
            instances.TryGetValue(sPath, out instance);
            if (instance == null)
            {
                LogFile lf = null;
                logFiles.TryGetValue(eLogFile, out lf);
                instance = new Logger(lf);
                instances.Add(sPath, instance);

                //Deletion of logFiles only associated go logger-Instances that are created by this application
                try
                {
                    // Deletion happens only here, when the path's Logger is first created, so
                    // later calls for the same enum keep appending. If the file is locked or
                    // cannot be deleted for another reason, the error is ignored and the old
                    // content stays.
                    if (lf.bClearOnFirstUse && System.IO.File.Exists(lf.sPath))
                        System.IO.File.Delete(lf.sPath);
                }
                catch (Exception ex)
                {
                    //already in use or other reason..do not use..
                }
            }

            return instance;
        }
        public void log(string sText, bool bOnlyOncePerSession)
        {
            if (bOnlyOncePerSession)
            {
                // Skips any text this instance has already written, including texts first logged
                // without the flag.
                if (alreadyLogged.Contains(sText))
                    return;
            }
            //Make sure the Logger folder exists first
            try
            {
                // If the folder cannot be created, the call ends silently and the text is not
                // recorded as logged.
                string sDir = System.IO.Path.GetDirectoryName(logFile.sPath);
                if (!System.IO.Directory.Exists(sDir))
                    System.IO.Directory.CreateDirectory(sDir);
            }
            catch (Exception ex)
            {
                return;
            }

            //Now write the file
            try
            {
                DateTime dt = DateTime.Now;
                using (StreamWriter w = File.AppendText(logFile.sPath))
                {
                    // Each line is the local time formatted with the current culture, a space,
                    // then the text. The file is opened and closed for every line.
                    w.WriteLine(dt.ToString() + " " + sText);
                }

                // Recorded only after a successful write, so a later call can retry a text whose
                // write failed.
                alreadyLogged.Add(sText);

            }
            catch (Exception ex)
            {
                // Error logging: SKIP, DO NOT THROW EXCEPTION ON LOGGING IF NOT TIME CRITICAL
                return;
            }
        }

        public void log(string sText)
        {
            log(sText, false);
        }
    }
}
