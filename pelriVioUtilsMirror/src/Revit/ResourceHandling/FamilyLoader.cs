/*
 * Finds Revit families and family types in a document by name and, when they are missing, loads
 * them from .rfa files next to an add-in assembly. There are two lookup schemes. The
 * Support-folder methods build <assembly dir>\Support\Revit Families\<Revit version>\<name>.rfa
 * and fall back once to the previous version's folder. LoadFamily and LoadFamilySymbol search a
 * folder relative to this library's assembly through FindFamilyFile, which walks down through
 * older version folders. Each load or activation runs inside a LinTransaction from
 * TransactionManager that is committed before the element is returned, and a lookup that finds no
 * file ends in null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
    /// <summary>
    /// Load Families from Support-Folder (rfa-Files)
    /// </summary>
    public class FamilyLoader
    {
        /// <summary>
        /// Passes null load options, so the LoadFamily overload without IFamilyLoadOptions is used.
        /// </summary>
        public static Family loadRevitFamilyFromSupportFolder(String familyName, Document doc)
        {
            return loadRevitFamilyFromSupportFolder(familyName, doc, null);
        }
        public static Family loadRevitFamilyFromSupportFolder(String familyName, Document doc, IFamilyLoadOptions familyLoadOptions)
        {
            // A family already in the document wins: the name match ignores case, and the first of
            // several matches is returned without touching any file.
            List<Family> currentFamilys = new List<Family>(from Family e in new FilteredElementCollector(doc).OfClass(typeof(Family)) where e.Name.Equals(familyName, StringComparison.InvariantCultureIgnoreCase) select e);
            if (currentFamilys.Count > 0)
            {
                return currentFamilys.First();
            }
            // VersionNumber must parse as an unsigned integer, otherwise uint.Parse throws. For
            // version 2023 the file is looked up first in ...\Support\Revit Families\2023 and then
            // in ...\Support\Revit Families\2022; only one step back is tried.
            String currentRevitReleaseNumber = doc.Application.VersionNumber;
            uint versionAsUint = uint.Parse(currentRevitReleaseNumber);
            String prevRevitReleaseNumber = ((int)(versionAsUint - 1)).ToString() ?? "";
            // The Support root sits beside the assembly reported by GetCallingAssembly, not
            // necessarily beside this library.
            String callingAssemblyPath = System.Reflection.Assembly.GetCallingAssembly().Location;
            String supportRootDir = Path.GetDirectoryName(callingAssemblyPath);
            supportRootDir = Path.Combine(supportRootDir, @"Support");
            String containingDirPath = Path.Combine(supportRootDir, "Revit Families", currentRevitReleaseNumber);
            String rfaFilePath = Path.Combine(containingDirPath, familyName + ".rfa");
            if (!File.Exists(rfaFilePath)) //Fallback to previous Version
            {
                rfaFilePath = Path.Combine(supportRootDir, "Revit Families", prevRevitReleaseNumber, familyName + ".rfa");
            }

            if (!File.Exists(rfaFilePath))
            {
                return null;
            }
            Family fam = null;
            // Loading changes the document, so it is wrapped in a transaction named, for example,
            // "Familie laden: Valve"; the commit follows LoadFamily in both branches.
            using (LinTransaction trans = TransactionManager.getTransaction(doc, string.Format("{0}: {1}", "Familie laden", familyName), true))
            {
                if (familyLoadOptions == null)
                    doc.LoadFamily(rfaFilePath, out fam);
                else
                    doc.LoadFamily(rfaFilePath, familyLoadOptions, out fam);
                trans.commit(false);
            }
            if (fam == null)
            {
                return null;
            }
            return fam;
        }

        /// <summary>
        /// Tries to load (if needed) and return a Family. Searches in the /Support Folder.
        /// </summary>
        public static FamilySymbol loadRevitFamilySymbolFromSupportFolder(string familyName, string typeName, Document doc)
        {
            // Here both the type name and the family name are compared case-sensitively, unlike
            // the case-insensitive family lookup above; the first match is taken.
            List<FamilySymbol> currentFamilySymbols = new List<FamilySymbol>(from FamilySymbol e in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)) where e.Name.Equals(typeName) && e.Family.Name.Equals(familyName) select e);
            if (currentFamilySymbols.Count > 0)
            {
                return currentFamilySymbols.First();
            }

            // Path building and the one-step version fallback are the same as in
            // loadRevitFamilyFromSupportFolder, with the file named after the family, not the
            // type.
            String currentRevitReleaseNumber = doc.Application.VersionNumber;
            uint versionAsUint = uint.Parse(currentRevitReleaseNumber);
            String prevRevitReleaseNumber = ((int)(versionAsUint - 1)).ToString() ?? "";
            String callingAssemblyPath = System.Reflection.Assembly.GetCallingAssembly().Location;
            String supportRootDir = Path.GetDirectoryName(callingAssemblyPath);
            supportRootDir = Path.Combine(supportRootDir, @"Support");
            String containingDirPath = Path.Combine(supportRootDir, "Revit Families", currentRevitReleaseNumber);
            String rfaFilePath = Path.Combine(containingDirPath, familyName + ".rfa");

            if (!File.Exists(rfaFilePath)) //Fallback to previous Version
            {
                rfaFilePath = Path.Combine(supportRootDir, "Revit Families", prevRevitReleaseNumber, familyName + ".rfa");
            }

            if (!File.Exists(rfaFilePath))
            {
                return null;
            }

            using (LinTransaction trans = TransactionManager.getTransaction(doc, string.Format("{0}: {1}", "Familie laden", familyName), true))
            {
                // This LoadFamily overload hands back no family, so the type is found afterwards
                // by querying the document again.
                doc.LoadFamily(rfaFilePath);
                trans.commit(false);
            }
            // Re-query after the commit; null when the loaded family has no type named typeName.
            currentFamilySymbols = new List<FamilySymbol>(from FamilySymbol e in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)) where e.Name.Equals(typeName) && e.Family.Name.Equals(familyName) select e);
            if (currentFamilySymbols.Count == 0)
            {
                return null;
            }
            return currentFamilySymbols.First();

        }

        /// <summary>
        /// Sucht die angegebene Family im Document und gibt Sie ggf. 
        /// zurück oder lädt sie aus dem Lib-Ordner ( <relativeDir> ).
        /// </summary>
        /// <param name="doc">RevitFile</param>
        /// <param name="familyName">Der Name der Family im Project-Browser</param>
        /// <param name="relativeDir">Falls noch nicht im Document vorhanden wird unter diesem Ordner nach der Datei <familyName>.rfa 
        /// gesucht.
        /// </param>
        /// <returns></returns>
        public static Family LoadFamily(Document doc, string familyName, string relativeDir)
        {
            // Family names are compared with ==, so case matters, and the first hit is used.
            FilteredElementCollector oElemCollector = new FilteredElementCollector(doc).OfClass(typeof(Family)); // A class which inherits from Element
            IEnumerable<Element> familiesWithName = from Element Elem in oElemCollector where Elem.Name == familyName select Elem;

            Family family = familiesWithName.FirstOrDefault() as Family;

            if (family == null)      // Familie ist nicht im Document vorhanden...., müsste geladen werden....
            {
                // Unlike the Support-folder methods, the base directory here is that of the
                // executing assembly, which is this library.
                String appPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string exeDir = Path.GetDirectoryName(appPath);
                // relativeDir may be null via LoadFamilySymbol; the assembly's folder is searched then.
                string completeDirPath = Path.Combine(exeDir, relativeDir ?? "");

                string familyFile = null;
                //Familienfile suchen
                if (!FindFamilyFile(null, completeDirPath, familyName, out familyFile))
                {
                    string myMsg = "File not found." + "\n" + familyFile;
                    MessageBox.Show(myMsg, "pelriVio - Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return null;
                }

                using (LinTransaction oTrans = TransactionManager.getTransaction(doc, "Loading Family", true))
                {
                    // If Revit reports that nothing was loaded, the method returns null from
                    // inside the using block, so commit is never reached for that transaction.
                    if (!doc.LoadFamily(familyFile, out family))
                        return null;

                    oTrans.commit(false);
                }
            }

            return family;
        }

        /// <summary>
        /// Combines LoadFamily with type selection and returns an active FamilySymbol, or null when
        /// the family or the requested type can't be found.
        /// </summary>
        public static FamilySymbol LoadFamilySymbol(Document doc, string familyName, string symbolName, string relativeDir = null)
        {
            //Familie laden...
            Family family = LoadFamily(doc, familyName, relativeDir);

            // Bauteil aktivieren..
            if (family == null)
                return null;

            FamilySymbol symbol = null;
            //Symbol wählen
            if (String.IsNullOrEmpty(symbolName))
            {
                // A null or empty symbolName picks the family's first type id; FirstOrDefault
                // gives null when the family has none.
                ElementId familySymbolId = family.GetFamilySymbolIds().FirstOrDefault();
                if (familySymbolId == null)
                    return null;
                symbol = doc.GetElement(familySymbolId) as FamilySymbol;
            }
            else
            {
                // Named types are matched case-sensitively on type and family name across the
                // whole document.
                List<FamilySymbol> family_Symbols_and_Name = new List<FamilySymbol>(from FamilySymbol e in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)) where e.Name.Equals(symbolName) && e.Family.Name.Equals(familyName) select e);
                if (family_Symbols_and_Name.Count > 0)
                    symbol = family_Symbols_and_Name.First();
            }
            if (symbol == null)
                return null;
            //Symbol aktivieren...
            if (!symbol.IsActive)
            {
                // Only inactive types are activated, each in its own transaction, so a type that
                // is already active needs no transaction.
                using (LinTransaction oTrans = TransactionManager.getTransaction(doc, "Activating Family Symbol", true))
                {
                    symbol.Activate();
                    oTrans.commit(false);
                }
            }
            return symbol;
        }

        /// <summary>
        /// Methode durchsucht, ausgehend von den übergebenen Parametern den Dateipfaden. Wird eine Datei im 
        /// angegebenen Pfad nicht gefunden, wird ein zurück liegendes Revit-Release versucht.        
        /// </summary>
        /// <param name="uiApp">UIApplication mit laufender Revit-Instanz. Es wird dessen VersionsNr extrahiert.</param>
        /// <param name="familiesDir">Rootverzeichnis</param>
        /// <param name="familyName">Dateiname (ohne Endung) der gesucht wird.</param>
        /// <param name="familyFile">Der zurückgegebene Pfad</param>
        /// <returns>True, wenn Datei gefunden wurde. familyFile ist dann der gefundene Pfad</returns>
        public static bool FindFamilyFile(UIApplication uiApp, string familiesDir, string familyName, out string familyFile)
        {
            // dirName starts at familiesDir and is rewritten each round to point at an older
            // version folder; comparing it with familiesDir tells a direct hit from a fallback
            // hit.
            string dirName = familiesDir;

            // A name like "Valve" becomes "Valve.rfa"; a name that already has any extension is
            // used unchanged.
            if (!Path.HasExtension(familyName)) // Ohne Endung -> dann die Extension übernehmen
            {
                familyName += ".rfa";
            }

            // Until a file is found, familyFile holds only the file name, so callers can report
            // what was missing.
            familyFile = familyName;      // Stupid default return.

            while (true)
            {
                string famFile = System.IO.Path.Combine(dirName, familyName);
                if (File.Exists(famFile))     // .rfa Datei wurde gefunden, zurückliefern.
                {
                    // Both branches return the found path; the fallback branch is only reached
                    // when the file exists, so it also returns true.
                    if (familiesDir == dirName)        // Datei komplett ohne Fallback gefunden, zurückgeben.
                    {
                        familyFile = famFile;
                        return true;
                    }

                    // Family in älterem Verzeichnis gefunden.
                    familyFile = famFile;
                    return File.Exists(familyFile);
                }

                string revitVersion;
                // The version is taken from the last folder name when that name has four
                // characters and contains a '2', e.g. ...\Lib\2022 gives "2022".
                revitVersion = System.IO.Path.GetFileName(dirName);
                if ((revitVersion.Length != 4) || (revitVersion.IndexOf('2')) == -1)
                {
                    // Otherwise the path is searched for a \<year>\ segment, from the running
                    // Revit version (2021 when uiApp is null) down to 2017; if none matches, the
                    // loop ends and false is returned.
                    int initVersion = uiApp == null ? 2021 : int.Parse(uiApp.Application.VersionNumber);
                    int i;
                    for (i = initVersion; i >= 2017; --i)
                    {
                        if (dirName.Contains(string.Format("\\{0}\\", i)))
                        {
                            revitVersion = i.ToString();
                            break;
                        }
                    }
                    if (i < 2017)
                    {
                        // Mindestversion überschritten.
                        break;
                    }

                    if (String.IsNullOrEmpty(revitVersion))
                    {
                        break;
                    }
                }
                // Example: ...\Lib\2022\Valve.rfa is missing, so 2022 becomes 2021 in the path and
                // the check repeats; after the 2015 folder fails, 2014 is below the floor and the
                // search stops.
                int nCurrentVersion = Convert.ToInt32(revitVersion);

                int nVersionToUse = nCurrentVersion - 1;     // Versionsnummer für Fallback

                if (nVersionToUse < 2015)     // Mindestversion überschritten.
                    break;

                // Replace swaps every occurrence of the version text in the path, not just the
                // last folder segment.
                dirName = dirName.Replace(revitVersion, nVersionToUse.ToString());
            }
            return false;
        }
    }
}
