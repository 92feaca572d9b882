/*
 * Builds a text id for a model from its manufacturer, article, description, accessory ids, drawing
 * file names and geometry hash. Accessory ids are split on ';', trimmed, deduplicated and sorted.
 * All parts are then joined with a fixed delimiter and hashed with Hashing.md5Base32. Three
 * candidate ids are formed and cleaned of certain characters by cleanId. One is chosen by whether
 * a description exists, whether description and manufacturer share a listed name, and a
 * 140-character limit.
 */
using pelriVio.UtilsMirror.General.Cryptography;
using System;
using System.Collections.Generic;

namespace pelriVio.UtilsMirror.Revit.ResourceHandling
{
	public class LinFamilyId
	{
		/// <summary>
		/// Filled once by initManufacturers on the first createId call and reused by all later
		/// calls.
		/// </summary>
		private static List<string> manufacturers = null;

		/// <summary>
		/// used to create a resource id, which is necessary to publish a new model or a new version of an existing model
		/// 
		/// </summary>
		/// <param name="sManufacturer"></param>
		/// <param name="sArticleId"></param>
		/// <param name="sShortDescription"></param>
		/// <param name="in_sAccessoryIds"></param>
		/// <param name="sDwgFileName"></param>
		/// <param name="sDwgFileNameMedium"></param>
		/// <param name="sDwgFileNameCoarse"></param>
		/// <param name="sGeometryHash"></param>
		/// <param name="bLowDetail"></param>
		public static string createId(string sManufacturer, string sArticleId, string sShortDescription, string in_sAccessoryIds, string sDwgFileName, string sDwgFileNameMedium, string sDwgFileNameCoarse, string sGeometryHash, bool bLowDetail)
		{
			string sAccessoryIds = "";

			// Key order makes the joined string independent of input order. A duplicate Add
			// throws, and the empty catch drops the repeat, so " b;a; b;" becomes "a;b".
			SortedList<string, string> slAccessories = new SortedList<string, string>();
			string[] sas = in_sAccessoryIds.Split(';');
			foreach (string s in sas)
			{
				string ss = s.Trim();
				try
				{
					if (!string.IsNullOrEmpty(ss))
						slAccessories.Add(ss, ss);
				}
				catch (Exception)
				{
				}
			}
			foreach (KeyValuePair<string, string> kvp in slAccessories)
			{
				sAccessoryIds += kvp.Key + ";";
			}
			sAccessoryIds = sAccessoryIds.TrimEnd(';');

			string sdelimiter = "__________";
			// All eight fields enter the hash in fixed order with the delimiter between them, so a
			// change to any one of them gives a different hash.
			string shashBasis = sManufacturer + sdelimiter + sArticleId + sdelimiter + sShortDescription + sdelimiter + sAccessoryIds + sdelimiter + sDwgFileName + sdelimiter + sDwgFileNameMedium + sdelimiter + sDwgFileNameCoarse + sdelimiter + sGeometryHash;
			string sHash = Hashing.md5Base32(shashBasis, 7);

			initManufacturers();

			bool bManual_ShortDescription_contains_Manufacturer = false;
			if (!string.IsNullOrEmpty(sShortDescription) &&
				!string.IsNullOrEmpty(sManufacturer))
			{
				// The padding spaces, matched by the padded list entries, make each match a whole
				// word in lower case. An entry like " kermi " does not match inside " kermit ".
				string sLowerShortDescription = " " + sShortDescription.ToLower() + " ";
				string sLowerManufacturer = " " + sManufacturer.ToLower() + " ";
				foreach (string s in manufacturers)
				{
					if (sLowerShortDescription.IndexOf(s) >= 0 &&
						sLowerManufacturer.IndexOf(s) >= 0)
					{
						bManual_ShortDescription_contains_Manufacturer = true;
						break;
					}
				}
			}

			string sLowDetailPart = bLowDetail ? " (LowDetail)" : "";

			string sId = string.Format("{0} #{1}#{2}", sShortDescription, sHash, sLowDetailPart);

			string sId_WithManufacturer = string.Format("{0} - {1} #{2}#{3}", sShortDescription, sManufacturer, sHash, sLowDetailPart);

			// This hashes the full with-manufacturer id, so it still varies with the description
			// even though the description is not shown.
			string sId_WithoutDescription = string.Format("{0} #{1}#{2}", sManufacturer, Hashing.md5Base32(sId_WithManufacturer, 14), sLowDetailPart);

			// Cleaning runs after formatting, so characters from every input are replaced, and the
			// 140-character checks below see the cleaned lengths.
			cleanId(ref sId);
			cleanId(ref sId_WithManufacturer);
			cleanId(ref sId_WithoutDescription);

			// The manufacturer is added only when the description does not already contain a
			// listed name shared with the manufacturer, and only if the result fits 140
			// characters. Otherwise the description-only id is used, and if that also exceeds 140
			// the manufacturer-plus-hash id is returned.
			if (string.IsNullOrWhiteSpace(sShortDescription))
			{
				// allow empty id for xml export without item data
				return sId_WithoutDescription;
			}
			else if ((!bManual_ShortDescription_contains_Manufacturer) &&
					sId_WithManufacturer.Length <= 140)
			{
				return sId_WithManufacturer;
			}
			else if (sId.Length <= 140)
			{
				return sId;
			}
			else
			{
				return sId_WithoutDescription;
			}
		}

		/// <summary>
		/// Replaces the nine listed characters, the literal "&amp;r&amp;n" and CRLF with spaces,
		/// then collapses runs of spaces. For example, "A/B  :C" becomes "A B   C" and then "A B
		/// C".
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

		/// <summary>
		/// Entries are lower-case and padded with spaces to match the padded lower-cased text in
		/// createId. Once the list exists, the method returns at once.
		/// </summary>
		private static void initManufacturers()
		{
			if (manufacturers != null)
				return;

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
