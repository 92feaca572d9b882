/*
 * Builds the name that identifies a loaded family symbol from manufacturer, article, description,
 * accessory, drawing-file and geometry data. createId normalises the accessory list, hashes all
 * inputs together, builds three candidate ids and cleans them with cleanId. It then picks one by
 * whether a description exists, a whole-word manufacturer check against the lazily filled list,
 * and a 140-character limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
    public class LinFamilyId
    {
        /// <summary>
        /// Filled once by initManufacturers. Entries are lower case and padded with a space on each
        /// side, so they match only whole words.
        /// </summary>
        private static List<string> manufacturers;

        /// <summary>
        /// creates the id of the symbol (after it is loaded inside the revit project)
        /// the medium choice (short description and manufacturer) is used if no known manufacturer
        /// is named in both and the id is not longer than 140 characters,
        /// otherwise the fine choice (short description only) is used
        /// and if this is still too long, it is switched to the coarse choice
        /// (manufacturer and a fixed length md5-id of the medium choice)
        /// </summary>
        public static string createId(string sManufacturer, string sArticleId, string sShortDescription,
                                        string in_sAccessoryIds, string sDwgFileName, string sDwgFileNameMedium, string sDwgFileNameCoarse,
                                        string sGeometryHash)
        {
            // sort accessory ids and remove redundant ids
            string sAccessoryIds = "";
            // A duplicate makes SortedList.Add throw ArgumentException, which is swallowed, so
            // each id is kept once and in sorted order. For example, " b; a;b ;" gives "a;b".
            // in_sAccessoryIds must not be null, or Split fails.
            SortedList<string,string> dictAccessory = new SortedList<string,string>();
            foreach (string sAccessoryId in in_sAccessoryIds.Split(';'))
            {
                string sAccessoryIdTrimmed = sAccessoryId.Trim();
                try
                {
                    if (!string.IsNullOrEmpty(sAccessoryIdTrimmed))
                    {
                        dictAccessory.Add(sAccessoryIdTrimmed, sAccessoryIdTrimmed);
                    }
                }
                catch (Exception) { }
            }

            foreach (KeyValuePair<string, string> item in dictAccessory)
                sAccessoryIds += item.Key + ";";
            sAccessoryIds = sAccessoryIds.TrimEnd(';');

            // hash over all parts that define the id
            string sSeparator = "__________";
            // Every input takes part in this hash, so any change, even to a drawing file name or
            // the geometry hash, gives a different id. The separator keeps, for example,
            // ("ab","c") and ("a","bc") from joining to the same text.
            string sMd5Base32_sAllHashes = General.Cryptography.Hashing.md5Base32(sManufacturer + sSeparator
                                    + sArticleId + sSeparator
                                    + sShortDescription + sSeparator
                                    + sAccessoryIds + sSeparator
                                    + sDwgFileName + sSeparator
                                    + sDwgFileNameMedium + sSeparator
                                    + sDwgFileNameCoarse + sSeparator
                                    + sGeometryHash, 7);

            initManufacturers();

            // is one of the manufacurers contained in the two strings
            bool bContainsManufacturer = false;
            // The check needs both strings; if either is empty, no manufacturer is found.
            // Lower-casing and padding make a listed name match only as whole words, and the same
            // listed name must appear in both strings.
            if (!string.IsNullOrEmpty(sShortDescription) && !string.IsNullOrEmpty(sManufacturer))
            {
                string sShortDescriptionBlank = " " + sShortDescription.ToLower() + " ";
                string sManufacturerBlank = " " + sManufacturer.ToLower() + " ";
                foreach (string sManufacturerName in manufacturers)
                {
                    if (sShortDescriptionBlank.IndexOf(sManufacturerName) >= 0
                        && sManufacturerBlank.IndexOf(sManufacturerName) >= 0)
                    {
                        bContainsManufacturer = true;
                        break;
                    }
                }
            }

            // The fine id is description plus hash, and the medium id adds the manufacturer. The
            // coarse id is the manufacturer plus a hash of the medium id, so its length does not
            // depend on the description.
            string sIdFine = String.Format("{0} #{1}#", sShortDescription, sMd5Base32_sAllHashes);
            string sIdMedium = String.Format("{0} - {1} #{2}#", sShortDescription, sManufacturer, sMd5Base32_sAllHashes);
            string sIdCoarse = String.Format("{0} #{1}#", sManufacturer, General.Cryptography.Hashing.md5Base32(sIdMedium, 14));

            // Lengths are compared after cleaning, because cleanId can only keep or shorten a
            // string.
            cleanId(ref sIdFine);
            cleanId(ref sIdMedium);
            cleanId(ref sIdCoarse);

            // For example, a 150-character medium id falls back to the fine id if that is at most
            // 140 characters, and otherwise to the coarse id.
            if (string.IsNullOrWhiteSpace(sShortDescription))
                return sIdCoarse;
            if (!bContainsManufacturer && sIdMedium.Length <= 140)
                return sIdMedium;
            if (sIdFine.Length <= 140)
                return sIdFine;
            return sIdCoarse;
        }
        

        /// <summary>
        /// Replaces the characters Windows forbids in file names, a literal "&amp;r&amp;n" and CRLF
        /// with spaces, then collapses runs of spaces. For example, "a / b" becomes "a   b" and
        /// then "a b". A lone CR or LF and leading or trailing spaces are kept.
        /// </summary>
        private static void cleanId(ref string sId)
        {
            sId = sId.Replace('\\', ' ');
            sId = sId.Replace('/', ' ');
            sId = sId.Replace(':', ' ');
            sId = sId.Replace('*', ' ');
            sId = sId.Replace('?', ' ');
            sId = sId.Replace('"', ' ');
            sId = sId.Replace('<', ' ');
            sId = sId.Replace('>', ' ');
            sId = sId.Replace('|', ' ');
            sId = sId.Replace("&r&n", " ");
            sId = sId.Replace("\r\n", " ");
            while (sId.Contains("  "))
                sId = sId.Replace("  ", " ");
        }

        private static void initManufacturers()
        {
            if (manufacturers != null)
                return;
            // The list is built on the first call only; later calls return at once.
            manufacturers = new List<string>();
manufacturers.Add(" aba beul ");
manufacturers.Add(" arbonia ");
manufacturers.Add(" bemm ");
manufacturers.Add(" broetje ");
manufacturers.Add(" buderus ");
manufacturers.Add(" cosmo ");
manufacturers.Add(" danfoss ");
manufacturers.Add(" ebro ");
manufacturers.Add(" erico ");
manufacturers.Add(" georg fischer ");
manufacturers.Add(" grundfos ");
manufacturers.Add(" honeywell ");
manufacturers.Add(" imi hydronic ");
manufacturers.Add(" invensys ");
manufacturers.Add(" kemper ");
manufacturers.Add(" kermi ");
manufacturers.Add(" kessel ");
manufacturers.Add(" ksb ");
manufacturers.Add(" linear ");
manufacturers.Add(" magra ");
manufacturers.Add(" meibes ");
manufacturers.Add(" nussbaum ");
manufacturers.Add(" oventrop ");
manufacturers.Add(" pumo ");
manufacturers.Add(" raab ");
manufacturers.Add(" rehau ");
manufacturers.Add(" rotex ");
manufacturers.Add(" saint-gobain ");
manufacturers.Add(" hes ");
manufacturers.Add(" schako ");
manufacturers.Add(" schell ");
manufacturers.Add(" schütz ");
manufacturers.Add(" siemens ");
manufacturers.Add(" stiebel eltron ");
manufacturers.Add(" taconova ");
manufacturers.Add(" toshiba ");
manufacturers.Add(" trox ");
manufacturers.Add(" tyco ");
manufacturers.Add(" vaillant ");
manufacturers.Add(" victaulic ");
manufacturers.Add(" viega ");
manufacturers.Add(" viessmann ");
manufacturers.Add(" vogel & noot ");
manufacturers.Add(" weishaupt ");
manufacturers.Add(" wildeboer ");
manufacturers.Add(" wilo ");
manufacturers.Add(" wolf ");
manufacturers.Add(" yados ");
manufacturers.Add(" zehnder ");
        }
    }
}
