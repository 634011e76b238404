/*
 * Reads the version 1 mapping text into a MappingFile; writing in this version throws. FromString
 * splits the text into lines and switches mode on the "[Metadata]" and "[Mappings]" headers. For
 * each mapping line with exactly five tab-separated fields, it adds a mapping through the
 * compatibility extension, which turns the old target-plus-copy-flag form into a list of
 * ParameterDefinitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper.Versions
{
    abstract class MappingFileSerializer
    {
        public abstract string ToString(MappingFile mappingFile);
        public abstract void FromString(MappingFile mappingFile, string sString);
    }

    class MappingFileSerializerV1 : MappingFileSerializer
    {
        public override string ToString(MappingFile mappingFile)
        {
            // Any MappingFile whose Version is 1 fails here when converted to text.
            throw new NotImplementedException("mapping file is not backward-compatible with v1 format");
        }

        public override void FromString(MappingFile mappingFile, string sString)
        {
            // Set before parsing, so the result reports version 1 even when no line matches.
            mappingFile.Version = 1;
            const int Invalid = 0, Metadata = 1, Definitions = 2;

            var lines = sString.Split('\n');
            int mode = Invalid;
            foreach (var line in lines)
            {
                // Splitting on '\n' leaves the '\r' of CRLF endings, and this trim removes it
                // along with outer tabs and spaces.
                var l = line.Trim(new char[] { '\t', ' ', '\r', '\n' });

                if (string.IsNullOrEmpty(l))
                    continue;
                if (string.Equals(l, "[Metadata]", StringComparison.OrdinalIgnoreCase))
                {
                    mode = Metadata;
                    continue;
                }
                if (string.Equals(l, "[Mappings]", StringComparison.OrdinalIgnoreCase))
                {
                    mode = Definitions;
                    continue;
                }

                if (mode == Metadata)
                {
                    int iPosOfEquals = l.IndexOf("=");
                    if (iPosOfEquals < 0) continue;

                    string sStringToTrim1 = l.Substring(0, iPosOfEquals);
                    string sStringToTrim2 = l.Substring(iPosOfEquals + 1);
                    sStringToTrim1.Trim();
                    sStringToTrim2.Trim();
                    if (string.IsNullOrEmpty(sStringToTrim1) || string.IsNullOrEmpty(sStringToTrim2))
                        continue;
                }
                if (mode == Definitions)
                {
                    var splitList = l.Split('\t');
                    // Fields are original group, original name, mapped group, mapped name and copy
                    // flag, for example "G\tA\tH\tB\t1"; any other count skips the line.
                    if (splitList.Count() != 5) continue;
                    string doCopy = splitList[4].Trim();
                    var b = doCopy == "1";
                    // With five arguments, this call resolves to the MappingFileV1Compatibility
                    // extension rather than to MappingFile's own AddMapping overloads.
                    mappingFile.AddMapping(splitList[0], splitList[1], splitList[2], splitList[3], b);
                }
            }
        }
    }

    static class MappingFileV1Compatibility
    {
        internal static void AddMapping(this MappingFile mappingFile, string sOriginalGroup, string sOriginalName, string sMappedGroup, string sMappedName, bool bCopy)
        {
            var mappings = new List<ParameterDefinition>();
            // For an unknown original name, the mapping is still added, but with no definitions.
            var pe = ParamDefinitions.GetParamEntityByName(sOriginalName);
            if (pe != null)
            {
                mappings.Add(new ParameterDefinition(sMappedGroup, sMappedName, pe.DataType, ParameterDefinitionType.SharedParameterCreate));
                // For "G\tA\tH\tB\t1", this adds H/B plus a second G/A definition that keeps the
                // original guid. With the flag "0", or a mapped name that is empty or equal to
                // "A", only H/B is added.
                if (bCopy && !string.IsNullOrEmpty(sMappedName) && sMappedName != sOriginalName)
                    mappings.Add(new ParameterDefinition(sOriginalGroup, sOriginalName, pe.Guid.ToString(), ParameterDefinitionType.SharedParameterCreate));
            }
            // SortedList.Add throws ArgumentException on a key that is already present.
            // ReadFromString catches this and returns false.
            mappingFile.AddMapping(sOriginalGroup, sOriginalName, mappings, -1);
        }
    }
}
