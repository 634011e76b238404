/*
 * Writes and reads the version 2 mapping text. ToString emits a [Metadata] section holding
 * version=2 and a [Mappings] section with one CRLF line for each non-default mapping. FromString
 * reverses this: it stores the version value and rebuilds each mapping from its tab-separated
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper.Versions
{
    class MappingFileSerializerV2 : MappingFileSerializer
    {
        public override string ToString(MappingFile mappingFile)
        {
            string sFileContents = "";

            sFileContents += "[Metadata]\r\n";
            sFileContents += "version=2\r\n";
            sFileContents += "\r\n[Mappings]\r\n";
            foreach (var m in mappingFile.Mappings)
            {
                // Default mappings are not written; ReadFromString restores them through
                // FillMissingParameters after parsing.
                if (DefaultMappings.IsDefault(m)) continue;
                string line = String.Join("\t", new string[]
                 {
                    m.OriginalGroup,
                    m.OriginalName,
                    m.Mappings.Count.ToString(),
                 }.Concat(m.Mappings.Select(pm => pm.ToString())));
                // A mapping for G/A with one shared definition and no level of information is
                // written as "G\tA\t1\tC:B:H:<id>\t-1". A built-in definition is written as its Id
                // alone, such as "B:1001".
                sFileContents += line + $"\t{m.LevelOfInformation ?? -1}" + "\r\n";
            }

            return sFileContents;
        }

        public override void FromString(MappingFile mappingFile, string sString)
        {
            const int Invalid = 0, Metadata = 1, Mappings = 2;
            var lines = sString.Split('\n');
            int mode = Invalid;
            foreach (var line in lines)
            {
                var l = line.Trim(new char[] { '\t', ' ', '\r', '\n' });
                if (string.IsNullOrEmpty(l))
                    continue;

                if (string.Equals(l, "[Metadata]", StringComparison.OrdinalIgnoreCase))
                    mode = Metadata;
                else if (string.Equals(l, "[Mappings]", StringComparison.OrdinalIgnoreCase))
                    mode = Mappings;
                else if (mode == Metadata)
                {
                    int iPosOfEquals = l.IndexOf("=");
                    if (iPosOfEquals < 0) continue;
                    string sStringToTrim1 = l.Substring(0, iPosOfEquals);
                    string sStringToTrim2 = l.Substring(iPosOfEquals + 1);
                    sStringToTrim1 = sStringToTrim1.Trim();
                    sStringToTrim2 = sStringToTrim2.Trim();
                    if (string.IsNullOrEmpty(sStringToTrim1) || string.IsNullOrEmpty(sStringToTrim2)) continue;

                    // Only the "version" key is used, and a value that does not parse sets Version
                    // to 0.
                    if (sStringToTrim1 == "version")
                    {
                        int iTmp; int.TryParse(sStringToTrim2, out iTmp);
                        mappingFile.Version = iTmp;
                    }
                }
                else if (mode == Mappings)
                {
                    var splits = l.Split('\t');
                    if (splits.Count() < 3) continue;
                    int mappingCount;
                    // A count that does not parse, or is below 1, drops the whole line.
                    if (!int.TryParse(splits[2], out mappingCount) || mappingCount < 1) continue;
                    var mappings = new List<ParameterDefinition>();
                    // Definitions that fail to parse are left out, so the list can be shorter than
                    // the stated count.
                    foreach (var mappedParam2 in splits.Skip(3).Take(mappingCount))
                    {
                        ParameterDefinition def;
                        if (ParameterDefinition.TryParse(mappedParam2, out def))
                            mappings.Add(def);
                    }
                    int? loi = null;
                    int il;
                    // The level of information follows the definitions at index 3 + count. A
                    // missing or negative value, such as the -1 written for null, gives null,
                    // while "2" gives 2.
                    if (splits.Length > 3 + mappingCount && int.TryParse(splits[3 + mappingCount], out il) && il >= 0)
                        loi = il;
                    // A key that is already present makes SortedList.Add throw, and ReadFromString
                    // then returns false.
                    mappingFile.AddMapping(
                       splits[0],
                       splits[1],
                       mappings,
                       loi);
                }
            }
        }
    }
}
