#region Namespaces
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using pelriVio.UtilsMirror.Revit.TransactionHandling;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper;
using pelriVio.UtilsMirror.General.Enums;
using System.ComponentModel.Design;
using pelriVio.UtilsMirror.General;
using static pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamDefs;
using pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsPurger;
using static pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParametersManager;
using pelriVio.UtilsMirror.General.PrimitiveUtils;
#endregion

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters {
    public class WritingTransaction {
        internal List<ParamToBeWritten> paramsToBeWritten;
        UIApplication uiApp;
        FamilyInstance familyInstance;
        Element systemFamilyInstance;
        Document familyDocument;

        public WritingTransaction(UIApplication uiApp) {
            this.uiApp = uiApp;
            paramsToBeWritten = new List<ParamToBeWritten>();
        }
        public WritingTransaction(UIApplication uiApp, Element elementToStoreDataTo) {
            this.uiApp = uiApp;
            paramsToBeWritten = new List<ParamToBeWritten>();
            FamilyInstance instanceFamilyInstance = elementToStoreDataTo as FamilyInstance;
            if (instanceFamilyInstance == null) {
                this.systemFamilyInstance = elementToStoreDataTo;
            } else {
                this.familyInstance = instanceFamilyInstance;
            }
        }
        public WritingTransaction(UIApplication uiApp, Document familyDocument) {
            if (!familyDocument.IsFamilyDocument) {
                familyDocument = null;
            }
            this.uiApp = uiApp;
            paramsToBeWritten = new List<ParamToBeWritten>();
            this.familyInstance = null;
            this.familyDocument = familyDocument;
        }

        public bool submit()
        {
            var bWriteToDummy = (this.familyInstance == null && this.systemFamilyInstance == null && this.familyDocument == null);
            var bWriteToProject = (this.familyInstance == null && this.systemFamilyInstance == null);
            bool bSwitchToLinearParamDefFile = !String.IsNullOrEmpty(getRevitMainPath()) && getSetting_WriteLinearParamsToSeparateFile();
            string oldParamDefFilePath = "";
            if (bSwitchToLinearParamDefFile)
            {
                oldParamDefFilePath = switchToLinearParamDefFile();
            }
            createDefFileIfNecessary();
            using (var cleaner = new ScopeCleaner(new ScopeCleaner.CleanupFunction(() =>
            {
                if (bSwitchToLinearParamDefFile
                && !String.IsNullOrEmpty(oldParamDefFilePath))
                {
                    uiApp.Application.SharedParametersFilename = oldParamDefFilePath;
                }
            })))
            {
                if (bDebugOutput) debugParamsToBeWritten();
                if (bDebugOutput) debugParamsToBeWritten();
                if (bWriteToDummy)
                {
                    if (bDebugOutput) debugParamsToBeWritten();
                }
                if (getInstance().writingCache.isGroupsToBeReadIn())
                {
                    getInstance().groupsByName.Clear();
                    SharedParamDefs.initParameterGroups();
                    getInstance().writingCache.setGroupsReadIn();
                }
                removeToBeIgnored();
                fillGuidAndCategoryAndTypeAndGroupFromName();
                if (!bWriteToDummy)
                {
                    fillParamTypeFromUnit();
                    writeBuiltInParameters();
                    mapSharedParameters();
                    fillParamTypeFromExistingInternalDefinition();
                }
                fillGuid();
                removeInvalid();
                if (getInstance().writingCache.isSharedParametersFileToBeSynced(paramsToBeWritten))
                {
                    /// like a user selected import into shared parameters file
                    getInstance().syncSharedParameterFile(this.paramsToBeWritten);
                    getInstance().writingCache.setSharedParametersFileSyncedInitially(paramsToBeWritten);
                }
                addParamsToSharedParameterFileIfNecessary();
                if (bWriteToDummy)
                {
                    return true;
                }
                if (!bWriteToProject)
                {
                    if (bDebugOutput) debugParamsToBeWritten();
                    writeParamsToElement();
                }
                if (paramsToBeWritten.Count == 0)
                {
                    return true;
                }
                if (!gatherExternalDefinitions())
                {
                    MessageBox.Show(i18n.__TR("Einer oder mehrere Parameter konnten nicht geschrieben werden. Probleme beim Öffnen der Definitions-Datei."));
                    return false;
                }
                if (bDebugOutput) debugParamsToBeWritten();
                if (bWriteToProject)
                {
                    addParamDefinitionsToFamily(familyDocument);
                }
                else
                {
                    addParamDefinitionsToFamily();
                }
                if (!bWriteToProject)
                {
                    if (bDebugOutput) debugParamsToBeWritten();
                    writeParamsToElement();
                }
                if (paramsToBeWritten.Count == 0)
                {
                    return true;
                }
                else
                {
                    return bWriteToProject || bWriteToDummy;
                }
            }
        }

        void addParamsToSharedParameterFileIfNecessary()
        {
            var changeStr = new StringBuilder("");
            for (int i = this.paramsToBeWritten.Count - 1; i >= 0; i--)
            {
                ParamToBeWritten itemParam = this.paramsToBeWritten[i];
                bool bEntryExisted = false;
                if (!getInstance().guid2Bool.TryGetValue(itemParam.guid, out bEntryExisted))
                {

                    changeStr.AppendLine(itemParam.getAsSharedParameterFileLine());
                    getInstance().guid2Bool.Add(itemParam.guid, true);
                }
            }
            using (StreamWriter ioStreamWriter = new StreamWriter(this.uiApp.Application.SharedParametersFilename, true, Encoding.Unicode))
            {
                ioStreamWriter.Write(changeStr.ToString());
            }
            var ioFileInfo = new FileInfo(this.uiApp.Application.SharedParametersFilename);
            getInstance().latestChangeSharedParamsFile = ioFileInfo.LastWriteTime;
        }

        void setValue(Parameter existingParam, string sValue, EUnit? eUnit) {
            if (eUnit == EUnit.eUnitUndefined) {
                return;
            }
            switch (existingParam.StorageType) {
                case StorageType.Double:
                    var doubleValue = LinConvert.stringToDouble(sValue);
                    doubleValue = convertUnit(eUnit, existingParam, doubleValue);
                    existingParam.Set(doubleValue);
                    break;
                case StorageType.Integer:
                    int iValue = 0;
                    if (int.TryParse(sValue, out iValue)) {
                        existingParam.Set(iValue);
                    }
                    break;
                case StorageType.ElementId:
                    int iIdValue = 0;
                    if (int.TryParse(sValue, out iIdValue)) {
                        existingParam.Set(new ElementId(iIdValue));
                    }
                    break;
                case StorageType.String:
                    if (String.IsNullOrEmpty(sValue)) {
                        sValue = "-";
                    }
                    existingParam.Set(sValue);
                    break;
            }
        }

        void setValue(Parameter sourceParam, Parameter targetParam)
        {
            if (sourceParam.StorageType != targetParam.StorageType) return;
            switch (sourceParam.StorageType)
            {
                case StorageType.Double:
                    targetParam.Set(sourceParam.AsDouble());
                    break;
                case StorageType.Integer:
                    targetParam.Set(sourceParam.AsInteger());
                    break;
                case StorageType.ElementId:
                    targetParam.Set(sourceParam.AsElementId());
                    break;
                case StorageType.String:
                    targetParam.Set(sourceParam.AsString());
                    break;
            }
        }

        void writeParamsToElement() {
            Document doc = uiApp?.ActiveUIDocument?.Document;
            if (doc == null) {
                return;
            }
            Element instance = this.familyInstance ?? this.systemFamilyInstance;
            if (instance == null) {
                return;
            }
            using (LinTransaction trans = TransactionManager.getTransaction(doc, "Objekt-Parameter ergänzen", true)) {
                for (int i = paramsToBeWritten.Count - 1; i >= 0; i--) {
                    ParamToBeWritten itemParam = paramsToBeWritten[i];

                    if (bDebugOutput) LinDebug.writeLine(" --> get parameter on family instance param '" + itemParam.paramName + "' for GUID: " + itemParam.guid.ToString());

                    Parameter existingParam = instance.get_Parameter(itemParam.guid);
                    if (existingParam != null) {
                        try {
                            if (!existingParam.IsReadOnly) {
                                if (itemParam.paramEntity != null) {
                                    setValue(existingParam, itemParam.sValue, itemParam.eUnit);
                                } else if (itemParam.plainRevitParam != null) {
                                    setValue(itemParam.plainRevitParam, existingParam);
                                }
                            }
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException) {}
                        catch (Exception) {}
                        paramsToBeWritten.RemoveAt(i);
                    }
                }
                trans.commit(false);
            }
        }

        /// <summary>
        /// parameter must be existing in file
        /// </summary>
        void addSingleParamDefinitionToFamilyIfNecessary(FamilyManager familyManager, Guid paramGuid, ExternalDefinition externalDefinition, BuiltInParameterGroup builtInParameterGroup, string paramName, string sFamilyName, bool bIsInstanceParam) {
            FamilyParameter existingParam = familyManager.get_Parameter(paramGuid);
            if (existingParam == null) {
                try {
                    familyManager.AddParameter(externalDefinition, builtInParameterGroup, bIsInstanceParam);
                }
                catch (Exception e) {
                    if (bDebugOutput) LinDebug.writeLine("   problems adding param", e.Message);
                    foreach (FamilyParameter fi in familyManager.GetParameters()) {
                        if (fi.Definition.Name == paramName) {
                            string str = string.Format(i18n.__TR("In der Familie '{0}' existiert bereits ein Parameter mit Namen '{1}'. Möchten Sie diesen ersetzen? Achtung: Alle Einträge unter diesem Parameternamen " + "werden bei allen Instanzen dieser Familie gelöscht."), sFamilyName ?? "", fi.Definition.Name);
                            if (MessageBoxResult.Yes == MessageBox.Show(str, "", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes)) {
                                try {
                                    familyManager.RemoveParameter(fi);
                                    familyManager.AddParameter(externalDefinition, builtInParameterGroup, bIsInstanceParam);
                                }
                                catch (Exception exception) {
                                    MessageBox.Show(i18n.__TR("Der alte Parameter konnte nicht gelöscht werden. Vielleicht handelt es sich um einen Revit-eigenen Parameter."), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                        }
                    }
                }
            }
        }


        void addSingleParamDefinitionToSystemFamilyIfNecessary(BuiltInCategory builtInCategory, ExternalDefinition externalDefinition, BuiltInParameterGroup builtInParameterGroup) {
            Document doc = this.uiApp.ActiveUIDocument.Document;
            bool bIn = false;
            Category cat = doc.Settings.Categories.get_Item(builtInCategory);
            if (!cat.AllowsBoundParameters) {
                return;
            }
            CategorySet categorySet = null;

            InstanceBinding instanceBinding = null;
            var bindingMap = doc.ParameterBindings;
            if (bindingMap.Contains(externalDefinition)) {
                bIn = true;
                instanceBinding = bindingMap.get_Item(externalDefinition) as InstanceBinding;
                if (instanceBinding != null) {
                    categorySet = instanceBinding.Categories;
                }
            }
            if (categorySet == null) {
                categorySet = this.uiApp.Application.Create.NewCategorySet();
            }
            if (!categorySet.Contains(cat)) {
                categorySet.Insert(cat);
            }
            if (instanceBinding == null) {
                instanceBinding = this.uiApp.Application.Create.NewInstanceBinding(categorySet);
            }
            if (bIn) {
                bindingMap.ReInsert(externalDefinition, instanceBinding, builtInParameterGroup);
            } else {
                bindingMap.Insert(externalDefinition, instanceBinding, builtInParameterGroup);
            }
        }
        /// <summary>
        /// parameter must be existing in file
        /// </summary>
        void addParamDefinitionsToFamily(Document familyDoc) {
            FamilyManager familyManager = familyDoc.FamilyManager;
            using (LinTransaction trans = TransactionManager.getTransaction(familyDoc, "Fehlende Parameter in Familie anlegen", true)) {

                if (bDebugOutput) LinDebug.writeLine("Existing Parameters: ");
                foreach (FamilyParameter fd in familyManager.GetParameters()) {
                    if (bDebugOutput) LinDebug.writeLine("Existing Parameter='" + fd.Definition.Name + "'");
                }
                if (bDebugOutput) LinDebug.writeLine("New Parameters: ");
                if (bDebugOutput) LinDebug.writeLine("New Parameters: ");
                foreach (ParamToBeWritten itemParam in paramsToBeWritten) {
                    string itemParamName = itemParam.paramName;
                    if (bDebugOutput) LinDebug.writeLine("--> '" + itemParamName + "' GUID=" + itemParam.guid.ToString());
                    addSingleParamDefinitionToFamilyIfNecessary(familyManager, itemParam.guid, itemParam.externalDefinition, itemParam.builtInParameterGroup, itemParamName,
                        familyInstance?.Symbol?.Family?.Name,
                        itemParam.paramEntity == null || !itemParam.paramEntity.bIsTypeParam);
                }
                trans.commit(false);
            }
        }

        void addParamDefinitionsToFamily() {

            Document doc = this.uiApp.ActiveUIDocument.Document;
            if (this.familyInstance != null) {
                using (LinTransactionInterruptor noTrans = new LinTransactionInterruptor(doc)) {
                    Document familyDoc = doc.EditFamily(this.familyInstance.Symbol.Family);
                    try {
                        addParamDefinitionsToFamily(familyDoc);

                        var options = new FamilyLoadOptions(true, true); /// attention: important to overwrite all existing parameters, else def-file-mapping for category-specific params doesnt work.
                        try {
                            familyDoc.LoadFamily(doc, options);
                        }
                        catch (Exception e) {

                        }
                    }
                    finally {
                        familyDoc.Close(false);
                    }
                }
            } else {
                using (LinTransaction trans = TransactionManager.getTransaction(doc, "Fehlende Parameter in Familie anlegen", true)) {
                    var builtInCategory = (BuiltInCategory)this.systemFamilyInstance.Category.Id.IntegerValue;
                    foreach (ParamToBeWritten itemParam in paramsToBeWritten) {
                        var externalDefinition = itemParam.externalDefinition;
                        var builtInParameterGroup = itemParam.builtInParameterGroup;
                        addSingleParamDefinitionToSystemFamilyIfNecessary(builtInCategory, externalDefinition, builtInParameterGroup);
                    }
                    trans.commit(false);
                }
            }
        }

        double convertUnit(EUnit? fromUnit, Parameter parameter, double dValue) {
            DisplayUnitType toUnit = parameter.DisplayUnitType;
            if (!fromUnit.HasValue) {
                return dValue;
            }
            DisplayUnitType fromDisplayUnit = LinUnitUtils.getRevitUnitFromLinearUnit(
                    fromUnit.Value,
                    ref dValue);
            //super-special Unit-fix : angles are only measured in degree, so the parameter data type is : number and degree.
            // the user must also enter his numerical value by degree.
            if (fromDisplayUnit == DisplayUnitType.DUT_DEGREES_AND_MINUTES && toUnit == DisplayUnitType.DUT_DECIMAL_DEGREES) {
                fromDisplayUnit = DisplayUnitType.DUT_DECIMAL_DEGREES;
            }
            if (fromDisplayUnit == DisplayUnitType.DUT_UNDEFINED) {
                if (parameter.Definition.ParameterType != ParameterType.Number
                && parameter.Definition.ParameterType != ParameterType.Integer
                && parameter.Definition.ParameterType != ParameterType.MultilineText
                && parameter.Definition.ParameterType != ParameterType.Text) {
                    MessageBox.Show("'" + parameter.Definition.Name + "' parameter uses unit '" + fromUnit.Value.ToString() + "' which is not supported by Revit.\r\n\r\nThis parameter must be provided as type 'Number' instead of '" + parameter.Definition.ParameterType + "'", "liNear - error");
                }
                return dValue;
            }
            double outValue = 0;
            try {
                outValue = UnitUtils.ConvertToInternalUnits(UnitUtils.Convert(dValue, fromDisplayUnit, toUnit), toUnit);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException e3) {
                throw e3;
            }
            return outValue;
        }

        void fillGuidAndCategoryAndTypeAndGroupFromName() {
            for (int i = paramsToBeWritten.Count - 1; i >= 0; i--) {
                ParamToBeWritten itemParam = paramsToBeWritten[i];
                if (itemParam.paramEntity != null) {
                    ParamEntity mapParamEntity = ParamNameMapper.getInstance().getParamEntityByName(itemParam.paramName);
                    if (mapParamEntity != null) {
                        itemParam.paramEntity = mapParamEntity;
                    }
                }
            }
        }

        void fillParamTypeFromUnit() {
            foreach (ParamToBeWritten itemParam in paramsToBeWritten) {
                if (itemParam.paramEntity != null && itemParam.dataType == ParameterType.Invalid) {
                    mapUnitToParamType(itemParam.eUnit, itemParam.groupName, ref itemParam.paramEntity.dataType);
                }
            }
        }

        void fillParamTypeFromExistingInternalDefinition() {
            var mapGuid2IntDef = getInstance().writingCache.getMapGuid2InternalDefinitions(this.uiApp);
            foreach (ParamToBeWritten itemParam in paramsToBeWritten) {
                if (itemParam.paramEntity != null) {
                    InternalDefinition intDef = null;
                    mapGuid2IntDef.TryGetValue(itemParam.guid, out intDef);
                    ParameterType existingParamType = ParameterType.Invalid;
                    if (intDef != null) {
                        existingParamType = intDef.ParameterType;
                    }
                    if (existingParamType != ParameterType.Invalid) {
                        itemParam.paramEntity.dataType = existingParamType;
                    }
                }
            }
        }

        /// <summary>
        /// we need the param-group. For example 'Linear Building' for UNIT = TEXT can be a host, while in 'LINEAR_LUFTKANAL' they would have to be instance param.
        /// </summary>
        void mapUnitToParamType(EUnit? unit, string sParamGroupName, ref ParameterType paramType) {
            if (unit == EUnit.eUnitText) {
                paramType = linText;
                return;
            }
            if (unit == EUnit.eUnitInteger) {
                paramType = ParameterType.Integer;
                return;
            }
            if (unit == EUnit.eUnitFloat) {
                paramType = ParameterType.Number;
                return;
            }
            if (unit > EUnit.eUnitGroupLaenge && unit < EUnit.eUnitGroupFlaeche) {
                paramType = ParameterType.Length;
                return;
            }
            if (unit > EUnit.eUnitGroupFlaeche && unit < EUnit.eUnitGroupVolumen) {
                paramType = ParameterType.Area;
                return;
            }
            if (unit > EUnit.eUnitGroupVolumen && unit < EUnit.eUnitGroupGewicht) {
                paramType = ParameterType.Volume;
                return;
            }
            if (unit > EUnit.eUnitGroupGewicht && unit < EUnit.eUnitGroupTemperatur) {
                paramType = ParameterType.Mass;
                return;
            }
            if (unit > EUnit.eUnitGroupTemperatur && unit < EUnit.eUnitGroupTemperaturDifferenz) {
                if (sParamGroupName == ParamGroups.LINEAR_BUILDING || sParamGroupName == ParamGroups.LINEAR_LUFTKANAL) {
                    //but TEMPERATURE_DIFFERENCE is only available up to Revit 16
                    paramType = ParameterType.HVACTemperature;
                    return;
                }
            }
            if (unit > EUnit.eUnitGroupTemperatur && unit < EUnit.eUnitGroupTemperaturDifferenz) {
                paramType = ParameterType.PipingTemperature;
                return;
            }
            if (unit > EUnit.eUnitGroupTemperaturDifferenz && unit < EUnit.eUnitGroupLeistung) {
                if (sParamGroupName == ParamGroups.LINEAR_BUILDING || sParamGroupName == ParamGroups.LINEAR_LUFTKANAL) {
                    paramType = ParameterType.HVACTemperatureDifference;
                    return;
                }
            }
            if (unit > EUnit.eUnitGroupTemperaturDifferenz && unit < EUnit.eUnitGroupLeistung) {
                paramType = ParameterType.PipingTemperatureDifference;
                return;
            }
            if (unit > EUnit.eUnitGroupLeistung && unit < EUnit.eUnitGroupWaermeStromDichte) {
                paramType = ParameterType.HVACPower;
                return;
            }
            if (unit > EUnit.eUnitGroupWaermeStromDichte && unit < EUnit.eUnitGroupWaermeLeitFaehigkeit) {
                paramType = ParameterType.HVACPowerDensity;
                return;
            }
            if (unit > EUnit.eUnitGroupWaermeLeitFaehigkeit && unit < EUnit.eUnitGroupWaermeDurchgangsKoeffizient) {
                paramType = ParameterType.ThermalConductivity;
                return;
            }
            if (unit > EUnit.eUnitGroupWaermeDurchgangsKoeffizient && unit < EUnit.eUnitGroupWaermeWiderstandsKoeffizient) {
                paramType = ParameterType.HVACCoefficientOfHeatTransfer;
                return;
            }
            if (unit > EUnit.eUnitGroupWaermeWiderstandsKoeffizient && unit < EUnit.eUnitGroupZeit) {
                paramType = ParameterType.HVACThermalResistance;
                return;
            }
            if (unit > EUnit.eUnitGroupZeit && unit < EUnit.eUnitGroupKapazitaet) {
                paramType = ParameterType.TimeInterval;
                return;
            }
            if (unit > EUnit.eUnitGroupKapazitaet && unit < EUnit.eUnitGroupVolumenSpezifischeLeistung) {
                paramType = ParameterType.SpecificHeat;
                return;
            }
            if (unit > EUnit.eUnitGroupVolumenSpezifischeLeistung && unit < EUnit.eUnitGroupVolumenStrom) {
                paramType = ParameterType.Number;
                return;
            }
            if (unit > EUnit.eUnitGroupVolumenStrom && unit < EUnit.eUnitGroupMassenStrom) {
                if (sParamGroupName == ParamGroups.LINEAR_LUFTKANAL) {
                    paramType = ParameterType.HVACAirflow;
                    return;
                }
            }
            if (unit > EUnit.eUnitGroupVolumenStrom && unit < EUnit.eUnitGroupMassenStrom) {
                paramType = ParameterType.PipingFlow;
                return;
            }
            if (unit > EUnit.eUnitGroupMassenStrom && unit < EUnit.eUnitGroupVolumenStromSpezifisch) {
                paramType = ParameterType.Number;
                return;
            }
            if (unit > EUnit.eUnitGroupVolumenStromSpezifisch && unit < EUnit.eUnitGroupRWert) {
                // we have three possible types in linear (m3/h, l/s, CFM), so no Revit type is available
                // This is hqrd to delete in existing params. So, we stick to "number" and hope for the best
                paramType = ParameterType.Number; // so, if we have three types its even urgent that the param-type gets refreshed !!!!!!!!
                return;
            }
            if (unit > EUnit.eUnitGroupDruck && unit < EUnit.eUnitGroupDichte) {
                if (sParamGroupName == ParamGroups.LINEAR_LUFTKANAL) {
                    paramType = ParameterType.HVACPressure;
                    return;
                }
            }
            if (unit > EUnit.eUnitGroupDruck && unit < EUnit.eUnitGroupDichte) {
                paramType = ParameterType.PipingPressure;
                return;
            }
            if (unit > EUnit.eUnitGroupDichte && unit < EUnit.eUnitGroupGeschwindigkeit) {
                paramType = ParameterType.MassDensity;
                return;
            }
            if (unit > EUnit.eUnitGroupGeschwindigkeit && unit < EUnit.eUnitGroupProzent) {
                if (sParamGroupName == ParamGroups.LINEAR_LUFTKANAL) {
                    paramType = ParameterType.HVACVelocity;
                    return;
                }
            }
            if (unit > EUnit.eUnitGroupGeschwindigkeit && unit < EUnit.eUnitGroupProzent) {
                paramType = ParameterType.PipingVelocity;
                return;
            }
            if (unit > EUnit.eUnitGroupProzent && unit < EUnit.eUnitGroupWinkel) {
                paramType = ParameterType.HVACFactor;
                return;
            }
            if (unit > EUnit.eUnitGroupWinkel && unit < EUnit.eUnitGroupGefaelle) {
                paramType = ParameterType.Angle;
                return;
            }
            if (unit > EUnit.eUnitGroupGefaelle && unit < EUnit.eUnitGroupSchall) {
                if (sParamGroupName == ParamGroups.LINEAR_LUFTKANAL) {
                    paramType = ParameterType.HVACSlope;
                    return;
                }
            }
            if (unit > EUnit.eUnitGroupGefaelle && unit < EUnit.eUnitGroupSchall) {
                paramType = ParameterType.PipingSlope;
                return;
            }
            if (unit > EUnit.eUnitGroupSchall && unit < EUnit.eUnitGroupDimensionslos) {
                paramType = ParameterType.Number;
                return;
            }
            if (unit > EUnit.eUnitGroupRWert && unit < EUnit.eUnitGroupDruck) {
                if (sParamGroupName == ParamGroups.LINEAR_LUFTKANAL) {
                    paramType = ParameterType.HVACFriction;
                    return;
                }
            }
            if (unit > EUnit.eUnitGroupRWert && unit < EUnit.eUnitGroupDruck) {
                paramType = ParameterType.PipingFriction;
                return;
            }
        }

        void removeToBeIgnored() {
            for (int i = paramsToBeWritten.Count - 1; i >= 0; i--) {
                if (paramsToBeWritten[i].paramName.StartsWith("LIN_IN_")) paramsToBeWritten.RemoveAt(i);
            }
        }
        void removeInvalid() {
            for (int i = paramsToBeWritten.Count - 1; i >= 0; i--) {
                ParamToBeWritten itemParam = paramsToBeWritten[i];
                bool bRemove = false;
                if (!bRemove) {
                    if (String.IsNullOrEmpty(itemParam.paramName)) {
                        bRemove = true;
                    }
                }
                if (!bRemove) {
                    if (itemParam.guid == Guid.Empty) {
                        bRemove = true;
                    }
                }
                if (!bRemove) {
                    if (itemParam.groupName == ParamGroups.INVALID) {
                        bRemove = true;
                    }
                }
                if (!bRemove) {
                    if (itemParam.dataType == ParameterType.Invalid) {
                        bRemove = true;
                    }
                }
                if (bRemove) {
                    paramsToBeWritten.RemoveAt(i);
                }
            }
        }

        void mapSharedParameters()
        {
            var mapGuid2IntDef = getInstance().writingCache.getMapGuid2InternalDefinitions(this.uiApp);
            var mapString2ExternalDefinitions = getInstance().writingCache.getMapString2ExternalDefinitions(this.uiApp);
            var newListParamToBeWritten = new List<ParamToBeWritten>();
            foreach (ParamToBeWritten itemParam in this.paramsToBeWritten)
            {
                if (itemParam.paramEntity == null)
                {
                    newListParamToBeWritten.Add(itemParam);
                    continue;
                }
                string sEditGroupName = itemParam.paramEntity.getGroup().sGroupName;
                string sEditParamName = itemParam.paramEntity.sParamName;
                var singleMapping = SharedParamsMapper.SharedParamsMapper.getInstance(this.uiApp, this.uiApp.ActiveUIDocument.Document).getSingleMappingFromCurrentProject(sEditGroupName, sEditParamName);
                if (singleMapping == null || singleMapping.IsDefault)
                {
                    newListParamToBeWritten.Add(itemParam);
                    /// nothing mapped, write param usual way
                    continue;
                }
                if (singleMapping.IsInvalid)
                {
                    /// mapping invalid, param is skipped
                    continue;
                }
                if (singleMapping.copy)
                {
                    newListParamToBeWritten.Add(itemParam);
                }
                // parameter MUST exist => should be created before.
                if (GroupEntity.getByName(singleMapping.mappedGroup) == null)
                {
                    GroupEntity.create(singleMapping.mappedGroup, GroupEntity.EGroupType.eCustom);
                }
                ParamToBeWritten newParamToBeWritten = itemParam.getCopy();
                newParamToBeWritten.paramEntity.sGroupName = singleMapping.mappedGroup;
                newParamToBeWritten.paramEntity.sParamName = singleMapping.mappedName;

                var mappedKey = GuidGenerator.getKeyTwoPart(singleMapping.mappedGroup, singleMapping.mappedName);
                if (mapString2ExternalDefinitions.ContainsKey(mappedKey))
                {
                    var mappedExtDef = mapString2ExternalDefinitions[mappedKey];
                    newParamToBeWritten.paramEntity.dataType = mappedExtDef.ParameterType;
                    newParamToBeWritten.paramEntity.guid = mappedExtDef.GUID;
                    newParamToBeWritten.ParamWasMapped = true;
                    if (mapGuid2IntDef.ContainsKey(newParamToBeWritten.paramEntity.guid))
                    {
                        newParamToBeWritten.paramEntity.builtInParameterGroup = mapGuid2IntDef[newParamToBeWritten.paramEntity.guid].ParameterGroup;
                    }
                }
                newListParamToBeWritten.Add(newParamToBeWritten);
            }
            this.paramsToBeWritten = newListParamToBeWritten;
        }
        void debugParamsToBeWritten() {
            foreach (ParamToBeWritten itemParam in paramsToBeWritten) {
            }
        }

        void fillGuid() {
            string str = "";
            for (int i = paramsToBeWritten.Count - 1; i >= 0; i--) {
                ParamToBeWritten itemParam = paramsToBeWritten[i];
                if (itemParam.paramEntity != null && !itemParam.ParamWasMapped) {
                    var fixedGuidThreePartKey = GuidGenerator.getKeyThreePart(itemParam.groupName, itemParam.paramName, itemParam.dataType);
                    if (!ParamNameMapper.getInstance().fixedGuids.ContainsKey(fixedGuidThreePartKey)) {
                        if (!itemParam.paramEntity.fillGuid(itemParam.groupName, itemParam.paramName, itemParam.dataType)) {
                            str += itemParam.groupName + "/" + itemParam.paramName + "/" + itemParam.dataType.ToString() + "\r\n";
                            paramsToBeWritten.RemoveAt(i);
                        }
                    }
                }
            }
            if (!String.IsNullOrEmpty(str)) {
                MessageBox.Show(i18n.__TR("Fehler beim Erstellen der Guids für folgende Parameter:\r\n\r\n") + str);
            }
        }

        bool gatherExternalDefinitions()
        {
            Dictionary<Guid, ExternalDefinition> mapGuid2ExtDef = getInstance().writingCache.getMapGuid2ExternalDefinitions(this.uiApp);
            foreach (ParamToBeWritten itemParam in paramsToBeWritten)
            {
                if (itemParam.hasExternalDefinition)
                {
                    continue;
                }
                ExternalDefinition extdef = null;
                mapGuid2ExtDef.TryGetValue(itemParam.guid, out extdef);
                if (extdef != null)
                {
                    itemParam.externalDefinition = extdef;
                }
            }
            return true;
        }
        /// <summary>
        /// importantly:
        /// THIS operates on the document that is set on the Application.SharedParametersFile !!!
        /// </summary>
        bool purgeIfNecessary() {
            SharedParamsPurger.SharedParamsPurger ioPurger = SharedParamsPurger.SharedParamsPurger.getInstance();
            ioPurger.uiApp = getInstance().uiApp;

            List<InternalDefinitionModel> internalDefinitions = ioPurger.getAllInternalDefinitions();
            Dictionary<Guid, InternalDefinitionModel> mapExistingGuid = new Dictionary<Guid, InternalDefinitionModel>();
            Dictionary<string, InternalDefinitionModel> mapExistingName = new Dictionary<string, InternalDefinitionModel>();
            foreach (InternalDefinitionModel intDef in internalDefinitions) {
                if (!mapExistingGuid.ContainsKey(intDef.GUID)) {
                    mapExistingGuid.Add(intDef.GUID, intDef);
                }
                if (!mapExistingName.ContainsKey(intDef.Name)) {
                    mapExistingName.Add(intDef.Name, intDef);
                }
            }

            HashSet<Guid> guidsToBeRemoved = new HashSet<Guid>();
            HashSet<Guid> paramsToBeRemoved = new HashSet<Guid>();
            string sChangedParamNames = "";

            foreach (ParamToBeWritten itemParam in paramsToBeWritten) {
                if (mapExistingGuid.ContainsKey(itemParam.guid)) {
                    InternalDefinitionModel existingDef = mapExistingGuid[itemParam.guid];
                    if (itemParam.paramName != existingDef.Name
                        || itemParam.dataType.ToString() != existingDef.Typ) {
                        guidsToBeRemoved.Add(itemParam.guid);
                        paramsToBeRemoved.Add(itemParam.guid);
                        sChangedParamNames += itemParam.paramName;
                        sChangedParamNames += "\r\n";
                    }
                }
                if (mapExistingName.ContainsKey(itemParam.paramName)) {
                    InternalDefinitionModel existingDef = mapExistingName[itemParam.paramName];
                    if (itemParam.guid == existingDef.GUID && itemParam.dataType.ToString() == existingDef.Typ) {
                        continue;
                    }
                    bool bChanged = false;
                    if (!guidsToBeRemoved.Contains(existingDef.GUID)) {
                        guidsToBeRemoved.Add(existingDef.GUID);
                        bChanged = true;
                    }
                    if (!paramsToBeRemoved.Contains(itemParam.guid)) {
                        paramsToBeRemoved.Add(itemParam.guid);
                        bChanged = true;
                    }
                    if (bChanged) {
                        sChangedParamNames += itemParam.paramName;
                        sChangedParamNames += "\r\n";
                    }
                }
            }
            if (guidsToBeRemoved.Count > 0 || paramsToBeRemoved.Count > 0) {
                string sQuestion = "";
                sQuestion += i18n.__TR("Folgende Parameter sind in der einzufügenden Familie anders definiert als im momentanen Dokument:\r\n\r\n");
                sQuestion += sChangedParamNames;
                sQuestion += "\r\n\r\n";
                sQuestion += i18n.__TR("JA: Parameter aus Projekt (und allen bisher enthaltenen Familien) entfernen\r\n");
                sQuestion += i18n.__TR("NEIN: Parameter aus einzufügenden Familien entfernen\r\n");
                var answer = MessageBox.Show(sQuestion, "liNear", MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                           MessageBoxResult.Cancel);
                if (answer == MessageBoxResult.Yes) {
                    SharedParamsPurgerDeleteTransaction trans = ioPurger.delete();
                    foreach (Guid guidToBeRemoved in guidsToBeRemoved) {
                        trans.byGuid(guidToBeRemoved);
                    }
                    trans.submit();
                } else if (answer == MessageBoxResult.No) {
                    for (int i = paramsToBeWritten.Count - 1; i >= 0; i--) {
                        ParamToBeWritten itemParam = paramsToBeWritten[i];
                        if (paramsToBeRemoved.Contains(itemParam.guid)) {
                            paramsToBeWritten.RemoveAt(i);
                        }
                    }
                } else {
                    return false;
                }
            }
            return true;
        }

        void writeBuiltInParameters() {
            Document doc = this.uiApp.ActiveUIDocument.Document;
            Element instance = this.familyInstance ?? this.systemFamilyInstance;
            using (LinTransaction trans = TransactionManager.getTransaction(doc, "Objekt-Parameter ergänzen", true)) {
                if (bDebugOutput) LinDebug.writeLine("writing params directly:");
                for (int i = paramsToBeWritten.Count - 1; i >= 0; i--) {
                    ParamToBeWritten itemParam = paramsToBeWritten[i];

                    if (itemParam.paramName == "LIN_VE_AIRFLOWRATE") {
                        Parameter existingParam = instance?.get_Parameter(BuiltInParameter.RBS_DUCT_FLOW_PARAM); ;

                        bool bWriteDirect = (existingParam != null && !existingParam.IsReadOnly);
                        if (bDebugOutput) LinDebug.writeLine("--> ", itemParam.paramName);
                        if (bWriteDirect) {
                            try {
                                setValue(existingParam, itemParam.sValue, itemParam.eUnit);
                            }
                            catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException) { } catch (Exception) {}
                        }
                    }

                }
                trans.commit(false);
            }
        }

        string switchToLinearParamDefFile() {
            string oldParamDefFilePath = this.uiApp.Application.SharedParametersFilename;
            if (isActiveSharedParamsFileLinearFile()) {
                return "";
            }

            this.uiApp.Application.SharedParametersFilename = getSharedParamsDefFilePath();
            createDefFileIfNecessary();
            return oldParamDefFilePath;
        }
        void createDefFileIfNecessary() {
            bool bNeedsCreation = String.IsNullOrEmpty(uiApp.Application.SharedParametersFilename) ||
            !File.Exists(this.uiApp.Application.SharedParametersFilename);
            if (bNeedsCreation) {
                string filename = createSharedParamsFile();
                this.uiApp.Application.SharedParametersFilename = filename;
                var definitionFile = this.uiApp.Application.OpenSharedParameterFile();
                if (definitionFile == null) {
                    throw new Exception(i18n.__TR("Fehler beim Erzeugen der Gemeinsam-Genutzte-Parameter-Datei"));
                }
            }
        }
        string createSharedParamsFile(bool writeAllLinearInfos = false) {
            var fileLines = new List<string>();
            fileLines.Add("# This is a Revit shared parameter file.");
            fileLines.Add("# Do not edit manually.");
            fileLines.Add("*META\tVERSION\tMINVERSION");
            fileLines.Add("META\t2\t1");
            fileLines.Add("*GROUP\tID\tNAME");


            if (writeAllLinearInfos) {
                getInstance().groupsByName.Clear();
                SharedParamDefs.initParameterGroups();
                int counter = 0;
                foreach (GroupEntity item in getInstance().groupsByName.Values) {
                    counter += 1;
                    fileLines.Add(item.getAsSharedParameterFileLine(counter));
                    item.id = counter;
                    getInstance().groupsById.Add(counter, item);
                }
            }
            fileLines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            if (writeAllLinearInfos) {
                foreach (ParamEntity itemParam in ParamNameMapper.getInstance().paramEntities.Values) {
                    if (itemParam.dataType == ParameterType.Invalid) continue;
                    if (itemParam.guid == Guid.Empty) {
                        var guidAgain = GuidGenerator.getGuid(itemParam.getGroup().sGroupName, itemParam.sParamName, itemParam.dataType);
                        if (guidAgain == Guid.Empty) {
                            continue;
                        }
                        itemParam.guid = guidAgain;
                    }
                    fileLines.Add(itemParam.getAsSharedParameterFileLine());
                }
            }
            var filename = getSharedParamsDefFilePath();
            File.WriteAllLines(filename, fileLines, Encoding.Unicode);
            return filename;
        }
    }
}
