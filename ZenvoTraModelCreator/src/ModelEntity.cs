/*
 * Turns a product description tree into one record. First it reads the node's own attributes into
 * fields, then it reads the child nodes as add-on parts (recursively), connections, extended data,
 * metadata nodes, an accessory number list and family creation settings. The attributes are read
 * before the children because each add-on part inherits several of the parent's already-read
 * values. At the end the method checks that at least one DWG or RFA path is set and that each path
 * that is set looks absolute. If a check fails it throws, and otherwise it returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using System.Windows.Media.Media3D;

using ZenvoTra.telreTor;

namespace ZenvoTra.ModelCreator
{
    class ModelEntity
    {
        public string artikelnummer;
        public string fullRfaPath;
        public string rfaName;
        public string rfaType;
        public bool rfaFindFamilyForRunningInstance;
        public string kurztext;
        /// <summary>
        /// Both one-line forms are derived from kurztext when the Kurztext attribute is read.
        /// </summary>
        public string kurztextOneLineDashSeparated;
        public string kurztextOneLineSpaceSeparated;
        public string langtext;
        public string hstName;
        public string gewerk;
        public string titel;

        public string productClass;
        public string productType;

        public string dwgBaseName = "";
        public string fullDwgPath = "";
        /// <summary>
        /// This path is only kept when a FullDwgPathSymbol attribute was also read; otherwise it is
        /// moved into fullDwgPathSymbol and emptied.
        /// </summary>
        public string fullDwgPathEinfach = "";
        public string fullDwgPathSymbol = "";

        public string fullDwgPath_11_Produktraum = "";
        public string fullDwgPath_12_Bedienraum = "";
        public string fullDwgPath_13_Einbringraum = "";
        public string fullDwgPath_14_Montageraum = "";
        public string fullDwgPath_20_Herstellerdetail = "";

        public ProNode sharedParametersProNode = null;

        public enum RevitFamilyCategories
        {
            PIPE_ACCESSORY,
            MECHANICAL_EQUIPMENT,
            AIR_TERMINAL,
            DUCT_ACCESSORY,
            DUCT_ACCESSORY_KLAPPE,
            PIPE_FITTING,
            PLUMBING_FIXTURE,
            MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BOTTOM,
            MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK
        }
        /// <summary>
        /// readInViaProNode resets this to MECHANICAL_EQUIPMENT before reading the attributes.
        /// </summary>
        public RevitFamilyCategories revitFamilyCategory;

        /// <summary>
        /// Holds the accessory article numbers joined with ";", for example "A1;A2".
        /// </summary>
        public string artikelnummernAccessories = "";

        public string moeglicheEinbaulagen;
        public string defaultEinbaulage;
        public string bauteilLage;

        public string rootPath;
        public bool isScanned;

        /// <summary>
        /// Add-on parts copy this flag from their parent before they read their own attributes.
        /// </summary>
        public bool isHerstellerBrowser = true;

        public string katalogKzl;
        public string mmdKzl;
        public string modulkennung;
        public string geometryHash;  // Hash from product dwg files --> execute geometry updates to model elements

        public int vdiBlattNbr;//VDI-Blatt-Nummer
        public string sTgaNumber;
        public string tecInsNameHz = "";
        public string tecInsNameTw = "";
        public string tecInsNameAw = "";
        public string tecInsNameLu = "";
        public string tecInsNameGs = "";

        /// <summary>
        /// Vector3D is a struct, so this stays (0, 0, 0) unless a complete AttachTranslation
        /// attribute is read.
        /// </summary>
        public Vector3D attachTranslation;

        public FamilyCreatorEntity familyCreatorEntity = new FamilyCreatorEntity();

        public List<AnschlussEntity> anschluesse;
        public List<ModelEntity> anbauteile;

        public bool isAnbauteil = false;

        public bool replace = false;
        public bool replaceAll = false;
        /// <summary>
        /// readInViaProNode appends to this list and never clears it first, so several replaceIds
        /// attributes add up.
        /// </summary>
        public List<string> replaceIds = new List<string>();

        public bool geometryLowDetailOnly = false;

        public bool multipleInsertions = false;
        
        /// <summary>
        /// Key–value pairs from the ExtendedData child node; entries with an empty key or value are
        /// not stored.
        /// </summary>
        public Dictionary<string, String> extendedData;

        public String rfaExportPath = "";

        public bool dontWriteLinParameters = false;

        public string customAirFlowParameterName = "";
        public string customPressureLossParameterName = "";

        public String sSupplyAirExtractAir; // "supplyAir", "extractAir"
        
        public ProNode proNodeEed = null;

        public ModelEntity()
        {
            anschluesse = new List<AnschlussEntity>();
            anbauteile = new List<ModelEntity>();
            extendedData = new Dictionary<String, String>();
        }

        /// <summary>
        /// The return value is always true; every failure surfaces as an exception, either from a
        /// conversion or from the path checks at the end. Attributes with no values are skipped,
        /// and attributes with unknown names are ignored.
        /// </summary>
        public bool readInViaProNode(ProNode proNode)
        {
            revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT; // default value

            // Records whether a FullDwgPathSymbol attribute was present, even if it was empty. The
            // step after the loop depends on it.
            bool bFullDwgPathSymbofFromTwoPathVariables = false;

            foreach (ProNodeAttr attr in proNode.m_attrs)
            {
                if (attr.m_values.Count < 1) continue;

                string sValue;

                switch (attr.m_strName)
                {
                    case "Artikelnummer":
                        artikelnummer = attr.m_values[0] as string;
                        continue;

                    case "DwgBaseName":
                        dwgBaseName = attr.m_values[0] as string;
                        continue;

                    case "FullDwgPath":
                        fullDwgPath = attr.m_values[0] as string;
                        continue;

                    case "FullDwgPathEinfach":
                        fullDwgPathEinfach = attr.m_values[0] as string;
                        continue;

                    case "FullDwgPathSymbol":
                        fullDwgPathSymbol = attr.m_values[0] as string;
                        // Setting this flag keeps fullDwgPathEinfach from being moved into the
                        // symbol path after the loop.
                        bFullDwgPathSymbofFromTwoPathVariables = true;
                        continue;

                    case "FullDwgPath_11_Produktraum":
                        fullDwgPath_11_Produktraum = attr.m_values[0] as string;
                        continue;

                    case "FullDwgPath_12_Bedienraum":
                        fullDwgPath_12_Bedienraum = attr.m_values[0] as string;
                        continue;

                    case "FullDwgPath_13_Einbringraum":
                        fullDwgPath_13_Einbringraum = attr.m_values[0] as string;
                        continue;

                    case "FullDwgPath_14_Montageraum":
                        fullDwgPath_14_Montageraum = attr.m_values[0] as string;
                        continue;

                    case "FullDwgPath_20_Herstellerdetail":
                        fullDwgPath_20_Herstellerdetail = attr.m_values[0] as string;
                        continue;

                    case "FullRfaPath":
                        fullRfaPath = attr.m_values[0] as string;
                        continue;

                    case "RfaName":
                        rfaName = attr.m_values[0] as string;
                        continue;

                    case "RfaType":
                        rfaType = attr.m_values[0] as string;
                        continue;

                    case "Kurztext":
                        kurztext = attr.m_values[0] as string;

                        // .NET-Framework: Erste Instanz an der ein Teilstring auftaucht
                        int nTextBreakPosNo = kurztext.IndexOf("\r\n");
                        // Only the first line break splits the text. Example: "Ventil DN20\r\nmit
                        // Flansch" has the break at index 11, which gives "Ventil DN20" and
                        // "\r\nmit Flansch". After trimming, the dash form is "Ventil DN20 - mit
                        // Flansch". Any later breaks stay inside the second part, because Trim
                        // only removes characters at the ends.
                        if (nTextBreakPosNo > -1)
                        {
                            // Stringstück bis zum Zeilenumbruch
                            string sKurztext1 = kurztext.Substring(0, nTextBreakPosNo);

                            // Stringstück nach dem Zeilenumbruch bis zum Ende
                            string sKurztext2 = kurztext.Substring(nTextBreakPosNo);

                            // \r und \n entfernen
                            sKurztext1 = sKurztext1.Trim(new char[] { '\n', '\r', '\t', ' ' });
                            // The second part starts with the "\r\n" itself, so it has to be
                            // trimmed as well.
                            sKurztext2 = sKurztext2.Trim(new char[] { '\n', '\r', '\t', ' ' });

                            kurztextOneLineDashSeparated = sKurztext1 + " - " + sKurztext2;
                            kurztextOneLineSpaceSeparated = sKurztext1 + " " + sKurztext2;
                        }
                        else
                        {
                            // Text without "\r\n" is used unchanged for both forms.
                            kurztextOneLineDashSeparated = kurztext;
                            kurztextOneLineSpaceSeparated = kurztext;
                        }
                        continue;

                    case "Langtext":
                        langtext = attr.m_values[0] as string;
                        continue;

                    case "HstName":
                        hstName = attr.m_values[0] as string;
                        continue;

                    case "Gewerk":
                        gewerk = attr.m_values[0] as string;
                        continue;

                    case "Titel":
                        titel = attr.m_values[0] as string;
                        continue;

                    case "ProductClass":
                        productClass = attr.m_values[0] as string;
                        continue;

                    case "ProductType":
                        productType = attr.m_values[0] as string;
                        continue;

                    case "TecInsNameHz":
                        tecInsNameHz = attr.m_values[0] as string;
                        continue;

                    case "TecInsNameTw":
                        tecInsNameTw = attr.m_values[0] as string;
                        continue;

                    case "TecInsNameAw":
                        tecInsNameAw = attr.m_values[0] as string;
                        continue;

                    case "TecInsNameLuft":
                        tecInsNameLu = attr.m_values[0] as string;
                        continue;

                    case "TecInsNameGas":
                        tecInsNameGs = attr.m_values[0] as string;
                        continue;

                    case "moeglicheEinbaulagen":
                        moeglicheEinbaulagen = attr.m_values[0] as string;
                        continue;

                    case "DefaultEinbaulage":
                        defaultEinbaulage = attr.m_values[0] as string;
                        continue;

                    case "BauteilLage":
                        bauteilLage = attr.m_values[0] as string;
                        continue;

                    case "RootPath":
                        rootPath = attr.m_values[0] as string;
                        continue;                   
                    
                    case "KatalogKzl":
                        katalogKzl = attr.m_values[0] as string;
                        continue;
                    
                    case "MmdKzl":
                        mmdKzl = attr.m_values[0] as string;
                        continue;

                    case "Modulkennung":
                        modulkennung = attr.m_values[0] as string;
                        continue;

                    case "geometryHash":
                        geometryHash = attr.m_values[0] as string;
                        continue;

                    case "vdiBlattNbr":
                        // If the text is not a whole number, TryParse writes 0 into vdiBlattNbr.
                        int.TryParse(attr.m_values[0] as string, out vdiBlattNbr);
                        continue;

                    case "tgaNumber":
                        sTgaNumber = attr.m_values[0] as string;
                        continue;

                    case "IsHerstellerBrowser":
                        sValue = attr.m_values[0] as string;
                        sValue = sValue.Trim();
                        // The value is trimmed, and "false" matches in any letter case. Only that
                        // or "0" clears the flag; any other text, including an empty value, sets
                        // it.
                        if (String.Compare(sValue, "false", true) == 0 || sValue == "0")
                            isHerstellerBrowser = false;
                        else
                            isHerstellerBrowser = true;
                        continue;

                    case "isScanned":
                        // Only the exact lowercase "false" clears isScanned, so "False" or "0"
                        // mark the product as scanned.
                        if (attr.m_values[0] as string == "false")
                        { isScanned = false; }
                        else
                        { isScanned = true; }
                        continue;

                    case "AttachTranslation":   // Format is "x, y, z" which is "0, 0, 1" for example

                        // If there are fewer than three values or any value is empty, the
                        // attribute is ignored and the previous translation is kept.
                        if (attr.m_values.Count < 3) continue;
                        if (String.IsNullOrEmpty(attr.m_values[0] as string)) continue;
                        if (String.IsNullOrEmpty(attr.m_values[1] as string)) continue;
                        if (String.IsNullOrEmpty(attr.m_values[2] as string)) continue;

                        // Parsing with the invariant culture makes the decimal point "."
                        // regardless of the machine's regional settings.
                        attachTranslation.X = Convert.ToDouble(attr.m_values[0] as string, System.Globalization.CultureInfo.InvariantCulture);
                        attachTranslation.Y = Convert.ToDouble(attr.m_values[1] as string, System.Globalization.CultureInfo.InvariantCulture);
                        attachTranslation.Z = Convert.ToDouble(attr.m_values[2] as string, System.Globalization.CultureInfo.InvariantCulture);

                        continue;

                    case "RevitFamilyCategory":
                        string strRfCat = attr.m_values[0] as string;
                        // The comparisons are exact and case-sensitive, and any other text gives
                        // MECHANICAL_EQUIPMENT.
                        if (strRfCat == "PipeAccessory") revitFamilyCategory = RevitFamilyCategories.PIPE_ACCESSORY;
                        else if (strRfCat == "AirTerminal") revitFamilyCategory = RevitFamilyCategories.AIR_TERMINAL;
                        else if (strRfCat == "DuctAccessory") revitFamilyCategory = RevitFamilyCategories.DUCT_ACCESSORY;
                        else if (strRfCat == "DuctAccessoryKlappe") revitFamilyCategory = RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE;
                        else if (strRfCat == "PipeFitting") revitFamilyCategory = RevitFamilyCategories.PIPE_FITTING;
                        else if (strRfCat == "PlumbingFixture") revitFamilyCategory = RevitFamilyCategories.PLUMBING_FIXTURE;
                        else if (strRfCat == "MechanicalEquipmentFaceBasedFacesideBottom") revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BOTTOM;
                        else if (strRfCat == "MechanicalEquipmentFaceBasedFacesideBack") revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK;
                        else revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT;
                        continue;

                    case "replace":
                        // replace, replaceAll and geometryLowDetailOnly only become true for the
                        // exact lowercase "true".
                        if (attr.m_values[0] as string == "true")
                        { replace = true; }
                        else
                        { replace = false; }
                        continue;

                    case "replaceAll":
                        if (attr.m_values[0] as string == "true")
                        { replaceAll = true; }
                        else
                        { replaceAll = false; }
                        continue;

                    case "geometryLowDetailOnly":
                        if (attr.m_values[0] as string == "true")
                        { geometryLowDetailOnly = true; }
                        else
                        { geometryLowDetailOnly = false; }
                        continue;

                    case "multipleInsertions":
                        multipleInsertions = (attr.m_values[0] as string == "true");
                        continue;

                    case "RfaExportPath":
                        rfaExportPath = attr.m_values[0] as string;
                        continue;

                    case "RfaFindFamilyForRunningInstance":
                        sValue = attr.m_values[0] as string;
                        sValue = sValue.Trim();
                        // The value is trimmed, and "true" matches in any letter case; "1" also
                        // sets the flag.
                        if (String.Compare(sValue, "true", true) == 0 || sValue == "1")
                            rfaFindFamilyForRunningInstance = true;
                        else
                            rfaFindFamilyForRunningInstance = false;
                        continue;

                    case "replaceIds":
                        // Every value is trimmed and appended.
                        for (int nIdNo = 0; nIdNo < attr.m_values.Count; ++nIdNo)
                        {
                            string sReplaceId = attr.m_values[nIdNo] as string;
                            sReplaceId = sReplaceId.Trim();
                            replaceIds.Add(sReplaceId);
                        }

                        // ReplaceIds is always empty string (NOT null) if UI does NOT contain any entry --> Must be removed
                        if (replaceIds.Count == 1 && String.IsNullOrEmpty(replaceIds.First()))
                        {
                            // Example: values [""] produce the list [""], which this step empties.
                            // A list with more than one entry keeps any empty entries.
                            replaceIds.RemoveAll(x => true);
                        }

                        continue;

                    case "dontWriteLinParameters":
                        // "true" matches in any letter case. Other text leaves the flag as it was,
                        // so this attribute can only turn it on.
                        if (String.Compare(attr.m_values[0] as string, "true", true) == 0)
                        { dontWriteLinParameters = true; }

                        continue;

                    case "customAirFlowParameterName":
                        customAirFlowParameterName = attr.m_values[0] as string;
                        continue;

                    case "customPressureLossParameterName":
                        customPressureLossParameterName = attr.m_values[0] as string;
                        continue;

                    case "zuluftAbluft":
                        sSupplyAirExtractAir = attr.m_values[0] as string;
                        // The older German values are translated to the names the newer attribute
                        // uses, and any other text is kept as given. If both attributes appear,
                        // the one read last wins.
                        if (sSupplyAirExtractAir == "zuluft") sSupplyAirExtractAir = "supplyAir";
                        if (sSupplyAirExtractAir == "abluft") sSupplyAirExtractAir = "extractAir";
                        continue;

                    case "supplyAirExtractAir": // New name of "zuluftAbluft"
                        sSupplyAirExtractAir = attr.m_values[0] as string;
                        continue;
                }
            }

            // Example: with only FullDwgPathEinfach set, that path moves to fullDwgPathSymbol and
            // fullDwgPathEinfach becomes empty.
            if (!bFullDwgPathSymbofFromTwoPathVariables)
            {
                fullDwgPathSymbol = fullDwgPathEinfach; // "fullDwgPathEinfach" is actually the path ot the symbolic DWG-file
                fullDwgPathEinfach = ""; // Obsolete variable is set to empty string
            }

            foreach (ProNode node in proNode.m_children)
            {
                // Anbauteile
                if (node.m_strName == "DtAnbauteilData")
                {
                    // An add-on part starts with the parent's manufacturer name, root path,
                    // browser flag and low-detail flag. Its own attributes can overwrite these
                    // values.
                    ModelEntity anbauteil = new ModelEntity();
                    anbauteil.hstName = hstName;
                    anbauteil.rootPath = rootPath;
                    anbauteil.isHerstellerBrowser = this.isHerstellerBrowser;
                    anbauteil.geometryLowDetailOnly = this.geometryLowDetailOnly;

                    anbauteil.isAnbauteil = true;

                    try
                    {
                        // Any exception from the part, including a failed path check, drops that
                        // part and does not stop the parent from being read.
                        if (anbauteil.readInViaProNode(node)) anbauteile.Add(anbauteil);
                    }
                    catch (Exception)
                    {
                        // Invalid add-on parts are skipped silently
                    }
                }
                // Anschluesse
                else if (node.m_strName == "Anschluss")
                {
                    // Unlike add-on parts, connections are read without a try block, so a
                    // conversion error here ends the parent's read.
                    AnschlussEntity anschluss = new AnschlussEntity();
                    anschluss.readInViaProNode(node);
                    anschluesse.Add(anschluss);
                }
                // Extended data
                else if (node.m_strName == "ExtendedData")
                {
                    // Iteration ueber alle Extended Data Eintrage
                    foreach (ProNode xData in node.children)
                    {
                        ProNodeAttr xDataKeyAttr = xData.getAttrByName("Key");
                        ProNodeAttr xDataValueAttr = xData.getAttrByName("Value");
                        string sXDataKey = "";
                        // The reader is reset before each read, so the first substring of the Key
                        // and Value attributes is returned.
                        xDataKeyAttr.getSubStringReset();
                        xDataKeyAttr.getSubString(ref sXDataKey);                        
                        string sXDataValue = "";
                        xDataValueAttr.getSubStringReset();
                        xDataValueAttr.getSubString(ref sXDataValue);

						// Dictionary.Add throws on a key that is already present, so a repeated
						// key ends the read with that exception.
						if (!String.IsNullOrEmpty(sXDataKey) && !String.IsNullOrEmpty(sXDataValue))
							extendedData.Add(sXDataKey, sXDataValue);
					}
                }
                // Metadata (EED and Shared Parameters)
                else if (String.Compare(node.m_strName, "METADATA", true) == 0)
                {
                    // The node name matches "METADATA" in any letter case. If several EED or
                    // Attributes children exist, the last of each is kept.
                    foreach (ProNode child in node.children)
                    {
                        if (child.m_strName == "EED") proNodeEed = child;
                        if (child.m_strName == "Attributes") sharedParametersProNode = child;
                    }
                }
                // Artikelnummern der Anbauteile
                else if (node.m_strName == "Accessories")                
                {
                    foreach (ProNode node2 in node.children)
                    {
                        if (node2.m_strName != "Accessory") continue;

                        // Jedes Zubehörteil

                        ProNodeAttr attr = node2.getAttrByName("Artikelnummer");

                        // Accessories with no article number are skipped and leave no empty slot
                        // in the list.
                        if (attr == null || attr.values.Count < 1) continue;

                        string artikelnummerAnbau = attr.values[0] as string;

                        // Each number is appended with a trailing ";", and TrimEnd below removes
                        // it. For example, A1 and A2 give "A1;A2;", which becomes "A1;A2".
                        artikelnummernAccessories += artikelnummerAnbau + ";";
                    }

                    artikelnummernAccessories = artikelnummernAccessories.TrimEnd(';');
                }
                else if (node.m_strName == "RevitFamilyCreation")
                {
                    // Revit-Family-Configuration available
                    string familyTemplate = (node.findAttr("FamilyTemplate", null).m_values[0] as string);
                    string builtInCategory = (node.findAttr("BuiltInCategory", null).m_values[0] as string);
                    string partType = (node.findAttr("PartType", null).m_values[0] as string);
                    // linearOptions is assigned before the enum parses, so it is kept even when a
                    // parse below ends this node early.
                    familyCreatorEntity.linearOptions = Convert.ToInt32(node.findAttr("LiNearOptions", null).m_values[0] as string);

                    // Enum.TryParse accepts member names as well as numeric text. A failed parse
                    // writes the enum's zero value into the field and skips the parameters. For
                    // familyTemplate, the zero value is Undefined, so IsValid then reports false.
                    if (!Enum.TryParse(familyTemplate, out familyCreatorEntity.familyTemplate)) continue;
                    if (!Enum.TryParse(builtInCategory, out familyCreatorEntity.builtInCategory)) continue;
                    if (!Enum.TryParse(partType, out familyCreatorEntity.partType)) continue;

                    // Get the built in parameters
                    foreach (ProNodeAttr attr in node.findChild("BuiltInParameters", null).m_attrs)
                    {
                        string parameterName = attr.m_strName;
                        string parameterVal = attr.values[0] as string;

                        // Attribute names that are not BuiltInParameter members are skipped. A
                        // parameter that appears twice makes Add throw.
                        if (!Enum.TryParse(parameterName, out BuiltInParameter parameter)) continue;

                        familyCreatorEntity.builtInParameters.Add(parameter, parameterVal);
                    }
                }
            }


            // Check some conditions that need to be met before an instance is built
            if (String.IsNullOrEmpty(fullDwgPath) && String.IsNullOrEmpty(fullDwgPathEinfach) && String.IsNullOrEmpty(fullDwgPathSymbol) && String.IsNullOrEmpty(fullRfaPath))
                throw new Exception("Neither 'fullDwgPath', 'fullDwgPathEinfach', 'fullDwgPathSymbol' nor 'fullRfaPath' set.");

            // A path that is set must contain ":\", "\\" or "//". For example, "C:\lib\a.dwg"
            // passes and "lib\a.dwg" throws.
            if (!String.IsNullOrEmpty(fullDwgPath))
                if (!fullDwgPath.Contains(@":\") && !fullDwgPath.Contains(@"\\") && !fullDwgPath.Contains(@"//"))
                    throw new Exception("'fullDwgPath' is not a valid URI.");

            // fullDwgPathEinfach was already emptied unless a FullDwgPathSymbol attribute was
            // read, so in most cases this check only runs when both were given.
            if (!String.IsNullOrEmpty(fullDwgPathEinfach))
                if (!fullDwgPathEinfach.Contains(@":\") && !fullDwgPathEinfach.Contains(@"\\") && !fullDwgPathEinfach.Contains(@"//"))
                    throw new Exception("'fullDwgPathEinfach' is not a valid URI.");

            if (!String.IsNullOrEmpty(fullDwgPathSymbol))
                if (!fullDwgPathSymbol.Contains(@":\") && !fullDwgPathSymbol.Contains(@"\\") && !fullDwgPathSymbol.Contains(@"//"))
                    throw new Exception("'fullDwgPathSymbol' is not a valid URI.");

            if (!String.IsNullOrEmpty(fullRfaPath))
            {
                if (!fullRfaPath.Contains(@":\") && !fullRfaPath.Contains(@"\\") && !fullRfaPath.Contains(@"//"))
                    throw new Exception("'fullRfaPath' is not a valid URI.");

                // An RFA path is only accepted together with a type name.
                if (String.IsNullOrEmpty(rfaType)) throw new Exception("'fullRfaPath' is set, but 'rfaType' is empty");
            }

            return true; // Return true if all 3D content exists for given HST
        }
    }
}
