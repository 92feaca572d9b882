#region Using directives

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Text.RegularExpressions;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using pelriVio.UtilsMirror.General.Logging;

#endregion

namespace TGADesktop.telreTor
{
    public class CmdHandler
    {
        public static EventWaitHandle AcadStartEvent;
        public static EventWaitHandle AcadDoneEvent;
        public static EventWaitHandle AcaBreakEvent;
        public static EventWaitHandle linWebCmdStart;

        private static Logger LOGGER = Logger.getByEnum(Logger.ELogFile.eCsRevitConn);

        ////////////////////////////////////// array of list of function pointers
        public delegate ProNode WrapperCallback(UIApplication uiApp, ProNode pNode);
        public delegate ProNode TempWrapperCallback();
        public struct WrapperCallbackDsc
        {
            public WrapperCallback m_WrapperCallback;
        };
        /// <summary>
        /// Maps a command token to its handler. Tokens are compared case-sensitively by the default
        /// string comparer.
        /// </summary>
        public static Dictionary<string, WrapperCallbackDsc> m_WrCbList = new Dictionary<string, WrapperCallbackDsc>();

        public static UIntPtr pMapView = UIntPtr.Zero;

        //nescessary conversion factors
        public const double dFussPerMeter = 3.280839895013123;

        public static bool m_bCmdAvailable = false;
        /// <summary>
        /// Holds at most one pending follow-up. handleCmd consumes and clears it on the next
        /// wrapper call.
        /// </summary>
        public static TempWrapperCallback s_tempWrapperCallback = null;

        /// <summary>
        /// Lets the user pick elements and returns the stored product data of each picked element, including its accessories.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters. Not used in this function.</param>
        /// <returns>A "GatherMaterialResult" element containing a "Product" node for each product and accessory found,
        /// and the attribute "NbrOfSelectedItems" with the number of picked elements.</returns>
        public static ProNode GatherMaterial(UIApplication uiApp, ProNode par)
        {
            ProNode pAyResultsRoot = new ProNode("GatherMaterialResult");
            IList<Reference> selectedReferences = null;

            // Picking happens inside a transaction on the active document.
            using (Transaction t = new Transaction(uiApp.ActiveUIDocument.Document, "Select Elements"))
            {
                t.Start();
                selectedReferences = uiApp.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, "Objekte wählen:");
                t.Commit();
            }

            // The picked references are read one by one. Elements are also looked up in linked
            // documents.
            if (selectedReferences == null) return pAyResultsRoot;
            foreach (var refItem in selectedReferences)
            {
                Element elem = ElementGetters.getElementAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, refItem.ElementId);
                string storedProductData = ExtensibleStorageManager.getStringFromElement(uiApp.ActiveUIDocument.Document, elem.Id, "ProductData");
                // Picked elements without stored "ProductData" add no product, but they are still
                // counted in NbrOfSelectedItems.
                if (!string.IsNullOrEmpty(storedProductData))
                {
                    ProNode pParsedSchlSchltext = new ProNode("");
                    pParsedSchlSchltext.readFromString(storedProductData);

                    string artikelnummer = "";
                    string hstName = "";
                    string kurzText = "";
                    string langText = "";
                    string mmdKzl = "";
                    string katKzl = "";
                    string menge = "";
                    string mengenEinheit = "";
                    string verpEinheit = "";
                    string gewerk = "";
                    string titel = "";
                    foreach (var attItem in pParsedSchlSchltext.m_attrs)
                    {
                        if (attItem.m_strName == "Artikelnummer")
                        {
                            // A missing value gives "". A value that is not a string gives null
                            // through the "as" cast.
                            artikelnummer = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "HstName")
                        {
                            hstName = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "Kurztext")
                        {
                            kurzText = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "Langtext")
                        {
                            langText = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "MmdKzl")
                        {
                            mmdKzl = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "KatalogKzl")
                        {
                            katKzl = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "Menge")
                        {
                            menge = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "Mengeneinheit")
                        {
                            mengenEinheit = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "Verpackungseinheit")
                        {
                            verpEinheit = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "Gewerk")
                        {
                            gewerk = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                        else if (attItem.m_strName == "Titel")
                        {
                            titel = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                        }
                    }

                    // Only the main product defaults to a quantity of 1. Accessories keep an empty
                    // quantity.
                    if (menge == "") menge = "1";

                    ProNode pAy = new ProNode("Product");
                    pAy.addAttr(new ProNodeAttr("MmdKzl", mmdKzl));
                    pAy.addAttr(new ProNodeAttr("KatalogKzl", katKzl));
                    pAy.addAttr(new ProNodeAttr("HstName", hstName));
                    pAy.addAttr(new ProNodeAttr("Artikelnummer", artikelnummer));
                    pAy.addAttr(new ProNodeAttr("Kurztext", kurzText));
                    pAy.addAttr(new ProNodeAttr("Langtext", langText));
                    pAy.addAttr(new ProNodeAttr("Menge", menge));
                    pAy.addAttr(new ProNodeAttr("Mengeneinheit", mengenEinheit));
                    pAy.addAttr(new ProNodeAttr("Verpackungseinheit", verpEinheit));
                    pAy.addAttr(new ProNodeAttr("Gewerk", gewerk));
                    pAy.addAttr(new ProNodeAttr("Titel", titel));
                    pAy.addAttr(new ProNodeAttr("MengeModus", "GLIEDER"));
                    pAy.addAttr(new ProNodeAttr("Skalierung", 1));
                    pAyResultsRoot.addChild(pAy);

                    // Each child of "Accessories" is reported as its own "Product" after the main
                    // product.
                    ProNode pAccessoriesNode = pParsedSchlSchltext.findChild("Accessories", null);
                    if (pAccessoriesNode != null)
                    {
                        foreach (var accItem in pAccessoriesNode.m_children)
                        {

                            string artikelnummerAcc = "";
                            string hstNameAcc = "";
                            string kurzTextAcc = "";
                            string langTextAcc = "";
                            string mmdKzlAcc = "";
                            string katKzlAcc = "";
                            string mengeAcc = "";
                            string mengenEinheitAcc = "";
                            string verpEinheitAcc = "";
                            string gewerkAcc = "";
                            string titelAcc = "";
                            foreach (var attItem in accItem.m_attrs)
                            {
                                if (attItem.m_strName == "Artikelnummer")
                                {
                                    artikelnummerAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "HstName")
                                {
                                    hstNameAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "Kurztext")
                                {
                                    kurzTextAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "Langtext")
                                {
                                    langTextAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "MmdKzl")
                                {
                                    mmdKzlAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "KatalogKzl")
                                {
                                    katKzlAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "Menge")
                                {
                                    mengeAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "Mengeneinheit")
                                {
                                    mengenEinheitAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "Verpackungseinheit")
                                {
                                    verpEinheitAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "Gewerk")
                                {
                                    gewerkAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                                else if (attItem.m_strName == "Titel")
                                {
                                    titelAcc = attItem.m_values.Count > 0 ? attItem.m_values[0] as string : "";
                                }
                            }

                            {
                                ProNode pAcc = new ProNode("Product");
                                pAcc.addAttr(new ProNodeAttr("MmdKzl", mmdKzlAcc));
                                pAcc.addAttr(new ProNodeAttr("KatalogKzl", katKzlAcc));
                                pAcc.addAttr(new ProNodeAttr("HstName", hstNameAcc));
                                pAcc.addAttr(new ProNodeAttr("Artikelnummer", artikelnummerAcc));
                                pAcc.addAttr(new ProNodeAttr("Kurztext", kurzTextAcc));
                                pAcc.addAttr(new ProNodeAttr("Langtext", langTextAcc));
                                pAcc.addAttr(new ProNodeAttr("Menge", mengeAcc));
                                pAcc.addAttr(new ProNodeAttr("Mengeneinheit", mengenEinheitAcc));
                                pAcc.addAttr(new ProNodeAttr("Verpackungseinheit", verpEinheitAcc));
                                pAcc.addAttr(new ProNodeAttr("Gewerk", gewerkAcc));
                                pAcc.addAttr(new ProNodeAttr("Titel", titelAcc));
                                pAcc.addAttr(new ProNodeAttr("MengeModus", "GLIEDER"));
                                pAcc.addAttr(new ProNodeAttr("Skalierung", 1));
                                pAyResultsRoot.addChild(pAcc);
                            }
                        }
                    }
                }
            }

            //Abschließend zählen wir alle selektierten Objekte
            pAyResultsRoot.addAttr(new ProNodeAttr("NbrOfSelectedItems", selectedReferences.Count));

            return pAyResultsRoot;
        }

        /// <summary>
        /// Returns the desktop settings.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters. Not used in this function.</param>
        /// <returns>A "" element containing attributes "MASSSTAB" and "ZEICHNUNGSEINHEIT" with values 0 and 1.</returns>
        public static ProNode GTechGetDesktopSettings(UIApplication uiApp, ProNode par)
        {
            ProNode pConfigRes = new ProNode("");

            // scale
            ProNodeAttr pAttr = new ProNodeAttr("MASSSTAB");
            pConfigRes.addAttr(pAttr);
            pAttr.setValue("0");

            // Zeichnungseinheit: 0=mm; 1=m in Revit
            pAttr = new ProNodeAttr("ZEICHNUNGSEINHEIT");
            pConfigRes.addAttr(pAttr);
            pAttr.setValue("1");

            return pConfigRes;
        }

        /// <summary>
        /// Returns the element properties state.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters. Not used in this function.</param>
        /// <returns>A "" element containing attribute "RetCode" with value "eOk".</returns>
        public static ProNode GTechGetEprops(UIApplication uiApp, ProNode par)
        {
            ProNode pConfigRes = new ProNode("");
            ProNodeAttr pAttr = new ProNodeAttr("RetCode");
            pConfigRes.addAttr(pAttr);
            pAttr.setValue("eOk");

            return pConfigRes;
        }

        /// <summary>
        /// Returns the coordinate system of a wall hosted radiator.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters, named by the id of the radiator instance.</param>
        /// <returns>A "" element containing a "COORD_SYS" attribute with an empty value. 
        /// Or an empty "Failure" element if the element is no family instance or is not hosted by a wall.</returns>
        public static ProNode GTechRadiatorCoordSys(UIApplication uiApp, ProNode par)
        {
            // The parameter node's name carries the element id.
            FamilyInstance elem = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, par.m_strName) as FamilyInstance;

            if (elem == null)
            {
                return new ProNode("Failure");
            }

            // Only family instances hosted by a wall pass. Anything else returns "Failure".
            Wall hostWall = elem.Host as Wall;

            if (hostWall == null)
            {
                return new ProNode("Failure");
            }

            LocationCurve lcRad = elem.Location as LocationCurve;
            LocationCurve lcWall = hostWall.Location as LocationCurve;

            ProNode pRespNode = new ProNode("");

            // coord sys
            ProNodeAttr pAttr = new ProNodeAttr("COORD_SYS");
            pRespNode.addAttr(pAttr);
            pAttr.setValue("");

            return pRespNode;
        }

        /// <summary>
        /// Sets the room labeling parameters.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The room labeling parameters.</param>
        /// <returns>A "" element containing attribute "RetCode" with value "OK" or "Error".</returns>
        public static ProNode GTechRoomLabel(UIApplication uiApp, ProNode par)
        {
            ProNode pConfigRes = new ProNode("");
            ProNodeAttr pAttr = new ProNodeAttr("RetCode");

            // Both room-label commands use the same routine and report only whether it succeeded.
            if (ModelUtil.setRoomLabelingParams(uiApp, par))
            {
                pConfigRes.addAttr(pAttr);
                pAttr.setValue("OK");
            }
            else
            {
                pConfigRes.addAttr(pAttr);
                pAttr.setValue("Error");
            }
            return pConfigRes;
        }

        /// <summary>
        /// Updates the room labeling parameters.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The room labeling parameters.</param>
        /// <returns>A "" element containing attribute "RetCode" with value "OK" or "Error".</returns>
        public static ProNode GTechUpdateRoomLabel(UIApplication uiApp, ProNode par)
        {
            ProNode pConfigRes = new ProNode("");
            ProNodeAttr pAttr = new ProNodeAttr("RetCode");

            if (ModelUtil.setRoomLabelingParams(uiApp, par))
            {
                pConfigRes.addAttr(pAttr);
                pAttr.setValue("OK");
            }
            else
            {
                pConfigRes.addAttr(pAttr);
                pAttr.setValue("Error");
            }
            return pConfigRes;
        }

        /// <summary>
        /// Maps the element ids given in the handle attributes of a "DwgHdlMap" node to unique ids.
        /// The first attribute must be "Drawing" and name the unique id of the active document's project information.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The "DwgHdlMap" node.</param>
        /// <returns>A "Failure" element, if the node or the drawing does not match the active document.
        /// Otherwise a "DwgHdlMap" element with the "Drawing" attribute, every handle attribute that could be mapped and, as given, every other one that no mapping is meant for.</returns>
        public static ProNode UpdateHandleMap(UIApplication uiApp, ProNode par)
        {
            // read in and use project info of active document
            var ActiveDocProjInfo = uiApp?.ActiveUIDocument?.Document?.ProjectInformation;
            // The command is rejected when there is no active project or the node is not a
            // "DwgHdlMap".
            if (ActiveDocProjInfo == null || par.m_strName != "DwgHdlMap")
            {
                return new ProNode("Failure");
            }

            List<DocumentInfo> allDocs = DocumentHelpers.EnumerateAllDocuments(uiApp.ActiveUIDocument.Document, false).ToList();

            // define element getter delegate function from given string
            Func<string, Element> elemFromStrId = delegate (string sid)
            {
                // Non-numeric text yields null here instead of throwing.
                int iid;
                bool isId = int.TryParse(sid, out iid);
                if (!isId)
                {
                    return null;
                }
                ElementId eid = new ElementId(iid);
                
                // Documents are searched in enumeration order and the first hit wins. An integer
                // id present in several documents resolves to the element of the earlier one.
                foreach (var docInfo in allDocs)
                {
                    var element = docInfo.Document.GetElement(eid);
                    if (element != null)
                        return element;
                }

                return null;
            };

            string matchDrawingMatchString = null;
            string drawingUniqueId = null;
            // The first attribute must be "Drawing". Its multi-value holds a match string followed
            // by the unique id of the project information.
            ProNodeAttr ProAttDrawing = par.getFirstAttr();
            if (ProAttDrawing.m_strName != "Drawing")
            {
                return new ProNode("Failure");
            }
            else
            {
                // treat multiplexed multi atom value
                ProAttDrawing.getSubStringReset();
                ProAttDrawing.getSubString(ref matchDrawingMatchString);
                ProAttDrawing.getSubString(ref drawingUniqueId);
                // Test, whether the drawing in the command actually belongs to the current document
                if (drawingUniqueId != ActiveDocProjInfo.UniqueId)
                {
                    return new ProNode("Failure");
                }
            }

            // Matches values such as "12#Foo|34-56-7": group 1 is a type id, group 2 is an
            // optional '#'-prefixed product key, and groups 3, 4 and 5 are two cell ids and a
            // name. Group 4 may be empty.
            Regex rexAccKeysWithInstances = new Regex(@"(?:(\d+)?([#]?[\w]+)?)(?:[|](\d+)-(\d*)-(\d+))");
            // This is the fallback for values without a '|' part, such as "12#Foo": a leading
            // element id and an optional product key.
            Regex rexAccKeysWithoutInstances = new Regex(@"(?:(\d+)([#]?[\w]+)?)");

            // generate drawing return node
            ProNode DwgHdlMap = new ProNode("DwgHdlMap");
            // The reply's "Drawing" attribute carries the match string, the project unique id and
            // a 1, in that order.
            ProNodeAttr entry = new ProNodeAttr("Drawing");
            entry.setValue(matchDrawingMatchString);
            entry.setValue(drawingUniqueId);
            entry.setValue(1);
            DwgHdlMap.addAttr(entry);

            // assemble return map for instances by stepping through all instances
            while ((ProAttDrawing = par.getNextAttr()) != null)
            {
                string key = null;
                string itemsval = null;
                // Each handle attribute carries a key and a value. Attributes with an empty value
                // are skipped entirely.
                ProAttDrawing.getSubStringReset();
                ProAttDrawing.getSubString(ref key);
                ProAttDrawing.getSubString(ref itemsval);

                if (itemsval != null && itemsval.Length > 0)
                {
                    entry = new ProNodeAttr(ProAttDrawing.m_strName);
                    entry.setValue(key);

                    // A value that is a plain integer id of an existing element is mapped
                    // directly, whatever the attribute name.
                    Element accSingle = elemFromStrId(itemsval);
                    string uqId = null;
                    if (accSingle != null)
                    {
                        // Materials are answered with their integer id as text, and all other
                        // elements with their UniqueId.
                        uqId = accSingle is Material ? accSingle.Id.ToString() : accSingle?.UniqueId;
                    }
                    else if (ProAttDrawing.m_strName == "EH2D") // '|' separated list, every second value is an element id
                    {
                        // single value multiplexed
                        bool inactive = (itemsval[itemsval.Length - 1] == 'i');
                        if (inactive) itemsval = itemsval.Substring(0, itemsval.Length - 1);

                        string[] itemsArray = itemsval.Split('|');
                        // Even positions hold element ids and are replaced by unique ids, while
                        // odd positions are kept. For example, "123|a|456|bi" becomes "{uid
                        // 123}|a|{uid 456}|bi".
                        for (int i = 0; i != itemsArray.Length; ++i)
                        {
                            if (0 == i % 2)
                            {
                                Element accAsPair = elemFromStrId(itemsArray[i]);
                                itemsArray[i] = accAsPair?.UniqueId;
                            }
                        }
                        // add the modified multi-item value only if every item could be mapped
                        if (!itemsArray.Contains(null))
                        {
                            uqId = string.Join("|", itemsArray) + (inactive ? "i" : "");
                        }
                    }
                    else if (ProAttDrawing.m_strName == "EH3D")
                    {
                        // The pattern with instances is tried first. A value carrying "|a-b-c" is
                        // never handled by the shorter pattern.
                        Match m = rexAccKeysWithInstances.Match(itemsval);
                        if (m.Success)
                        {
                            string strTWType = elemFromStrId(m.Groups[1].Value)?.UniqueId ?? "";
                            string strTWProduct = m.Groups[2].Value ?? "";
                            SpatialElement tilecell0 = elemFromStrId(m.Groups[3].Value) as SpatialElement;
                            string tilecell0Uid = tilecell0?.UniqueId;
                            SpatialElement tilecell1 = elemFromStrId(m.Groups[4].Value) as SpatialElement;
                            string tilecell1Uid = tilecell1?.UniqueId;
                            string tileName = m.Groups[5].Value;
                            // An empty type with the product "#UNKNOWN" is still accepted. Any
                            // other value without a resolvable type id is dropped.
                            bool isTwlp_rt_P = strTWType == "" && strTWProduct == "#UNKNOWN";
                            if ((strTWType != "" || isTwlp_rt_P) && tilecell0Uid != null)
                            {
                                // With example ids this gives "{uid of 12}#Foo|{uid of 34}={uid of
                                // 56}=7". If the second cell is empty or not a spatial element,
                                // nothing appears between the two '=' signs.
                                uqId = $"{strTWType}{strTWProduct}|{tilecell0Uid}={tilecell1Uid}={tileName}";
                            }
                        }
                        else if ((m = rexAccKeysWithoutInstances.Match(itemsval)).Success)
                        {
                            string refMaterial = elemFromStrId(m.Groups[1].Value)?.UniqueId;
                            if (refMaterial != null)
                            {
                                // For example, "12#Foo" becomes "{uid of 12}#Foo".
                                uqId = $"{refMaterial}{m.Groups[2].Value}";
                            }
                        }
                    }
                    else
                    {
                        entry = ProAttDrawing;  // none of the above means return value is the final attribute node without mapping into any value
                        DwgHdlMap.addAttr(entry);
                    }

                    // Mapped entries are added to the reply only when a unique id was produced.
                    if (uqId != null)
                    {
                        entry.setValue(uqId);
                        DwgHdlMap.addAttr(entry);
                    }
                }
            }

            return DwgHdlMap;
        }

        /// <summary>
        /// Runs a batch of commands within one transaction group.<para/>
        /// For each command node the registered callback from m_WrCbList is called with each of its child nodes, collecting the results.
        /// </summary>
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The command list, named by the transaction group, with a child node per command.</param>
        /// <returns>A "Success" node with the returned nodes as children, or a "Failure" node on any error.</returns>
        public static ProNode ProcessCommandBatch(UIApplication uiApp, ProNode par)
        {
            // containing entity API call/return Pro-Nodes
            ProNode ProNodeResult = new ProNode("Success");
            // An exception outside a single callback, for example while opening the group, turns
            // the whole result into "Failure". In that case assimilate is skipped, so the group is
            // not merged.
            try
            {
                // Every command of the batch runs inside one transaction group named after the
                // batch node. When assimilated, they merge into a single undo step.
                using (LinTransactionGroup pngroup = TransactionManager.getTransactionGroup(uiApp.ActiveUIDocument.Document, par.m_strName, true))
                {
                    // The shared-parameter cache stays enabled for the whole batch. Dispose
                    // disables it again even when an exception leaves the block.
                    using (new ScopeWorker(uiApp))
                    {
                        // enumerate entity API calls
                        foreach (ProNode commandProNodeItem in par.children)
                        {
                            // retrieve C# function name of entity command
                            string cmdFunctionName = commandProNodeItem.m_strName;
                            // A command with no children, or with a name that has no registered
                            // callback, is skipped without adding any result child.
                            if (commandProNodeItem.children.Count > 0)
                            { // if atleast one Pro-Node for the API command execution is contained, iterate them and apply the respective C# coded function
                                WrapperCallbackDsc wrapCallback;
                                if (m_WrCbList.TryGetValue(cmdFunctionName, out wrapCallback))
                                {
                                    // apply the function to every Pro-Node and retrieve the returned by value Pro-Nodes of each respective function
                                    foreach (ProNode singleProNodeParam in commandProNodeItem.children)
                                    {
                                        // A failing call marks the whole result "Failure" and adds
                                        // a "Failure" placeholder child. The remaining calls still
                                        // run, so children stay in call order.
                                        try
                                        {
                                            ProNodeResult.addChild(wrapCallback.m_WrapperCallback(uiApp, singleProNodeParam));
                                        }
                                        catch
                                        {
                                            ProNodeResult.m_strName = "Failure";
                                            ProNodeResult.addChild(new ProNode("Failure"));
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // This is reached only when no exception escaped the loop. Callback failures
                    // caught above do not prevent the merge.
                    pngroup.assimilate();
                }
            }
            catch
            {
                ProNodeResult.m_strName = "Failure";
            }
            return ProNodeResult;
        }

        /// <summary>
        /// Lets the user pick two points and measures their distance.
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters, whose first attribute holds the two prompts.</param>
        /// <returns>A "" element containing attribute "RetCode" with the value of the measured distance in meters, or null on failure.</returns>
        /// </summary>
        public static ProNode GTechGetDistance(UIApplication uiApp, ProNode par)
        {
            Transaction tr = new Transaction(uiApp.ActiveUIDocument.Document, "getDistance");

            tr.Start();

            try
            {
                // The first attribute must hold at least two values: the prompt for the first pick
                // and the prompt for the second.
                var prompts = par.getFirstAttr().m_values.GetEnumerator();
                prompts.MoveNext();
                string prompt = prompts.Current.ToString();

                Selection sel = uiApp.ActiveUIDocument.Selection;

                Reference r = sel.PickObject(
                     ObjectType.PointOnElement,
                     prompt);

                // Get the picked point
                XYZ point1 = r.GlobalPoint;

                prompts.MoveNext();
                prompt = prompts.Current.ToString();
                
                double dRes = 0;
                r = sel.PickObject(
                     ObjectType.PointOnElement,
                     prompt);

                // Get the picked point
                XYZ XYZResult = r.GlobalPoint;
                XYZ point2 = new XYZ(XYZResult.X, XYZResult.Y, XYZResult.Z);

                XYZ diff = point2 - point1;
                // For example, picks 6.5617 feet apart give about 2.0 meters.
                dRes += diff.GetLength() / dFussPerMeter;

                ProNode retNode = new ProNode("");

                ProNodeAttr pAttr = new ProNodeAttr("RetCode");
                retNode.addAttr(pAttr);
                // The value is formatted with the current culture, so the decimal separator
                // follows system settings.
                pAttr.setValue(dRes.ToString());

                tr.Commit();
                return retNode;
            }
            catch (Exception e)
            {
                tr.RollBack();
                MessageBox.Show(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Select single element
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters. Not used in this function.</param>
        /// <returns>A newly created ProNode, containing a ProNodeAttr named "RetCode" with the selected element's unique id</returns>
        /// </summary>
        public static ProNode GTechSelectElement(UIApplication uiApp, ProNode par)
        {
            try
            {
                ProNode retNode = new ProNode("");
                Selection sel = uiApp.ActiveUIDocument.Selection;

                // A null reference or an invalid id falls through to the null return.
                ElementId elemId = sel.PickObject(ObjectType.Element)?.ElementId;

                if (elemId != null && elemId != ElementId.InvalidElementId)
                {
                    Element curDocElem = uiApp.ActiveUIDocument.Document.GetElement(elemId);

                    // Picking a link instance starts a second pick so the user can choose the
                    // element inside that link. Its unique id is then taken from the linked
                    // document.
                    if (curDocElem is RevitLinkInstance)
                    {
                        elemId = sel.PickObject(ObjectType.LinkedElement)?.LinkedElementId;
                        curDocElem = (curDocElem as RevitLinkInstance)?.GetLinkDocument()?.GetElement(elemId);
                    }

                    if (curDocElem != null)
                    {
                        ProNodeAttr pAttr = new ProNodeAttr("RetCode");
                        retNode.addAttr(pAttr);
                        pAttr.setValue(curDocElem.UniqueId);
                        return retNode;
                    }
                }
            }
            catch
            {}
            return null;
        }

        /// <summary>
        /// Highlights or selects the element whose id leads the handle given, cut off at "#" and "|".
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters, named by the element handle.</param>
        /// <returns>A ProNode containing an OK state, or null, if the element could not be found.</returns>
        /// </summary>
        public static ProNode GTechShowElements(UIApplication uiApp, ProNode par)
        {
            try
            {
                string elements;
                // The handle is cut at the first '#' and then at the first '|'. For example,
                // "abc|x#y" leaves "abc".
                int splitTwlInst = par.m_strName.IndexOf("#");
                if (splitTwlInst < 0)
                {
                    elements = par.m_strName;
                }
                else
                {
                    elements = par.m_strName.Substring(0, splitTwlInst);
                }
                string uniqueId;
                int splitTwlComp = elements.IndexOf('|');
                if (splitTwlComp < 0)
                {
                    uniqueId = elements;
                }
                else
                {
                    uniqueId = elements.Substring(0, splitTwlComp);
                }

                if (string.IsNullOrWhiteSpace(uniqueId))
                {
                    return null;
                }

                Element element = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, uniqueId, out Transform transfo);

                if (element == null)
                {
                    return null;
                }

                // If the element was drawn or lives in another document, the command reports OK
                // without changing the selection.
                if (App.HighlightElement(uiApp.ActiveUIDocument, element, transfo) ||
                    !element.Document.Equals(uiApp.ActiveUIDocument.Document))
                {
                    ProNode retNode = new ProNode("");
                    ProNodeAttr pAttr = new ProNodeAttr("RetCode");
                    retNode.addAttr(pAttr);
                    pAttr.setValue("OK");
                    return retNode;
                }

                // The active selection is replaced by this element alone.
                using (Transaction tr = new Transaction(uiApp.ActiveUIDocument.Document, "showElement"))
                {
                    tr.Start();
                    ICollection<ElementId> collectionIds = uiApp.ActiveUIDocument.Selection.GetElementIds();
                    collectionIds.Clear();
                    collectionIds.Add(element.Id);
                    uiApp.ActiveUIDocument.Selection.SetElementIds(collectionIds);

                    ProNode retNode = new ProNode("");
                    ProNodeAttr pAttr = new ProNodeAttr("RetCode");
                    retNode.addAttr(pAttr);
                    pAttr.setValue("OK");
                    tr.Commit();
                    return retNode;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Zooms to the element whose id leads the handle given, cut off at "#" and "|".
        /// <param name="uiApp">The Revit UI application.</param>
        /// <param name="par">The parameters, named by the element handle.</param>
        /// <returns>A ProNode containing an OK state, or null, if the element could not be found.</returns>
        /// </summary>
        public static ProNode GTechZoomElements(UIApplication uiApp, ProNode par)
        {
            try
            {
                string elements;
                int iSplitPos = par.m_strName.IndexOf("#");
                if (iSplitPos < 0)
                {
                    elements = par.m_strName;
                }
                else
                {
                    elements = par.m_strName.Substring(0, iSplitPos);
                }
                string uniqueId;
                iSplitPos = elements.IndexOf('|');
                if (iSplitPos < 0)
                {
                    uniqueId = elements;
                }
                else
                {
                    uniqueId = elements.Substring(0, iSplitPos);
                }

                if (string.IsNullOrWhiteSpace(uniqueId))
                {
                    return null;
                }

                Element element = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, uniqueId);

                // Elements of other documents are answered with OK without zooming.
                if (!element.Document.Equals(uiApp.ActiveUIDocument.Document))
                {
                    // elements of linked documents are not zoomed to
                    ProNode retNode = new ProNode("");
                    ProNodeAttr pAttr = new ProNodeAttr("RetCode");
                    retNode.addAttr(pAttr);
                    pAttr.setValue("OK");
                    return retNode;
                }

                if (element != null)
                {
                    uiApp.ActiveUIDocument.ShowElements(element);

                    ProNode retNode = new ProNode("");
                    ProNodeAttr pAttr = new ProNodeAttr("RetCode");
                    retNode.addAttr(pAttr);
                    pAttr.setValue("OK");
                    return retNode;
                }
            }
            catch (Exception e)
            {}

            return null;
        }

        /// <summary>
        /// Passing a null callback removes the name. Registering a name again replaces the earlier
        /// callback.
        /// </summary>
        public static void defWrapperCallback(string strName, WrapperCallback callBack)
        {
            if (callBack == null)
            {
                m_WrCbList.Remove(strName);
            }
            else
            {
                WrapperCallbackDsc wrapCallback = new WrapperCallbackDsc();
                wrapCallback.m_WrapperCallback = callBack;
                m_WrCbList[strName] = wrapCallback;
            }
        }

        /// <summary>
        /// Enables the shared-parameter cache for the lifetime of a using block.
        /// </summary>
        class ScopeWorker : IDisposable
        {
            private UIApplication uiApp;
            public ScopeWorker(UIApplication uiApp)
            {
                this.uiApp = uiApp;
                SharedParametersManager.getInstance(uiApp).enableCache();
            }
            public void Dispose()
            {
                SharedParametersManager.getInstance(uiApp).disableCache();
            }
        }

        /// <summary>
        /// The numeric values are the wire protocol shared with the external tool. Renumbering any
        /// member breaks the exchange.
        /// </summary>
        enum CmdType : int
        {
            COM_LINEAR_ERROR = -1,
            COM_LINEAR_CANCEL = -2,
            COM_LINEAR_QUIT = -3,
            COM_LINEAR_BEGIN = 0,
            COM_LINEAR_END = 1,
            COM_LINEAR_READY = 2,
            COM_LINEAR_NEWDWG = 3,
            COM_LINEAR_XXSTARTED = 4,

            /// <summary>
            /// Deletes a Revit instance.
            /// </summary>
            COM_DELETE_INSTANCE = 193,

            /// <summary>
            /// Runs a registered wrapper function.
            /// </summary>
            COM_CALLWRAPPER = 241,

            /// <summary>
            /// Checks, whether a wrapper function is registered.
            /// </summary>
            COM_CHECKWRAPPER = 242,

            COM_KNOWNENTITY = 243,

            COM_GETDOCNAME = 246,

            COM_REVITVER = 247
        };

        public static int iRecCnt = 0;

        public static unsafe void handleCmd(UIApplication uiApp)
        { // Connect to Revit`s memory mapped file, where param granting has been locked with preceeding handshake event and issue an API command
            // A nested call is logged but still run. iRecCnt counts active calls so the log can
            // show the nesting depth. Every path out of this method must decrement it again.
            if (iRecCnt != 0)
            {
                LOGGER.log("verschachtelter Aufruf!!!!! " + iRecCnt);
            }
            iRecCnt++;
            ParBuff map = new ParBuff((byte*)pMapView.ToPointer());
            try
            {
                // The first uint in the shared buffer is always the command code. Its numbers must
                // match the external tool's protocol.
                CmdType cmd = (CmdType)map.getUInt();

                switch (cmd)
                {
                    case CmdType.COM_LINEAR_BEGIN:
                        {
                            // The begin handshake is answered with 4.
                            map.setUint(4);
                            break;
                        }
                    case CmdType.COM_GETDOCNAME:
                        {
                            string name = uiApp?.ActiveUIDocument?.Document?.Title ?? "";
                            var projectinfo = uiApp?.ActiveUIDocument?.Document?.ProjectInformation;
                            // Two strings are always written: the title, then the project
                            // information unique id, or the title again when there is none.
                            map.setString(name);
                            if (projectinfo != null)
                            {
                                map.setString(projectinfo.UniqueId);
                            }
                            else
                            {
                                map.setString(name);
                            }
                        }
                        break;

                    case CmdType.COM_CHECKWRAPPER:
                        {
                            string strWrapperToken = map.getString();
                            WrapperCallbackDsc wrapCallback;
                            if (m_WrCbList.TryGetValue(strWrapperToken, out wrapCallback))
                            {
                                // Replies 1 if the token is registered, otherwise 0.
                                map.setUint(1);
                            }
                            else
                            {
                                map.setUint(0);
                            }
                        }
                        break;

                    case CmdType.COM_CALLWRAPPER:
                        {
                            string strWrapperToken = map.getString();
                            WrapperCallbackDsc wrapCallback;
                            if (m_WrCbList.TryGetValue(strWrapperToken, out wrapCallback))
                            {
                                // The parameter node is read only after the token has been found.
                                // Unknown tokens leave their parameters unread and the reply
                                // unwritten.
                                ProNode parNode = map.getProNode();
                                string sParText = "";
                                if (parNode != null)
                                {
                                    sParText = parNode.ToString(true, 0);
                                }
                                ProNode retnode = null;
                                // A registered follow-up takes the place of the named wrapper for
                                // exactly one call. Its token still has to name a registered
                                // wrapper to get past the lookup above, and the parameter node
                                // read here is logged nowhere and not passed on.
                                if (s_tempWrapperCallback == null)
                                {
                                    LOGGER.log("######################### CallWrapper: " + strWrapperToken + " #####################################");
                                    LOGGER.log("------------------------- INPUT -----------------------------------------------------------");
                                    LOGGER.log(sParText);
                                    retnode = wrapCallback.m_WrapperCallback(uiApp, parNode);
                                }
                                else
                                {
                                    LOGGER.log("------------------------- Async Followup --------------------------------------------------");
                                    // The field is cleared before the follow-up runs. That way a
                                    // follow-up that registers another follow-up re-arms the chain
                                    // instead of having its registration wiped.
                                    TempWrapperCallback followupCallback = s_tempWrapperCallback;
                                    s_tempWrapperCallback = null;
                                    retnode = followupCallback();
                                }
                                // An "AsyncStarted" result leaves the reply unwritten and
                                // AcadDoneEvent unset. The asynchronous work must write its result
                                // and release the waiting side itself, usually through a follow-up
                                // callback.
                                if (retnode != null && retnode.m_strName == "AsyncStarted")
                                {   // return immediately and don't release the communication thread yet. The async task will release the thread when finished
                                    iRecCnt--;
                                    return;
                                }
                                string sResText = retnode != null ? retnode.ToString(true, 0) : "null";
                                LOGGER.log("------------------------- OUTPUT ----------------------------------------------------------");
                                LOGGER.log(sResText);
                                if (retnode != null)
                                {
                                    map.setProNode(retnode);
                                }
                                else
                                {
                                    // A null result is answered with a single 0 instead of a node.
                                    map.setUint(0);
                                }
                            }
                            else
                            {
                                MessageBox.Show(String.Format("CallWrapper( {0} ), kein Handler", strWrapperToken));
                            }
                        }
                        break;

                    case CmdType.COM_DELETE_INSTANCE:
                        {
                            string elementuid = map.getString();
                            // The id may be any kind accepted by the getter. Only the active
                            // document is searched, as the delete is issued there.
                            ElementId eid = ElementGetters.getElementWithAnyId(uiApp.ActiveUIDocument.Document, elementuid)?.Id;
                            if (eid != null)
                            {
                                try
                                {
                                    using (LinTransaction t = TransactionManager.getTransaction(uiApp.ActiveUIDocument.Document, "Deleting Element " + elementuid + " ", true))
                                    {
                                        // Delete returns every id it removed, including dependent
                                        // elements. An empty result means nothing was deleted.
                                        if (uiApp.ActiveUIDocument.Document.Delete(eid).Count == 0)
                                        {
                                            MessageBox.Show(String.Format("Löschen von Instanz {0} fehlgeschlagen", elementuid), "RevitConn",
                                                    MessageBoxButton.OK, MessageBoxImage.Information);
                                            t.rollback();
                                        }
                                        t.commit(false);
                                    }
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show(String.Format("Löschen von Instanz {0} fehlgeschlagen - Ausnahme: {1}",
                                        elementuid, e.Message), "RevitConn", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                            else
                            {
                                MessageBox.Show(String.Format("Löschen von Instanz {0} fehlgeschlagen - Element nicht gefunden", elementuid), "RevitConn",
                                   MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        break;

                    case CmdType.COM_REVITVER:
                        {
                            // A version text that is not numeric throws, and the outer handler
                            // answers with 0.
                            map.setUint(UInt32.Parse(App.sVersion));
                        }
                        break;

                    case CmdType.COM_KNOWNENTITY:
                        {
                            // Text that is not an integer throws and is answered with 0. An
                            // integer is answered with 1 only when the active document holds it.
                            ElementId eid = new ElementId(Convert.ToInt32(map.getString()));
                            map.setUint((uint)((uiApp?.ActiveUIDocument?.Document?.GetElement(eid) != null) ? 1 : 0));
                        }
                        break;

                    case CmdType.COM_LINEAR_ERROR:
                    case CmdType.COM_LINEAR_CANCEL:
                    case CmdType.COM_LINEAR_QUIT:
                    case CmdType.COM_LINEAR_END:
                    case CmdType.COM_LINEAR_READY:
                    case CmdType.COM_LINEAR_NEWDWG:
                    case CmdType.COM_LINEAR_XXSTARTED:
                    // Protocol codes that are known but not handled here, and unknown codes, get
                    // only a message and a log entry. No reply value is written to the buffer.
                    default:
                        {
                            string msg = string.Format("handleCmd({0}) - Nicht implementierter Schnittstellenbefehl", (UInt32)cmd);
                            MessageBox.Show(msg, "RevitConn", MessageBoxButton.OK, MessageBoxImage.Information);
                            LOGGER.log(msg);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                LOGGER.log("Hier ist was schiefgelaufen!!!!! " + iRecCnt + "\r\n" + e);
                LOGGER.log(e.StackTrace);
                // Any exception is answered with a single 0. A command may already have written
                // part of its reply to the buffer before this 0 is added.
                map.setUint(0);
            }
            // AcadDoneEvent tells the external tool that the reply in the shared buffer is
            // complete. It is set after every command, including failures, so the other side never
            // waits forever. The only exception is the "AsyncStarted" return above.
            AcadDoneEvent.Set();

            iRecCnt--;
        }

        /// <summary>
        /// Examines, whether the current command needs an active Revit document.
        /// </summary>
        /// <returns>
        /// true for COM_DELETE_INSTANCE and COM_CALLWRAPPER, otherwise false.
        /// </returns>
        public static unsafe bool currentCommandNeedsDocumentContext()
        {
            // Connect to Revit`s memory mapped file, where param granting has been locked with preceeding handshake event and issue an API command
            ParBuff map = new ParBuff((byte*)pMapView.ToPointer());
            // This reads the same leading command code that handleCmd reads, from a new buffer
            // view. It is meant to be called before handleCmd decides whether a document is
            // needed.
            CmdType cmd = (CmdType)map.getUInt();
            switch (cmd)
            {
                case CmdType.COM_LINEAR_BEGIN:
                case CmdType.COM_CHECKWRAPPER:
                case CmdType.COM_KNOWNENTITY:
                case CmdType.COM_GETDOCNAME:
                case CmdType.COM_REVITVER:
                    return false;
                // Only these two commands touch the model or run handlers that may do so. All
                // other codes, including unknown ones, are treated as document-free.
                case CmdType.COM_DELETE_INSTANCE:
                case CmdType.COM_CALLWRAPPER:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Registers the function to be run on the next wrapper call instead of the registered wrapper function.
        /// </summary>
        /// <param name="tempWrapperCallback">The function to run next.</param>
        public static void registerAsyncFollowupFunction(TempWrapperCallback tempWrapperCallback)
        {
            // Replaces any follow-up registered earlier and still pending.
            s_tempWrapperCallback = tempWrapperCallback;
        }
    }
}
