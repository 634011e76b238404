using System;
using System.Collections.Generic;
using System.Linq;
#if _WIN32
using System.Windows;
#endif
using System.IO;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper.Versions;
using System.Collections;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    public class MappingFile
    {
        internal static int CurrentVersion => 2;

        /// <summary>
        /// Maps an Original to a Mapping, mapping is delivered from currently stored parameters. 
        /// 
        /// Key is of type string. It is constructed of group + "#" + name in lower case characters.
        /// </summary>
        readonly SortedList<string, MultiParameterMapping> original2mapping = new SortedList<string, MultiParameterMapping>();
        public IList<MultiParameterMapping> Mappings { get { return original2mapping.Values; } }

        internal int Version { get; set; }

        public MappingFile(bool fillMissingParams = false)
        {
            Version = CurrentVersion;
            if (fillMissingParams)
                FillMissingParameters();
        }

        public static MappingFile CreateFromFilePath(string sPathToMappingFile)
        {
            var res = new MappingFile();
            // A file that cannot be read gives null, not a mapping file as if it had been read.
            if (!res.ReadFromFile(sPathToMappingFile)) return null;
            return res;
        }

        public static MappingFile CreateFromString(string sMappingFileContents)
        {
            var res = new MappingFile();
            res.ReadFromString(sMappingFileContents);
            return res;
        }

        public void ResetMappings(IEnumerable<MultiParameterMapping> list)
        {
            original2mapping.Clear();
            foreach (var m in list)
                AddMapping(m);
        }

        public MultiParameterMapping GetMapping(string sGroup, string sParamName)
        {
            // not lower case
            var originalKey = GuidGenerator.getKeyTwoPart(sGroup, sParamName);
            MultiParameterMapping m;
            if (original2mapping.TryGetValue(originalKey, out m)) return m;
            return null;
        }

        public override string ToString()
        {
            return GetSerializer(Version).ToString(this);
        }

        public bool WriteToFile(string path)
        {
            try
            {
                File.WriteAllText(path, ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal bool ReadFromFile(string path)
        {
            try
            {
                var contents = File.ReadAllText(path);
                return ReadFromString(contents);
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal bool ReadFromString(string fileContents)
        {
            try
            {
                int base_version = 0;

                int iVersion_pos = fileContents.IndexOf("\r\nversion=");
                if (iVersion_pos > -1)
                {
                    string sVersion_var = "";
                    int versionPos = fileContents.IndexOf("=", iVersion_pos) + 1;
                    int versionEndPos = fileContents.IndexOf("\r\n", versionPos);
                    if (versionEndPos < 0) // the version line is the last line
                    {
                        versionEndPos = fileContents.Length;
                    }
                    sVersion_var = fileContents.Substring(versionPos, versionEndPos - versionPos);
                    int.TryParse(sVersion_var, out base_version);
                }


                if (base_version > 0)
                {
                    // version number was in string...
                    var serializer = GetSerializer(base_version);
                    if (serializer == null) return false;
                    serializer.FromString(this, fileContents);
                }

                FillMissingParameters();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private MappingFileSerializer GetSerializer(int iVersion)
        {
            switch (iVersion)
            {
                case 1: return new MappingFileSerializerV1();
                case 2: return new MappingFileSerializerV2();
                default:
                    System.Windows.MessageBox.Show(String.Format(i18n._TR("Fehler beim Lesen/Schreiben der Zuweisungstabelle. Falsche Dateiversion: {0}"), iVersion));
                    return null;
            }
        }

        #region mapping file modifications
        internal void AddMapping(string sOriginalGroup, string sOriginalName, IEnumerable<ParameterDefinition> mappings, int? levelOfInformation)
        {
            var m = new MultiParameterMapping();
            m.OriginalGroup = sOriginalGroup;
            m.OriginalName = sOriginalName;
            m.LevelOfInformation = levelOfInformation;
            m.Mappings.AddRange(mappings.OfType<ParameterDefinition>());

            original2mapping.Add(GetMapKey(m), m);
        }

        internal void AddMapping(MultiParameterMapping m)
        {
            AddMapping(m.OriginalGroup, m.OriginalName, m.Mappings, m.LevelOfInformation);
        }

        private string GetMapKey(MultiParameterMapping m)
        {
            return GuidGenerator.getKeyTwoPart(m.OriginalGroup, m.OriginalName);
        }

        private void FillMissingParameters()
        {
            var dict = original2mapping.ToDictionary(c => c.Key, c => c.Value);
            foreach (var pe in ParamDefinitions.Entities)
            {
                // dont use pe.Group.sGroupName + "#" + pe.Name.ToLower();
                // better use GetKeyTwoPart (same function)
                string sKey = GuidGenerator.getKeyTwoPart(pe.Group.sGroupName, pe.Name);
                if (!dict.ContainsKey(sKey))
                {
                    try
                    {
                        var m = new MultiParameterMapping();
                        m.OriginalGroup = pe.Group.sGroupName;
                        m.OriginalName = pe.Name;
                        m.Mappings.AddRange(DefaultMappings.GetDefaultMappings(pe));
                        original2mapping.Add(GetMapKey(m), m);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }
        #endregion
    }

    public class MultiParameterMapping
    {
        public string OriginalGroup { get; set; }
        public string OriginalName { get; set; }
        public List<ParameterDefinition> Mappings { get; private set; } = new List<ParameterDefinition>();
        [Obsolete("mapping is guaranteed to contain elements in default case")]
        internal bool IsDefault
        {
            get
            {
                var f = Mappings.FirstOrDefault();
                return f == null || Mappings.Count == 1 && f.Name == OriginalName && f.Group == OriginalGroup;
            }
        }
        public int? LevelOfInformation { get; set; }

        public MultiParameterMapping Clone()
        {
            var clone = MemberwiseClone() as MultiParameterMapping;
            clone.Mappings = Mappings.Select(pd => pd.Clone()).ToList();
            return clone;
        }
    }
}
