/*
 * Stores typed key/value pairs in Revit extensible storage, either on a given element or on a
 * per-kind project storage element, with one schema per EProjectStorage kind. Each schema has
 * three string-keyed maps, for string, int and double values, and the generic helpers choose the
 * map from the value's type. Reads and deletes find the element through getElementOrProjectInfo.
 * Writes also use getOrCreateEntity, which creates the project's DataStorage element and an empty
 * entity on first use. Writes raise ExtensibleStorageModified, and repairSchema uses
 * transferDataFromSchemaToSchema to copy one kind's data through the eBackup schema and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace pelriVio.UtilsMirror.Revit.DataStorage
{
    /// <summary>
    /// All members are static, so schemas, storage elements and the modification event are shared
    /// by every caller in the session rather than held per instance.
    /// </summary>
    public class ExtensibleStorageManager
    {
        public const string KEY_PRODUCT_DATA = "ProductData";

        /// <summary>
        /// Each named kind selects its own schema GUID, schema name and DataStorage element name.
        /// eUndefined and any out-of-range value reach the default branches, so they resolve to the
        /// eGeneral GUID and the bare name "pelriVioVarsMaps".
        /// </summary>
        public enum EProjectStorage
        {
            eUndefined = 0,
            eGeneral = 1,
            eHeating = 2,
            eCooling = 3,
            ePotableWater = 4,
            eWasteWater = 5,
            eGas = 6,
            eVentilation = 7,
            eBackup = 8
        }

        /// <summary>
        /// One flattened row built by getAllFromElement: the key, the value already turned into
        /// text, and the map it came from.
        /// </summary>
        public class ExtensibleStorageEntry
        {
            public enum EntryType
            {
                eString,
                eDouble,
                eInt
            }

            public string Key { get; set; }
            public string Value { get; set; }
            /// <summary>
            /// Lowercase name of the source map for display. A _type value outside the three enum
            /// members yields an empty string.
            /// </summary>
            public string Type
            {
                get
                {
                    switch (_type)
                    {
                        case EntryType.eString:
                            return "string";
                        case EntryType.eDouble:
                            return "double";
                        case EntryType.eInt:
                            return "int";
                        default:
                            return "";
                    }
                }
            }

            /// <summary>
            /// Public and writable, and set directly by getAllFromElement after construction. Type
            /// reads it.
            /// </summary>
            public EntryType _type;
        }


        /// <summary>
        /// These GUIDs identify the schemas stored in project files, so changing one makes data
        /// already saved under the old GUID unreachable through this class.
        /// </summary>
        static Guid getGuidForProjectStorage(EProjectStorage projectStorage)
        {
            switch (projectStorage)
            {
                case EProjectStorage.eGeneral: return new Guid("80F58FFE-36F2-45F1-8441-D9A89C50CC09");
                case EProjectStorage.eHeating: return new Guid("F5CB8977-E137-43DD-90D1-10D413B08B5D");
                case EProjectStorage.eCooling: return new Guid("F3BF059D-F400-4777-AB1B-AB28E8C22561");
                case EProjectStorage.ePotableWater: return new Guid("E8DB0A22-8213-4EA5-B276-0B2F49D948C4");
                case EProjectStorage.eWasteWater: return new Guid("CE5095F7-3BA8-49EA-9A33-1F51D3B29229");
                case EProjectStorage.eGas: return new Guid("0A1AE8D7-5E7B-48E5-9A70-725FF003335B");
                case EProjectStorage.eVentilation: return new Guid("B0547567-5232-4408-8140-5F298D2B69E8");
                case EProjectStorage.eBackup:return new Guid("D05EA30F-7CB9-46FA-BE0F-0DBCC2EB0054");
                // Unknown kinds share eGeneral's GUID, so they read and write eGeneral's data
                // rather than failing.
                default: return new Guid("80F58FFE-36F2-45F1-8441-D9A89C50CC09");
            }
        }

        /// <summary>
        /// eGeneral has an empty suffix and gets the bare base name. Every other kind gets base
        /// plus underscore plus suffix, for example eHeating gives "pelriVioVarsMaps_Heating".
        /// </summary>
        static string getNameForProjectStorage(EProjectStorage projectStorage)
        {
            var baseName = "pelriVioVarsMaps";
            var suffix = getNameSuffixForProjectStorage(projectStorage);
            if (suffix == "")
                return baseName;
            return baseName + "_" + suffix;
        }

        /// <summary>
        /// The suffix also names the DataStorage element, so eGeneral's element is named "pelriVio
        /// DataStorage " with a trailing space.
        /// </summary>
        static string getNameSuffixForProjectStorage(EProjectStorage projectStorage)
        {
            switch (projectStorage)
            {
                case EProjectStorage.eGeneral: return "";
                case EProjectStorage.eHeating: return "Heating";
                case EProjectStorage.eCooling: return "Cooling";
                case EProjectStorage.ePotableWater: return "PotableWater";
                case EProjectStorage.eWasteWater: return "WasteWater";
                case EProjectStorage.eGas: return "Gas";
                case EProjectStorage.eVentilation: return "Ventilation";
                case EProjectStorage.eBackup: return "Backup";
                default: return "";
            }
        }

        /// <summary>
        /// Repairs the schema of the given kind in three ordered steps: copy all its data into the
        /// emptied backup schema, erase that schema with all its entities, then copy the backup
        /// back, which recreates the schema. Erasing before the backup succeeds would lose the
        /// data. Every early return leaves the outer transaction without a commit, so only a fully
        /// successful run is committed.
        /// </summary>
        public static void repairSchema(Document doc, EProjectStorage projectStorage)
        {
            // Every step below runs inside this transaction, including the two nested transfers
            // and the erase. The closing commit is the only one at this level, so cancelling or
            // failing at any step leaves the using block to dispose it uncommitted.
            using (var transaction = TransactionManager.getTransaction(doc, i18n._TR("pelriVio-Schema reparieren"), true))
            {
                // A kind whose schema was never registered in this session has nothing to repair,
                // and the method ends before asking for confirmation.
                Schema schema = Schema.Lookup(getGuidForProjectStorage(projectStorage));
                if (schema == null)
                {
                    System.Windows.MessageBox.Show(i18n._TR("Das zu reparierende Schema existiert nicht im aktuellen Projekt. Es ist somit keine Reparatur notwendig."), "pelriVio");
                    return;
                }

                // Bestätigung
                if (System.Windows.MessageBoxResult.Yes !=
                        System.Windows.MessageBox.Show(
                            i18n._TR("Sie sind dabei, ein Schema zu reparieren.\n\n" +
                                "WICHTIG:\nBitte stellen Sie sicher, dass\n" +
                                "- Revit neu gestartet wurde\n" +
                                "- danach genau ein Projekt/Dokument geöffnet wurde\n" +
                                "- in dieses keine anderen Dokumente eingebettet/verlinkt sind (wie z.B. Architekturprojekte).\n\n" +
                                "Möchten Sie forfahren?"),
                            "pelriVio",
                            System.Windows.MessageBoxButton.YesNo)
                    )
                    return;

                // Application.Documents counts every open document, linked ones included. The
                // repair goes on only when this project is the only one loaded.
                if (doc.Application.Documents.Size > 1)
                {
                    System.Windows.MessageBox.Show(
                        i18n._TR("Es scheint mehr als ein Dokument geöffnet zu sein. Bitte schließen Sie Revit und starten es erneut. Öffnen Sie dann genau ein Projekt, und starten dann diese Funktion erneut."),
                        "pelriVio",
                        System.Windows.MessageBoxButton.OK);
                    return;
                }

                // Alte Sicherung löschen: an earlier repair's backup (of any kind) would otherwise
                // be copied back into this schema too.
                Schema backupSchema = getSchema(EProjectStorage.eBackup);
                if (backupSchema != null)
                    foreach (var item in new FilteredElementCollector(doc).WherePasses(new ExtensibleStorageFilter(backupSchema.GUID)).ToList())
                        item.DeleteEntity(backupSchema);

                // Daten exportieren
                if (!transferDataFromSchemaToSchema(doc, projectStorage, EProjectStorage.eBackup))
                {
                    // The source schema has not been touched yet at this point, so returning here
                    // keeps the original data as it was.
                    System.Windows.MessageBox.Show(i18n._TR("Alte Daten konnten nicht gesichert werden.\n\n" +
                        "Bitte stellen Sie sicher, dass Sie Schreibrechte auf das Projekt (und alle Elemente in diesem) besitzen. " +
                        "Falls es sich um die lokale Kopie einer Zentraldatei handelt, schließen Sie bitte das aktuelle Projekt und öffnen Sie stattdessen die Zentraldatei. Führen Sie auf dieser diese Funktion aus."),
                        "pelriVio", System.Windows.MessageBoxButton.OK);
                    // Nothing is erased on this path, since the erase only follows a successful
                    // backup.
                    return;
                }


                // Schema löschen
                Schema.EraseSchemaAndAllEntities(schema, true);

                // Daten zurückspielen, Schema implizit neu erstellen
                if (!transferDataFromSchemaToSchema(doc, EProjectStorage.eBackup, projectStorage))
                {
                    System.Windows.MessageBox.Show(i18n._TR(
                        "Es ist ein Fehler aufgetreten. Reparatur nicht möglich.\n\nBitte speichern Sie das Projekt NICHT ab.\nKontaktieren Sie bitte den pelriVio Kundensupport."),
                        "pelriVio",
                        System.Windows.MessageBoxButton.OK);
                    return;
                }

                System.Windows.MessageBox.Show(
                    i18n._TR("Reparatur erfolgreich abgeschlossen.\n\n" +
                        "Achtung: Falls Sie ein weiteres Dokument reparieren möchten, und dieses aufgrund eines Schemakonflikts nicht geöffnet werden kann, muss Revit vorher neu gestartet werden."),
                    "pelriVio", System.Windows.MessageBoxButton.OK);

                // The success message appears before this commit, so the user is told the repair
                // succeeded before the changes are committed.
                transaction.commit(false);
            }
        }

        /// <summary>
        /// Repeat calls return the schema already registered under the kind's GUID, so the builder
        /// runs at most once per GUID while that schema stays registered. Read paths call this as
        /// well, which means a plain read can register a schema that did not exist before.
        /// </summary>
        internal static Schema getOrCreateSchema(EProjectStorage projectStorage, Document doc)
        {
            Schema schema = getSchema(projectStorage);

            if (schema != null)
                return schema;

            Guid guid = getGuidForProjectStorage(projectStorage);

            SchemaBuilder schemaBuilder = new SchemaBuilder(guid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
            schemaBuilder.SetVendorId("alnoRix");
            schemaBuilder.SetSchemaName(getNameForProjectStorage(projectStorage));

            // create some fields:
            FieldBuilder fieldBuilder = schemaBuilder.AddMapField("stringMap", typeof(string), typeof(string));
            fieldBuilder.SetDocumentation("A string map for pelriVioVars.");
            // The double map is a unit-bearing field. Every Get and Set on "doubleMap" in this
            // class therefore passes DUT_CUSTOM to match the UT_Custom set just below, while the
            // string and int maps use DUT_UNDEFINED.
            fieldBuilder = schemaBuilder.AddMapField("doubleMap", typeof(string), typeof(double));
            fieldBuilder.SetDocumentation("A double map for pelriVioVars.");
            fieldBuilder.SetUnitType(UnitType.UT_Custom);
            fieldBuilder = schemaBuilder.AddMapField("intMap", typeof(string), typeof(int));
            fieldBuilder.SetDocumentation("An int map for pelriVioVars.");
            if (projectStorage == EProjectStorage.eGeneral)
                fieldBuilder.SetDocumentation("A int map for pelriVioVars.");

            // Finish registers the schema with the running application. Because read and write
            // access are set to Vendor, only code running under the vendor id set above can read
            // or write these entities.
            schema = schemaBuilder.Finish();

            return schema;
        }

        /// <summary>
        /// Payload of ExtensibleStorageModified. The properties are set once in the internal
        /// constructor, so handlers get the element, key and value exactly as written.
        /// </summary>
        public class ExtensibleStorageEventArgs
        {
            internal ExtensibleStorageEventArgs(Element e, string key, object value)
            {
                Element = e;
                Key = key;
                Value = value;
            }

            public Element Element { get; private set; }
            public string Key { get; private set; }
            public object Value { get; private set; }
        }

        /// <summary>
        /// A static event, so a subscriber hears about writes to every document and every kind. It
        /// fires only from the append path, never for deletes, transfers or repairs.
        /// </summary>
        public static event EventHandler<ExtensibleStorageEventArgs> ExtensibleStorageModified;

        static void invokeExtensibleStorageModified(Element e, string key, object value)
        {
            // The handler list is copied to a local before the null check, so an unsubscribe
            // happening between the check and the call cannot leave a null delegate to invoke. The
            // sender is always null.
            var ev = ExtensibleStorageModified;
            if (ev != null)
                ev(null, new ExtensibleStorageEventArgs(e, key, value));
        }

        /// <summary>
        /// Document-level writes with an explicit kind. Each overload fixes T, which decides the
        /// map: string goes to stringMap, int to intMap, double to doubleMap.
        /// </summary>
        public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, string sValue)
        {
            return appendToDocumentIntern<string>(doc, projectStorage, sKey, sValue);
        }

        public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, int iValue)
        {
            return appendToDocumentIntern<int>(doc, projectStorage, sKey, iValue);
        }

        public static bool appendToDocument(Document doc, EProjectStorage projectStorage, string sKey, double dValue)
        {
            return appendToDocumentIntern<double>(doc, projectStorage, sKey, dValue);
        }

        /// <summary>
        /// Element writes always use the eGeneral schema. Unlike the document path, they store data
        /// on the element with that id itself.
        /// </summary>
        public static bool appendToElement(Document doc, ElementId elementId, string sKey, string sValue)
        {
            return appendToElementIntern<string>(doc, EProjectStorage.eGeneral, elementId, sKey, sValue);
        }

        public static bool appendToElement(Document doc, ElementId elementId, string sKey, int iValue)
        {
            return appendToElementIntern<int>(doc, EProjectStorage.eGeneral, elementId, sKey, iValue);
        }

        public static bool appendToElement(Document doc, ElementId elementId, string sKey, double dValue)
        {
            return appendToElementIntern<double>(doc, EProjectStorage.eGeneral, elementId, sKey, dValue);
        }

        /// <summary>
        /// Shorthand for the eGeneral kind.
        /// </summary>
        public static bool appendToDocument(Document doc, string sKey, string sValue)
        {
            return appendToDocument(doc, EProjectStorage.eGeneral, sKey, sValue);
        }

        public static bool appendToDocument(Document doc, string sKey, int iValue)
        {
            return appendToDocument(doc, EProjectStorage.eGeneral, sKey, iValue);
        }

        public static bool appendToDocument(Document doc, string sKey, double dValue)
        {
            return appendToDocument(doc, EProjectStorage.eGeneral, sKey, dValue);
        }

        /// <summary>
        /// Shared description for append and delete transactions, so both show the same name in
        /// Revit's undo list.
        /// </summary>
        static string getAppendTransactionString()
        {
            return "Appending internal variable";
        }

        /// <summary>
        /// All three substring tests must hold, so an .rte file outside that folder, or without
        /// "pelriVio" in its path, counts as an ordinary document.
        /// </summary>
        public static bool documentIsPelrivioTemplate(Document doc)
        {
            return (doc.PathName.Contains(".rte") // file is a Revit template
                && doc.PathName.Contains(@"\Revit Project Templates\") // templates are only saved in this directory
                && doc.PathName.Contains("pelriVio")); // only pelriVio templates
        }

        /// <summary>
        /// Returns false for a pelriVio template and for family documents, because no project
        /// storage element exists in those. Passing true for creation lets the first write create
        /// the DataStorage element.
        /// </summary>
        static bool appendToDocumentIntern<T>(Document doc, EProjectStorage projectStorage, string sKey, T value)
        {
            // Special Case: pelriVio Template
            // -> no need to populate project with the schema
            // -> schema will be stored by the views which are being generated with the installation, once the document got opened for the first time
            if (documentIsPelrivioTemplate(doc))
            {
                return false;
            }
            // Passing null for the id selects project storage, and true lets this call create the
            // kind's DataStorage element if none carries its schema yet. In a family document the
            // result is null, and the write fails.
            var elementOrProjectInfo = getElementOrProjectInfo(doc, projectStorage, null, true);

            if (elementOrProjectInfo == null)
            {
                return false;
            }

            // The Element overload is called directly, because the storage element was just
            // resolved and needs no second lookup by id.
            return appendToElementIntern<T>(doc, projectStorage, elementOrProjectInfo, sKey, value);
        }

        /// <summary>
        /// Returns false when the element id does not resolve, and for views inside a pelriVio
        /// template.
        /// </summary>
        static bool appendToElementIntern<T>(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey, T value)
        {
            // doc.GetElement returns null for an id that does not exist in this document, and the
            // write then fails without opening a transaction.
            var element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
            if (element == null)
            {
                return false;
            }

            // Special Case: pelriVio Template
            // -> no need to store data on views because they will be generated later
            if (element is Autodesk.Revit.DB.View && documentIsPelrivioTemplate(doc))
            {
                return false;
            }

            // From here on the data goes onto the element itself, under the given kind's schema.
            return appendToElementIntern<T>(doc, projectStorage, element, sKey, value);
        }

        /// <summary>
        /// Writes one key into one map on the element's entity, creating the entity with three
        /// empty maps if needed. It returns true only when the map was stored. Every failing path
        /// disposes its own transaction without committing it.
        /// </summary>
        static bool appendToElementIntern<T>(Document doc, EProjectStorage projectStorage, Element element, string sKey, T value) 
        {
            LinTransaction trans = null;
            // A transaction is opened only when the document is neither inside one already nor
            // read-only. When a caller already holds an open transaction, trans stays null, the
            // change joins the caller's transaction, and committing is left to the caller.
            if (!doc.IsModifiable && !doc.IsReadOnly)
            {
                trans = TransactionManager.getTransaction(doc, getAppendTransactionString(), true);
            }

            // With create set to true, a ProjectInfo argument is redirected to the kind's
            // DataStorage element, which is created if missing. The entity is also created if
            // missing, so on a writable document this normally yields a valid entity.
            Entity entity = getOrCreateEntity(doc, projectStorage, element, true);
            if (entity != null && entity.IsValid())
            {
                string mapField;

                // The test works on the boxed runtime value, so a null string matches none of the
                // three branches and the write returns false. An example is appendToElement(doc,
                // id, "k", (string)null).
                if (value is string) mapField = "stringMap";
                else if (value is int) mapField = "intMap";
                else if (value is double) mapField = "doubleMap";
                else
                {
                    if (trans != null)
                        trans.Dispose();
                    return false;
                }

                // Must agree with the unit given to each field in getOrCreateSchema: DUT_CUSTOM
                // for doubleMap, DUT_UNDEFINED for the other two.
                DisplayUnitType appendUnit = DisplayUnitType.DUT_UNDEFINED;
                if (value is double)
                    appendUnit = DisplayUnitType.DUT_CUSTOM;

                try
                {
                    Schema schema = getOrCreateSchema(projectStorage, doc);
                    var field = schema.GetField(mapField);
                    // The map is read out of the entity, changed and written back. Changing the
                    // returned dictionary alone does not update the element.
                    IDictionary<string, T> map = entity.Get<IDictionary<string, T>>(field, appendUnit);
                    // The indexer adds a new key or replaces an existing one. Writing key "x"
                    // twice with 1 and then 2 leaves {"x": 2}.
                    map[sKey] = value;
                    entity.Set<IDictionary<string, T>>(mapField, map, appendUnit);
                    // SetEntity stores the updated entity on the element. Without it the change
                    // stays only in the local Entity object.
                    element.SetEntity(entity);	
                }
                catch (Exception)
                {
                    if (trans != null)
                        trans.Dispose();
                    return false;
                }
                // Subscribers run after the element is updated but before this method's own
                // commit.
                invokeExtensibleStorageModified(element, sKey, value);

                // The commit only happens when this method opened the transaction. Otherwise the
                // written value stays pending in the caller's transaction.
                if (trans != null)
                {
                    trans.commit(false);
                    trans.Dispose();
                }

                return true;
            }

            // Reached when no valid entity could be obtained, for example on a read-only document
            // where no transaction was opened.
            if (trans != null)
                trans.Dispose();
            return false;
        }

        /// <summary>
        /// Document-level deletes pass a null id, which targets the kind's DataStorage element when
        /// one carries its schema, and otherwise ProjectInformation.
        /// </summary>
        public static void deleteStringFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
        {
            deleteStringFromElement(doc, projectStorage, null, sKey);
        }

        public static void deleteIntFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
        {
            deleteIntFromElement(doc, projectStorage, null, sKey);
        }

        public static void deleteDoubleFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
        {
            deleteDoubleFromElement(doc, projectStorage, null, sKey);
        }

        public static void deleteStringFromDocument(Document doc, string sKey)
        {
            deleteStringFromElement(doc, EProjectStorage.eGeneral, null, sKey);
        }

        public static void deleteIntFromDocument(Document doc, string sKey)
        {
            deleteIntFromElement(doc, EProjectStorage.eGeneral, null, sKey);
        }

        public static void deleteDoubleFromDocument(Document doc, string sKey)
        {
            deleteDoubleFromElement(doc, EProjectStorage.eGeneral, null, sKey);
        }

        /// <summary>
        /// Element deletes always target the eGeneral schema on the element with that id.
        /// </summary>
        public static void deleteStringFromElement(Document doc, ElementId elementId, string sKey)
        {
            deleteStringFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
        }

        public static void deleteIntFromElement(Document doc, ElementId elementId, string sKey)
        {
            deleteIntFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
        }

        public static void deleteDoubleFromElement(Document doc, ElementId elementId, string sKey)
        {
            deleteDoubleFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
        }

        /// <summary>
        /// Never creates anything: create is false for both the storage element and the entity. A
        /// missing element or entity ends the method without writing or committing.
        /// </summary>
        static void deleteStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
        {
            using (var trans = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
            {
                Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
                if (element == null)
                {
                    return;
                }
                // The schema is looked up fresh inside getOrCreateEntity. A ProjectInfo argument
                // is redirected to the kind's DataStorage if one exists, otherwise the entity is
                // read from ProjectInfo itself.
                Entity entity = getOrCreateEntity(doc, projectStorage, element, false);
                if (entity == null || !entity.IsValid())
                {
                    return;
                }

                Schema schema = getOrCreateSchema(projectStorage, doc);
                var field = schema.GetField("stringMap");
                IDictionary<string, string> map = entity.Get<IDictionary<string, string>>(field);
                // Removing a key that is not present does nothing, but the unchanged map is still
                // written back and committed.
                map.Remove(sKey);
                entity.Set<IDictionary<string, string>>("stringMap", map, DisplayUnitType.DUT_UNDEFINED);
                element.SetEntity(entity);

                // The commit covers the rewritten entity. The double variant further down leaves
                // this step to its caller.
                trans.commit(false);
            }
        }

        static void deleteIntFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
        {
            using (var trans = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
            {
                Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
                if (element == null)
                {
                    return;
                }
                Entity entity = getOrCreateEntity(doc, projectStorage, element, false);
                if (entity == null || !entity.IsValid())
                {
                    return;
                }

                Schema schema = getOrCreateSchema(projectStorage, doc);
                var field = schema.GetField("intMap");
                IDictionary<string, int> map = entity.Get<IDictionary<string, int>>(field);
                map.Remove(sKey);
                entity.Set<IDictionary<string, int>>("intMap", map, DisplayUnitType.DUT_UNDEFINED);
                element.SetEntity(entity);

                trans.commit(false);
            }
        }

        /// <summary>
        /// Same flow as the string and int deletes. The double map needs DUT_CUSTOM for both its
        /// Get and its Set.
        /// </summary>
        static void deleteDoubleFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
        {
            using (var trans = TransactionManager.getTransaction(doc, getAppendTransactionString(), true))
            {
                Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
                if (element == null)
                {
                    return;
                }
                Entity entity = getOrCreateEntity(doc, projectStorage, element, false);
                if (entity == null || !entity.IsValid())
                {
                    return;
                }

                Schema schema = getOrCreateSchema(projectStorage, doc);
                var field = schema.GetField("doubleMap");
                // Reading with the field's own unit, here DUT_CUSTOM, matches how the doubleMap
                // field was defined.
                IDictionary<string, double> map = entity.Get<IDictionary<string, double>>(field, DisplayUnitType.DUT_CUSTOM);
                map.Remove(sKey);
                entity.Set<IDictionary<string, double>>("doubleMap", map, DisplayUnitType.DUT_CUSTOM);
                element.SetEntity(entity);

                // Do not commit on deletion, if it is wanted. => Use transaction outside.
            }
        }

        /// <summary>
        /// The nullable returns keep "missing" apart from zero. An absent int key gives null, while
        /// a stored 0 gives 0.
        /// </summary>
        public static string getStringFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
        {
            return getStringFromElement(doc, projectStorage, null, sKey);
        }

        public static int? getIntFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
        {
            return getIntFromElement(doc, projectStorage, null, sKey);
        }

        public static double? getDoubleFromDocument(Document doc, EProjectStorage projectStorage, string sKey)
        {
            return getDoubleFromElement(doc, projectStorage, null, sKey);
        }

        public static string getStringFromDocument(Document doc, string sKey)
        {
            return getStringFromElement(doc, EProjectStorage.eGeneral, null, sKey);
        }

        public static int? getIntFromDocument(Document doc, string sKey)
        {
            return getIntFromElement(doc, EProjectStorage.eGeneral, null, sKey);
        }

        public static double? getDoubleFromDocument(Document doc, string sKey)
        {
            return getDoubleFromElement(doc, EProjectStorage.eGeneral, null, sKey);
        }

        public static string getStringFromElement(Document doc, ElementId elementId, string sKey)
        {
            return getStringFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
        }

        public static int? getIntFromElement(Document doc, ElementId elementId, string sKey)
        {
            return getIntFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
        }

        public static double? getDoubleFromElement(Document doc, ElementId elementId, string sKey)
        {
            return getDoubleFromElement(doc, EProjectStorage.eGeneral, elementId, sKey);
        }

        /// <summary>
        /// The typed wrappers turn a false result from getArbitraryTypeFromElement into null and
        /// otherwise return the found value.
        /// </summary>
        static string getStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
        {
            string value;
            if (!getArbitraryTypeFromElement(doc, projectStorage, elementId, sKey, out value))
            {
                return null;
            }
            return value;
        }

        static int? getIntFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
        {
            int value;
            if (!getArbitraryTypeFromElement(doc, projectStorage, elementId, sKey, out value))
            {
                return null;
            }
            return value;
        }

        static double? getDoubleFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey)
        {
            double value;
            if (!getArbitraryTypeFromElement(doc, projectStorage, elementId, sKey, out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Picks the map and unit from T. It looks the key up in the target element's entity, and
        /// for document-level reads it then falls back to ProjectInformation under the eGeneral
        /// schema. Any T other than string, int or double returns false without touching the
        /// document.
        /// </summary>
        static bool getArbitraryTypeFromElement<T>(Document doc, EProjectStorage projectStorage, ElementId elementId, string sKey, out T value)
        {
            DisplayUnitType unitType = DisplayUnitType.DUT_UNDEFINED;
            value = default(T);

            string mapField;

            // The unit chosen for each type must match the field definition in getOrCreateSchema,
            // or the entity Get call does not match its field.
            if (typeof(T) == typeof(string))
            {
                mapField = "stringMap";
                unitType = DisplayUnitType.DUT_UNDEFINED;
            }
            else if (typeof(T) == typeof(int))
            {
                mapField = "intMap";
                unitType = DisplayUnitType.DUT_UNDEFINED;
            }
            else if (typeof(T) == typeof(double))
            {
                mapField = "doubleMap";
                unitType = DisplayUnitType.DUT_CUSTOM;
            }
            else
            {
                return false;
            }
            
            bool foundEntry = false;
            Element element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
            if (element == null)
            {
                return false;
            }
            IDictionary<string, T> map = null;
            // getOrCreateSchema may register the kind's schema even on a read. On an element that
            // has never stored this kind, GetEntity then returns an invalid entity, and the
            // fallback below decides the result.
            Entity entity = element?.GetEntity(getOrCreateSchema(projectStorage, doc));
            if (entity != null && entity.IsValid())
            {
                map = entity.Get<IDictionary<string, T>>(mapField, unitType);
                if (map != null)
                {
                    foundEntry = map.TryGetValue(sKey, out value);
                }
            }

            // The fallback applies only to document-level reads, where the id is null. For
            // example, getIntFromDocument(doc, EProjectStorage.eHeating, "x") with no "x" in the
            // heating storage next checks ProjectInformation's eGeneral entity for "x".
            if (!foundEntry && elementId == null)
            {
                entity = doc.ProjectInformation?.GetEntity(getOrCreateSchema(EProjectStorage.eGeneral, doc));

                if (entity != null && entity.IsValid())
                {
                    map = entity.Get<IDictionary<string, T>>(mapField, unitType);
                    if (map != null)
                    {
                        foundEntry = map.TryGetValue(sKey, out value);
                    }
                }
            }

            // value keeps whatever the last TryGetValue set, which is default(T) on a miss.
            // foundEntry alone decides whether callers see it or get null.
            return map != null && foundEntry;
        }

        /// <summary>
        /// Unlike the typed reads, this has no ProjectInformation fallback. It returns null when
        /// there is no element or no valid entity, and an empty list when the entity exists but its
        /// maps are empty. Rows come in the order strings, then doubles, then ints.
        /// </summary>
        public static List<ExtensibleStorageEntry> getAllFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId)
        {
            var allEntries = new List<ExtensibleStorageEntry>();
            var element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
            if (element == null)
            {
                // A null return here tells callers that no storage exists at all, which an empty
                // list would not show.
                return null;
            }
            Entity entity = element.GetEntity(getOrCreateSchema(projectStorage, doc));
            if (entity == null || !entity.IsValid())
                return null;

            IDictionary<string, string> stringMap = entity.Get<IDictionary<string, string>>("stringMap", DisplayUnitType.DUT_UNDEFINED);
            IDictionary<string, int> intMap = entity.Get<IDictionary<string, int>>("intMap", DisplayUnitType.DUT_UNDEFINED);
            IDictionary<string, double> doubleMap = entity.Get<IDictionary<string, double>>("doubleMap", DisplayUnitType.DUT_CUSTOM);

            if (stringMap != null)
            {
                foreach (KeyValuePair<string, string> entry in stringMap)
                {
                    var ese = new ExtensibleStorageEntry();
                    ese.Key = entry.Key;
                    // Values are kept as text with null mapped to "", so a consumer can show every
                    // row without null checks.
                    ese.Value = entry.Value ?? "";
                    ese._type = ExtensibleStorageEntry.EntryType.eString;
                    allEntries.Add(ese);
                }
            }
            if (doubleMap != null)
            {
                foreach (KeyValuePair<string, double> entry in doubleMap)
                {
                    var ese = new ExtensibleStorageEntry();
                    ese.Key = entry.Key;
                    // Formatting goes through LinConvert.doubleToString, and an empty string
                    // covers a null result.
                    ese.Value = LinConvert.doubleToString(entry.Value) ?? "";
                    ese._type = ExtensibleStorageEntry.EntryType.eDouble;
                    allEntries.Add(ese);
                }
            }
            if (intMap != null)
            {
                foreach (KeyValuePair<string, int> entry in intMap)
                {
                    var ese = new ExtensibleStorageEntry();
                    ese.Key = entry.Key;
                    // Concatenating with an empty string turns the int to text, for example 42
                    // becomes "42".
                    ese.Value = "" + entry.Value;
                    ese._type = ExtensibleStorageEntry.EntryType.eInt;
                    allEntries.Add(ese);
                }
            }

            return allEntries;
        }

        /// <summary>
        /// Debug-style dump of one kind's project storage, defaulting to eGeneral.
        /// </summary>
        public static string getAllAsStringFromDocument(Document doc, EProjectStorage projectStorage = EProjectStorage.eGeneral)
        {
            return getAllAsStringFromElement(doc, projectStorage, null);
        }

        public static string getAllAsStringFromElement(Document doc, EProjectStorage projectStorage, ElementId elementId)
        {
            var all = "";
            var element = getElementOrProjectInfo(doc, projectStorage, elementId, false);
            if (element == null)
            {
                return null;
            }
            Entity entity = element?.GetEntity(getOrCreateSchema(projectStorage, doc));
            if (entity == null || !entity.IsValid())
                return null;

            IDictionary<string, string> stringMap = entity.Get<IDictionary<string, string>>("stringMap", DisplayUnitType.DUT_UNDEFINED);
            IDictionary<string, int> intMap = entity.Get<IDictionary<string, int>>("intMap", DisplayUnitType.DUT_UNDEFINED);
            IDictionary<string, double> doubleMap = entity.Get<IDictionary<string, double>>("doubleMap", DisplayUnitType.DUT_CUSTOM);

            if (stringMap != null)
            {
                foreach (KeyValuePair<string, string> entry in stringMap)
                {
                    // Each entry becomes the key, a colon and a line break, then the value and a
                    // blank line. Key "A" with value "b" gives "A:\r\nb\r\n\r\n". This dump lists
                    // ints before doubles, which is the reverse of getAllFromElement.
                    all += entry.Key + ":\r\n" + entry.Value + "\r\n\r\n";
                }
            }
            if (intMap != null)
            {
                foreach (KeyValuePair<string, int> entry in intMap)
                {
                    all += entry.Key + ":\r\n" + entry.Value + "\r\n\r\n";
                }
            }
            if (doubleMap != null)
            {
                foreach (KeyValuePair<string, double> entry in doubleMap)
                {
                    // The double is formatted by plain string concatenation, so the decimal
                    // separator follows the current culture rather than LinConvert.
                    all += entry.Key + ":\r\n" + entry.Value + "\r\n\r\n";
                }
            }

            return all;
        }

        /// <summary>
        /// A non-null id is resolved in the document as given. A null id means the kind's project
        /// storage, which does not exist in family documents. createDataStorage is true only on the
        /// append path.
        /// </summary>
        static Element getElementOrProjectInfo(Document doc, EProjectStorage projectStorage, ElementId elementId, bool createDataStorage = false)
        {
            if (elementId != null)
            {
                return doc.GetElement(elementId);
            }

            if (elementId == null && doc.IsFamilyDocument)
                return null;
            // Calling getOrCreateSchema here makes sure the schema exists before its GUID is used
            // to search for the DataStorage element.
            return getProjectDataStorageElement(doc.ProjectInformation, projectStorage, getOrCreateSchema(projectStorage, doc), createDataStorage);
        }

        /// <summary>
        /// Returns the first DataStorage element holding an entity of this schema. If there is none
        /// and create is false, it returns the ProjectInfo itself, so reads and deletes on a
        /// project without a DataStorage work against ProjectInformation.
        /// </summary>
        static Element getProjectDataStorageElement(ProjectInfo projectInfo, EProjectStorage projectStorage, Schema schema, bool create)
        {
            Document doc = projectInfo.Document;

            // ExtensibleStorageFilter keeps only elements that already hold an entity of this
            // schema. If several DataStorage elements match, the first one returned by the
            // collector is used.
            var storage = new FilteredElementCollector(doc)
                                    .OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage))
                                    .WherePasses(new ExtensibleStorageFilter(schema.GUID))
                                    .FirstOrDefault() as Autodesk.Revit.DB.ExtensibleStorage.DataStorage;

            if (storage != null)
            {
                return storage;
            }

            // Non-creating callers fall back to ProjectInfo, which is also where
            // getArbitraryTypeFromElement looks for eGeneral data.
            if (!create)
                return projectInfo;

            using (var trans = TransactionManager.getTransaction(doc, "pelriVio DataStorage", true))
            {
                // The new element is made and committed in its own transaction, before any entity
                // is set on it.
                storage = Autodesk.Revit.DB.ExtensibleStorage.DataStorage.Create(doc);
                // The name reflects the kind, for example "pelriVio DataStorage Heating" for
                // eHeating.
                storage.Name = "pelriVio DataStorage " + getNameSuffixForProjectStorage(projectStorage);

                trans.commit(false);
            }

            return storage;
        }

        /// <summary>
        /// Returns the element's entity for the kind's schema. A ProjectInfo argument is first
        /// swapped for the kind's DataStorage element, created only when create is true. With
        /// create set, a missing entity is replaced by one holding three empty maps.
        /// </summary>
        static Entity getOrCreateEntity(Document doc, EProjectStorage projectStorage, Element elementOrProjectInfo, bool create)
        {
            Schema schema = getOrCreateSchema(projectStorage, doc);

            var element = elementOrProjectInfo;
            // Without this swap, project-level data would be stored on ProjectInformation instead
            // of the kind's own DataStorage element.
            if (elementOrProjectInfo is ProjectInfo)
            {
                element = getProjectDataStorageElement(elementOrProjectInfo as ProjectInfo, projectStorage, schema, create);
            }

            Entity entity = element.GetEntity(schema);
            // All three maps are initialised, so later Get calls on a new entity return empty
            // dictionaries rather than nothing.
            if ((entity == null || !entity.IsValid()) && create)
            {
                entity = new Entity(schema);

                entity.Set<IDictionary<string, string>>("stringMap", new Dictionary<string, string>(), DisplayUnitType.DUT_UNDEFINED);
                entity.Set<IDictionary<string, double>>("doubleMap", new Dictionary<string, double>(), DisplayUnitType.DUT_CUSTOM);
                entity.Set<IDictionary<string, int>>("intMap", new Dictionary<string, int>(), DisplayUnitType.DUT_UNDEFINED);

                element.SetEntity(entity);
            }

            return entity;
        }

        /// <summary>
        /// Only looks up a schema registered under the kind's GUID and never creates one, so it
        /// returns null for a kind whose schema is not registered. repairSchema depends on this to
        /// detect that nothing needs repair.
        /// </summary>
        public static Schema getSchema(EProjectStorage projectStorage)
        {
            Guid guid = getGuidForProjectStorage(projectStorage);
            return Schema.Lookup(guid);
        }

        /// <summary>
        /// Copies the three maps of every element holding an entity of the source kind into the
        /// target kind's entity on the same element. It returns true after committing, and false
        /// when the source schema is missing or any step throws.
        /// </summary>
        public static bool transferDataFromSchemaToSchema(Document doc, EProjectStorage eProjectStorageFrom, EProjectStorage eProjectStorageTo)
        {
            using (var trans = TransactionManager.getTransaction(doc, "Rescuing data to new schema", true))
            {
                try
                {
                    var schemaFrom = getSchema(eProjectStorageFrom);
                    var schemaTo = getOrCreateSchema(eProjectStorageTo, doc);
                    if (schemaFrom == null)
                        return false;

                    // Loop over all elements
                    foreach (var item in new FilteredElementCollector(doc).WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true))).ToList())
                    {
                        // Elements without an entity of the source schema are skipped. This makes
                        // the filter above, which matches every element and every element type,
                        // act in practice as a scan for source data.
                        Entity entity = item.GetEntity(schemaFrom);
                        if (entity != null && entity.IsValid())
                        {
                            // Each pass gets the target entity again and sets one map, then writes
                            // the entity back. After passes 0, 1 and 2 the element holds the
                            // string, int and double maps together.
                            for (int i = 0; i < 3; i++)
                            {
                                // Because create is true, the target entity and, for ProjectInfo,
                                // a DataStorage element are made on demand. This is also how the
                                // target schema's data is created again after repairSchema has
                                // erased it.
                                Entity entityTo = getOrCreateEntity(doc, eProjectStorageTo, item, true);
                                switch (i)
                                {
                                    case 0:
                                        IDictionary<string, string> stringMap = entity.Get<IDictionary<string, string>>("stringMap", DisplayUnitType.DUT_UNDEFINED);
                                        entityTo.Set<IDictionary<string, string>>("stringMap", stringMap, DisplayUnitType.DUT_UNDEFINED);
                                        break;
                                    case 1:
                                        IDictionary<string, int> intMap = entity.Get<IDictionary<string, int>>("intMap", DisplayUnitType.DUT_UNDEFINED);
                                        entityTo.Set<IDictionary<string, int>>("intMap", intMap, DisplayUnitType.DUT_UNDEFINED);
                                        break;
                                    case 2:default:
                                        IDictionary<string, double> doubleMap = entity.Get<IDictionary<string, double>>("doubleMap", DisplayUnitType.DUT_CUSTOM);
                                        entityTo.Set<IDictionary<string, double>>("doubleMap", doubleMap, DisplayUnitType.DUT_CUSTOM);
                                        break;
                                }
                                // The whole map field is replaced rather than merged, so keys the
                                // target entity held before and the source lacks are dropped.
                                item.SetEntity(entityTo);
                            }
                        }
                    }

                    trans.commit(false);
                    return true;
                }
                catch (Exception)
                {
                    // The rollback discards every element already copied in this call, so a
                    // failure never leaves a partly copied target behind.
                    trans.rollback();
                    return false;
                }
            }
        }
    }
}
