using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace pelriVio.UtilsMirror.General.FilesAndFolders
{
    public class pelriVioFolders
    {
        /// <summary>
        /// Returns the folder of the DLL which is currently loaded. Must not be the "bin" folder as well. 
        /// </summary>
        /// <returns></returns>
        public static string getCurrentFolderBin()
        {
            // GetCallingAssembly is the assembly of the method that calls this one, so the folder
            // belongs to the caller.
            Module currentMod = Assembly.GetCallingAssembly().GetModules()[0];
            if (currentMod == null) throw new DirectoryNotFoundException("Error retrieving current module, so it's path is undefined.");

            string binFolder = currentMod.FullyQualifiedName;
            // Keeps everything up to and including the last backslash. For example,
            // "C:\Addins\x.dll" becomes "C:\Addins\".
            binFolder = binFolder.Remove(binFolder.LastIndexOf("\\") + 1);
            if (!Directory.Exists(binFolder)) throw new DirectoryNotFoundException("Error retrieving current module's path. Directory does not exist: " + binFolder);
            return binFolder;
        }

        /// <summary>
        ///  returns the support folder, relative to current DLL. It is an adjunct to the getCurrentFolderBin method. Ontop, checks the existence of the support folder. 
        /// </summary>
        /// <returns></returns>
        public static string getCurrentFolderSupport()
        {
            string binFolder = getCurrentFolderBin();
            // Relies on the trailing backslash from getCurrentFolderBin. Throws when the Support
            // folder is missing.
            string supportFolder = binFolder + "Support\\";
            if (!Directory.Exists(supportFolder)) throw new DirectoryNotFoundException("Error retrieving current module's support directory path. Directory does not exist: " + supportFolder);
            return supportFolder;
        }
    }
}
