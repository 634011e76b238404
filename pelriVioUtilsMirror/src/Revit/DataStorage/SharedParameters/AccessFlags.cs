/*
 * Bit flags; ReadWrite is 3, so it tests true for both Read and Write.
 */
using System;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    [Flags]
    public enum AccessFlags
    {
        Read = 1,
        Write = 2,
        ReadWrite = Read + Write
    }
}
