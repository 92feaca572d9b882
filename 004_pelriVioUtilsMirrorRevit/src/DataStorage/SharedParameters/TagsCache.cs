using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	/// <summary>
	/// Caches, per tag family id, the words found in the family's text elements.
	/// </summary>
	internal class TagsCache
	{
		private Dictionary<ElementId, HashSet<string>> tagIdToParamNames = new Dictionary<ElementId, HashSet<string>>(503);

		private Document doc = null;

		internal TagsCache(Document doc)
		{
			if (doc == null)
			{
				throw new ArgumentNullException("doc");
			}
			this.doc = doc;
			// Every tag in the document is resolved up front, so each tag family is opened once
			// here rather than on first lookup.
			IEnumerable<IndependentTag> enumerable = from IndependentTag tag in new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>()
													 select tag;
			foreach (IndependentTag item in enumerable)
			{
				if (!(doc.GetElement(item.GetTypeId()) is FamilySymbol familySymbol))
				{
					continue;
				}
				Family family = familySymbol.Family;
				if (family == null)
				{
					continue;
				}
				getParamNames(family);
			}
		}

		public HashSet<string> getParamNames(ElementId independentTagFamilyId)
		{
			if (independentTagFamilyId == null)
			{
				throw new ArgumentNullException("independentTagFamily");
			}
			// Ids that do not resolve to a Family give null, not an empty set.
			if (!(doc.GetElement(independentTagFamilyId) is Family independentTagFamily))
			{
				return null;
			}
			return getParamNames(independentTagFamily);
		}

		public HashSet<string> getParamNames(Family independentTagFamily)
		{
			HashSet<string> value = null;
			// The set is stored before the family is opened, so a failure while reading still
			// leaves an empty, cached entry and the family is not reopened.
			if (!tagIdToParamNames.TryGetValue(independentTagFamily.Id, out value) || value == null)
			{
				value = new HashSet<string>();
				tagIdToParamNames[independentTagFamily.Id] = value;
				// EditFamily cannot run inside an open transaction, hence the interruptor around
				// it.
				using (new LinTransactionInterruptor(doc))
				{
					// This local doc is the opened family document and shadows the field.
					Document doc = this.doc.EditFamily(independentTagFamily);
					IEnumerable<TextElement> enumerable = from TextElement textElem in new FilteredElementCollector(doc).OfClass(typeof(TextElement))
														  select textElem;
					foreach (TextElement item in enumerable)
					{
						ICollection<Parameter> orderedParameters = item.GetOrderedParameters();
						if (orderedParameters == null || orderedParameters.Count == 0)
						{
							continue;
						}
						foreach (Parameter item2 in orderedParameters)
						{
							if (item2 == null || !item2.HasValue)
							{
								continue;
							}
							string text = item2.AsString();
							getAttributeNamesFromParameter(text, ref value);
						}
					}
					// Closed without saving; the family is only read.
					doc.Close(saveModified: false);
				}
			}
			return value;
		}

		private void getAttributeNamesFromParameter(string text, ref HashSet<string> sharedParamNames)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			// Only the first separator found in this order is split on. "A B\nC" splits on "\n"
			// into "A B" and "C", and "A B" stays one entry.
			if (text.Contains("\r\n"))
			{
				text = getAttributesFromSubstring(ref sharedParamNames, text, "\r\n");
			}
			else if (text.Contains("\r"))
			{
				text = getAttributesFromSubstring(ref sharedParamNames, text, "\r");
			}
			else if (text.Contains("\n"))
			{
				text = getAttributesFromSubstring(ref sharedParamNames, text, "\n");
			}
			else if (text.Contains(" "))
			{
				text = getAttributesFromSubstring(ref sharedParamNames, text, " ");
			}
			else
			{
				sharedParamNames.Add(text.Trim());
			}
		}

		private string getAttributesFromSubstring(ref HashSet<string> sharedParamNames, string text, string separator)
		{
			if (string.IsNullOrWhiteSpace(text) || string.IsNullOrEmpty(separator))
			{
				return null;
			}
			// Peels pieces off the end: "A\nB\nC" adds "C", then "B", then "A"; empty pieces
			// between doubled separators are skipped.
			while (text.Contains(separator))
			{
				int num = text.LastIndexOf(separator);
				if (num >= 0 && num < text.Length)
				{
					string text2 = text.Substring(num + separator.Length).Trim();
					if (!string.IsNullOrEmpty(text2))
					{
						sharedParamNames.Add(text2.Trim());
					}
					text = text.Remove(num);
				}
			}
			// The remaining head is added even if it trims to empty.
			sharedParamNames.Add(text.Trim());
			return text;
		}
	}
}
