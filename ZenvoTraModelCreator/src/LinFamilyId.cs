using pelriVio.UtilsMirror.General.Cryptography;

namespace ZenvoTra.ModelCreator
{
    class LinFamilyId
    {
        /// <summary>
        /// The same arguments always give the same id: 25 characters of 0-9 and a-v (the Base32
        /// form of their MD5 hash), valid as file name and as family name. The arguments are joined
        /// with NUL, which the texts do not hold, so that ("ab", "c") and ("a", "bc") differ.
        /// </summary>
        public static string createId(string sHstName, string sArtNr, string sKurztext, string sAccessoryList,
                                      string sDwgFileName, string sDwgFileNameSingle, string sDwgFileNameSymbol,
                                      string sGeometryHash, bool bGeometryLowDetailOnly)
        {
            string sKey = string.Join("\0", sHstName, sArtNr, sKurztext, sAccessoryList,
                                      sDwgFileName, sDwgFileNameSingle, sDwgFileNameSymbol,
                                      sGeometryHash, bGeometryLowDetailOnly ? "1" : "0");
            return Hashing.md5Base32(sKey, 25);
        }
    }
}
