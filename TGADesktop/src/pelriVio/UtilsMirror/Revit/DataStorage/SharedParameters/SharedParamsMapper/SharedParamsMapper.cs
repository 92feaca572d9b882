/*
 * Keeps one mapper per open Revit document. The mapper collects shared-parameter mapping tables
 * from two folders next to the RevitMain path and from the project's extensible storage, and it
 * represents each table and its group/name mappings for a WPF grid. getInstance binds the
 * singleton to a document and reads the folders and the project table. MappingFile parses and
 * writes a table through a serializer chosen by version; for the project source, it goes back
 * through the singleton to store the text in the document. Callers must run getInstance before
 * using MappingFile members that reach the singleton, because before that those members see an
 * unbound throwaway mapper.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper.Versions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    /// <summary>
    /// Singleton holding the folder tables, the project table and the document they belong to. Most
    /// members do nothing or return null until a document is bound.
    /// </summary>
    public class SharedParamsMapper
    {
        /// <summary>
        /// Document the singleton is bound to. isValid requires it, and getInstance compares it
        /// with the caller's document to decide whether to reload.
        /// </summary>
        public Document curRevitDocument;
        /// <summary>
        /// Table read from the current document's extensible storage. It is null when the document
        /// holds none, or when the stored table was corrupt or of an unknown version.
        /// MappingFile.IsActive compares against its ID.
        /// </summary>
        public MappingFile projectMapping;
        /// <summary>
        /// True only while getInstance reads AllMappingsForGui, which then calls
        /// readAvailableMappings with copying and change checks turned off.
        /// </summary>
        private bool bIsInitializing;

        /// <summary>
        /// Shared instance reached by getInstance and getInstanceInternal. It is created once and
        /// rebound, not replaced, when the document changes.
        /// </summary>
        private static SharedParamsMapper instance = null;

        /// <summary>
        /// Wraps the document's Application in a new UIApplication and defers to the two-argument
        /// overload.
        /// </summary>
        public static SharedParamsMapper getInstance(Document curDocument)
        {
            return getInstance(new UIApplication(curDocument.Application), curDocument);
        }

        /// <summary>
        /// Returns the shared mapper bound to curDocument, reloading all tables when that document
        /// differs from the bound one.
        /// </summary>
        public static SharedParamsMapper getInstance(UIApplication uiApp, Document curDocument)
        {
            // Called only for its effect; the returned manager is not kept.
            SharedParametersManager.getInstance(uiApp);

            if (curDocument == null)
            {
                // A null document yields a fresh unbound mapper that is not stored. Its isValid is
                // false, so its reads return null or do nothing.
                return new SharedParamsMapper();
            }

            if (instance == null)
            {
                instance = new SharedParamsMapper();
            }

            // Neu initialisieren (mit Ladevorgang)
            if (instance.curRevitDocument == null
                || !instance.curRevitDocument.IsValidObject
                || instance.curRevitDocument.GetHashCode() != curDocument.GetHashCode())
            {
                // Reloads only when the stored document is missing, closed (IsValidObject false)
                // or has another hash code. Asking again for the same document keeps the lists
                // already read.
                instance.curRevitDocument = curDocument;

                // Reading AllMappingsForGui with the flag set calls readAvailableMappings(false,
                // false) and caches the combined list in _allMappingsForGui, which
                // getNewMappingFileName needs. The flag is reset right after.
                instance.bIsInitializing = true;
                List<MappingFile> all = instance.AllMappingsForGui;
                instance.bIsInitializing = false;
                // Second read, with copying on: a project table whose ID has no user-standard file
                // is written to the user-standards folder, and the lists are read again.
                instance.readAvailableMappings(true, true);
            }

            return instance;
        }

        /// <summary>
        /// Gives MappingFile access to the singleton without binding a document; it never creates
        /// or stores a shared instance.
        /// </summary>
        internal static SharedParamsMapper getInstanceInternal()
        {
            if (instance != null)
            {
                Document doc = instance.curRevitDocument;
            }
            if (instance == null)
            {
                // Before getInstance has run, callers get a throwaway instance whose
                // projectMapping is null, so IsActive is false.
                return new SharedParamsMapper();
            }
            return instance;
        }

        /// <summary>
        /// Tables from the Support and User-Standards folders, rebuilt and sorted by name on each
        /// readAvailableMappings.
        /// </summary>
        public List<MappingFile> supportMappings = new List<MappingFile>();
        public List<MappingFile> userStandardMappings = new List<MappingFile>();

        /// <summary>
        /// Key under which the project table's text is kept in the document's extensible storage.
        /// </summary>
        public static string EXTENSIBLE_STORAGE_KEY = "SHARED_PARAMS_MAPPING_FILE";

        /// <summary>
        /// Private, so instances come only from getInstance and getInstanceInternal.
        /// </summary>
        private SharedParamsMapper()
        {
            PathRevitMain = SharedParametersManager.getRevitMainPath();

            // PathRevitMain is the manager's Revit main path (the add-in's module), or the first
            // loaded module whose name contains "RevitMain"; the support and user-standard folders
            // are resolved next to it.
            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly curAssemb in loadedAssemblies)
            {
                IEnumerable<Module> modules = curAssemb.Modules;
                foreach (Module module in modules)
                {
                    if (module.Name.Contains("RevitMain"))
                    {
                        PathRevitMain = module.Assembly.Location;
                        break;
                    }
                }

                // curRevitDocument is still null during construction, so isValid is false here and
                // the outer loop goes through every loaded assembly.
                if (isValid())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Location of the RevitMain assembly file. The folder paths append ".." to it, which steps
        /// from the file up to the folder that holds it.
        /// </summary>
        public string PathRevitMain { get; set; }

        /// <summary>
        /// Needs both a main path and a bound document. The reading and storage members check this
        /// first and return early when it fails.
        /// </summary>
        private bool isValid()
        {
            return (!String.IsNullOrEmpty(PathRevitMain)) && curRevitDocument != null;
        }

        /// <summary>
        /// Rereads both folders and the project table on every get. It returns the support tables
        /// followed by the user-standard tables, each block sorted by name. Outside getInstance,
        /// the read may copy the project table into the user-standards folder.
        /// </summary>
        public List<MappingFile> AllMappingsForGui
        {
            get
            {
                List<MappingFile> ret = new List<MappingFile>();

                readAvailableMappings(!bIsInitializing, !bIsInitializing);

                foreach (MappingFile m in supportMappings)
                {
                    ret.Add(m);
                }

                foreach (MappingFile m in userStandardMappings)
                {
                    ret.Add(m);
                }

                // Cached for getNewMappingFileName, which checks names against the list from the
                // most recent get.
                _allMappingsForGui = ret;
                return ret;
            }
        }

        private List<MappingFile> _allMappingsForGui;

        /// <summary>
        /// Looks up the project table's entry for an original group and parameter name. Returns
        /// null when unbound, when the document has no table, or when the pair is absent.
        /// </summary>
        public SingleMapping getSingleMappingFromCurrentProject(string sGroup, string sParamName)
        {
            if (!isValid())
            {
                return null;
            }

            if (projectMapping == null)
            {
                return null;
            }

            return projectMapping.getSingleMapping(sGroup, sParamName);
        }

        /// <summary>
        /// Rebuilds supportMappings, userStandardMappings and projectMapping from disk and the
        /// document. When bCreateCopyOfProjectMappingIfNecessary is set, a project table missing
        /// from the user standards is written there. The method then calls itself once with copying
        /// off, so it recurses only one level.
        /// </summary>
        private void readAvailableMappings(bool bCreateCopyOfProjectMappingIfNecessary = true, bool bCheckForExternalChanges = true)
        {
            if (!isValid())
            {
                return;
            }

            // Everything is cleared first, so files deleted from disk and a table removed from the
            // document disappear from the lists.
            supportMappings.Clear();
            userStandardMappings.Clear();

            projectMapping = null;


            // For a PathRevitMain of A\bin\RevitMain.dll, the ".." drops the file name, giving
            // A\bin\Support\Shared Param Mappings. Only top-level *.map files are read; a missing
            // folder leaves the list empty.
            string sPathSupport = Path.Combine(PathRevitMain, "..", "Support", "Shared Param Mappings");
            if (Directory.Exists(sPathSupport))
            {
                string[] files = Directory.GetFiles(sPathSupport, "*.map", SearchOption.TopDirectoryOnly);
                foreach (string sPathSupportMappingFile in files)
                {
                    MappingFile mappingFile = MappingFile.CreateFromFilePath(sPathSupportMappingFile, MappingFile.EMappingSource.eSupportFolder);
                    // Corrupt tables and tables of an unknown version come back as null and are
                    // skipped.
                    handleMappingFileCorruption(ref mappingFile);

                    if (mappingFile != null)
                    {
                        supportMappings.Add(mappingFile);
                    }
                }

                // OrderBy sorts on Name with the default string comparison and builds a new list,
                // which replaces the field.
                supportMappings = supportMappings.OrderBy((m) => m.Name).ToList();
            }



            string sPathUserStandard = Path.Combine(PathRevitMain, "..", "User-Standards", "Shared Param Mappings");
            if (Directory.Exists(sPathUserStandard))
            {
                string[] files = Directory.GetFiles(sPathUserStandard, "*.map", SearchOption.TopDirectoryOnly);
                foreach (string sPathUserstandardMappingFile in files)
                {
                    MappingFile mappingFile = MappingFile.CreateFromFilePath(sPathUserstandardMappingFile, MappingFile.EMappingSource.eUserStandardsFolder);
                    handleMappingFileCorruption(ref mappingFile);

                    if (mappingFile != null)
                    {
                        userStandardMappings.Add(mappingFile);
                    }
                }

                userStandardMappings = userStandardMappings.OrderBy((m) => m.Name).ToList();
            }



            // Read after the folders, so the user-standard list is complete for the ID search
            // below.
            projectMapping = getProjectMapping();
            if (bCreateCopyOfProjectMappingIfNecessary && projectMapping != null)
            {
                MappingFile foundInUserStandard = null;
                // Matching is by ID only; a user-standard file with the same name but another ID
                // does not count.
                foreach (MappingFile userstandard in userStandardMappings)
                {
                    if (userstandard.ID == projectMapping.ID)
                    {
                        foundInUserStandard = userstandard;
                        break;
                    }
                }

                if (foundInUserStandard == null)
                {
                    // Switching the source makes writeToFileOrProject save the table as <ID>.map
                    // in the user-standards folder instead of back into the document.
                    projectMapping.mappingSource = MappingFile.EMappingSource.eUserStandardsFolder;
                    projectMapping.writeToFileOrProject();
                    // The reread replaces projectMapping with a fresh eProject table from the
                    // document, and the new file appears in the user-standard list. Copying is
                    // off, so the recursion stops here.
                    readAvailableMappings(false, true);
                }
            }
        }

        public static void OnButtonPressed(UIApplication uiApp)
        {
        }

        /// <summary>
        /// Parses the table stored in the current document and drops it if it is corrupt or of an
        /// unknown version. A readable table is serialized and stored back into the document before
        /// it is returned. Returns null when unbound or when nothing is stored.
        /// </summary>
        public MappingFile getProjectMapping()
        {

            if (!isValid())
            {
                return null;
            }

            MappingFile ret = null;
            if (curRevitDocument != null)
            {
                string sMappingFileContents = ExtensibleStorageManager.getStringFromDocument(curRevitDocument, EXTENSIBLE_STORAGE_KEY);
                // Blank text and the "<EMPTY>" marker both mean the document holds no table.
                if (!string.IsNullOrWhiteSpace(sMappingFileContents) && sMappingFileContents != "<EMPTY>")
                {
                    ret = MappingFile.CreateFromString(sMappingFileContents, MappingFile.EMappingSource.eProject);
                    if (ret != null)
                    {
                        // With the project flag, a corrupt table is also deleted from the
                        // document's storage. A table of an unknown version is only dropped, and
                        // its stored text stays.
                        handleMappingFileCorruption(ref ret, true);
                        if (ret != null)
                        {
                            // The source is eProject, so this writes the text back into the
                            // document through the singleton's setProjectMapping.
                            ret.writeToFileOrProject();
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(i18n.__TR("Fehler beim Lesen des Mappings aus der Projektdatei."));
            }

            return ret;
        }

        /// <summary>
        /// Stores the text under EXTENSIBLE_STORAGE_KEY in the current document, and does nothing
        /// when unbound. deleteFileOrFromProject removes the table by storing an empty string,
        /// which getProjectMapping then reads as no table.
        /// </summary>
        public void setProjectMapping(string sMapperFileContents)
        {
            if (!isValid())
            {
                return;
            }

            if (curRevitDocument != null)
            {
                ExtensibleStorageManager.appendToDocument(curRevitDocument, EXTENSIBLE_STORAGE_KEY, sMapperFileContents);
            }
            else
            {
                MessageBox.Show(i18n.__TR("Fehler beim Schreiben des Mappings in die Projektdatei."));
            }
        }

        /// <summary>
        /// Turns the given table itself into a new user-standard table: it gets a fresh GUID as ID,
        /// a unique name and the user-standards source, then is written to &lt;ID&gt;.map. The
        /// caller's object is changed in place, not cloned. Nothing happens when no free name is
        /// found.
        /// </summary>
        public void createCopy(MappingFile mapping, string sPrefix = "")
        {
            if (String.IsNullOrEmpty(sPrefix))
            {
                // The name "Foo" gives "Foo " plus the translated "Kopie". getNewMappingFileName
                // then adds the first free "-n" suffix.
                sPrefix = mapping.Name + " " + i18n.__TR("Kopie");
            }

            string sName = getNewMappingFileName(sPrefix);
            if (String.IsNullOrEmpty(sName))
            {
                return;
            }

            mapping.ID = System.Guid.NewGuid().ToString();
            mapping.Name = sName;
            mapping.mappingSource = MappingFile.EMappingSource.eUserStandardsFolder;
            mapping.writeToFileOrProject();
        }

        /// <summary>
        /// Returns the prefix + "-" + the smallest n from 1 to 999 whose result matches no Name in
        /// _allMappingsForGui exactly (case-sensitive). That list must have been filled by a read
        /// of AllMappingsForGui. Returns "" after an error message when all of 1 to 999 are taken.
        /// </summary>
        internal string getNewMappingFileName(string sPrefix = "")
        {
            if (String.IsNullOrEmpty(sPrefix))
            {
                sPrefix = i18n.__TR("Unbenannt");
            }

            List<MappingFile> all = _allMappingsForGui;
            int i = 0;
            string sFoundNonexisting = "";
            bool bFoundSame = false;
            do
            {
                i++;
                bFoundSame = false;
                // The check comes after the increment, so 999 is the last number tried.
                if (i >= 1000)
                {
                    MessageBox.Show(i18n.__TR("Fehler beim Erstellen des Mappings."), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return "";
                }
                // Example: with no prefix and "Unbenannt-1" and "Unbenannt-2" already taken
                // (untranslated prefix), the loop tries -1 and -2 and returns "Unbenannt-3".
                sFoundNonexisting = sPrefix + "-" + i;
                foreach (MappingFile m in all)
                {
                    if (m.Name == sFoundNonexisting)
                    {
                        bFoundSame = true;
                        break;
                    }
                }
            }
            while (bFoundSame);

            return sFoundNonexisting;
        }

        /// <summary>
        /// Sets the reference to null when parsing marked the table corrupt or of an unhandled
        /// version; a successful table is left as it is. The argument must not be null. Only for
        /// the project table is a corrupt copy also erased from the document.
        /// </summary>
        private void handleMappingFileCorruption(ref MappingFile mappingFile, bool bIsProjectMapping = false)
        {
            if (mappingFile.Validity == MappingFile.ReadError.eCorrupt)
            {
                if (bIsProjectMapping)
                {
                    ExtensibleStorageManager.deleteStringFromDocument(curRevitDocument, EXTENSIBLE_STORAGE_KEY);
                }
                mappingFile = null;
                return;
            }
            else if (mappingFile.Validity == MappingFile.ReadError.eCannotHandleVersion)
            {
                mappingFile = null;
                return;
            }
        }
    }

    /// <summary>
    /// One mapping table: header data (ID, name, version, timestamp, hash) plus entries keyed by
    /// original group and name. Instances come from parsing a file or stored text, or from the
    /// public constructor. mappingSource decides where writeToFileOrProject and
    /// deleteFileOrFromProject act.
    /// </summary>
    public class MappingFile
    {
        /// <summary>
        /// Source as of the last read or construction, kept beside mappingSource, which callers may
        /// switch before writing.
        /// </summary>
        internal EMappingSource previousMappingSource;
        internal EMappingSource mappingSource;

        /// <summary>
        /// Entries keyed by GuidGenerator.getKeyTwoPart(originalGroup, originalName), so each
        /// original parameter appears at most once. SortedList.Add throws ArgumentException on a
        /// repeated key.
        /// </summary>
        internal SortedList<string, SingleMapping> original2mapping = new SortedList<string, SingleMapping>();

        public enum EMappingSource
        {
            /// <summary>
            /// eInvalid is the default value, so a table made by the private constructor has it
            /// until a factory sets the real source.
            /// </summary>
            eInvalid = 0, eSupportFolder = 1, eUserStandardsFolder = 2, eProject = 3
        }

        /// <summary>
        /// Name as of the last read or construction; readFromString sets it before the header name
        /// is assigned.
        /// </summary>
        internal string previousName = "";


        /// <summary>
        /// Defaults to the Unix epoch in UTC when no change time has been set.
        /// </summary>
        public DateTime TimestampLastChange { get; set; } = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Number of entries the serializer read, counted before missing shared parameters are
        /// added. It can therefore be smaller than original2mapping.Count.
        /// </summary>
        private int _numberOfMappings;

        private MappingFile()
        {
            Name = "";
            Version = 0;
        }

        /// <summary>
        /// The source is set after reading and replaces the previousMappingSource that
        /// readFromString copied while the source was still eInvalid. A read failure still returns
        /// an object, and its Validity tells the caller to drop it.
        /// </summary>
        public static MappingFile CreateFromFilePath(string sPathToMappingFile, EMappingSource mappingSource)
        {
            MappingFile ret = new MappingFile();
            ret.readFromFile(sPathToMappingFile);
            ret.previousMappingSource = mappingSource;
            ret.mappingSource = mappingSource;
            return ret;
        }

        /// <summary>
        /// Same as CreateFromFilePath, but for text already in memory, such as text read from the
        /// document's storage.
        /// </summary>
        public static MappingFile CreateFromString(string sMappingFileContents, EMappingSource mappingSource)
        {
            MappingFile ret = new MappingFile();
            ret.readFromString(sMappingFileContents);
            ret.previousMappingSource = mappingSource;
            ret.mappingSource = mappingSource;
            return ret;
        }

        /// <summary>
        /// Creates an empty table with a given name, version and source; ID stays null until
        /// assigned.
        /// </summary>
        public MappingFile(string name, int version, EMappingSource mappingSource)
        {
            this.previousName = name;
            this.Name = name;
            this.Version = version;
            this.mappingSource = mappingSource;
            this.previousMappingSource = mappingSource;
        }

        public SortedList<string, SingleMapping> Original2Mapping
        {
            get
            {
                return original2mapping;
            }
        }

        public enum ReadError
        {
            eSuccess = 0, eCorrupt = 1, eCannotHandleVersion = 2
        }

        /// <summary>
        /// Defaults to eSuccess (0) and is set only on failure, by the read methods or by
        /// getSerializer.
        /// </summary>
        public ReadError Validity { get; set; }

        public string Name { get; set; }
        public int Version { get; set; }

        public string ID { get; set; }

        /// <summary>
        /// Converts to local time and formats with a fresh DateTimeFormatInfo, which is
        /// culture-invariant, so the separators stay "/" and ":". Example: the default epoch in a
        /// UTC+1 zone shows "1970/01/01 01:00:00".
        /// </summary>
        public string TimeStampString
        {
            get
            {
                DateTime date = TimestampLastChange;
                date = date.ToLocalTime();
                return date.ToString("yyyy/MM/dd HH:mm:ss", new System.Globalization.DateTimeFormatInfo()) ?? "";
            }
        }

        public string MappingHash { get; set; }

        /// <summary>
        /// Count as text for the grid; blank for a table whose source is eInvalid.
        /// </summary>
        public string NumberOfMappings
        {
            get
            {
                if (mappingSource != EMappingSource.eInvalid)
                {
                    return _numberOfMappings + "";
                }

                return "";
            }
        }

        public string NumberOfMappingsLong
        {
            get
            {
                if (mappingSource != EMappingSource.eInvalid)
                {
                    return _numberOfMappings +" "+ i18n.__TR("Einträge");
                }

                return "";
            }
        }
        /// <summary>
        /// True when the singleton's project table has the same ID. Before getInstance has run,
        /// this is always false.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return SharedParamsMapper.getInstanceInternal().projectMapping != null && SharedParamsMapper.getInstanceInternal().projectMapping.ID == this.ID;
            }
        }

        public string ActivatedString
        {
            get
            {
                if (!IsActive)
                {
                    return "";
                }

                return "✓";
            }
        }

        /// <summary>
        /// Tables from the Support folder are the templates that cannot be written or deleted.
        /// </summary>
        public bool IsPelrivioTemplate
        {
            get
            {
                return this.mappingSource == EMappingSource.eSupportFolder;
            }
        }

        public Visibility VisibilityPelrivioTemplate
        {
            get
            {
                if (!IsPelrivioTemplate)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility VisibilityActive
        {
            get
            {
                if (!IsActive)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string TooltipFirstColumn
        {
            get
            {
                return ID;
            }
        }

        /// <summary>
        /// Returns clones, so edits to the list do not change the table until they are passed to
        /// setMappings.
        /// </summary>
        public List<SingleMapping> getMappings()
        {
            List<SingleMapping> ret = new List<SingleMapping>();
            foreach (var item in original2mapping.Values)
            {
                ret.Add(item.getClone());
            }

            return ret;
        }

        /// <summary>
        /// Replaces all entries with clones of the list. A repeated original group/name pair throws
        /// ArgumentException and leaves the entries added before it. _numberOfMappings is not
        /// updated here.
        /// </summary>
        public void setMappings(List<SingleMapping> list)
        {
            original2mapping.Clear();
            foreach (SingleMapping sp in list)
            {
                SingleMapping mp = sp.getClone();
                this.add(mp);
            }
        }

        /// <summary>
        /// Builds the same two-part key as getMapKey and returns the stored entry itself, not a
        /// clone, or null when there is none.
        /// </summary>
        public SingleMapping getSingleMapping(string sGroup, string sParamName)
        {
            string key = GuidGenerator.getKeyTwoPart(sGroup, sParamName);
            SingleMapping ret;
            if (original2mapping.TryGetValue(key, out ret))
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Removes the table where its source lives. User standards delete the file; the project
        /// table is cleared from the document only when bForceDelete is set. Templates only show a
        /// message, and an eInvalid source does nothing.
        /// </summary>
        internal void deleteFileOrFromProject(bool bForceDelete = true)
        {
            string pathToFile = "";
            switch (mappingSource)
            {
                case EMappingSource.eSupportFolder:
                    MessageBox.Show(i18n.__TR("pelriVio-Vorlagen können nicht gelöscht werden."));
                    return;
                case EMappingSource.eUserStandardsFolder:
                    // User-standard files are saved as <ID>.map. A file named after the table is
                    // tried when no such file exists.
                    pathToFile = Path.Combine(SharedParamsMapper.getInstanceInternal().PathRevitMain, ".." , "User-Standards" , "Shared Param Mappings" , ID + ".map");
                    if (!File.Exists(pathToFile))
                    {
                        pathToFile = Path.Combine(SharedParamsMapper.getInstanceInternal().PathRevitMain, "..", "User-Standards", "Shared Param Mappings", Name + ".map");
                    }
                    break;
                case EMappingSource.eProject:
                    if (bForceDelete)
                    {
                        SharedParamsMapper.getInstanceInternal().setProjectMapping("");
                    }
                    return;
                default:
                    return;
            }

            
            // File.Delete does not throw when the file does not exist.
            File.Delete(pathToFile);
        }

        /// <summary>
        /// Serializes the table with the serializer for its Version and stores it by source: as
        /// &lt;ID&gt;.map in the user-standards folder, or in the document's storage for eProject.
        /// Returns false when no serializer fits the version or when the file write throws. A
        /// template returns true after a message, without writing.
        /// </summary>
        internal bool writeToFileOrProject(bool bOverrideWithoutPrompting = false)
        {
            string pathToFile = "";
            switch (mappingSource)
            {
                case EMappingSource.eUserStandardsFolder:
                    pathToFile = Path.Combine(SharedParamsMapper.getInstanceInternal().PathRevitMain, "..", "User-Standards", "Shared Param Mappings", ID + ".map");
                    break;
                case EMappingSource.eSupportFolder:
                    MessageBox.Show(i18n.__TR("pelriVio-Vorlagen können nicht überschrieben werden."));
                    return true;
                case EMappingSource.eProject:
                    break;
            }

            bool bDidOverride = mappingSource == EMappingSource.eProject ? (SharedParamsMapper.getInstanceInternal().projectMapping != null) : false;

            // An unknown version shows a message and sets Validity to eCannotHandleVersion on this
            // table.
            MappingFileSerializer serializer = getSerializer(Version);
            if (serializer == null)
            {
                return false;
            }
            string sMappingFileContents = serializer.toString(this);

            // setProjectMapping goes to the singleton, so the text lands in whichever document the
            // singleton is bound to.
            if (mappingSource == EMappingSource.eProject)
            {
                SharedParamsMapper.getInstanceInternal().setProjectMapping(sMappingFileContents);
            }
            else
            {
                try
                {
                    // Creates the folder on the first save.
                    Directory.CreateDirectory(Path.GetDirectoryName(pathToFile));
                    using (StreamWriter sw = new StreamWriter(pathToFile))
                    {
                        // StreamWriter overwrites any existing file, and WriteLine adds a line
                        // break after the text.
                        sw.WriteLine(sMappingFileContents);
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any failure to open or read the file marks the table corrupt.
        /// </summary>
        internal bool readFromFile(string sPath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(sPath))
                {
                    string sMappingFileContents = reader.ReadToEnd();
                    return readFromString(sMappingFileContents);
                }
            }
            catch (Exception e)
            {
                this.Validity = MappingFile.ReadError.eCorrupt;
                return false;
            }
        }

        /// <summary>
        /// Reads the version and name header lines, picks the serializer for the version and lets
        /// it fill the entries. It then adds default entries for shared parameters the file lacks.
        /// Returns false and sets Validity on a missing or out-of-range version, an unknown version
        /// or any exception.
        /// </summary>
        internal bool readFromString(string sFileContents)
        {
            try
            {
                int iVersion = 0;
                string sName = "";

                // Keys are found only after a CRLF, so neither can stand on the first line.
                // Example: a line "version=1" followed by a line "name= Foo " gives version 1 and,
                // after Trim, the name "Foo".
                int iVersionIndex = sFileContents.IndexOf("\r\nversion=");
                if (iVersionIndex > -1)
                {
                    int iIndexEqual = sFileContents.IndexOf("=", iVersionIndex) + 1;
                    int iIndexNewline = sFileContents.IndexOf("\r\n", iIndexEqual);
                    if (iIndexNewline < 0)
                    {
                        // The value is the last line, without a CRLF: it runs to the end.
                        iIndexNewline = sFileContents.Length;
                    }
                    Int32.TryParse(sFileContents.Substring(iIndexEqual, iIndexNewline - iIndexEqual), out iVersion);
                }

                // A missing or unparsable version stays 0 and counts as corrupt. Values from 1 to
                // 99 pass here, but only 1 has a serializer.
                if (iVersion <= 0 || iVersion >= 100)
                {
                    this.Validity = MappingFile.ReadError.eCorrupt;
                    return false;
                }
                // Without a name line, the name becomes empty.
                int iNameIndex = sFileContents.IndexOf("\r\nname=");
                if (iNameIndex > -1)
                {
                    int iIndexEqual = sFileContents.IndexOf("=", iNameIndex) + 1;
                    int iIndexNewline = sFileContents.IndexOf("\r\n", iIndexEqual);
                    if (iIndexNewline < 0)
                    {
                        iIndexNewline = sFileContents.Length;
                    }
                    sName = sFileContents.Substring(iIndexEqual, iIndexNewline - iIndexEqual);
                    sName = sName.Trim();
                }

                MappingFileSerializer serializer = getSerializer(iVersion);
                if (serializer == null)
                {
                    return false;
                }

                // The serializer fills this table's entries from the full text.
                serializer.fromString(this, sFileContents);

                _numberOfMappings = original2mapping.Count;

                // Added after counting, so _numberOfMappings excludes these defaults.
                fillWithMissingSharedParams();

                // previousName takes Name as it stood before the header name is assigned. Version
                // and Name are set last, so the header values replace whatever the serializer
                // stored.
                previousMappingSource = mappingSource;
                previousName = Name;
                this.Version = iVersion;
                this.Name = sName;
            }
            catch (Exception e)
            {
                // A table that cannot be read whole is corrupt, like one without a valid version.
                this.Validity = MappingFile.ReadError.eCorrupt;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Version 1 is the only version with a serializer. Any other version records
        /// eCannotHandleVersion, shows an error naming the version, and returns null.
        /// </summary>
        private MappingFileSerializer getSerializer(int iVersion)
        {

            MappingFileSerializer ret = null;

            if (iVersion == 1)
            {
                ret = new MappingFileSerializerV1();
            }
            else
            {
                Validity = ReadError.eCannotHandleVersion;
                MessageBox.Show(string.Format(i18n.__TR("Fehler beim Lesen/Schreiben der Zuweisungstabelle. Falsche Dateiversion: {0}"), iVersion));
            }
            return ret;
        }

        /// <summary>
        /// Builds an entry from its parts and stores it under its original group/name key; a key
        /// already present throws ArgumentException.
        /// </summary>
        internal void add(string sOriginalGroup, string sOriginalName, string sMappedGroup, string sMappedName, bool bCopy)
        {
            SingleMapping sm = new SingleMapping();
            sm.originalGroup = sOriginalGroup;
            sm.originalName = sOriginalName;
            sm.mappedGroup = sMappedGroup;
            sm.mappedName = sMappedName;
            sm.copy = bCopy;
            original2mapping.Add(getMapKey(sm), sm);
        }

        internal void add(SingleMapping mapping)
        {
            add(mapping.originalGroup, mapping.originalName, mapping.mappedGroup, mapping.mappedName, mapping.copy);
        }

        /// <summary>
        /// Key built from the original side only, so the mapped target does not affect lookup.
        /// </summary>
        internal string getMapKey(SingleMapping mapping)
        {
            return GuidGenerator.getKeyTwoPart(mapping.originalGroup, mapping.originalName);
        }

        /// <summary>
        /// Adds an identity entry (original equals mapped, copy false) for each instance parameter
        /// of ParamNameMapper whose group/name key the table lacks; type parameters are skipped.
        /// Example: a table mapping only A gains B→B for a known parameter B.
        /// </summary>
        private void fillWithMissingSharedParams()
        {
            // Snapshot of the keys present before filling. Keys added during the loop are not in
            // it, so the Add below is wrapped in a catch.
            Dictionary<string, SingleMapping> shallowCopy = new Dictionary<string, SingleMapping>();
            foreach (var item in this.Original2Mapping)
            {
                shallowCopy.Add(item.Key, item.Value);
            }

            foreach (ParamEntity p in ParamNameMapper.getInstance().paramEntities.Values)
            {
                if (!p.bIsTypeParam)
                {
                    string key = GuidGenerator.getKeyTwoPart(p.getGroup().sGroupName, p.sParamName);

                    if (!shallowCopy.ContainsKey(key))
                    {
                        SingleMapping mapping = new SingleMapping();
                        mapping.originalGroup = p.getGroup().sGroupName;
                        mapping.originalName = p.sParamName;
                        mapping.mappedGroup = p.getGroup().sGroupName;
                        mapping.mappedName = p.sParamName;
                        mapping.copy = false;

                        try
                        {
                            this.Original2Mapping.Add(getMapKey(mapping), mapping);
                        }
                        catch (ArgumentException e)
                        {
                            //Already existent. Hopefully there aren't case insensitive double names.
                            //Ignoring exception
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One row of a table: an original shared parameter and the group/name it is mapped to, plus
    /// computed flags and brushes for display.
    /// </summary>
    public class SingleMapping
    {
        /// <summary>
        /// Data type of the matching ParamNameMapper entity as text, found by a linear search on
        /// original group and name; blank when none matches.
        /// </summary>
        public string paramType
        {
            get
            {
                foreach (var item in ParamNameMapper.getInstance().paramEntities.Values)
                {
                    if (item.sGroupName == this.originalGroup && item.sParamName == this.originalName)
                    {
                        return item.dataType.ToString();
                    }
                }

                return "";
            }
        }

        public string originalGroup { get; set; }
        public string originalName { get; set; }
        public string mappedGroup { get; set; }
        public string mappedName { get; set; }
        public bool copy { get; set; }

        /// <summary>
        /// True when the target is empty or equals the original, e.g. A/B→A/B.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return IsEmpty || (originalGroup == mappedGroup && originalName == mappedName);
            }
        }

        /// <summary>
        /// Empty when either the mapped group or the mapped name is null or empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return String.IsNullOrEmpty(mappedGroup) || String.IsNullOrEmpty(mappedName);
            }
        }

        /// <summary>
        /// Lists the reasons an invalid entry is rejected, one per line; Trim removes the leading
        /// line breaks. A valid entry gives null, so no tooltip shows.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string ret = "";

                if (IsInvalid)
                {
                    ret += "\r\n";
                    if (IsInPelrivioParamGroupOrParam)
                    {
                        ret += "\r\nDer gewählte Zielparameter ist ein pelriVio-Parameter. Bitte wählen Sie einen anderen Namen.";
                    }

                    if (IsExisting && IsWrongParamType)
                    {
                        ret += "\r\nDer gewählte Zielparameter hat einen unpassenden Typ.";
                    }
                }

                if (ret == "")
                {
                    return null;
                }

                return ret.Trim();
            }
        }

        /// <summary>
        /// Checks only mappedName, case-insensitively, against all known parameter entities; the
        /// mapped group plays no part.
        /// </summary>
        public bool IsInPelrivioParamGroupOrParam
        {
            get
            {
                return ParamNameMapper.getInstance().getParamEntityByNameCaseInsensitive(mappedName) != null;
            }
        }

        /// <summary>
        /// Set from outside; this class never computes them.
        /// </summary>
        public bool IsExisting { get; set; }
        public bool IsWrongParamType { get; set; }

        /// <summary>
        /// An entry is invalid only when it changes the target and either hits an existing
        /// parameter of the wrong type or uses a name ParamNameMapper already knows.
        /// </summary>
        public bool IsInvalid
        {
            get
            {
                return (!IsDefault && !IsEmpty && ((IsExisting && IsWrongParamType) || IsInPelrivioParamGroupOrParam));
            }
        }

        /// <summary>
        /// Invalid entries get a fixed warning brush in both states; otherwise the system control
        /// and highlight brushes are used. A new brush is built on each get.
        /// </summary>
        public object BackgroundColorDeselected
        {
            get
            {
                if (this.IsInvalid)
                {
                    return (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#D37C7C");
                }
                return SystemColors.ControlBrush;
            }
        }

        public object BackgroundColorSelected
        {
            get
            {
                if (this.IsInvalid)
                {
                    return (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#D37C7C");
                }
                return SystemColors.HighlightBrush;
            }
        }

        public object ForegroundColorDisabled
        {
            get
            {
                return (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#777");
            }
        }

        public object ForegroundColor
        {
            get
            {
                return (SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#000000");
            }
        }

        /// <summary>
        /// Bold marks entries that differ from their default.
        /// </summary>
        public FontWeight MyFontWeight
        {
            get
            {
                if (!IsDefault && !IsEmpty)
                {
                    return FontWeights.Bold;
                }
                return FontWeights.Normal;
            }
        }

        /// <summary>
        /// Copies only the five stored values; IsExisting and IsWrongParamType start false on the
        /// clone.
        /// </summary>
        public SingleMapping getClone()
        {
            return new SingleMapping()
            {
                originalGroup = originalGroup,
                originalName = originalName,
                mappedGroup = mappedGroup,
                mappedName = mappedName,
                copy = copy
            };
        }

        /// <summary>
        /// Fixed-width text row: four right-aligned 40-character columns, then copy and IsDefault
        /// as 6-character "true"/"false" columns.
        /// </summary>
        public string toString()
        {
            return String.Format("{0,40} {1,40} {2,40} {3,40} {4, 6} {5, 6}", originalGroup, originalName, mappedGroup, mappedName, copy ? "true" : "false", IsDefault ? "true" : "false");
        }

        /// <summary>
        /// Returns to the identity mapping with copy off, which makes IsDefault true.
        /// </summary>
        public void reset()
        {
            this.mappedGroup = originalGroup;
            this.mappedName = originalName;
            this.copy = false;
        }
    }
}
