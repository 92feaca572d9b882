/*
 * Finds a family, or one type of a family, already present in a Revit document. If it is absent,
 * the file is loaded from Support\Revit Families\<version> beside the calling add-in, falling back
 * to the folder of the previous version. Loading runs inside a LinTransaction from
 * TransactionManager.getTransaction, which is committed before the using block disposes it.
 * FindFamilyFile searches separately: when a file is missing from a directory, it rewrites a
 * year-like path segment downwards to look in folders of earlier versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
    public class FamilyLoader
    {
        public static Family loadRevitFamilyFromSupportFolder(string familyName, Document doc)
        {
            // GetCallingAssembly here captures this overload's caller, so the Support folder is
            // looked for beside that add-in. No load options are passed.
            return loadRevitFamilyFromSupportFolder(familyName, doc, null, Assembly.GetCallingAssembly());
        }
        public static Family loadRevitFamilyFromSupportFolder(string familyName, Document doc, IFamilyLoadOptions familyLoadOptions, Assembly callingAssembly = null)
        {
            List<Family> foundFamilies = new List<Family>(new FilteredElementCollector(doc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .Where(e =>
                {
                    // Names are compared with StringUtils.equalsNoCase, unlike the exact Equals in
                    // loadRevitFamilySymbolFromSupportFolder.
                    return StringUtils.equalsNoCase(e.Name, familyName);
                }));
            if (foundFamilies.Count > 0)
            {
                // If several families match, the first one the collector returns is used, and
                // nothing is loaded.
                return foundFamilies.First();
            }
            string rvtVersion = doc.Application.VersionNumber;
            // For example, "2021" gives "2020". uint.Parse throws if the version is not numeric.
            string rvtPreviousVersion = (uint.Parse(rvtVersion) - 1) + "";
            // The folder is taken from the calling assembly (the overload above passes its own
            // caller), so the Support folder has to sit next to whichever add-in calls this method.
            string assemblyFolder = Path.GetDirectoryName((callingAssembly ?? Assembly.GetCallingAssembly()).Location);
            string supportFolder = Path.Combine(assemblyFolder, "Support");
            // For example: Support\Revit Families\2021\Name.rfa, then Support\Revit
            // Families\2020\Name.rfa.
            string familyFile = Path.Combine(supportFolder, "Revit Families", rvtVersion, familyName + ".rfa");
            if (!File.Exists(familyFile))
            {
                familyFile = Path.Combine(supportFolder, "Revit Families", rvtPreviousVersion, familyName + ".rfa");
            }
            if (!File.Exists(familyFile))
            {
                return null;
            }
            Family family = null;
            // If the document already has a registered transaction, getTransaction returns that
            // one and raises its count instead of starting a new one.
            using (LinTransaction trans = TransactionManager.getTransaction(doc, string.Format("{0}: {1}", "Familie laden", familyName), true))
            {
                if (familyLoadOptions == null)
                {
                    // The bool returned by LoadFamily is ignored. The method returns whatever the
                    // out parameter holds.
                    doc.LoadFamily(familyFile, out family);
                }
                else
                {
                    doc.LoadFamily(familyFile, familyLoadOptions, out family);
                }
                trans.commit(false);
            }
            return family;
        }
        public static FamilySymbol loadRevitFamilySymbolFromSupportFolder(String familyName, String typeName, Document doc)
        {
            // Both the type name and the family name must match exactly, with case-sensitive
            // Equals.
            List<FamilySymbol> foundFamilies = new List<FamilySymbol>(new FilteredElementCollector(doc)
            .OfClass(typeof(FamilySymbol))
            .Cast<FamilySymbol>()
            .Where(e =>
            {
                return e.Name.Equals(typeName) && e.Family.Name.Equals(familyName);
            }));
            if (foundFamilies.Count > 0)
            {
                return foundFamilies.First();
            }
            string rvtVersion = doc.Application.VersionNumber;
            string rvtPreviousVersion = (uint.Parse(rvtVersion) - 1) + "";
            // Unlike the family loader, this takes its own caller's assembly directly. It has no
            // overload that forwards one.
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            string supportFolder = Path.Combine(assemblyFolder, "Support");
            string familyFile = Path.Combine(supportFolder, "Revit Families", rvtVersion, familyName + ".rfa");
            if (!File.Exists(familyFile))
            {
                familyFile = Path.Combine(supportFolder, "Revit Families", rvtPreviousVersion, familyName + ".rfa");
            }
            if (!File.Exists(familyFile))
            {
                return null;
            }
            using (LinTransaction trans = TransactionManager.getTransaction(doc, string.Format("{0}: {1}", "Familie laden", familyName), true))
            {
                // This overload loads every type in the file and returns no element, so the types
                // are collected again below.
                doc.LoadFamily(familyFile);
                trans.commit(false);
            }
            foundFamilies = new List<FamilySymbol>(new FilteredElementCollector(doc)
            .OfClass(typeof(FamilySymbol))
            .Cast<FamilySymbol>()
            .Where(e =>
            {
                return e.Name.Equals(typeName) && e.Family.Name.Equals(familyName);
            }));
            if (foundFamilies.Count == 0)
            {
                // Null here means the file was loaded but has no type with the requested name.
                return null;
            }
            return foundFamilies.First();
        }
        /// <summary>
        /// Returns true with the full path in sFamilyFile when the file is found. On failure it
        /// returns false, and sFamilyFile holds only the file name with ".rfa" added.
        /// </summary>
        public static bool FindFamilyFile(UIApplication uiApp, string sFamiliesDir, string sFamilyName, out string sFamilyFile)
        {
            string sDir = sFamiliesDir;
            {
                // A name without an extension gets ".rfa". A name like "Valve.v2" already counts
                // as having one and is left as it is.
                if (!Path.HasExtension(sFamilyName))
                    sFamilyName += ".rfa";
                sFamilyFile = sFamilyName;
                while (true)
                {
                    string sFilePathName = Path.Combine(sDir, sFamilyName);
                    if (File.Exists(sFilePathName))
                    {
                        if (sFamiliesDir == sDir)
                        {
                            sFamilyFile = sFilePathName;
                            return true;
                        }
                        else
                        {
                            // This is reached when the file was found in a directory of an earlier
                            // version. The check repeats the File.Exists above.
                            sFamilyFile = sFilePathName;
                            return File.Exists(sFamilyFile);
                        }
                    }

                    // The last path segment is taken as the version. For "…\Families\2021" it is
                    // "2021".
                    string sDirName = Path.GetFileName(sDir);
                    if (sDirName.IndexOf('2') < 0)
                    {
                        // If the last segment has no '2', the path is scanned for a "\<year>\"
                        // segment. The scan runs from the application's version (2021 when uiApp
                        // is null) down to 2017. For "…\2021\Families", sDirName becomes "2021".
                        for (int iVer = uiApp != null ? int.Parse(uiApp.Application.VersionNumber) : 2021; iVer >= 2017; iVer--)
                        {
                            if (sDir.Contains(string.Format(@"\{0}\", iVer)))
                            {
                                sDirName = iVer.ToString();
                                break;
                            }
                        }
                        // GetFileName gives an empty string for a path ending in a separator. If
                        // no year was found either, the search stops.
                        if (string.IsNullOrEmpty(sDirName))
                        {
                            break;
                        }
                    }
                    int iPrevVer;
                    // A segment that contains '2' but is not a number, such as "Lib2", ends the
                    // search.
                    if (!int.TryParse(sDirName, out iPrevVer))
                        break;
                    iPrevVer -= 1;
                    // Folders are tried down to 2015. Starting from 2021, the search checks 2021,
                    // 2020, … 2015, and then stops with false.
                    if (iPrevVer < 2015)
                        break;
                    // Replace changes every occurrence of that text in the path, not only the
                    // segment that was matched.
                    sDir = sDir.Replace(sDirName, iPrevVer.ToString());
                }
            }

            return false;
        }
    }
}
