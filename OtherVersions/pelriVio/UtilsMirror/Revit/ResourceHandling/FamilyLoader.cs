using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.Revit.TransactionHandling;

using RevitBase = Autodesk.Revit;
using Autodesk.Revit.DB;
using RevitAppl = Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using System.Reflection;
using System.IO;

namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
    public class FamilyLoader
    {
        /// <summary>
        /// Loads a rfa file from the support folder
        /// </summary>
        /// <param name="familyName">name of the family (without the rfa extension), name needs to match filename</param>
        /// <param name="doc">the target revit document to load the family into</param>
        /// <returns>the just loaded family or the family that was already loaded</returns>
        public static Family loadRevitFamilyFromSupportFolder(String familyName, Document doc)
        {
            return loadRevitFamilyFromSupportFolder(familyName, doc, null, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Loads a rfa file from the support folder
        /// </summary>
        /// <param name="familyName">name of the family (without the rfa extension), name needs to match filename</param>
        /// <param name="doc">the target revit document to load the family into</param>
        /// <param name="familyLoadOptions">optional load options passed to the family loading, may be null</param>
        /// <param name="callingAssembly">the assembly beside whose Support folder the family is searched, null for the one that called this method</param>
        /// <returns>the just loaded family or the family that was already loaded</returns>
        public static Family loadRevitFamilyFromSupportFolder(String familyName, Document doc, IFamilyLoadOptions familyLoadOptions, Assembly callingAssembly = null)
        {
            #region Check if Family is already loaded
            // Family names are compared without regard to case; the first match is returned and no
            // loading happens.
            List<Family> fams = (from Family unknownFamily in new FilteredElementCollector(doc).OfClass(typeof(Family))
                                               where unknownFamily.Name.equalsNoCase(familyName)
                                               select unknownFamily).ToList();
            if (fams.Count > 0)
            {
                return fams.First();
            }
            #endregion

            #region Pfad von Familien ermitteln
            string sRevitVersion = doc.Application.VersionNumber;
            // Fallback folder for the previous release; this throws if the version number is not
            // an integer.
            string sRevitVersionOlder = ((int.Parse(sRevitVersion) - 1).ToString());

            // The support folder sits beside the assembly that called this method (or the
            // overload above), not this library.
            string sTargetFolder = Path.GetDirectoryName((callingAssembly ?? Assembly.GetCallingAssembly()).Location);
            #region Support Folder

            sTargetFolder = Path.Combine(sTargetFolder, "Support");

            #endregion

            string sFamilyPath = Path.Combine(sTargetFolder, "Revit Families", sRevitVersion, familyName + ".rfa");
            if (!File.Exists(sFamilyPath))
            {
                sFamilyPath = Path.Combine(sTargetFolder, "Revit Families", sRevitVersionOlder, familyName + ".rfa");
            }
            #endregion
            if (!File.Exists(sFamilyPath)) return null;

            // neu laden


            Family family = null;
            // Reuses any open transaction for the document, so this commit may only close one
            // level of a shared transaction.
            using (LinTransaction trans = TransactionManager.getTransaction(doc, String.Format("{0}: {1}", "Familie laden", familyName)))
            {
                if(familyLoadOptions == null)
                {
                    doc.LoadFamily(sFamilyPath, out family);
                }
                else
                {
                    doc.LoadFamily(sFamilyPath, familyLoadOptions, out family);
                }
                trans.commit(false);
            }
            // Stays null if loading failed or the family was not loaded.
            if (family != null)
                return family;

            return null;
        }


        /// <summary>
        /// Loads a rfa file from the support folder
        /// </summary>
        /// <param name="familyName">name of the family (without the rfa extension), name needs to match filename</param>
        /// <param name="typeName">name of the family type to return</param>
        /// <param name="doc">the target revit document to load the family into</param>
        /// <returns>the just loaded family or the family that was already loaded</returns>
        public static FamilySymbol loadRevitFamilySymbolFromSupportFolder(String familyName, String typeName, Document doc)
        {
            #region Check if Family is already loaded
            // Unlike the family lookup, both the type and family names are compared with case.
            List<FamilySymbol> existingFamilySymbols = (from FamilySymbol e in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                                                                      where e.Name.Equals(typeName) && e.Family.Name.Equals(familyName)
                                                                      select e).ToList();
            if (existingFamilySymbols.Count > 0)
            {
                return existingFamilySymbols.First();
            }
            #endregion

            #region Pfad von Familien ermitteln
            string sRevitVersion = doc.Application.VersionNumber;
            string sRevitVersionOlder = ((int.Parse(sRevitVersion) - 1).ToString());

            string sTargetFolder = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            #region Support Folder

            sTargetFolder = Path.Combine(sTargetFolder, "Support");

            #endregion

            string sFamilyPath = Path.Combine(sTargetFolder, "Revit Families", sRevitVersion, familyName + ".rfa");
            if (!File.Exists(sFamilyPath))
            {
                sFamilyPath = Path.Combine(sTargetFolder, "Revit Families", sRevitVersionOlder, familyName + ".rfa");
            }
            #endregion
            if (!File.Exists(sFamilyPath)) return null;

            // load family
            using (LinTransaction trans = TransactionManager.getTransaction(doc, String.Format("{0}: {1}", "Familie laden", familyName)))
            {
                // The overload without an out value is used, so the symbol is looked up again
                // afterwards by name.
                doc.LoadFamily(sFamilyPath);
                trans.commit(false);
            }

            existingFamilySymbols = (from FamilySymbol e in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                                     where e.Name.Equals(typeName) && e.Family.Name.Equals(familyName)
                                     select e).ToList();
            if (existingFamilySymbols.Count == 0)
            {
                return null;
            }
            return existingFamilySymbols.First();

        }

        /// <summary>
        /// Find any families in folder. Str should not have extension.
        /// </summary>
        public static bool FindFamilyFile(
          UIApplication uiApp,
          string sFamiliesDir,
          string sFamilyName,
          out string sFamilyFile)
        {
            var f = sFamiliesDir; // family folder
            if (!Path.HasExtension(sFamilyName))
                sFamilyName += ".rfa";
            sFamilyFile = sFamilyName;

            while (true)
            {
                var s = Path.Combine(f, sFamilyName);
                if (File.Exists(s))
                {
                    if (sFamiliesDir == f)
                    {
                        sFamilyFile = s;
                        return true;
                    }
                    else
                    {
                        sFamilyFile = s; // return the full path to family file
                        return File.Exists(sFamilyFile);
                    }
                }

                var sDirName = Path.GetFileName(f); // get folder name without full path
                // A folder name without a '2' is taken as carrying no version year, so the path is
                // searched for a "\year\" segment, counting from the running release (2021 without
                // an application) down to 2017.
                if (0 > sDirName.IndexOf('2'))
                {
                    // we expect version year in the folder name, currently, maybe in the future there are other forms of folder name, so stop the search
                    sDirName = string.Empty;
                    for (int v = uiApp != null ? int.Parse(uiApp.Application.VersionNumber) : 2021; v >= 2017; v--)
                        if (f.Contains($@"\{v}\"))
                        {
                            sDirName = $"{v}";
                            break;
                        }

                    if (string.IsNullOrEmpty(sDirName))
                        break;
                }

                // Steps one release back, for example "...\2021\..." to "...\2020\...", and stops
                // below 2015 or at a folder name that is not a year.
                int iDirName;
                if (!int.TryParse(sDirName, out iDirName))
                    break;
                iDirName -= 1; // minus 1 to see if there are such families in previous version
                if (iDirName < 2015)
                    break;
                // Replace changes every occurrence of the year text in the path, not only the
                // folder segment.
                f = f.Replace(sDirName, iDirName.ToString());
            }
            return false;
        }
    }
}
