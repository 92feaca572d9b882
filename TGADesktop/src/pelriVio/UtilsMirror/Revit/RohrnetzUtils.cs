using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.DataStorage;

namespace pelriVio.UtilsMirror.Revit
{
	public class RohrnetzUtils
	{
		// ============================================================
		// ENUM
		// ============================================================

		public enum BlocknameMap
		{
			/// <summary>
			/// Sentinel for an unknown map; getBlocknameMapString returns null for it, so
			/// registration is skipped.
			/// </summary>
			Invalid = -1,

			// Achtung: Werte nummerieren ab 0 fortlaufend
			// (wird direkt an Python weitergegeben)
			LINEAR_BLOCKNAMEMAP_HZ = 0,
			LINEAR_BLOCKNAMEMAP_TW,
			LINEAR_BLOCKNAMEMAP_AW,
			LINEAR_BLOCKNAMEMAP_LU,
			LINEAR_BLOCKNAMEMAP_GS,
		};

		/// <summary>
		/// Gives the storage key under which each map is kept in the document; any value outside
		/// the listed cases yields null.
		/// </summary>
		private static string getBlocknameMapString(BlocknameMap blocknameMap)
		{
			switch (blocknameMap)
			{
				case BlocknameMap.LINEAR_BLOCKNAMEMAP_HZ:
					return "LINEAR_BLOCKNAMEMAP_HZ";
				case BlocknameMap.LINEAR_BLOCKNAMEMAP_TW:
					return "LINEAR_BLOCKNAMEMAP_TW";
				case BlocknameMap.LINEAR_BLOCKNAMEMAP_AW:
					return "LINEAR_BLOCKNAMEMAP_AW";
				case BlocknameMap.LINEAR_BLOCKNAMEMAP_LU:
					return "LINEAR_BLOCKNAMEMAP_LU";
				case BlocknameMap.LINEAR_BLOCKNAMEMAP_GS:
					return "LINEAR_BLOCKNAMEMAP_GS";
				default:
					return null;
			}
		}

		/// <summary>
		/// Reads a string variable from the document's extensible storage. If it is absent, an
		/// empty entry is written first and read back, so a first call creates the storage and
		/// yields "" with true.
		/// </summary>
		private static bool getVar(Document doc, string sVarName, out String sValue)
		{
			sValue = "";

			string sResult = ExtensibleStorageManager.getStringFromDocument(doc, sVarName);
			if (sResult != null)
			{
				sValue = sResult;
				return true;
			}

			// Hat nicht funktioniert, also erstellen wir die Schema:
			ExtensibleStorageManager.appendToDocument(doc, sVarName, "");

			sResult = ExtensibleStorageManager.getStringFromDocument(doc, sVarName);
			if (sResult != null)
			{
				sValue = sResult;
				return true;
			}
			return false;
		}

		private static bool setVar(Document doc, string sVarName, string sValue)
		{
			return ExtensibleStorageManager.appendToDocument(doc, sVarName, sValue);
		}

		private static Dictionary<string, string> parseStringToMap(string sMap)
		{
			Dictionary<string, string> sRet = new Dictionary<string, string>();

			// Stored format is "family;name|||family;name|||". RemoveEmptyEntries drops the
			// trailing empty piece after the last separator.
			string[] snDataUnparsed = sMap.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var s in snDataUnparsed)
			{
				// The last ';' splits key from value, so a family name may contain ';' but the
				// mapped name may not. Entries without ';' are dropped.
				int iSeperatorPos = s.LastIndexOf(';');
				if (iSeperatorPos >= 0)
				{
					string sFamilyName = s.Substring(0, iSeperatorPos);
					string sBlocknameToInsert = s.Substring(iSeperatorPos + 1);
					// On duplicate keys in the stored string the first occurrence wins.
					if (!sRet.ContainsKey(sFamilyName))
						sRet.Add(sFamilyName, sBlocknameToInsert);
				}
			}

			return sRet;
		}

		/// <summary>
		/// Inverse of parseStringToMap; every entry is followed by "|||", e.g. {A:X, B:Y} gives
		/// "A;X|||B;Y|||".
		/// </summary>
		private static string formatMapToString(Dictionary<string, string> mpFamilyNameToTecInsName)
		{
			string sRet = "";

			foreach (var item in mpFamilyNameToTecInsName)
				sRet += (item.Key + ";" + item.Value + "|||");

			return sRet;
		}

		// ============================================================
		// HAUPTFUNKTIONEN
		// ============================================================

		/**
		 *	Beispiel: registerFamilyWithTecInsName(LINEAR_BLOCKNAMEMAP_HZ, "some valve type":, "ABSPERRVENTIL_HBS_RGEB")
		 * -> Wenn nun also der Enum LINEAR_BLOCKNAMEMAP_HZ an Python übergeben wird, sorgt das dafür, dass die Familie "some valve type"
		 * _außerhalb_ von Revit mit dem Namen "ABSPERRVENTIL_HBS_RGEB" in Revit verknüpft wird.
		 *
		 */
		public static void registerFamilyWithTecInsName(Document doc, RohrnetzUtils.BlocknameMap blocknameMap, String familyName, String tecInsName)
		{
			// "|||" is the entry separator of the stored string, so it is stripped from both names
			// to keep the format parseable.
			familyName = familyName.Replace("|||", "");
			tecInsName = tecInsName.Replace("|||", "");

			string sVarName = getBlocknameMapString(blocknameMap);

			// An unknown map or a name that is empty after stripping leaves the stored map
			// unchanged.
			if (string.IsNullOrEmpty(sVarName) || string.IsNullOrEmpty(familyName) || string.IsNullOrEmpty(tecInsName))
				return;

			string sValueFromExtStorage = "";

			// Extensible Storage für diese Dokument holen mit dem namen sVarName 
			// Hinweis: gibt einfach einen leeren String, wenn sVarName nicht existiert
			if (!getVar(doc, sVarName, out sValueFromExtStorage))
				return;

			// Read, change one key, write the whole map back: the mapping for an existing family
			// is overwritten, other entries are kept.
			Dictionary<string, string> mpFamilyNameToTecInsName = parseStringToMap(sValueFromExtStorage);

			// Gewünschte Familie mit aktueller Tec Instance Namen Verknüpfen:
			if (!mpFamilyNameToTecInsName.ContainsKey(familyName))
				mpFamilyNameToTecInsName.Add(familyName, tecInsName);
			else
				mpFamilyNameToTecInsName[familyName] = tecInsName;

			// und das ganze als String zurück in den ExtensibleStorage schreiben:
			string sNewValueToWriteToExtStorage = formatMapToString(mpFamilyNameToTecInsName);
			setVar(doc, sVarName, sNewValueToWriteToExtStorage);
		}
	}
}
