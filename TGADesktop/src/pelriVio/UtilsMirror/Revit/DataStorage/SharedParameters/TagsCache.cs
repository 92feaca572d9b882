/*
 * Caches, per tag family id, the names found in the string parameters of that family's text
 * elements, so each tag family is opened for editing at most once per cache. The constructor fills
 * the cache for the family of every IndependentTag in the document. The id overload of
 * getParamNames resolves the family and calls the Family overload, which builds and stores the
 * set. Each parameter string is split into names on the first kind of line break or space it
 * contains.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
	internal class TagsCache
	{
		/// <summary>
		/// The key is the tag family's element id; 503 is only the initial capacity.
		/// </summary>
		private Dictionary<ElementId, HashSet<string>> tagIdToParamNames = new Dictionary<ElementId, HashSet<string>>(503);

		private Document doc = null;

		internal TagsCache(Document doc)
		{
			if (doc == null)
			{
				throw new ArgumentNullException("doc");
			}
			this.doc = doc;
			IEnumerable<IndependentTag> tags = from tag in new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>()
													 select tag;
			foreach (IndependentTag tag in tags)
			{
				// Tags whose type is not a FamilySymbol, or whose symbol has no family, are
				// skipped.
				if (!(doc.GetElement(tag.GetTypeId()) is FamilySymbol familySymbol))
				{
					continue;
				}
				Family family = familySymbol.Family;
				if (family == null)
				{
					continue;
				}
				// Called only to fill the cache; the returned set is discarded.
				getParamNames(family);
			}
		}

		public HashSet<string> getParamNames(ElementId independentTagFamilyId)
		{
			if (independentTagFamilyId == null)
			{
				throw new ArgumentNullException("independentTagFamily");
			}
			if (!(doc.GetElement(independentTagFamilyId) is Family independentTagFamily))
			{
				// Returns null, not an empty set, when the id does not resolve to a Family.
				return null;
			}
			return getParamNames(independentTagFamily);
		}

		public HashSet<string> getParamNames(Family independentTagFamily)
		{
			HashSet<string> paramNames = null;
			// A stored null counts as a miss and is rebuilt.
			if (!tagIdToParamNames.TryGetValue(independentTagFamily.Id, out paramNames) || paramNames == null)
			{
				paramNames = new HashSet<string>();
				// The empty set is stored before the family is opened, so a failure while reading
				// leaves a partial set cached, and the next call returns it without rebuilding.
				tagIdToParamNames[independentTagFamily.Id] = paramNames;
				using (new LinTransactionInterruptor(doc))
				{
					// EditFamily opens a separate family document; it is closed without saving
					// below, so nothing is written back to the family.
					Document familyDoc = this.doc.EditFamily(independentTagFamily);
					IEnumerable<TextElement> textElements = from TextElement textElem in new FilteredElementCollector(familyDoc).OfClass(typeof(TextElement))
														  select textElem;
					foreach (TextElement textElement in textElements)
					{
						ICollection<Parameter> orderedParameters = textElement.GetOrderedParameters();
						if (orderedParameters == null || orderedParameters.Count == 0)
						{
							continue;
						}
						foreach (Parameter parameter in orderedParameters)
						{
							if (parameter == null || !parameter.HasValue)
							{
								continue;
							}
							// AsString gives null for non-string parameters, and the parser drops
							// null or whitespace text, so only string values add names.
							getAttributeNamesFromParameter(parameter.AsString(), ref paramNames);
						}
					}
					familyDoc.Close(saveModified: false);
				}
			}
			return paramNames;
		}

		private void getAttributeNamesFromParameter(string text, ref HashSet<string> sharedParamNames)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			// Only the first separator found, in the order CRLF, CR, LF, then space, is used. For
			// "A B\nC" the split is on LF and gives "A B" and "C"; a space splits only text
			// without line breaks.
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
				// Text without any separator counts as one name.
				sharedParamNames.Add(text.Trim());
			}
		}

		private string getAttributesFromSubstring(ref HashSet<string> sharedParamNames, string text, string separator)
		{
			if (string.IsNullOrWhiteSpace(text) || string.IsNullOrEmpty(separator))
			{
				return null;
			}
			// Splits from the right: the part after the last separator is added, then the text is
			// cut there. For "X Y Z" with a space as separator, this adds "Z", then "Y", then the
			// remainder "X".
			while (text.Contains(separator))
			{
				int separatorIndex = text.LastIndexOf(separator);
				if (separatorIndex >= 0 && separatorIndex < text.Length)
				{
					string piece = text.Substring(separatorIndex + separator.Length).Trim();
					if (!string.IsNullOrEmpty(piece))
					{
						sharedParamNames.Add(piece.Trim());
					}
					text = text.Remove(separatorIndex);
				}
			}
			// The remainder is added even when it trims to empty, so "\nX" adds both "X" and an
			// empty string.
			sharedParamNames.Add(text.Trim());
			return text;
		}
	}
}
