/*
 * Stores extended entity data on Revit elements through extensible storage. The data is a list of
 * short group codes, each paired with a string, and each application name gets its own schema,
 * built on first use and cached. writeToElementViaProNode takes the pairs from a node's attributes
 * and first reads the stored arrays with readEed to resolve "?" entries. It then opens an
 * EedWritingTransaction through startEedWriting, writes each pair and submits, which replaces the
 * stored arrays in one transaction. A static guard allows only one open writer at a time; submit
 * and Dispose clear it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace pelriVio.UtilsMirror.Revit.DataStorage {
    public class EedManager {

        /// <summary>
        /// Set by startEedWriting and cleared by submit or Dispose. While it is non-null, any
        /// further startEedWriting call throws, whatever element that call targets.
        /// </summary>
        private static Element activeWritingTransactionElement = null;

        /// <summary>
        /// Built schemas keyed by schema name, so the builder runs only on the first request for
        /// each application name.
        /// </summary>
        private static Dictionary<string, Schema> mpSchemaName2Schema = new Dictionary<string, Schema>();

        private static Schema getResBufSchema(string in_sRegApp) {
            var sSchemaName = "linResbufArray_" + in_sRegApp;
            // The last four GUID bytes are the product of the name's character codes, high byte
            // first. For "AB" the product is 65 × 66 = 4290 = 0x000010C2, which gives the bytes 00
            // 00 10 C2.
            int nameCodeProduct = 1;
            for (int i = 0; i < in_sRegApp.Length; i++) {
                nameCodeProduct *= in_sRegApp[i];
            }
            if (!mpSchemaName2Schema.ContainsKey(sSchemaName)) {
                // The first twelve GUID bytes are fixed, so GUIDs for different names differ only
                // in the four product bytes.
                const uint uuid = 0xC120D328;
                const ushort uuid_data1 = 0xaae3;
                const ushort uuid_data2 = 0x4afa;
                const byte uuid_data4_0 = 0xbc;
                const byte uuid_data4_1 = 0x65;
                const byte uuid_data4_2 = 0xc2;
                const byte uuid_data4_3 = 0xbf;
                byte uuid_data4_4 = unchecked((byte)(nameCodeProduct >> 24));
                byte uuid_data4_5 = unchecked((byte)(nameCodeProduct >> 16));
                byte uuid_data4_6 = unchecked((byte)(nameCodeProduct >> 8));
                byte uuid_data4_7 = unchecked((byte)nameCodeProduct);
                var schemaBuilder = new SchemaBuilder(
                    new Guid(
                        uuid,
                        uuid_data1,
                        uuid_data2,
                        uuid_data4_0,
                        uuid_data4_1,
                        uuid_data4_2,
                        uuid_data4_3,
                        uuid_data4_4,
                        uuid_data4_5,
                        uuid_data4_6,
                        uuid_data4_7));
                // Vendor access level limits reading and writing of this schema's entities to
                // add-ins registered under the vendor id set on the next line.
                schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetVendorId("lNar");
                schemaBuilder.SetSchemaName(sSchemaName);
                // Entries are kept as parallel arrays: position i of rbArrType holds a group code,
                // and position i of rbArrString holds its text.
                schemaBuilder.AddArrayField("rbArrType", typeof(short)).SetDocumentation("A linResbuf array, Datentyp.");
                schemaBuilder.AddArrayField("rbArrInt", typeof(Int32)).SetDocumentation("A linResbuf array, Datenint.");
                schemaBuilder.AddArrayField("rbArrString", typeof(string)).SetDocumentation("A linResbuf array, Datenstring.");
                var schema = schemaBuilder.Finish();
                mpSchemaName2Schema.Add(sSchemaName, schema);
            }
            return mpSchemaName2Schema[sSchemaName];
        }



        public static bool writeToElementViaProNode(Document doc, Element elementToWriteTo, TGADesktop.telreTor.ProNode eedNode) {
            if (elementToWriteTo == null) {
                return false;
            }
            // The node needs at least one attribute, and the first must be named 1001. Its first
            // value is the application name, which selects the schema.
            if (eedNode.m_attrs.Count < 1) {
                return false;
            }
            // read topmost application name
            string appName = "";
            TGADesktop.telreTor.ProNodeAttr topEntry = eedNode.m_attrs[0] as TGADesktop.telreTor.ProNodeAttr;
            if (topEntry.m_strName != "1001") {
                return false;
            }
            appName = topEntry.m_values[0] as string;
            if (string.IsNullOrEmpty(appName)) { // missing appname
                return false;
            }

            // ? = keep current value
            Dictionary<int, string> unchangedParameters = new Dictionary<int, string>();
            int counter = 0;
            // counter is each attribute's position in the node, counting the first attribute. A
            // value of "?" reserves that position for the text already stored there.
            for (var attr = eedNode.getFirstAttr(); attr != null; attr = eedNode.getNextAttr()) {
                if ((attr.m_values[0] as string) == "?") {
                    unchangedParameters.Add(counter, null);
                }
                counter++;
            }

            //retrieve unchanged parameter values
            IList<short> rbArrType = null;
            IList<string> rbArrString = null;
            // readEed returns empty lists when the element has no entity of this schema. In that
            // case, reserved positions keep null and are later written as empty strings.
            readEed(doc, appName, elementToWriteTo, out rbArrType, out rbArrString);
            foreach (int key in unchangedParameters.Keys.ToList()) {
                // Example: attributes 1001 "App", 1000 "?", 1070 "5", with two stored entries
                // whose strings are ["App", "old"], set key 1 to "old". A key of 3 would stay
                // null, because both stored arrays hold only two entries.
                if (key < rbArrType.Count && key < rbArrString.Count) {
                    unchangedParameters[key] = rbArrString[key];
                }
            }

            // Leaving this using block by return or exception disposes the writer. Disposing
            // clears the single-writer guard and disposes its transaction without submit.
            using (var eedWriter = startEedWriting(doc, appName, elementToWriteTo)) {
                int writeIndex = 0;
                for (var attr = eedNode.getFirstAttr(); attr != null; attr = eedNode.getNextAttr()) {
                    try {
                        // The attribute name is the group code. A name that does not parse as a
                        // 16-bit integer throws, and the method then returns false with nothing
                        // submitted.
                        Int16 code = Convert.ToInt16(attr.Name);

                        string appendStr = null;
                        // writeIndex equals counter from the first loop, since both loops walk the
                        // same attributes starting from the first.
                        if (unchangedParameters.ContainsKey(writeIndex)) {
                            appendStr = unchangedParameters[writeIndex];
                        } else {
                            appendStr = attr.m_values[0] as string;
                        }

                        // A null value, whether from a non-string first value or an unresolved
                        // "?", is stored as an empty string.
                        eedWriter.write(code, appendStr == null ? "" : appendStr);

                    } catch (Exception) {
                        return false;
                    }
                    writeIndex++;
                }
                // submit stores the arrays on the element and commits. Dispose still runs
                // afterwards, when the using block ends.
                eedWriter.submit();
            }
            return true;
        }


        /// <summary>
        /// Opens the single permitted writer. Callers must end it with submit or Dispose, or every
        /// later call throws.
        /// </summary>
        public static EedWritingTransaction startEedWriting(Document doc, string sRegApp, Element elementToWriteTo) {
            if (activeWritingTransactionElement != null) {
                throw new Exception("Only one thread can write eed information to a specific element at any time.");
            }
            if (string.IsNullOrEmpty(sRegApp)) {
                throw new Exception("Parameter 'RegApp' missing while writing eed information.");
            }
            if (elementToWriteTo == null) {
                throw new Exception("Parameter 'elementToWriteTo' must not be null.");
            }
            // The guard is set only once the writer exists, so a constructor that throws leaves
            // later writes possible.
            var eedWriter = new EedWritingTransaction(doc, sRegApp, elementToWriteTo);
            activeWritingTransactionElement = elementToWriteTo;
            return eedWriter;
        }

        /// <summary>
        /// Returns the stored parallel arrays, or two new empty lists when the element holds no
        /// valid entity of the application's schema. It opens no transaction.
        /// </summary>
        public static void readEed(Document doc, string sRegApp, Element elementToReadFrom, out IList<short> rbArrType, out IList<string> rbArrString) {
            if (string.IsNullOrEmpty(sRegApp)) {
                throw new Exception("Parameter 'RegApp' missing while writing eed information.");
            }
            if (elementToReadFrom == null) {
                throw new Exception("Parameter 'elementToWriteTo' must not be null.");
            }
            var schema = getResBufSchema(sRegApp);
            var field = schema.GetField("rbArrType");
            var fieldString = schema.GetField("rbArrString");
            var retrievedEntity = elementToReadFrom.GetEntity(schema);
            if (retrievedEntity == null || !retrievedEntity.IsValid()) {
                rbArrType = new List<short>();
                rbArrString = new List<string>();
                return;
            }
            rbArrType = retrievedEntity.Get<IList<short>>(field);
            rbArrString = retrievedEntity.Get<IList<string>>(fieldString);
        }


        /// <summary>
        /// Builds a text dump over every schema entity on the element, one line per code and text
        /// pair, such as "    1001: App". Entries beyond the shorter of the two arrays are not
        /// printed.
        /// </summary>
        public static string getEedAsDebugText(Element elementToReadFrom) {
            string outputStr = "";
            outputStr += string.Format("Eed (Element = {0})\r\n", elementToReadFrom.Id);
            foreach (var guid in elementToReadFrom.GetEntitySchemaGuids()) {
                var schema = Schema.Lookup(guid);
                var archEntity = elementToReadFrom.GetEntity(schema);
                var field = schema.GetField("rbArrType");
                var fieldString = schema.GetField("rbArrString");
                // Entities of other schemas (no eed arrays) are skipped.
                if (field == null || fieldString == null) {
                    continue;
                }
                var rbArrType = archEntity.Get<IList<short>>(field);
                var rbArrString = archEntity.Get<IList<string>>(fieldString);
                outputStr += string.Format("  Schema: {0}\r\n", guid);
                for (int i = 0; i < rbArrType.Count && i < rbArrString.Count; i++) {
                    var code = rbArrType[i];
                    var value = rbArrString[i];
                    outputStr += string.Format("    {0}: {1}\r\n", code, value);
                }
            }
            return outputStr;
        }

        /// <summary>
        /// Collects code and text pairs in memory. Nothing reaches the element until submit.
        /// </summary>
        public class EedWritingTransaction : IDisposable {
            private string sRegApp = "";
            /// <summary>
            /// rbArrType and rbArrString grow together: each write adds one entry to both, so their
            /// positions stay aligned.
            /// </summary>
            private IList<short> rbArrType;
            private IList<string> rbArrString;
            private Element element;
            private Entity retrievedEntity;
            private Field fieldType;
            private Field fieldString;
            private LinTransaction trans;


            /// <summary>
            /// Starts its own transaction and clears any existing arrays, so a submit replaces all
            /// earlier extended data for this application. The transaction is started last, so a
            /// constructor that throws leaves none open.
            /// </summary>
            public EedWritingTransaction(Document doc, string sRegApp, Element elementToWriteTo) {
                this.sRegApp = sRegApp;
                element = elementToWriteTo;
                var schema = getResBufSchema(sRegApp);
                fieldType = schema.GetField("rbArrType");
                fieldString = schema.GetField("rbArrString");
                retrievedEntity = elementToWriteTo.GetEntity(schema);
                if (retrievedEntity == null || !retrievedEntity.IsValid()) {
                    retrievedEntity = new Entity(schema);
                    retrievedEntity.Set<IList<short>>(fieldType, new List<short>());
                    retrievedEntity.Set<IList<string>>(fieldString, new List<string>());
                }
                rbArrType = retrievedEntity.Get<IList<short>>(fieldType);
                rbArrString = retrievedEntity.Get<IList<string>>(fieldString);

                rbArrType.Clear();
                rbArrString.Clear();
                trans = TransactionManager.getTransaction(doc, "Append Eed", true);
            }


            public EedWritingTransaction write(short type, string sContents) {
                // An empty buffer must start with the application name. Writing any other code
                // first puts a kDxfRegAppName entry holding sRegApp ahead of it. For example,
                // write(1000, "x") on an empty buffer gives codes [kDxfRegAppName, 1000] and texts
                // [sRegApp, "x"].
                if (rbArrType.Count == 0 && type != (short)EDxfCode.kDxfRegAppName) {
                    rbArrType.Add((short)EDxfCode.kDxfRegAppName);
                    rbArrString.Add(sRegApp);
                }
                rbArrType.Add(type);
                rbArrString.Add(sContents);
                // Returning this allows write calls to be chained.
                return this;
            }


            public void add(EDxfCode type, object field) {
                // The value is stored through ToString, so a null field throws a
                // NullReferenceException.
                write((short)type, field.ToString());
            }

            public void submit() {
                retrievedEntity.Set<IList<short>>(fieldType, rbArrType);
                retrievedEntity.Set<IList<string>>(fieldString, rbArrString);
                element.SetEntity(retrievedEntity);

                // The guard is cleared before the commit, so later writes stay possible even if
                // the commit throws.
                activeWritingTransactionElement = null;
                trans.commit(false);
            }

            public void Dispose() {
                // Clearing the guard here as well releases it when submit was never called.
                activeWritingTransactionElement = null;
                trans.Dispose();
            }

        }

    }
}
