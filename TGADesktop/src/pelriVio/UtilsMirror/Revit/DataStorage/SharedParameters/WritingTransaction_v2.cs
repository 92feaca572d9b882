using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;

using System.Windows;


using System.IO;

using Autodesk.Revit.DB;

using Autodesk.Revit.UI;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using TGADesktop.telreTor;

using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;


using pelriVio.UtilsMirror.General.PrimitiveUtils;
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Enums;

using Element = Autodesk.Revit.DB.Element;
using Family = Autodesk.Revit.DB.Family;
using CategorySet = Autodesk.Revit.DB.CategorySet;
using Autodesk.Revit.DB.Events;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public abstract class WritingTransaction_v2 : IDisposable
    {

        #region members

        protected UIApplication uiApp;

        protected Document curDocument = null;
        protected ElementId curElementId = null;

        protected Document curFamilyDocument = null;

        internal EWritingMode curWritingMode = EWritingMode.eNothing;

        protected WritingTransactionDataStructure data = null;

        protected Document activeDocument = null;
        protected bool bTagsAreRelevant = false;

        protected bool bInvalidTarget = false;
        protected bool bInvalidState = false;

        private Dictionary<Document, Dictionary<ElementId, Element>> elementCache = new Dictionary<Document, Dictionary<ElementId, Element>>(); // because of performance and because the elements seem not to be in memory, but stored in a serialized form

        private bool bAlreadySubmitted = false;

        private Dictionary<Guid, ExternalDefinition> extDefsCache = new Dictionary<Guid, ExternalDefinition>();

        #endregion members

        #region typeDefs

        public enum ECreationMode { eCreate, eDontCreate, eCreateIfTagUsesIt };
        public enum ETypeOrInstance { eDefault, eInstance, eType }
        internal enum EWritingMode { eNothing, eToElement, eInternalDefs, eExternalDefs };

        #endregion typeDefs

        #region constructor
        protected WritingTransaction_v2(UIApplication uiApp)
        {
            this.uiApp = uiApp;
            activeDocument = uiApp.ActiveUIDocument.Document;
        }

        #endregion constructor

        #region protected methods

        protected void setInvalidTarget(ElementId elementId)
        {
            bInvalidTarget = true;
        }
        protected void setInvalidTarget(Element element)
        {
            bInvalidTarget = true;
        }
        protected void setInvalidTarget(string idOrUniqueId)
        {
            bInvalidTarget = true;
        }
        protected void setInvalidState()
        {
            bInvalidState = true;
        }

        private Element getElement(Document doc, ElementId elementId)
        {
            Dictionary<ElementId, Element> dElementCache = null;
            elementCache.TryGetValue(doc, out dElementCache);
            if (dElementCache == null)
            {
                dElementCache = new Dictionary<ElementId, Element>(100001);
                elementCache[doc] = dElementCache;
            }

            Element element = null;
            if (!dElementCache.TryGetValue(elementId, out element))
            {
                element = doc.GetElement(elementId);
                dElementCache[elementId] = element;
            }
            return element;
        }

        #endregion protected methods

        #region internal methods

        public void Dispose()
        {
            if (!bAlreadySubmitted)
                submit();
        }

        public bool submit()
        {
            bAlreadySubmitted = true;

            if (bInvalidState)
                return false;

            bool bInternalDefs = curWritingMode == EWritingMode.eInternalDefs;
            bool bExternalDefs = curWritingMode == EWritingMode.eExternalDefs;

            if (curWritingMode == EWritingMode.eToElement)
            {
                if (data.docs2elemIds2paramInfos.Count > 1
                    || (data.docs2elemIds2paramInfos.Count == 1
                        && !data.docs2elemIds2paramInfos.ContainsKey(activeDocument)
                    )
                )
                {
                    // Error: only documents are allowed that are opened after a cad session has been launched (Revit behavior)
                    return false;
                }
            }

            SharedParametersManager.getInstance(uiApp).enableCache();
            using (var cleaner = new ScopeCleaner(() =>
            {
                SharedParametersManager.getInstance(uiApp).disableCache();
            }))
            {
                bool bSwitchToLinearParamDefFile = !String.IsNullOrEmpty(SharedParametersManager.getRevitMainPath()) && SharedParametersManager.getSetting_WriteLinearParamsToSeparateFile();

                string oldParamDefFilePath = "";
                if (bSwitchToLinearParamDefFile)
                    oldParamDefFilePath = switchToLinearParamDefFile(uiApp); // switches param file

                createDefFileIfNecessary(uiApp);

                using (var cleaner2 = new ScopeCleaner(() =>
                {
                    if (bSwitchToLinearParamDefFile && !String.IsNullOrEmpty(oldParamDefFilePath))
                        uiApp.Application.SharedParametersFilename = oldParamDefFilePath;
                }))
                {
                    // related guids are removed from cache, when they are groups, group attributes or params
                    // for this purpose, the whole cache is read in again, when groups have to be updated
                    if (SharedParametersManager.getInstance().writingCache.isGroupsToBeReadIn())
                    {
                        SharedParametersManager.getInstance().groupsByName.Clear();
                        SharedParamDefs.initParameterGroups();

                        SharedParametersManager.getInstance().writingCache.setGroupsReadIn();
                    }


                    removeToBeIgnored();

                    fill_Guid_Category_Type_Group_TypeOrInstance_ViaLinearParameterName();
                    if (!bExternalDefs)
                    {

                        fillParamTypeFromUnit();
                        if (!bInternalDefs)
                            writeBuiltInParameters();
                        mapSharedParameters();
                        fillParamTypeFromExistingInternalDefinition();
                    }
                    fillGuid();
                    if (curWritingMode == EWritingMode.eToElement)
                        gatherParameters();

                    removeInvalid();
                    if (isParamsEmpty())
                        return true;

                    if (SharedParametersManager.getInstance().writingCache.isSharedParametersFileToBeSynced(data.iterateOverAllParams()))
                    {
                        // just do this for the affected groups, GUIDs and codes ...
                        SharedParametersManager.getInstance().syncSharedParameterFile(data.iterateOverAllParams());

                        SharedParametersManager.getInstance().writingCache.setSharedParametersFileSyncedInitially( data.iterateOverAllParams());
                    }

                    addParamsToSharedParameterFileIfNecessary();
                
                    if (bExternalDefs)
                        return true;

                    if (!bInternalDefs)
                    {
                        writeParamsToElementOrType();
                    }

                    removeParamsNotToBeCreated();
                    if (isParamsEmpty())
                        return true;

                    addParamDefinitionsToFamilies();
                    if (!bInternalDefs)
                    {
                        gatherParameters();
                        writeParamsToElementOrType();
                    }

                    if (isParamsEmpty())
                        return true;
                    return bInternalDefs || bExternalDefs;
                }
            }
        }


        private bool isParamsEmpty()
        {
            foreach (var param in data.iterateOverAllParams()) return false;
            return true;
        }

        private bool tryGetGewerkPrefix(out string gewerkPrefix)
        {
            foreach (var param in data.iterateOverAllParams())
            {
                int i1 = param.paramName.IndexOf("LIN_");
                int i2 = i1 >= 0 ? param.paramName.IndexOf("_", i1 + 4) : -1;
                if (i2 == "LIN_XX_".Length - 1)
                {
                    gewerkPrefix = param.paramName.Substring(0, i2);
                    return true;
                }
            }

            gewerkPrefix = "LIN_";
            return false;
        }

        private void removeParamsNotToBeCreated()
        {
            if (curWritingMode == EWritingMode.eToElement)
            {
                string gewerkPrefix = null;
                bool bFoundAnyExtraThanLIN_ = tryGetGewerkPrefix(out gewerkPrefix);

                if (bTagsAreRelevant)
                {
                    WritingTransactionDataStructure.ParamIterator iter = data.getIterator();
                    foreach (Document doc in iter.iterate_1_OverDocs())
                    {
                        foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                        {
                            Element element = getElement(doc, elemId);
                            if (element == null)
                                continue;

                            bool bElementHasTaggedParameters = false;

                            foreach (ParamToBeWritten param in iter.iterate_3_OverParams())
                            {
                                if (param.creationMode == WritingTransaction_v2.ECreationMode.eCreateIfTagUsesIt)
                                {
                                    bElementHasTaggedParameters = true;
                                    break;
                                }
                            }

                            if (!bElementHasTaggedParameters)
                                continue;

                            string idOrUniqueId = element.UniqueId;

                            IEnumerable<ElementId> tagFamilyIds = SharedParametersManager.getInstance(uiApp).writingCache.getTagsFamilyIds(idOrUniqueId);

                            if (tagFamilyIds == null)
                            {
                                foreach (ParamToBeWritten param in iter.iterate_3_OverParams())
                                {
                                    if (param.creationMode == WritingTransaction_v2.ECreationMode.eCreateIfTagUsesIt)
                                        param.creationMode = WritingTransaction_v2.ECreationMode.eDontCreate;
                                }
                            }
                            else
                            {
                                foreach (ElementId tagId in tagFamilyIds)
                                {
                                    HashSet<string> paramNames = SharedParametersManager.getInstance(uiApp).getTagsCache(doc).getParamNames(tagId);
                                    foreach (ParamToBeWritten param in iter.iterate_3_OverParams())
                                    {
                                        if (param.creationMode == WritingTransaction_v2.ECreationMode.eCreateIfTagUsesIt && paramNames != null && paramNames.Contains(param.paramName))
                                            param.creationMode = WritingTransaction_v2.ECreationMode.eCreate;
                                    }
                                }
                                foreach (ParamToBeWritten param in iter.iterate_3_OverParams())
                                {
                                    if (param.creationMode == WritingTransaction_v2.ECreationMode.eCreateIfTagUsesIt)
                                        param.creationMode = WritingTransaction_v2.ECreationMode.eDontCreate;
                                }
                            }
                        }
                    }
                }
            }

            data.iterateOverAllParamsAdvanced(
                true,
                (Document doc, ElementId elemId, ParamToBeWritten curParam) =>
                {
                    return curParam.creationMode == WritingTransaction_v2.ECreationMode.eDontCreate;
                }, null, null
            );
        }


        /// <summary>
        /// adds shared parameters that do not already exist to Shared-Parameter-File
        /// does not modify data-structure, parameter-informations are taken from Shared-Parameter-file, when existing already
        /// </summary>
        private void addParamsToSharedParameterFileIfNecessary()
        {
            StringBuilder sb = new StringBuilder("");

            foreach (var curParam in data.iterateOverAllParams())
            {
                Guid paramGuid = curParam.guid;

                // write new shared param into shared param file
                bool bContainsKey;
                if (!SharedParametersManager.getInstance().guid2Bool.TryGetValue(paramGuid, out bContainsKey))
                {
                    sb.AppendLine(curParam.getAsSharedParameterFileLine());
                    SharedParametersManager.getInstance().guid2Bool.Add(paramGuid, true);
                }
            }

            using (StreamWriter sw = new StreamWriter(uiApp.Application.SharedParametersFilename, true, Encoding.Unicode))
            {
                sw.Write(sb.ToString());
            }

            FileInfo fi = new FileInfo(uiApp.Application.SharedParametersFilename);
            SharedParametersManager.getInstance().latestChangeSharedParamsFile = fi.LastWriteTime;
        }

        private void setValue(Parameter existingParam, string sValue, EUnit? eUnit)
        {
            bool bParsed = true;

            if (eUnit == EUnit.eUnitUndefined)
                return;

            switch (existingParam.StorageType)
            {
                case StorageType.String:
                    if (string.IsNullOrEmpty(sValue)) sValue = "-";// needed for empty strings, because Revit does not allow setting null-values in the Project-Parameter-File
                    if (existingParam.AsString() != sValue) existingParam.Set(sValue);
                    break;
                case StorageType.Integer:
                    int iValue;
                    if (bParsed = int.TryParse(sValue, out iValue))
                        if (existingParam.AsInteger() != iValue) existingParam.Set(iValue);
                    break;
                case StorageType.ElementId:
                    int iElemId;
                    if (bParsed = int.TryParse(sValue, out iElemId))
                        if (existingParam.AsElementId() != null && existingParam.AsElementId().IntegerValue != iElemId)
                            existingParam.Set(new ElementId(iElemId));
                    break;
                case StorageType.Double:
                    double dValue = LinConvert.stringToDouble(sValue);
                    dValue = convertUnit(eUnit, existingParam, dValue);
                    if (existingParam.AsDouble() != dValue) existingParam.Set(dValue);
                    break;
            }
        }

        private void setValue(Parameter sourceParam, Parameter targetParam)
        {
            if (sourceParam.StorageType != targetParam.StorageType)
                return;
            switch (sourceParam.StorageType)
            {
                case StorageType.String:
                    if (targetParam.StorageType == StorageType.String)
                        if (targetParam.AsString() != sourceParam.AsString())
                            targetParam.Set(sourceParam.AsString());
                    break;
                case StorageType.Integer:
                    if (targetParam.StorageType == StorageType.Integer)
                        if (targetParam.AsInteger() != sourceParam.AsInteger())
                            targetParam.Set(sourceParam.AsInteger());
                    break;
                case StorageType.ElementId:
                    if (targetParam.StorageType == StorageType.ElementId)
                        if (targetParam.AsElementId() != sourceParam.AsElementId())
                            targetParam.Set(sourceParam.AsElementId());
                    break;
                case StorageType.Double:
                    if (targetParam.StorageType == StorageType.Double)
                        if (targetParam.AsDouble() != sourceParam.AsDouble())
                            targetParam.Set(sourceParam.AsDouble());

                    break;
            }
        }

        private void writeParamsToElementOrType()
        {
            if (curWritingMode != EWritingMode.eToElement)
                return;

            Dictionary<string, bool> idOfTypeParamWasSetAlready = new Dictionary<string, bool>(101); // id pro Element-Typ und GUID

            WritingTransactionDataStructure.ParamIterator iter = data.getIterator();

            foreach (Document doc in iter.iterate_1_OverDocs())
            {
                using (LinTransaction tr = TransactionManager.getTransaction(doc, i18n._TR("Objekt-Parameter ergänzen"), true))
                {
                    foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                    {
                        Element element = getElement(doc, elemId);
                        if (element == null)
                            continue;

                        for (int i = iter.curParamsList.Count - 1; i >= 0; i--)
                        {
                            ParamToBeWritten curParam = iter.curParamsList[i];

                            Parameter existingParam = curParam.targetRevitParam;

                            if (existingParam == null)
                                continue;

                            if (existingParam.IsReadOnly)
                            {
                                ElementId typeId = element.GetTypeId();
                                if (typeId != null)
                                {
                                    string idOfTypeParam = string.Format("{0}|{1}|{2}", doc.GetHashCode(), typeId, curParam.guid);
                                    if (idOfTypeParamWasSetAlready.ContainsKey(idOfTypeParam))
                                    {
                                        iter.curParamsList.RemoveAt(i);// already created
                                        continue;
                                    }

                                    Element typeElement = getElement(doc, typeId);
                                    if (typeElement != null)
                                    {
                                        existingParam = typeElement.get_Parameter(curParam.guid);
                                        if (existingParam == null)
                                            iter.curParamsList.RemoveAt(i);// removes typeParams that do not exist
                                        else
                                            idOfTypeParamWasSetAlready.Add(idOfTypeParam, true);
                                    }
                                }
                            }

                            if (existingParam == null)
                                continue;

                            try
                            {
                                if (!existingParam.IsReadOnly)
                                {
                                    if (curParam.paramEntity != null)
                                    {
                                        setValue(existingParam, curParam.sValue, curParam.eUnit);
                                    }
                                    else if (curParam.plainRevitParam != null)
                                    {
                                        setValue(curParam.plainRevitParam, existingParam);
                                    }

                                    iter.curParamsList.RemoveAt(i);// successfully created
                                }
                            }
                            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException excAntie)
                            {
                                //non-critical -> ignore
                            }
                            catch (Exception exc)
                            {
                            }
                        }
                    }
                    tr.commit(false);
                }
            }

        }

        private void addSingleParamDefinitionToFamilyIfNecessary(FamilyManager familyManager, Guid paramGuid, ExternalDefinition externalDefinition, BuiltInParameterGroup builtInParameterGroup
        , string paramName
        , string sFamilyName
        , bool bIsInstanceParam)
        {

            FamilyParameter fParam = familyManager.get_Parameter(paramGuid);

            if (fParam == null)
            {
                try
                {
                    familyManager.AddParameter(externalDefinition, builtInParameterGroup, bIsInstanceParam);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException argumentException)
                {
                    // view parameter: 
                    // An error occurred while attempting to add a view parameter to a database file editor.  View parameters cannot be added to the database file Editor.
                }
                catch (Exception exception)
                {
                    bool paramReplaced = false;
                    foreach (FamilyParameter currentParam in familyManager.GetParameters())
                    {
                        if (currentParam.Definition.Name == paramName)
                        {
                            string s = string.Format(i18n._TR("In der Familie '{0}' existiert bereits ein Parameter mit Namen '{1}'. Möchten Sie diesen ersetzen? Achtung: Alle Einträge unter diesem Parameternamen werden bei allen Instanzen dieser Familie gelöscht."), sFamilyName != null ? sFamilyName : "", currentParam.Definition.Name);

                            if (MessageBoxResult.Yes == MessageBox.Show(s, "", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes))
                            {
                                try
                                {
                                    familyManager.RemoveParameter(currentParam);
                                    familyManager.AddParameter(externalDefinition, builtInParameterGroup, bIsInstanceParam);
                                    paramReplaced = true;
                                }
                                catch (Exception excep3)
                                {
                                    paramReplaced = false;
                                    MessageBox.Show(i18n._TR("Der alte Parameter konnte nicht gelöscht werden. Vielleicht handelt es sich um einen Revit-eigenen Parameter."), "", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void addSingleParamDefinitionToSystemFamilyIfNecessary(BuiltInCategory builtInCategory, ExternalDefinition externalDefinition, BuiltInParameterGroup builtInParameterGroup)
        {
            Document document = activeDocument;
            bool bAlreadyBound = false;

            Category category = document.Settings.Categories.get_Item(builtInCategory);
            if (!category.AllowsBoundParameters)
                return;

            CategorySet categorySet = null;
            InstanceBinding instanceBinding = null;
            BindingMap bindingMap = document.ParameterBindings;

            if (bindingMap.Contains(externalDefinition))
            {
                bAlreadyBound = true;
                instanceBinding = bindingMap.get_Item(externalDefinition) as InstanceBinding;
                if (instanceBinding != null)
                    categorySet = instanceBinding.Categories;
            }

            if (categorySet == null)
                categorySet = uiApp.Application.Create.NewCategorySet();
            if (!categorySet.Contains(category))
                categorySet.Insert(category);

            if (instanceBinding == null)
                instanceBinding = uiApp.Application.Create.NewInstanceBinding(categorySet);

            if (bAlreadyBound)
                bindingMap.ReInsert(externalDefinition, instanceBinding, builtInParameterGroup);
            else
                bindingMap.Insert(externalDefinition, instanceBinding, builtInParameterGroup);
        }

        private void addParamDefinitionsToFamily(Document familyDoc, string familyNameDebug, IEnumerable<ParamToBeWritten> paramsToBeWritten)
        {
            FamilyManager familyManager = familyDoc.FamilyManager;

            using (LinTransaction tr = TransactionManager.getTransaction(familyDoc, i18n._TR("Fehlende Parameter in Familie anlegen"), true))
            {
                foreach (ParamToBeWritten param in paramsToBeWritten)
                {
                    ExternalDefinition extDef = getExternalDefinition(param.guid);
                    BuiltInParameterGroup builtInParameterGroup = param.builtInParameterGroup;
                    Guid guid = param.guid;
                    string paramName = param.paramName;
                    addSingleParamDefinitionToFamilyIfNecessary(familyManager, guid, extDef, builtInParameterGroup, paramName, familyNameDebug, param.typeOrInstanceParameter == ETypeOrInstance.eInstance);
                }
                tr.commit(false);
            }
        }

        private void addParamDefinitionsToFamilies()
        {
            if (curWritingMode == EWritingMode.eToElement)
            {
                WritingTransactionDataStructure.ParamIterator iter = data.getIterator();

                foreach (Document doc in iter.iterate_1_OverDocs())
                {
                    if (doc == null)
                        continue;

                    Dictionary<ElementId, Dictionary<string, ParamToBeWritten>> dFamilyId2Params = new Dictionary<ElementId, Dictionary<string, ParamToBeWritten>>(101);
                    Dictionary<ElementId, Dictionary<string, ParamToBeWritten>> dCategoryId2Params = new Dictionary<ElementId, Dictionary<string, ParamToBeWritten>>(101);
                    Dictionary<ElementId, string> dCategoryId2Name = new Dictionary<ElementId, string>(101);

                    foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                    {
                        if (elemId == null)
                            continue;

                        Element e = getElement(doc, elemId);
                        if (e == null)
                            continue;

                        FamilyInstance inst = e as FamilyInstance;
                        ElementId famId = null;
                        Dictionary<ElementId, Dictionary<string, ParamToBeWritten>> dAnySystemFamilyInstanceId2Params = null;
                        string sFamilyName = "";
                        if (inst != null)
                        {
                            famId = inst.Symbol.Family.Id;
                            dAnySystemFamilyInstanceId2Params = dFamilyId2Params;
                            sFamilyName = inst?.Symbol?.Family?.Name;
                        }
                        else
                        {
                            famId = e.Category.Id;
                            dAnySystemFamilyInstanceId2Params = dCategoryId2Params;
                            sFamilyName = ((BuiltInCategory)famId.IntegerValue).ToString();
                        }


                        Dictionary<string, ParamToBeWritten> parName2Param;
                        if (!dAnySystemFamilyInstanceId2Params.TryGetValue(famId, out parName2Param))
                        {
                            parName2Param = new Dictionary<string, ParamToBeWritten>();
                            dAnySystemFamilyInstanceId2Params.Add(famId, parName2Param);
                            dCategoryId2Name.Add(famId, sFamilyName);
                        }

                        foreach (ParamToBeWritten param in iter.iterate_3_OverParams())
                        {
                            parName2Param[param.paramName] = param;
                        }
                    }

                    foreach (KeyValuePair<ElementId, Dictionary<string, ParamToBeWritten>> keyValuePair in dFamilyId2Params)
                    {
                        Family family = getElement(doc, keyValuePair.Key) as Family;
                        if (family == null)
                            continue;

                        using (new pelriVio.UtilsMirror.Revit.TransactionHandling.LinTransactionInterruptor(doc))
                        {
                            string sFamilyName;
                            dCategoryId2Name.TryGetValue(keyValuePair.Key, out sFamilyName);

                            Document curFamilyDoc = doc.EditFamily(family);
                            try
                            {
                                addParamDefinitionsToFamily(curFamilyDoc, sFamilyName, keyValuePair.Value.Values);



                                FamilyLoadOptions flo = new FamilyLoadOptions(true, true); // because of this bug: http://thebuildingcoder.typepad.com/blog/2013/05/decompose-roof-ceiling-and-floor-to-bundle-parameter-values.html#4
                                try
                                {
                                    curFamilyDoc.LoadFamily(doc, flo);
                                }
                                catch (Exception exc)
                                {
                                }
                            }
                            finally
                            {
                                curFamilyDoc.Close(false);
                            }
                        }
                    }


                    foreach (KeyValuePair<ElementId, Dictionary<string, ParamToBeWritten>> keyValuePair in dCategoryId2Params)
                    {
                        BuiltInCategory catId = (BuiltInCategory)keyValuePair.Key.IntegerValue;


                        using (LinTransaction tr = TransactionManager.getTransaction(doc, i18n._TR("Fehlende Parameter in Familie anlegen"), true))
                        {
                            foreach (ParamToBeWritten param in keyValuePair.Value.Values)
                            {
                                ExternalDefinition extDef = getExternalDefinition(param.guid);
                                BuiltInParameterGroup builtInParameterGroup = param.builtInParameterGroup;
                                addSingleParamDefinitionToSystemFamilyIfNecessary(catId, extDef, builtInParameterGroup);
                            }
                            tr.commit(false);
                        }
                    }
                }
            }
            else if (curWritingMode == EWritingMode.eInternalDefs)
            {
                WritingTransactionDataStructure.ParamIterator iter = data.getIterator();
                foreach (Document doc in iter.iterate_1_OverDocs())
                {
                    if (doc == null)
                        continue;

                    foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                    {
                        addParamDefinitionsToFamily(doc, "", iter.iterate_3_OverParams());
                    }
                }
            }
        }

        private double convertUnit(EUnit? fromUnit, Parameter parameter, double dValue) {
            DisplayUnitType toRevitUnit = parameter.DisplayUnitType;
            if (!fromUnit.HasValue)
                return dValue;
            
            DisplayUnitType fromRevitUnit = LinUnitUtils.getRevitUnitFromLinearUnit(fromUnit.Value, ref dValue);

            if (fromRevitUnit == DisplayUnitType.DUT_BRITISH_THERMAL_UNIT/*W/m^2*/ && toRevitUnit == DisplayUnitType.DUT_GENERAL)
                fromRevitUnit = DisplayUnitType.DUT_GENERAL;

            if (fromRevitUnit == DisplayUnitType.DUT_UNDEFINED)
            {
                if (parameter.Definition.ParameterType != ParameterType.Number
                    && parameter.Definition.ParameterType != ParameterType.Integer
                    && parameter.Definition.ParameterType != ParameterType.MultilineText
                    && parameter.Definition.ParameterType != ParameterType.Text
                    )
                    MessageBox.Show("'" + parameter.Definition.Name + "' parameter uses unit '" + fromUnit.Value.ToString() + "' which is not supported by Revit.\r\n\r\nThis parameter must be provided as type 'Number' instead of '" + parameter.Definition.ParameterType.ToString() + "'", "Planova - error");
                return dValue;
            }
            double revitFromValue = 0;
            double revitToValue = 0;
            try
            {
                revitFromValue = UnitUtils.Convert(dValue /*liUnit*/, fromRevitUnit, toRevitUnit);
                revitToValue = UnitUtils.ConvertToInternalUnits(revitFromValue, toRevitUnit);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException excAnt)
            {
                throw excAnt;
            }

            return revitToValue;
        }

        #region fillFunctions

        /// <summary>
        /// sets GUID, Code, type, groupe for all params, regarding their linear parameter-name, using <see cref="ParamNameMapper"/>
        /// </summary>
        private void fill_Guid_Category_Type_Group_TypeOrInstance_ViaLinearParameterName()
        {
            foreach (ParamToBeWritten param in data.iterateOverAllParams())
            {
                if (param.paramEntity == null)
                    continue;

                ParamEntity mapParamEntity = ParamNameMapper.getInstance().getParamEntityByName(param.paramName);
                if (mapParamEntity != null)
                    param.paramEntity = mapParamEntity;

                switch (param.typeOrInstanceParameter)
                {
                    case ETypeOrInstance.eDefault:
                        if (mapParamEntity != null)
                        {// instance or type param is set in dev interface
                            param.typeOrInstanceParameter = mapParamEntity.bIsTypeParam ? ETypeOrInstance.eType : ETypeOrInstance.eInstance;
                        }
                        else
                        { param.typeOrInstanceParameter = ETypeOrInstance.eInstance; }
                        break;
                    case ETypeOrInstance.eInstance:
                        break;
                    case ETypeOrInstance.eType:
                        break;
                }
            }
        }
        /// <summary>
        /// sets paramtype regarding unit, if ParamType is undefined
        /// </summary>
        private void fillParamTypeFromUnit()
        {
            foreach (ParamToBeWritten param in data.iterateOverAllParams())
            {
                if (param.paramEntity == null)
                    continue;
                if (param.dataType != ParameterType.Invalid)
                    continue;
                mapUnitToParamType(param.eUnit, param.groupName, ref param.paramEntity.dataType);
            }
        }

        /// <summary>
        /// sets paramtype regarding the unit group, leaves it unchanged for units without a matching type
        /// </summary>
        private void mapUnitToParamType(EUnit? unit, string sParamGroupName, ref ParameterType paramType)
        {
            bool bBuildingOrDuctGroup = sParamGroupName == SharedParamDefs.ParamGroups.LINEAR_BUILDING || sParamGroupName == SharedParamDefs.ParamGroups.LINEAR_LUFTKANAL;
            bool bDuctGroup = sParamGroupName == SharedParamDefs.ParamGroups.LINEAR_LUFTKANAL;

            if (unit == EUnit.eUnitDN || unit == EUnit.eUnitNPS || unit == EUnit.eUnitText)
                paramType = SharedParametersManager.linText;
            else if (unit == EUnit.eUnitInteger)
                paramType = ParameterType.Integer;
            else if (unit == EUnit.eUnitFloat)
                paramType = ParameterType.Number;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupLaenge, EUnit.eUnitGroupFlaeche))
                paramType = ParameterType.Length;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupFlaeche, EUnit.eUnitGroupVolumen))
                paramType = ParameterType.Area;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupVolumen, EUnit.eUnitGroupGewicht))
                paramType = ParameterType.Volume;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupGewicht, EUnit.eUnitGroupTemperatur))
                paramType = ParameterType.Mass;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupTemperatur, EUnit.eUnitGroupTemperaturDifferenz) && bBuildingOrDuctGroup)
                paramType = ParameterType.HVACTemperature;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupTemperatur, EUnit.eUnitGroupTemperaturDifferenz))
                paramType = ParameterType.PipingTemperature;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupTemperaturDifferenz, EUnit.eUnitGroupLeistung) && bBuildingOrDuctGroup)
                paramType = ParameterType.HVACTemperatureDifference;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupTemperaturDifferenz, EUnit.eUnitGroupLeistung))
                paramType = ParameterType.PipingTemperatureDifference;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupLeistung, EUnit.eUnitGroupWaermeStromDichte))
                paramType = ParameterType.HVACPower;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupWaermeStromDichte, EUnit.eUnitGroupWaermeLeitFaehigkeit))
                paramType = ParameterType.HVACPowerDensity;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupWaermeLeitFaehigkeit, EUnit.eUnitGroupWaermeDurchgangsKoeffizient))
                paramType = ParameterType.HVACThermalConductivity;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupWaermeDurchgangsKoeffizient, EUnit.eUnitGroupWaermeWiderstandsKoeffizient))
                paramType = ParameterType.HVACCoefficientOfHeatTransfer;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupWaermeWiderstandsKoeffizient, EUnit.eUnitGroupZeit))
                paramType = ParameterType.HVACThermalResistance;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupZeit, EUnit.eUnitGroupKapazitaet))
                paramType = ParameterType.Period;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupKapazitaet, EUnit.eUnitGroupVolumenSpezifischeLeistung))
                paramType = ParameterType.HVACSpecificHeat;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupVolumenSpezifischeLeistung, EUnit.eUnitGroupVolumenStrom))
                paramType = ParameterType.Number;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupVolumenStrom, EUnit.eUnitGroupMassenStrom) && bDuctGroup)
                paramType = ParameterType.HVACAirflow;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupVolumenStrom, EUnit.eUnitGroupMassenStrom))
                paramType = ParameterType.PipingFlow;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupMassenStrom, EUnit.eUnitGroupVolumenStromSpezifisch))
                paramType = ParameterType.Number;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupVolumenStromSpezifisch, EUnit.eUnitGroupRWert))
                paramType = ParameterType.Number;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupDruck, EUnit.eUnitGroupDichte) && bDuctGroup)
                paramType = ParameterType.HVACPressure;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupDruck, EUnit.eUnitGroupDichte))
                paramType = ParameterType.PipingPressure;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupDichte, EUnit.eUnitGroupGeschwindigkeit))
                paramType = ParameterType.MassDensity;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupGeschwindigkeit, EUnit.eUnitGroupProzent) && bDuctGroup)
                paramType = ParameterType.HVACVelocity;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupGeschwindigkeit, EUnit.eUnitGroupProzent))
                paramType = ParameterType.PipingVelocity;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupProzent, EUnit.eUnitGroupWinkel))
                paramType = ParameterType.HVACFactor;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupWinkel, EUnit.eUnitGroupGefaelle))
                paramType = ParameterType.Angle;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupGefaelle, EUnit.eUnitGroupSchall) && bDuctGroup)
                paramType = ParameterType.HVACSlope;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupGefaelle, EUnit.eUnitGroupSchall))
                paramType = ParameterType.PipingSlope;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupSchall, EUnit.eUnitGroupDimensionslos))
                paramType = ParameterType.Number;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupRWert, EUnit.eUnitGroupDruck) && bDuctGroup)
                paramType = ParameterType.HVACFriction;
            else if (isUnitInGroup(unit, EUnit.eUnitGroupRWert, EUnit.eUnitGroupDruck))
                paramType = ParameterType.PipingFriction;
        }

        private static bool isUnitInGroup(EUnit? unit, EUnit groupStart, EUnit groupEnd)
        {
            return unit > groupStart && unit < groupEnd;
        }

        /// <summary>
        /// sets paramtype regarding existing internal definition, if ParamType is undefined
        /// </summary>
        private void fillParamTypeFromExistingInternalDefinition()
        {
            Dictionary<Guid, InternalDefinition> dInternalDefs = SharedParametersManager.getInstance().writingCache.getMapGuid2InternalDefinitions(uiApp);

            foreach (ParamToBeWritten param in data.iterateOverAllParams())
            {
                if (param.paramEntity == null)
                    continue;
                InternalDefinition internalDefinition = null;
                dInternalDefs.TryGetValue(param.guid, out internalDefinition);
                ParameterType paramType = ParameterType.Invalid;
                if (internalDefinition != null)
                    paramType = internalDefinition.ParameterType;
                if (paramType == ParameterType.Invalid)
                    continue;
                param.paramEntity.dataType = paramType;
            }
        }

        /// <summary>
        /// removes params that are to be ignored
        /// </summary>
        private void removeToBeIgnored()
        {
            data.iterateOverAllParamsAdvanced(
                true,
                (Document doc, ElementId elemId, ParamToBeWritten curParamToBeWritten) =>
                {           
                    return curParamToBeWritten.paramName.StartsWith("LIN_IN_");
                }, null, null
            );
        }

        /// <summary>
        /// remove params
        /// </summary>
        private void removeInvalid()
        {
            data.iterateOverAllParamsAdvanced(
                true,
                (Document doc, ElementId elemId, ParamToBeWritten curParamToBeWritten) =>
                {
                    bool bRemove = string.IsNullOrEmpty(curParamToBeWritten.paramName) ||
                                    curParamToBeWritten.guid == Guid.Empty ||
                                    curParamToBeWritten.groupName == SharedParamDefs.ParamGroups.INVALID ||
                                    curParamToBeWritten.dataType == ParameterType.Invalid;

                    return bRemove;
                }, null, null
            );
        }

        /// <summary>
        /// maps GUIDs to existing internal params
        /// </summary>
        private void mapSharedParameters()
        {
            Dictionary<Guid, InternalDefinition> dInternalDefs = SharedParametersManager.getInstance().writingCache.getMapGuid2InternalDefinitions(uiApp);
            Dictionary<string, ExternalDefinition> dParams2ExternalDefs = SharedParametersManager.getInstance().writingCache.getMapString2ExternalDefinitions(uiApp);

            WritingTransactionDataStructure.ParamIterator iter = data.getIterator();

            foreach (Document doc in iter.iterate_1_OverDocs())
                foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                {
                    List<ParamToBeWritten> paramToBeWritteStack = new List<ParamToBeWritten>();

                    foreach (ParamToBeWritten param in iter.iterate_3_OverParams())
                    {
                        if (param.paramEntity == null)
                        {
                            continue;
                        }


                        string sOldGroupName = param.paramEntity.getGroup().sGroupName;
                        string sOldParamName = param.paramEntity.sParamName;

                        SingleMapping m = SharedParamsMapper.SharedParamsMapper.getInstance(uiApp, activeDocument).getSingleMappingFromCurrentProject(sOldGroupName, sOldParamName);
                        if (m == null || m.IsDefault)
                        {
                            continue;
                        }

                        if (m.IsInvalid)
                        {
                            continue;
                        }

                        GroupEntity newGroup = GroupEntity.getByName(m.mappedGroup);
                        if (newGroup == null)
                            GroupEntity.create(m.mappedGroup, GroupEntity.EGroupType.eCustom);

                        ParamToBeWritten curParamToBeWritten = null;
                        if (m.copy)
                            curParamToBeWritten = param.getCopy();
                        else
                        {
                            // The entity is ParamNameMapper's own; renamed in place it would stay renamed for the session.
                            param.paramEntity = param.getCopy().paramEntity;
                            curParamToBeWritten = param;
                        }


                        curParamToBeWritten.paramEntity.sGroupName = m.mappedGroup;
                        curParamToBeWritten.paramEntity.sParamName = m.mappedName;

                        string twoPartKey = GuidGenerator.getKeyTwoPart(m.mappedGroup, m.mappedName);

                        if (dParams2ExternalDefs.ContainsKey(twoPartKey))
                        {
                            ExternalDefinition extDef = dParams2ExternalDefs[twoPartKey];
                            curParamToBeWritten.paramEntity.dataType = extDef.ParameterType;
                            curParamToBeWritten.paramEntity.guid = extDef.GUID;
                            curParamToBeWritten.ParamWasMapped = true;

                            if (dInternalDefs.ContainsKey(curParamToBeWritten.paramEntity.guid))
                                curParamToBeWritten.paramEntity.builtInParameterGroup = dInternalDefs[curParamToBeWritten.paramEntity.guid].ParameterGroup;
                        }

                        if (m.copy)
                            paramToBeWritteStack.Add(curParamToBeWritten);
                    }

                    foreach (ParamToBeWritten param in paramToBeWritteStack)
                    {
                        iter.curParamsList.Add(param);
                    }
                }
        }

        /// <summary>
        /// fills unset <see cref="ParamToBeWritten.guid"/> with valid GUIDs
        /// </summary>
        private void fillGuid()
        {
            foreach (ParamToBeWritten param in data.iterateOverAllParams())
            {
                if (param.paramEntity == null)
                    continue;

                if (param.ParamWasMapped)
                    continue;

                string autoKey = GuidGenerator.getKeyThreePart(param.groupName, param.paramName, param.dataType);

                if (ParamNameMapper.getInstance().fixedGuids.ContainsKey(autoKey))
                    continue;

                param.paramEntity.fillGuid();
            }
        }

        private bool purgeIfNecessary()
        {
            return true;
        }

        private void writeBuiltInParameters()
        {
            if (curWritingMode != EWritingMode.eToElement)
                return;

            WritingTransactionDataStructure.ParamIterator iter = data.getIterator();

            foreach (Document doc in iter.iterate_1_OverDocs())
            {
                using (LinTransaction tr = TransactionManager.getTransaction(doc, i18n._TR("Objekt-Parameter ergänzen"), true))
                {

                    foreach (ElementId elemId in iter.iterate_2_OverElemIds())
                    {
                        foreach (ParamToBeWritten param in iter.iterate_3_OverParams())
                        {
                            // for Air Volume Flow
                            if (param.paramName != "LIN_VE_AIRFLOWRATE")
                                continue;


                            Element element = getElement(doc, elemId);
                            if (element == null)
                                continue;

                            Parameter existingParam = element.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM);

                            bool bWriteable = existingParam != null && existingParam.IsReadOnly == false;

                            if (bWriteable)
                            {
                                try
                                {
                                    setValue(existingParam, param.sValue, param.eUnit);
                                }
                                catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException excAntie)
                                {
                                    //non-critical -> ignore
                                }
                                catch (Exception exc)
                                {
                                }
                            }
                        }
                    }

                    tr.commit(false);
                }
            }
        }

        #endregion fillFunctions

        internal static string switchToLinearParamDefFile(UIApplication uiApp)
        {
            string oldParamDefFilePath = uiApp.Application.SharedParametersFilename;

            if (SharedParametersManager.isActiveSharedParamsFileLinearFile())
                return "";

            uiApp.Application.SharedParametersFilename = SharedParametersManager.getSharedParamsDefFilePath();
            createDefFileIfNecessary(uiApp);

            return oldParamDefFilePath;
        }

        internal static void createDefFileIfNecessary(UIApplication uiApp)
        {
            bool bExitsAlready = !String.IsNullOrEmpty(uiApp.Application.SharedParametersFilename) && File.Exists(uiApp.Application.SharedParametersFilename);
            if (!bExitsAlready)
            {
                string sParamsFilePath = createSharedParamsFile();
                uiApp.Application.SharedParametersFilename = sParamsFilePath;

                DefinitionFile def = uiApp.Application.OpenSharedParameterFile();
                if (def == null)
                {
                    throw new Exception(i18n._TR("Fehler beim Erzeugen der Gemeinsam-Genutzte-Parameter-Datei"));
                }
            }
        }

        private static string createSharedParamsFile(bool writeAllLinearInfos = false)
        {
            List<string> lines = new List<string>();
            lines.Add("# This is a Revit shared parameter file.");
            lines.Add("# Do not edit manually.");
            lines.Add("*META\tVERSION\tMINVERSION");
            lines.Add("META\t2\t1");
            lines.Add("*GROUP\tID\tNAME");

            if (writeAllLinearInfos)
            {
                SharedParametersManager.getInstance().groupsByName.Clear();
                SharedParamDefs.initParameterGroups();


                int groupId = 0;
                foreach (GroupEntity ge in SharedParametersManager.getInstance().groupsByName.Values)
                {
                    groupId++;
                    lines.Add(ge.getAsSharedParameterFileLine(groupId));

                    ge.id = groupId;
                    SharedParametersManager.getInstance().groupsById.Add(groupId, ge);
                }
            }

            // *PARAM	GUID	NAME	DATATYPE		DATACATEGORY	GROUP	VISIBLE	DESCRIPTION	USERMODIFIABLE
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");

            if (writeAllLinearInfos)
            {
                foreach (ParamEntity paramEntity in ParamNameMapper.getInstance().paramEntities.Values)
                {
                    if (paramEntity.dataType == ParameterType.Invalid)
                        continue;

                    if (paramEntity.guid == Guid.Empty)
                    {
                        Guid g = GuidGenerator.getGuid(paramEntity.getGroup().sGroupName, paramEntity.sParamName, paramEntity.dataType);
                        if (g == Guid.Empty)
                            continue;
                        paramEntity.guid = g;
                    }

                    lines.Add(paramEntity.getAsSharedParameterFileLine());
                }
            }

            string sParamDefsFilename = SharedParametersManager.getSharedParamsDefFilePath();

            File.WriteAllLines(sParamDefsFilename, lines, Encoding.Unicode);
            return sParamDefsFilename;
        }


        #region helpers


        private ExternalDefinition getExternalDefinition(Guid guid)
        {
            ExternalDefinition extDef = null;
            if (!extDefsCache.ContainsKey(guid))
            {
                DefinitionFile defFile = SharedParametersManager.getInstance().uiApp.Application.OpenSharedParameterFile();
                if (defFile == null)
                    return null;

                foreach (DefinitionGroup defGrp in defFile.Groups)
                {
                    if (defGrp == null)
                        continue;
                    foreach (ExternalDefinition def in defGrp.Definitions)
                    {
                        extDefsCache[def.GUID] = def;
                    }
                }

            }

            extDefsCache.TryGetValue(guid, out extDef);

            return extDef;
        }

        #endregion helpers
        #endregion internal methods

        #region private Methods

        private void gatherParameters()
        {
            data.iterateOverAllParamsAdvanced(
                false,
                assignTargetRevitParam,
                null,
                null
            );
        }

        #endregion private Methods
        #region protected methods

        /// <param name="onlyThoseParameterNames">use null for full parameter set</param>
        protected void viaProNodeInternal(ProNode sharedParamsProNode, bool dontWriteLinParams, IList<string> onlyThoseParameterNames)
        {
            if (bInvalidTarget || bInvalidState)
                return;

            foreach (ProNode paramTag in sharedParamsProNode.children)
            {
                string sName = null;
                string sValue = null;
                Guid guid = Guid.Empty;
                ParameterType paramType = ParameterType.Invalid;
                BuiltInParameterGroup builtInParameterGroup = BuiltInParameterGroup.INVALID;
                EUnit eUnit = EUnit.eUnitText;
                try
                {
                    sName = paramTag.m_strName;
                    if (sName.ToLower() == "attribute")
                    {
                        ProNodeAttr ppnAttrName = paramTag.getAttrByName("name");
                        if (ppnAttrName == null)
                            continue;
                        sName = ppnAttrName.values[0] as string;
                        if (String.IsNullOrEmpty(sName) || sName.ToLower() == "attribute")
                            continue;
                    }

                    if (onlyThoseParameterNames != null && !onlyThoseParameterNames.Contains(sName))
                        continue;

                    if (dontWriteLinParams && sName.StartsWith("LIN_"))
                        continue;


                    ProNodeAttr ppnAttrValue = paramTag.getAttrByName("value");
                    if (ppnAttrValue == null)
                        continue;
                    sValue = ppnAttrValue.values[0] as string;

                    ProNodeAttr ppnAttrGuid = paramTag.getAttrByName("guid");
                    guid = Guid.Empty;
                    if (ppnAttrGuid != null)
                    {
                        string sGuid = ppnAttrGuid.values[0] as string;
                        try
                        {
                            if (!string.IsNullOrEmpty(sGuid))
                                guid = new Guid(sGuid);
                        }
                        catch (FormatException formatException)
                        {
                            // is applied if value of LIN_TEK_GAKSID == "17/114"
                        }
                    }

                    ProNodeAttr ppnAttrGroup = paramTag.getAttrByName("group");
                    if (ppnAttrGroup != null)
                    {
                        string sGroup = ppnAttrGroup.values[0] as string;
                        int iGroup;
                        if (int.TryParse(sGroup, out iGroup))
                            builtInParameterGroup = (BuiltInParameterGroup)iGroup;
                    }

                    ProNodeAttr ppnAttrUnit = paramTag.getAttrByName("unit");
                    if (ppnAttrUnit == null)
                        continue;
                    string sUnit = ppnAttrUnit.values[0] as string;

                    int iUnit = Int32.MinValue;
                    if (int.TryParse(sUnit, out iUnit))
                        eUnit = (EUnit)iUnit;

                    ProNodeAttr ppnAttrType = paramTag.getAttrByName("type");
                    string sType = ppnAttrType == null ? "" : ppnAttrType.values[0] as string;
                    int iType = 0;
                    if (!String.IsNullOrEmpty(sType))
                        int.TryParse(sType, out iType);
                    paramType = (ParameterType)iType;

                    ECreationMode createMode = ECreationMode.eCreate;

                    ETypeOrInstance eTypeOrInstance = ETypeOrInstance.eDefault;
                    ProNodeAttr ppnAttrIsInstanceParameter = paramTag.getAttrByName("isInstanceParameter");
                    if (ppnAttrIsInstanceParameter != null)
                    {
                        string sSetting = ppnAttrIsInstanceParameter.values[0] as string;
                        if (string.IsNullOrWhiteSpace(sSetting) || string.Equals(sSetting, "default", StringComparison.InvariantCultureIgnoreCase))
                            eTypeOrInstance = ETypeOrInstance.eDefault;
                        else if (string.Equals(sSetting, "true", StringComparison.InvariantCultureIgnoreCase) || sSetting == "1")
                            eTypeOrInstance = ETypeOrInstance.eInstance;
                        else
                            eTypeOrInstance = ETypeOrInstance.eType;
                    }

                    if (curWritingMode == EWritingMode.eToElement && this is WritingTransaction_ToElement)
                        (this as WritingTransaction_ToElement).addParam(sName, sValue, guid, paramType, builtInParameterGroup, eUnit, createMode, eTypeOrInstance);
                    else if (curWritingMode == EWritingMode.eInternalDefs && this is WritingTransaction_InternalDefs)
                        (this as WritingTransaction_InternalDefs).addParam(sName, guid, paramType, builtInParameterGroup, eUnit, eTypeOrInstance);
                }
                catch (Exception exc)
                {
                }
            }
        }
        #endregion protected methods

        #region framework Methods
        #region TypeDefs Methods

        private bool assignTargetRevitParam(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.ElementId elemId, ParamToBeWritten param)
        {
            Element element = getElement(doc, elemId);
            if (element == null)
                return false;
            param.targetRevitParam = element.get_Parameter(param.guid) ?? getElement(doc, element.GetTypeId())?.get_Parameter(param.guid);
            return false;
        }
        #endregion TypeDefs Methods
        #endregion framework Methods
    }
}
