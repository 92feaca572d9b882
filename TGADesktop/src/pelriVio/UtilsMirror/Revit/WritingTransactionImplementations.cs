/*
 * Provides three fluent writers built on WritingTransaction_v2 that queue parameter writes. The
 * first adds definitions to one family document, the second collects external definitions by name
 * only, and the third attaches values to individual elements. Most add methods return without
 * queuing while the inherited invalid-state or invalid-target flag is set. Otherwise they append a
 * ParamToBeWritten to a WritingTransactionDataStructure made for the writer's mode. That structure
 * keeps entries per document and element, per family document, or in a flat list. It offers a
 * plain walk, a nested three-level walk and a delete-while-iterating walk, and each walk reads the
 * store that matches the mode.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters;
using pelriVio.UtilsMirror.Revit.Exceptions;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TGADesktop.telreTor;

namespace pelriVio.UtilsMirror.Revit
{
	// Writes data into shared parameters. All shared parameters are internal definitions, i.e. bound to categories.
	// As such, they are stored in rfa files and only visible in the Revit instance that opens the family containing these parameters.
	// They are slow (the whole family has to be opened and reloaded), but they can be bound to categories, which is great for reading, scheduling etc.
	public class WritingTransaction_InternalDefs : WritingTransaction_v2
	{
		/// <summary>
		/// A document that is not a family document or is not modifiable sets the invalid state, so
		/// the addParam overloads then queue nothing; mode and data structure are still set up.
		/// </summary>
		public WritingTransaction_InternalDefs(UIApplication uiApp, Document familyDoc)
			: base(uiApp)
		{
			curFamilyDocument = familyDoc;
			if (!familyDoc.IsFamilyDocument || !familyDoc.IsModifiable)
				setInvalidState();
			curWritingMode = EWritingMode.eInternalDefs;
			data = new WritingTransactionDataStructure(curWritingMode);
		}

		public WritingTransaction_InternalDefs addParam(string sName, pelriVio.UtilsMirror.General.Enums.EUnit eUnit = pelriVio.UtilsMirror.General.Enums.EUnit.eUnitText, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			if (bInvalidTarget || bInvalidState)
				return this;
			// Name-only overloads pass an empty Guid, ParameterType.Invalid and
			// BuiltInParameterGroup.INVALID, leaving type and group unspecified.
			return addParam(sName, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eTypeOrInstance);
		}
		public WritingTransaction_InternalDefs addParam(SharedParamDefs.EParams param, pelriVio.UtilsMirror.General.Enums.EUnit eUnit = pelriVio.UtilsMirror.General.Enums.EUnit.eUnitText, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			if (bInvalidTarget || bInvalidState)
				return this;
			// The enum member's name becomes the parameter name.
			return addParam(param.ToString(), Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eTypeOrInstance);
		}

		public WritingTransaction_InternalDefs addParam(string sName, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup, pelriVio.UtilsMirror.General.Enums.EUnit eUnit, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			// e.g. GetSpec(ParameterType.Text) contains UnitType.UT_Undefined as well as UnitType.UT_Text
			// e.g. GetSpec(ParameterType.Number) contains UnitType.UT_Undefined as well as UnitType.UT_Number

			if (bInvalidTarget || bInvalidState)
				return this;
			var paramToAdd = new ParamToBeWritten(SharedParamDefs.ParamGroups.THIRD_PARTY, sName, "0", guid, paramType, builtInParameterGroup, "", eUnit, ETypeOrInstance.eDefault, ECreationMode.eCreate); // internal defs will allow only "0" as value, because we can't have parameters of different types with the same name and we use this for planHatchPatternOverride/cutHatchPatternOverride/drawingHatchPatternOverride etc.
			// The constructor received eDefault and eCreate; only the type-or-instance choice is
			// replaced here, so creation mode stays eCreate.
			paramToAdd.typeOrInstanceParameter = eTypeOrInstance;
			this.appendParamToBeWritten(paramToAdd);
			return this;
		}

		public WritingTransaction_InternalDefs addParam(Parameter p, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			if (bInvalidTarget || bInvalidState)
				return this;
			var paramToAdd = new ParamToBeWritten(p);
			paramToAdd.typeOrInstanceParameter = eTypeOrInstance;
			this.appendParamToBeWritten(paramToAdd);
			return this;
		}

		private bool appendParamToBeWritten(ParamToBeWritten paramToBeWritten)
		{
			if (paramToBeWritten == null)
			{
				return false;
			}
			// Every entry goes under curFamilyDocument, the document given to the constructor, so
			// this writer fills a single list.
			if (!data.familyDocs2paramInfos.TryGetValue(curFamilyDocument, out var value))
			{
				value = new List<ParamToBeWritten>();
				data.familyDocs2paramInfos.Add(curFamilyDocument, value);
			}
			value.Add(paramToBeWritten);
			// Once any queued entry is eCreateIfTagUsesIt, bTagsAreRelevant stays true for the
			// rest of the transaction.
			bTagsAreRelevant = bTagsAreRelevant || paramToBeWritten.creationMode == ECreationMode.eCreateIfTagUsesIt;
			return true;
		}

		public WritingTransaction_InternalDefs viaProNode(ProNode sharedParamsProNode, bool dontWriteLinParams = false, IList<string> onlyThoseParameterNames = null)
		{
			viaProNodeInternal(sharedParamsProNode, dontWriteLinParams, onlyThoseParameterNames);
			return this;
		}
	}


	// Writes data into family parameters, AKA external definitions.
	// External definitions are stored in the map file that usually resides on the server. 
	// As such, they should be visible to all Revit instances. They are not visible in families that don`t have them as parameters.
	// Pro: any document can be updated, linked or not. Con: All families including base view templates have to be updated?
	// That is really the same with the internal defs. The advantage of internal defs is that 1. they are much faster and 2. We easily can see the data in the editor.

	
	public class WritingTransaction_ExternalDefs : WritingTransaction_v2
	{
		public WritingTransaction_ExternalDefs(UIApplication uiApp)
			: base(uiApp)
		{
			// No document is bound in this mode; entries go into the flat allParamInfos list.
			curWritingMode = EWritingMode.eExternalDefs;
			data = new WritingTransactionDataStructure(curWritingMode);
		}

		public WritingTransaction_ExternalDefs addExternalDefinition(string sParamName)
		{
			// Only a name is recorded: empty value, empty Guid, invalid type and group, undefined
			// unit. There is no invalid-state check here, and the list accepts the same name more
			// than once.
			var paramToAdd = new ParamToBeWritten(SharedParamDefs.ParamGroups.THIRD_PARTY, sParamName, "", Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, "", pelriVio.UtilsMirror.General.Enums.EUnit.eUnitUndefined, ETypeOrInstance.eDefault, ECreationMode.eCreate);
			data.allParamInfos.Add(paramToAdd);
			return this;
		}
	}


	// Write to any element - Revit or generated by cad conversion.

	public class WritingTransaction_ToElement : WritingTransaction_v2
	{
		public WritingTransaction_ToElement(UIApplication uiApp)
			: base(uiApp)
		{
			curWritingMode = EWritingMode.eToElement;
			data = new WritingTransactionDataStructure(curWritingMode);
		}

		public WritingTransaction_ToElement toElement(string idOrUniqueIdOfElement)
		{
			if (bInvalidState)
				return this;
			// The string may be an element id or a UniqueId and is looked up from the active
			// document, including linked documents. On a miss, the target is marked invalid and
			// addParam calls are ignored until a later toElement succeeds.
			Element linElement = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(uiApp.ActiveUIDocument.Document, idOrUniqueIdOfElement);
			if (linElement == null || !linElement.IsValidObject)
			{
				setInvalidTarget(idOrUniqueIdOfElement);
				return this;
			}
			// A successful call clears an earlier invalid target, so one missing element does not
			// block the following ones.
			bInvalidTarget = false;
			// The found element's own document is kept, which is not necessarily the active one.
			curDocument = linElement.Document;
			curElementId = linElement.Id;
			return this;
		}

		public WritingTransaction_ToElement toElement(ElementId elemId) {
			if (bInvalidState)
				return this;
			// This overload looks the id up only in the active document.
			Element linElement = uiApp.ActiveUIDocument.Document.GetElement(elemId);
			if (linElement == null || !linElement.IsValidObject) {
				setInvalidTarget(elemId);
				return this;
			}
			bInvalidTarget = false;
			curDocument = uiApp.ActiveUIDocument.Document;
			curElementId = elemId;
			return this;
		}

		public WritingTransaction_ToElement addParam(string sName, string sValue, pelriVio.UtilsMirror.General.Enums.EUnit eUnit = pelriVio.UtilsMirror.General.Enums.EUnit.eUnitText, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			if (bInvalidTarget || bInvalidState)
				return this;
			return this.addParam(sName, sValue, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eCreationMode, eTypeOrInstance);
		}

		public WritingTransaction_ToElement addParam(SharedParamDefs.EParams param, string sValue, pelriVio.UtilsMirror.General.Enums.EUnit eUnit = pelriVio.UtilsMirror.General.Enums.EUnit.eUnitText, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			if (bInvalidTarget || bInvalidState)
				return this;
			return addParam(param.ToString(), sValue, Guid.Empty, ParameterType.Invalid, BuiltInParameterGroup.INVALID, eUnit, eCreationMode, eTypeOrInstance);
		}

		public WritingTransaction_ToElement addParam(string sName, string sValue, Guid guid, ParameterType paramType, BuiltInParameterGroup builtInParameterGroup, pelriVio.UtilsMirror.General.Enums.EUnit eUnit, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			//e.g. GetSpec(ParameterType.Text) contains UnitType.UT_Undefined as well as UnitType.UT_Text
			//e.g. GetSpec(ParameterType.Number) contains UnitType.UT_Undefined as well as UnitType.UT_Number

			if (bInvalidTarget || bInvalidState)
				return this;
			// Entries are dropped while no toElement call has set a target.
			if (curDocument == null || curElementId == null) {
				return this;
			}
			var paramToAdd = new ParamToBeWritten(SharedParamDefs.ParamGroups.THIRD_PARTY, sName, sValue, guid, paramType, builtInParameterGroup, "", eUnit, ETypeOrInstance.eDefault, ECreationMode.eCreate);
			paramToAdd.typeOrInstanceParameter = eTypeOrInstance;
			// Creation mode and type-or-instance are applied after construction, overriding the
			// eCreate and eDefault given to the constructor.
			paramToAdd.creationMode = eCreationMode;
			this.appendParamToBeWritten(paramToAdd);
			return this;
		}

		public WritingTransaction_ToElement addParam(Parameter p, ECreationMode eCreationMode = ECreationMode.eCreate, ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault) {
			if (bInvalidTarget || bInvalidState)
				return this;
			if (curDocument == null || curElementId == null) {
				return this;
			}
			var paramToAdd = new ParamToBeWritten(p);
			paramToAdd.typeOrInstanceParameter = eTypeOrInstance;
			paramToAdd.creationMode = eCreationMode;
			this.appendParamToBeWritten(paramToAdd);
			return this;
		}

		private bool appendParamToBeWritten(ParamToBeWritten paramToBeWritten) {
			if (paramToBeWritten == null) {
				return false;
			}
			// Entries are grouped by document and then by element id, so all addParam calls after
			// one toElement land in the same list.
			if (!data.docs2elemIds2paramInfos.TryGetValue(curDocument, out var curElementData)) {
				curElementData = new Dictionary<ElementId, List<ParamToBeWritten>>();
				data.docs2elemIds2paramInfos.Add(curDocument, curElementData);
			}
			if (!curElementData.TryGetValue(curElementId, out var curParamsList)) {
				curParamsList = new List<ParamToBeWritten>();
				curElementData.Add(curElementId, curParamsList);
			}
			bTagsAreRelevant = bTagsAreRelevant || paramToBeWritten.creationMode==ECreationMode.eCreateIfTagUsesIt;
			curParamsList.Add(paramToBeWritten);
			return true;
		}

		public WritingTransaction_ToElement toElementViaProNode(ProNode sharedParamsProNode, Element elementToStoreDataTo, bool dontWriteLinParams = false, IList<string> onlyThoseParameterNames = null) {
			if (bInvalidState) {
				return this;
			}
			// An invalid element marks the target invalid and leaves curDocument and curElementId
			// as they were.
			if (elementToStoreDataTo == null || !elementToStoreDataTo.IsValidObject) {
				setInvalidTarget(elementToStoreDataTo);
				return this;
			}
			bInvalidTarget = false;

			// Sets curDocument and curElementId before the ProNode's params are appended to them;
			// the element's own document, which may be a linked one.
			curDocument = elementToStoreDataTo.Document;
			curElementId = elementToStoreDataTo.Id;
			this.viaProNodeInternal(sharedParamsProNode, dontWriteLinParams, onlyThoseParameterNames);
			return this;
		}

		/// <summary>
		/// Without an explicit id, the target comes from the ProNode's elementId attribute, whose
		/// first value is read as an id or UniqueId string. A missing attribute, an unresolved
		/// element or any exception marks the target invalid.
		/// </summary>
		public WritingTransaction_ToElement toElementViaProNode(ProNode sharedParamsProNode, ElementId elementIdToStoreDataTo = null) {
			Element elementToStoreDataTo = null;
			if (elementIdToStoreDataTo == null) {
				try
				{
					var attr = sharedParamsProNode.getAttrByName("elementId");
					if (attr == null) {
						setInvalidTarget("ProNode");
						return this;
					}
					string idOrUniqueId = attr.values[0] as string;
					var revitElement = ElementGetters.getElementWithAnyIdAlsoFromLinkedDocs(activeDocument, idOrUniqueId);
					var realElemId = revitElement?.Id;
					if (realElemId == null) {
						setInvalidTarget("proNode");
						return this;
					}
					elementIdToStoreDataTo = realElemId;
					elementToStoreDataTo = revitElement;
				}
				catch (Exception)
				{
					setInvalidTarget("proNode");
					return this;
				}
			}
			// An id given by the caller is resolved in the active document; the element found for
			// the ProNode's id is kept, also when it came from a linked document.
			elementToStoreDataTo = elementToStoreDataTo ?? this.activeDocument.GetElement(elementIdToStoreDataTo);
			// The Element overload checks for a null or invalid element, so a caller's id that is
			// missing from the active document ends as an invalid target.
			this.toElementViaProNode(sharedParamsProNode, elementToStoreDataTo);
			return this;
		}
	}




	/// <summary>
	/// Holds the queued ParamToBeWritten entries in three stores. Each walk below reads only the
	/// store that matches the writing mode fixed at construction.
	/// </summary>
	public class WritingTransactionDataStructure
	{
		/// <summary>
		/// eToElement store: document, then element id, then that element's entries.
		/// </summary>
		internal Dictionary<Document, Dictionary<ElementId, List<ParamToBeWritten>>> docs2elemIds2paramInfos = new Dictionary<Document, Dictionary<ElementId, List<ParamToBeWritten>>>();

		/// <summary>
		/// eInternalDefs store: family document to its entries, with no element level.
		/// </summary>
		internal Dictionary<Document, List<ParamToBeWritten>> familyDocs2paramInfos = new Dictionary<Document, List<ParamToBeWritten>>();
		/// <summary>
		/// eExternalDefs store: a flat list with no document or element.
		/// </summary>
		internal List<ParamToBeWritten> allParamInfos = new List<ParamToBeWritten>();

		WritingTransaction_v2.EWritingMode curWritingMode = WritingTransaction_v2.EWritingMode.eNothing;

		internal WritingTransactionDataStructure(WritingTransaction_v2.EWritingMode writingMode) {
			curWritingMode = writingMode;
		}

		/// <summary>
		/// Lazily yields each entry of the mode's store in dictionary and list order; eNothing and
		/// unknown modes yield nothing.
		/// </summary>
		internal IEnumerable<ParamToBeWritten> iterateOverAllParams()
		{
			switch (this.curWritingMode) {
				case WritingTransaction_v2.EWritingMode.eToElement: {
					foreach (var elemIds2paramInfos in docs2elemIds2paramInfos.Values) {
						foreach (var paramInfos in elemIds2paramInfos.Values)
							foreach (var paramInfo in paramInfos) {
								yield return paramInfo;
							}
					}
					break;
				}
				case WritingTransaction_v2.EWritingMode.eInternalDefs: {
					foreach (var paramInfos in familyDocs2paramInfos.Values)
						foreach (var paramInfo in paramInfos) {
							yield return paramInfo;
						}
					break;
				}
				case WritingTransaction_v2.EWritingMode.eExternalDefs: {
					foreach (var paramInfo in allParamInfos) {
						yield return paramInfo;
					}
					break;
				}
				case WritingTransaction_v2.EWritingMode.eNothing:
					break;
				default:
					break;
			}
		}

		internal ParamIterator getIterator() {
			return new ParamIterator(this);
		}

		/// <summary>
		/// The three walks share state through curElemIdDict and curParamsList. iterate_1 sets them
		/// per document, iterate_2 sets curParamsList per element, and iterate_3 reads it. They
		/// must be nested in that order and consumed lazily, or the inner walks read whichever
		/// lists were set last.
		/// </summary>
		internal class ParamIterator {
			WritingTransactionDataStructure data;
			internal Dictionary<ElementId, List<ParamToBeWritten>> curElemIdDict = null;
			internal List<ParamToBeWritten> curParamsList = null;
			public ParamIterator(WritingTransactionDataStructure data) {
				this.data = data;
			}
			internal System.Collections.Generic.IEnumerable<Document> iterate_1_OverDocs() {
				// Reset so that a new document walk does not start with lists left over from a
				// previous walk.
				this.curElemIdDict = null;
				this.curParamsList = null;
				switch (this.data.curWritingMode) {
					case WritingTransaction_v2.EWritingMode.eToElement: {
						if (this.data.docs2elemIds2paramInfos == null) {
							break;
						}
						foreach (var docKeyValue in this.data.docs2elemIds2paramInfos) {
							this.curElemIdDict = docKeyValue.Value;
							yield return docKeyValue.Key;
						}
						break;
					}
					case WritingTransaction_v2.EWritingMode.eInternalDefs: {
						if (this.data.familyDocs2paramInfos == null) {
							break;
						}
						foreach (var docKeyValue in this.data.familyDocs2paramInfos) {
							this.curParamsList = docKeyValue.Value;
							yield return docKeyValue.Key;
						}
						break;
					}
					case WritingTransaction_v2.EWritingMode.eExternalDefs: {
						// External definitions have no document; a single null is yielded so that
						// nested loops still run once.
						yield return null;
						break;
					}
					case WritingTransaction_v2.EWritingMode.eNothing:
						break;
					default:
						break;
				}
			}
			internal System.Collections.Generic.IEnumerable<ElementId> iterate_2_OverElemIds() {
				switch (this.data.curWritingMode) {
					case WritingTransaction_v2.EWritingMode.eToElement: {
						if (this.curElemIdDict == null) {
							break;
						}
						foreach (var elemIdKeyValue in this.curElemIdDict) {
							this.curParamsList = elemIdKeyValue.Value;
							yield return elemIdKeyValue.Key;
						}
						break;
					}
					case WritingTransaction_v2.EWritingMode.eInternalDefs: {
						// Family documents have no element level; a single null id lets the inner
						// loop run once over the curParamsList set in iterate_1.
						yield return null;
						break;
					}
					case WritingTransaction_v2.EWritingMode.eExternalDefs: {
						yield return null;
						break;
					}
					case WritingTransaction_v2.EWritingMode.eNothing:
						break;
					default:
						break;
				}
			}
			internal System.Collections.Generic.IEnumerable<ParamToBeWritten> iterate_3_OverParams() {
				switch (this.data.curWritingMode) {
					case WritingTransaction_v2.EWritingMode.eToElement: {
						if (this.curParamsList == null) {
							break;
						}
						foreach (var param in this.curParamsList) {
							yield return param;
						}
						break;
					}
					case WritingTransaction_v2.EWritingMode.eInternalDefs: {
						if (this.curParamsList == null) {
							break;
						}
						foreach (var param in this.curParamsList) {
							yield return param;
						}
						break;
					}
					case WritingTransaction_v2.EWritingMode.eExternalDefs: {
						// Reads the flat list directly and does not depend on the outer walks.
						foreach (var param in this.data.allParamInfos) {
							yield return param;
						}
						break;
					}
					case WritingTransaction_v2.EWritingMode.eNothing:
						break;
					default:
						break;
				}
			}
		}

		internal int getTotalNbrOfElements()
		{
			int iCount = 0;
			// Counts element ids through the onNextElemId callback; func returns false, so nothing
			// is removed. Only eToElement fires that callback, so the other modes count 0.
			iterateOverAllParamsAdvanced(false,
				(Document doc, ElementId elemId, ParamToBeWritten param) => { return false; },
				null, (ElementId elemId) => {
					iCount++;
				});
			return iCount;
		}

		internal int getTotalNbrOfParameters()
		{
			int iCount = 0;
			foreach (ParamToBeWritten paramInfo in iterateOverAllParams()) {
				iCount++;
			}
			return iCount;
		}

		/// <summary>
		/// Calls func for each entry with its document and element id, or null where the mode has
		/// none. When bIterateBackwardsAndDelete is false, entries are visited forward and nothing
		/// is removed. When it is true, they are visited from the end and each one for which func
		/// returns true is removed, so a removal never shifts an unvisited entry.
		/// </summary>
		internal void iterateOverAllParamsAdvanced(bool bIterateBackwardsAndDelete, Func<Document, ElementId, ParamToBeWritten, bool> func, Action<Document> onNextDoc = null, Action<ElementId> onNextElemId = null) {
			switch (this.curWritingMode) {
				case WritingTransaction_v2.EWritingMode.eToElement: {
					foreach (var docKeyValue in this.docs2elemIds2paramInfos) {
						Document curDoc = docKeyValue.Key;
						if (onNextDoc != null)
							onNextDoc(curDoc);
						HashSet<ElementId> emptyElemIds = new HashSet<ElementId>();
						foreach (var elemIdKeyValue in docKeyValue.Value) {
							ElementId elemId = elemIdKeyValue.Key;
							if (onNextElemId != null)
								onNextElemId(elemId);
							for (int i = elemIdKeyValue.Value.Count - 1; i >= 0; i--) {
								// i counts down, and i2 turns it back into forward order unless
								// deleting. With 3 entries and no delete, i = 2, 1, 0 gives i2 =
								// 0, 1, 2; with delete, i2 = i.
								int i2 = !bIterateBackwardsAndDelete ? elemIdKeyValue.Value.Count - 1 - i : i;
								ParamToBeWritten paramInfo = elemIdKeyValue.Value[i2];
								if (func(curDoc, elemId, paramInfo) && bIterateBackwardsAndDelete)
									elemIdKeyValue.Value.RemoveAt(i2);
							}
							// Emptied element ids are collected and removed after the loop,
							// because the dictionary cannot be changed while it is enumerated.
							if (bIterateBackwardsAndDelete && elemIdKeyValue.Value.Count == 0 && !emptyElemIds.Contains(elemIdKeyValue.Key))
								emptyElemIds.Add(elemIdKeyValue.Key);
						}
						// Only element ids are pruned; a document whose elements were all removed
						// stays as a key with an empty dictionary.
						foreach (ElementId elemId in emptyElemIds)
							docKeyValue.Value.Remove(elemId);
					}
					break;
				}
				case WritingTransaction_v2.EWritingMode.eInternalDefs: {
					foreach (var docKeyValue in this.familyDocs2paramInfos) {
						Document curDoc = docKeyValue.Key;
						if (onNextDoc != null)
							onNextDoc(curDoc);
						// Emptied family document lists stay in the dictionary.
						for (int i = docKeyValue.Value.Count - 1; i >= 0; i--) {
							int i2 = !bIterateBackwardsAndDelete ? docKeyValue.Value.Count - 1 - i : i;
							// Family document entries have no element id, so func gets null here.
							ElementId elemId = null;
							ParamToBeWritten paramInfo = docKeyValue.Value[i2];
							if (func(curDoc, elemId, paramInfo) && bIterateBackwardsAndDelete)
								docKeyValue.Value.RemoveAt(i2);
						}
					}
					break;
				}
				case WritingTransaction_v2.EWritingMode.eExternalDefs: {
					for (int i = this.allParamInfos.Count - 1; i >= 0; i--) {
						int i2 = !bIterateBackwardsAndDelete ? this.allParamInfos.Count - 1 - i : i;
						ParamToBeWritten paramInfo = this.allParamInfos[i2];
						// This mode has no document or element, so both arguments are null.
						if (func(null, null, paramInfo) && bIterateBackwardsAndDelete)
							this.allParamInfos.RemoveAt(i2);
					}
					break;
				}
				case WritingTransaction_v2.EWritingMode.eNothing:
					break;
				default:
					break;
			}
		}
	}
}
