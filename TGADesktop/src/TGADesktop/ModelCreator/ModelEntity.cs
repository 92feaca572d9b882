/*
 * Describes one insertable product (article data, texts, geometry and family file paths, Revit
 * family category and option flags), built from a ProNode tree by readInViaProNode. The method
 * first maps the node's attributes onto fields, then moves the simple DWG path into the symbol
 * slot when no symbol path was given, then walks the child nodes to build connections
 * (AnschlussEntity), nested add-on parts (recursive ModelEntity), extended key/value data,
 * metadata nodes and accessory article numbers, and finally validates the file paths. It either
 * returns true or throws, so callers see a rejected entry as an exception.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TGADesktop.telreTor;
using System.Windows.Media.Media3D;

namespace TGADesktop.ModelCreator
{
    internal class ModelEntity
    {
        /// <summary>
        /// Target category for the Revit family; the parsing method sets it before reading
        /// attributes.
        /// </summary>
        public enum RevitFamilyCategories { PIPE_ACCESSORY, MECHANICAL_EQUIPMENT, AIR_TERMINAL, DUCT_ACCESSORY, DUCT_ACCESSORY_KLAPPE, PIPE_FITTING, PLUMBING_FIXTURE, MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BOTTOM, MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK };

        public string artikelnummer;
        /// <summary>
        /// The DWG path fields start as empty strings rather than null, and the validation at the
        /// end of readInViaProNode treats empty as "not set".
        /// </summary>
        public string dwgBaseName = "";
        public string fullDwgPath = "";
        public string fullDwgPathEinfach = "";
        public string fullDwgPathSymbol = "";
        public string fullRfaPath;
        public string rfaName;
        public string rfaType;
        public bool rfaFindFamilyForRunningInstance;
        public String kurztext;
        public string kurztextOneLineDashSeparated; // einzeilig, mit Leerzeichenstrich getrennt
        public string kurztextOneLineSpaceSeparated; // einzeilig, mit Leerzeichen getrennt
        public String langtext;
        public String hstName;
        public String gewerk;
        public String titel;
        public string productClass;
        public string productType;
        public RevitFamilyCategories revitFamilyCategory;
        public string moeglicheEinbaulagen;
        public string defaultEinbaulage;
        public string bauteilLage;
        public string rootPath;
        public bool isScanned;
        public string katalogKzl;
        public string mmdKzl;
        public string modulkennung;
        public string geometryHash;
        public int vdiBlattNbr;
        public string sTgaNumber;
        public string sSupplyAirExtractAir;
        /// <summary>
        /// Vector3D is a struct, so this starts at (0,0,0) and keeps that value unless an
        /// "AttachTranslation" attribute supplies three non-empty components.
        /// </summary>
        public Vector3D attachTranslation;
        public List<AnschlussEntity> anschluesse;
        public List<ModelEntity> anbauteile;
        /// <summary>
        /// Taken from the "Attributes" child of a "Metadata" node; stays null when there is none.
        /// </summary>
        public ProNode sharedParametersProNode = null;
        public Dictionary<string, string> extendedData;
        /// <summary>
        /// Semicolon-joined article numbers collected from "Accessory" children, for example "A;B";
        /// stays empty when none are found.
        /// </summary>
        public string artikelnummernAccessories = "";

        public string tecInsNameHz = "";
        public string tecInsNameTw = "";
        public string tecInsNameAw = "";
        public string tecInsNameLu = "";
        public string tecInsNameGs = "";

        public bool replace = false;
        /// <summary>
        /// Filled from the "replaceIds" attribute; a single blank entry is removed so that an empty
        /// attribute yields an empty list.
        /// </summary>
        public List<string> replaceIds = new List<string>();
        public bool geometryLowDetailOnly = false;
        public bool multipleInsertions = false;
        public bool dontWriteLinParameters = false;
        public string customAirFlowParameterName = "";
        public string customPressureLossParameterName = "";


        /// <summary>
        /// Taken from an "EED" child of a "Metadata" node; stays null when there is none.
        /// </summary>
        public ProNode proNodeEed = null;

        /// <summary>
        /// Creates the collections up front so readInViaProNode can add connections, add-on parts
        /// and extended data without null checks.
        /// </summary>
        public ModelEntity()
        {
            anschluesse = new List<AnschlussEntity>();
            anbauteile = new List<ModelEntity>();
            extendedData = new Dictionary<string, string>();
        }

        /// <summary>
        /// Attributes are processed before children, which matters because add-on parts copy this
        /// entity's hstName and rootPath and need them already parsed. Repeated attribute names
        /// overwrite earlier values, except replaceIds, which appends.
        /// </summary>
        public Boolean readInViaProNode(ProNode proNode)
        {
            // Reset first, so a node without a "RevitFamilyCategory" attribute, or with
            // unrecognised text in it, yields MECHANICAL_EQUIPMENT.
            revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT;
            Boolean tecInsPathOhneEinfach = false;

            foreach (ProNodeAttr currentProAttr in proNode.m_attrs)
            {
                // Empty attributes are skipped so every case may read m_values[0]; such an
                // attribute leaves the field at its initializer or earlier value.
                if (currentProAttr.m_values.Count < 1)
                {
                    continue;
                }

                switch (currentProAttr.m_strName)
                {
                    case "Artikelnummer":
                        artikelnummer = (currentProAttr.m_values[0] as string);
                        break;
                    case "DwgBaseName":
                        dwgBaseName = (currentProAttr.m_values[0] as string);
                        break;
                    case "FullDwgPath":
                        fullDwgPath = (currentProAttr.m_values[0] as string);
                        break;
                    case "FullDwgPathEinfach":
                        fullDwgPathEinfach = (currentProAttr.m_values[0] as string);
                        break;
                    case "FullDwgPathSymbol":
                        fullDwgPathSymbol = (currentProAttr.m_values[0] as string);
                        // Records that a symbol path was given explicitly, which suppresses moving
                        // fullDwgPathEinfach into fullDwgPathSymbol after the loop.
                        tecInsPathOhneEinfach = true;
                        break;
                    case "FullRfaPath":
                        fullRfaPath = (currentProAttr.m_values[0] as string);
                        break;
                    case "RfaName":
                        rfaName = (currentProAttr.m_values[0] as string);
                        break;
                    case "RfaType":
                        rfaType = (currentProAttr.m_values[0] as string);
                        break;
                    case "Kurztext":
                        kurztext = (currentProAttr.m_values[0] as string);
                        // Only the first CRLF splits the text, and later lines stay inside
                        // kurztext2 with their own breaks. For example, "Ventil DN15\r\n Messing "
                        // gives "Ventil DN15 - Messing" and "Ventil DN15 Messing"; text with bare
                        // "\n" line ends is not split and is copied unchanged.
                        int offset = kurztext.IndexOf("\r\n"); // Find the first occurrence of "\r\n"
                        if (offset > -1)
                        {
                            string kurztext1 = kurztext.Substring(0, offset); // erste Zeile(n)
                            string kurztext2 = kurztext.Substring(offset); // zweite Zeile(n)
                            kurztext1 = kurztext1.Trim(new char[] { '\n', '\r', '\t', ' ' }); // Trim characters from start and end
                            kurztext2 = kurztext2.Trim(new char[] { '\n', '\r', '\t', ' ' }); // Trim characters from start and end
                            kurztextOneLineDashSeparated = kurztext1 + " - " + kurztext2;
                            kurztextOneLineSpaceSeparated = kurztext1 + " " + kurztext2;
                        }
                        else
                        {
                            kurztextOneLineDashSeparated = kurztext;
                            kurztextOneLineSpaceSeparated = kurztext;
                        }
                        break;
                    case "Langtext":
                        langtext = (currentProAttr.m_values[0] as string);
                        break;
                    case "HstName":
                        hstName = (currentProAttr.m_values[0] as string);
                        break;
                    case "Gewerk":
                        gewerk = (currentProAttr.m_values[0] as string);
                        break;
                    case "Titel":
                        titel = (currentProAttr.m_values[0] as string);
                        break;
                    case "ProductClass":
                        productClass = (currentProAttr.m_values[0] as string);
                        break;
                    case "ProductType":
                        productType = (currentProAttr.m_values[0] as string);
                        break;
                    case "TecInsNameHz":
                        tecInsNameHz = (currentProAttr.m_values[0] as string);
                        break;
                    case "TecInsNameTw":
                        tecInsNameTw = (currentProAttr.m_values[0] as string);
                        break;
                    case "TecInsNameAw":
                        tecInsNameAw = (currentProAttr.m_values[0] as string);
                        break;
                    case "TecInsNameLuft":
                        tecInsNameLu = (currentProAttr.m_values[0] as string);
                        break;
                    case "TecInsNameGas":
                        tecInsNameGs = (currentProAttr.m_values[0] as string);
                        break;
                    case "moeglicheEinbaulagen":
                        moeglicheEinbaulagen = (currentProAttr.m_values[0] as string);
                        break;
                    case "DefaultEinbaulage":
                        defaultEinbaulage = (currentProAttr.m_values[0] as string);
                        break;
                    case "BauteilLage":
                        bauteilLage = (currentProAttr.m_values[0] as string);
                        break;
                    case "RootPath":
                        rootPath = (currentProAttr.m_values[0] as string);
                        break;
                    case "KatalogKzl":
                        katalogKzl = (currentProAttr.m_values[0] as string);
                        break;
                    case "MmdKzl":
                        mmdKzl = (currentProAttr.m_values[0] as string);
                        break;
                    case "Modulkennung":
                        modulkennung = (currentProAttr.m_values[0] as string);
                        break;
                    case "geometryHash":
                        geometryHash = (currentProAttr.m_values[0] as string);
                        break;
                    case "vdiBlattNbr":
                        // TryParse writes 0 into vdiBlattNbr when the text is not an integer, so a
                        // bad value resets the number instead of throwing.
                        int.TryParse((currentProAttr.m_values[0] as string), out vdiBlattNbr);
                        break;
                    case "tgaNumber":
                        sTgaNumber = (currentProAttr.m_values[0] as string);
                        break;
                    case "isScanned":
                        // Only the exact text "false" clears the flag; any other value, including
                        // "False" or "0", sets it.
                        if ((currentProAttr.m_values[0] as string) == "false")
                            isScanned = false;
                        else
                            isScanned = true;
                        break;
                    case "AttachTranslation":
                        // All three components must be present and non-empty, or the translation
                        // stays as it was. They are parsed with the invariant culture, so a
                        // decimal point is expected, as in "1.5", and non-numeric text throws
                        // FormatException.
                        if (currentProAttr.m_values.Count < 3)
                            break;
                        if (string.IsNullOrEmpty((currentProAttr.m_values[0] as string)))
                            break;
                        if (string.IsNullOrEmpty((currentProAttr.m_values[1] as string)))
                            break;
                        if (string.IsNullOrEmpty((currentProAttr.m_values[2] as string)))
                            break;

                        attachTranslation.X = Convert.ToDouble((currentProAttr.m_values[0] as string), CultureInfo.InvariantCulture);
                        attachTranslation.Y = Convert.ToDouble((currentProAttr.m_values[1] as string), CultureInfo.InvariantCulture);
                        attachTranslation.Z = Convert.ToDouble((currentProAttr.m_values[2] as string), CultureInfo.InvariantCulture);
                        break;
                    case "RevitFamilyCategory":
                        string strRFC = (currentProAttr.m_values[0] as string);
                        if (strRFC == "PipeAccessory") revitFamilyCategory = RevitFamilyCategories.PIPE_ACCESSORY;
                        else if (strRFC == "AirTerminal") revitFamilyCategory = RevitFamilyCategories.AIR_TERMINAL;
                        else if (strRFC == "DuctAccessory") revitFamilyCategory = RevitFamilyCategories.DUCT_ACCESSORY;
                        else if (strRFC == "DuctAccessoryKlappe") revitFamilyCategory = RevitFamilyCategories.DUCT_ACCESSORY_KLAPPE;
                        else if (strRFC == "PipeFitting") revitFamilyCategory = RevitFamilyCategories.PIPE_FITTING;
                        else if (strRFC == "PlumbingFixture") revitFamilyCategory = RevitFamilyCategories.PLUMBING_FIXTURE;
                        else if (strRFC == "MechanicalEquipmentFaceBasedFacesideBottom") revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BOTTOM;
                        else if (strRFC == "MechanicalEquipmentFaceBasedFacesideBack") revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT_FACE_BASED_FACESIDE_BACK;
                        else revitFamilyCategory = RevitFamilyCategories.MECHANICAL_EQUIPMENT;
                        break;
                    case "replace":
                        // Only an exact lowercase "true" sets the flag; unlike
                        // RfaFindFamilyForRunningInstance, the values "True" and "1" give false
                        // here.
                        if ((currentProAttr.m_values[0] as string) == "true")
                            replace = true;
                        else
                            replace = false;
                        break;
                    case "geometryLowDetailOnly":
                        if ((currentProAttr.m_values[0] as string) == "true")
                            geometryLowDetailOnly = true;
                        else
                            geometryLowDetailOnly = false;
                        break;
                    case "multipleInsertions":
                        multipleInsertions = ((currentProAttr.m_values[0] as string) == "true");
                        break;
                    case "RfaFindFamilyForRunningInstance":
                        string rfaFindFamilyForRunningInstanceString = (currentProAttr.m_values[0] as string);
                        rfaFindFamilyForRunningInstanceString = rfaFindFamilyForRunningInstanceString.Trim();
                        // After trimming, "true" in any letter case or "1" counts as set; for
                        // example " TRUE " sets the flag and "yes" clears it.
                        if (string.Compare(rfaFindFamilyForRunningInstanceString, "true", true) == 0 || rfaFindFamilyForRunningInstanceString == "1")
                            rfaFindFamilyForRunningInstance = true;
                        else
                            rfaFindFamilyForRunningInstance = false;
                        break;
                    case "replaceIds":
                        // Every value of the attribute is trimmed and appended to the list already
                        // held, rather than replacing it.
                        for (int j = 0; j < currentProAttr.m_values.Count; j++)
                        {
                            string replaceIdString = (currentProAttr.m_values[j] as string);
                            replaceIdString = replaceIdString.Trim();
                            replaceIds.Add(replaceIdString);
                        }
                        // An attribute holding one blank value means no ids: values [" "] trim to
                        // [""] and the list is emptied. The check looks at the whole list, so it
                        // applies only when the list has exactly one entry.
                        if (replaceIds.Count == 1 && string.IsNullOrEmpty(replaceIds.First()))
                            replaceIds.RemoveAll(x => true);

                        break;
                    case "dontWriteLinParameters":
                        // This only ever sets the flag, so the field keeps its false initializer
                        // unless a case-insensitive "true" appears.
                        if (string.Compare((currentProAttr.m_values[0] as string), "true", true) == 0)
                            dontWriteLinParameters = true;
                        break;
                    case "customAirFlowParameterName":
                        customAirFlowParameterName = (currentProAttr.m_values[0] as string);
                        break;
                    case "customPressureLossParameterName":
                        customPressureLossParameterName = (currentProAttr.m_values[0] as string);
                        break;
                    case "zuluftAbluft":
                        // deprecated
                        sSupplyAirExtractAir = (currentProAttr.m_values[0] as string);
                        // Older attribute: its German values are translated into the names used by
                        // "supplyAirExtractAir", and other text is stored unchanged. Whichever of
                        // the two attributes comes later in the node overwrites the other.
                        if (sSupplyAirExtractAir == "zuluft")
                            sSupplyAirExtractAir = "supplyAir";
                        if (sSupplyAirExtractAir == "abluft")
                            sSupplyAirExtractAir = "extractAir";
                        break;
                    case "supplyAirExtractAir":
                        sSupplyAirExtractAir = (currentProAttr.m_values[0] as string);
                        break;


                    default: break;

                }
            }
            // Without an explicit symbol path, the simple path becomes the symbol path and the
            // simple slot is emptied. For example, a node with only FullDwgPathEinfach =
            // "C:\a.dwg" ends with fullDwgPathSymbol = "C:\a.dwg" and fullDwgPathEinfach = "".
            // This runs before the checks below, so they validate the moved value.
            if (!tecInsPathOhneEinfach)
            {
                fullDwgPathSymbol = fullDwgPathEinfach;
                fullDwgPathEinfach = "";
            }
            // Children are dispatched by node name; names not handled below are ignored.
            foreach (ProNode child in proNode.m_children)
            {
                if (child.m_strName == "DtAnbauteilData")
                {
                    // Each add-on part starts with the parent's hstName and rootPath, which its
                    // own attributes overwrite if present.
                    ModelEntity newAnb = new ModelEntity();
                    newAnb.hstName = this.hstName;
                    newAnb.rootPath = this.rootPath;
                    // A failing add-on part, including one that fails its own path checks, is
                    // dropped without affecting the parent. Since readInViaProNode returns true or
                    // throws, the part is added whenever no exception occurs.
                    try
                    {
                        if (newAnb.readInViaProNode(child))
                            anbauteile.Add(newAnb);
                    }
                    catch (Exception)
                    {
                        // error reading newAnb, ignore it
                    }
                }
                else if (child.m_strName == "Anschluss")
                {
                    AnschlussEntity newAnschluss = new AnschlussEntity();
                    // Not wrapped in a try, so an exception while reading a connection propagates
                    // out of this method.
                    newAnschluss.readInViaProNode(child);
                    anschluesse.Add(newAnschluss);
                }
                else if (child.m_strName == "ExtendedData")
                {
                    // Each child of an ExtendedData node yields at most one key/value entry, read
                    // through getSubStringReset followed by getSubString on its "Key" and "Value"
                    // attributes.
                    foreach (ProNode childExtendedData in child.children)
                    {
                        // we expect to get attributes Key and Value (values would be in child attributes, but we don't expect having child attributes)
                        ProNodeAttr attrKey = childExtendedData.getAttrByName("Key");
                        ProNodeAttr attrValue = childExtendedData.getAttrByName("Value");
                        string key = "";
                        attrKey.getSubStringReset();
                        attrKey.getSubString(ref key);
                        string value = "";
                        attrValue.getSubStringReset();
                        attrValue.getSubString(ref value);
                        // Pairs with an empty key or value are skipped; Dictionary.Add throws
                        // ArgumentException on a repeated key, and that exception leaves this
                        // method.
                        if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                            extendedData.Add(key, value);
                    }
                }
                else if (string.Compare(child.m_strName, "Metadata", true) == 0)
                {
                    // The "Metadata" node name is matched case-insensitively, unlike the other
                    // child names; a later "EED" or "Attributes" child replaces an earlier one.
                    foreach (ProNode metadataChild in child.children)
                    {
                        if (metadataChild.m_strName == "EED")
                            proNodeEed = metadataChild;

                        if (metadataChild.m_strName == "Attributes")
                            sharedParametersProNode = metadataChild; // The <Attributes> element has 3 strings: GUID, Name, VariesToTrue.
                        // This partial record of the associated info for the parameter is stored into the INSTANCE.
                    }
                }
                else if (child.m_strName == "Accessories")
                {
                    // Children not named "Accessory" are passed over; each "Accessory" contributes
                    // the first value of its "Artikelnummer" attribute followed by a separator.
                    foreach (ProNode accessory in child.children)
                    { // Example:
                        // <Features><Accessories><Accessory><Code>Mi</Code><Artikelnummer>040001055200000</Artikelnummer></Accessory></Accessories></Features>
                        if (accessory.m_strName != "Accessory")
                        {
                            ;
                        }
                        else
                        {
                            ProNodeAttr attr = accessory.getAttrByName("Artikelnummer");
                            // An Accessory whose Artikelnummer attribute has no values contributes
                            // nothing.
                            if (attr.values.Count < 1)
                            { // or mo attributes
                                continue;
                            }
                            string artnum = (attr.values[0] as string);
                            artikelnummernAccessories += artnum + @";";
                        }
                    }
                    // Removes the trailing separator left by the loop; for example, "A;B;" becomes
                    // "A;B".
                    artikelnummernAccessories = artikelnummernAccessories.TrimEnd(new char[] { ';' });
                }
                else
                {
                    // something is wrong 
                }
            }
            // sanity checks
            if (string.IsNullOrEmpty(fullDwgPath) 
                && string.IsNullOrEmpty(fullDwgPathEinfach) 
                && string.IsNullOrEmpty(fullDwgPathSymbol) 
                && string.IsNullOrEmpty(fullRfaPath))
                throw new Exception("Neither 'fullDwgPath', 'fullDwgPathEinfach', 'fullDwgPathSymbol' nor 'fullRfaPath' set.");
            // At least one of the four paths must be non-empty after the move above. Each path
            // that is set must contain ":\", a double backslash or "//", so "C:\x.dwg" and
            // "\\srv\x.dwg" pass while a relative "dwg\x.dwg" throws.
            if (!string.IsNullOrEmpty(fullDwgPath))
                if (!fullDwgPath.Contains(":\\") && !fullDwgPath.Contains(@"\\") && !fullDwgPath.Contains(@"//"))
                    throw new Exception("'fullDwgPath' is not a valid URI.");
            if (!string.IsNullOrEmpty(fullDwgPathEinfach))
                if (!fullDwgPathEinfach.Contains(":\\") && !fullDwgPathEinfach.Contains(@"\\") && !fullDwgPathEinfach.Contains(@"//"))
                    throw new Exception("'fullDwgPathEinfach' is not a valid URI.");
            if (!string.IsNullOrEmpty(fullDwgPathSymbol))
                if (!fullDwgPathSymbol.Contains(":\\") && !fullDwgPathSymbol.Contains(@"\\") && !fullDwgPathSymbol.Contains(@"//"))
                    throw new Exception("'fullDwgPathSymbol' is not a valid URI.");
            if (!string.IsNullOrEmpty(fullRfaPath))
            {
                if (!fullRfaPath.Contains(":\\") && !fullRfaPath.Contains(@"\\") && !fullRfaPath.Contains(@"//"))
                    throw new Exception("'fullRfaPath' is not a valid URI.");
                // A non-empty fullRfaPath is accepted only together with a non-empty rfaType.
                if (string.IsNullOrEmpty(rfaType))
                    throw new Exception("'fullRfaPath' is set, but 'rfaType' is empty");
            }


            return true;
        }
    }
}
