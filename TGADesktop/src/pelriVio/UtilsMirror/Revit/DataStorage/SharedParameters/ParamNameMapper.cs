/*
 * Builds one shared table of parameter definitions, keyed by parameter name, and hands it out to
 * callers. getInstance creates the single ParamNameMapper on its first call. The private
 * constructor registers each definition through one of two addParam overloads. These fill
 * paramEntities and its lowercase-keyed twin paramEntitiesLower. For definitions given a literal
 * GUID they also fill fixedGuids, keyed by group, name and parameter type. Callers read entities
 * through getParamEntityByName or getParamEntityByNameCaseInsensitive, which return null for
 * unknown names; both name maps hold the same ParamEntity objects, so a change made through one
 * map shows through the other.
 */
using System.Collections.Generic;
using System;
using Autodesk.Revit.DB;
using System.Windows;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    /// <summary>
    /// This class contains all the param names, definitions and GUIDS
    /// </summary>
    public class ParamNameMapper
    {
        /// <summary>
        /// Holds the single mapper that getInstance hands out. It stays null until the first call.
        /// It is set only after the constructor has returned, so a constructor that throws leaves
        /// it null and the next getInstance call starts the whole registration over.
        /// </summary>
        private static ParamNameMapper instance;
        /// <summary>
        /// <param name=in_sName> Name of parameter in database
        /// <param name="value"> Definition of parameter
        /// </summary>
        public Dictionary<string, ParamEntity> paramEntities;

        /// <summary>
        /// <param name=in_sName> Name of parameter in database LOWERCASE
        /// <param name="value"> Definition of parameter
        /// </summary>
        public Dictionary<string, ParamEntity> paramEntitiesLower;

        /// <summary>
        /// <param name=in_sName> Key of parameter (Parameter Group+ ":" + Parameter Name + ":" + ParameterType)
        /// <param name="value"> GUID of parameter
        /// </summary>
        public Dictionary<string, Guid> fixedGuids;

        /// <summary>
        /// Returns the shared mapper and builds it on the first call. Building runs every
        /// registration in the constructor, so the first call does all the dictionary filling.
        /// Later calls only read the static field.
        /// </summary>
        public static ParamNameMapper getInstance()
        {
            // A null field means either that no call has happened yet or that an earlier build
            // threw before the assignment below could run; both cases lead to a fresh build.
            if (instance == null)
            {
                // The assignment runs only after the whole constructor has finished. If a
                // registration throws, the half-filled object is discarded and the exception
                // propagates to the caller of getInstance.
                instance = new ParamNameMapper();
            }
            // Every caller gets the same object. Its dictionaries are public fields, so an entry
            // added or removed by one caller is visible to all later callers.
            return instance;
        }


        /// <summary>
        /// Has no access modifier, so it is private: code outside this class can only obtain a
        /// mapper through getInstance. The body is a long run of registrations grouped by the value
        /// currently held in sGroup.
        /// </summary>
        ParamNameMapper() 
        {
            // Uses the default string comparer, which is ordinal and case-sensitive. So
            // "LIN_ROOM_NAME" and "lin_room_name" are different keys here; case-insensitive
            // lookups go through paramEntitiesLower instead. All three dictionaries must exist
            // before the first addParam call, which writes into them.
            paramEntities = new Dictionary<string, ParamEntity>();
            // Keys here are the names passed through ToLower. For a name like LIN_ROOM_NAME the
            // key is "lin_room_name", pointing at the same entity object stored in paramEntities.
            paramEntitiesLower = new Dictionary<string, ParamEntity>();
            // Receives entries only from the overload that takes a literal GUID. Names registered
            // with generated GUIDs never appear here, so this map is not a full list of
            // parameters.
            fixedGuids = new Dictionary<string, Guid>();

            // Holds the group of the section being registered. Each section header reassigns it
            // before its calls, so a call's group is whichever assignment last came before it.
            // Moving a call across a header changes its group and, for literal-GUID entries, its
            // fixedGuids key.
            string sGroup;
            sGroup = SharedParamDefs.ParamGroups.INVALID;

            /*********** COMMON ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_COMMON;
            // Uses the literal-GUID overload. The entity is stored under its enum member name,
            // because Enum.ToString returns the member name (here "LIN_DIMENSIONS_DESCRIPTION"),
            // in both name maps. The GUID goes into fixedGuids under the key getKeyThreePart
            // builds from LINEAR_COMMON, that name and ParameterType.Text. A second use of the
            // same name through this overload throws out of the constructor, since that overload
            // catches nothing.
            addParam(sGroup, SharedParamDefs.EParams.LIN_DIMENSIONS_DESCRIPTION.ToString(), new Guid("fcd2db2d-3c97-4eaa-8d9d-ae014c3c5370"), ParameterType.Text, SharedParametersManager.builtInParamGroup, null);
            // This entry and the next take their parameter type from
            // SharedParametersManager.linText instead of a ParameterType literal. The overload
            // expects a ParameterType, so linText has that type. Its value is part of the
            // fixedGuids key, so changing linText also changes the key these two GUIDs are filed
            // under.
            addParam(sGroup, SharedParamDefs.EParams.LIN_SHORT_DESCRIPTION.ToString(), new Guid("63031136-9D1B-4C85-B305-7963082307A4"), SharedParametersManager.linText, SharedParametersManager.builtInParamGroup, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_LONG_DESCRIPTION.ToString(), new Guid("9392056C-D397-4530-BD6B-9F938EC1C366"), SharedParametersManager.linText, SharedParametersManager.builtInParamGroup, null);
            // The GUID literals vary in letter case from line to line. Guid(string) reads hex
            // digits regardless of case, so "b2b20b63-..." and its uppercase form give equal Guid
            // values, and the casing has no effect on storage or comparison.
            addParam(sGroup, SharedParamDefs.EParams.LIN_MANUFACTURER.ToString(), new Guid("b2b20b63-dee8-4db0-a2fa-38274358db5c"), ParameterType.Text, SharedParametersManager.builtInParamGroup, null);
            // This line and the next three are the room and apartment fields. They go into
            // BuiltInParameterGroup.PG_IDENTITY_DATA rather than
            // SharedParametersManager.builtInParamGroup. The category only reaches ParamEntity; it
            // is not part of the fixedGuids key, so moving these between categories leaves their
            // keys unchanged.
            addParam(sGroup, SharedParamDefs.EParams.LIN_ROOM_NAME.ToString(), new Guid("D871EDAF-8070-4AE3-8F66-EBA956048369"), ParameterType.Text, BuiltInParameterGroup.PG_IDENTITY_DATA, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_ROOM_NUMBER.ToString(), new Guid("E0DACDF6-AED2-4D32-A590-70C9B270C0F7"), ParameterType.Text, BuiltInParameterGroup.PG_IDENTITY_DATA, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_APARTMENT_NAME.ToString(), new Guid("5EAE4A4A-598D-48F7-9F77-FA0434C33237"), ParameterType.Text, BuiltInParameterGroup.PG_IDENTITY_DATA, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_APARTMENT_NUMBER.ToString(), new Guid("6D4CBAF9-3535-4A27-8281-EB5C238D8C3A"), ParameterType.Text, BuiltInParameterGroup.PG_IDENTITY_DATA, null);
            // LIN_ARTICLE_NUMBER is stored as Text, so leading zeros or separators in article
            // numbers survive as typed instead of being read as an integer.
            addParam(sGroup, SharedParamDefs.EParams.LIN_ARTICLE_NUMBER.ToString(), new Guid("f4ddab35-da7e-45f4-affd-c1bf0a6d2446"), ParameterType.Text, SharedParametersManager.builtInParamGroup, null);
            // From here to the end of the common section, entries use the overload without a GUID
            // argument. fillGuid is called on each entity before it is stored, and nothing is
            // written to fixedGuids. The trailing boolean is bIsTypeParam; the literal-GUID
            // overload has no such argument and passes false to ParamEntity.
            addParam(sGroup, SharedParamDefs.EParams.LIN_MANUFACTURER_URL.ToString(), ParameterType.URL, SharedParametersManager.builtInParamGroup, null, false);
            // LIN_EAN_GTIN is Text. Code that expects a numeric type would get a text-typed
            // definition back from both lookup methods.
            addParam(sGroup, SharedParamDefs.EParams.LIN_EAN_GTIN.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_STLB.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // This line and the next two (LIN_TRADE_VISCLASS, LIN_USED_IN_SHEETS,
            // LIN_BUILDING_PART) are the only calls in the constructor that pass true for
            // bIsTypeParam. Every other call passes false or goes through the literal-GUID
            // overload, which hard-codes false.
            addParam(sGroup, SharedParamDefs.EParams.LIN_TRADE_VISCLASS.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, true);
            // Registered with ParameterType.YesNo, Revit's boolean kind, and with bIsTypeParam
            // true. There is no literal GUID, so the type is carried only inside the ParamEntity,
            // not in any fixedGuids key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_USED_IN_SHEETS.ToString(), ParameterType.YesNo, SharedParametersManager.builtInParamGroup, null, true);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BUILDING_PART.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, true);
            // LIN_PRODUCT_URL uses ParameterType.URL like LIN_MANUFACTURER_URL above. In this
            // overload the dictionary inserts sit inside try/catch, so a repeat of either name
            // would be dropped without any error, keeping the first entity.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PRODUCT_URL.ToString(), ParameterType.URL, SharedParametersManager.builtInParamGroup, null, false);

            /*********** BUILDING ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_BUILDING;
            // The building section mixes both overloads. Most entries carry literal GUIDs; the two
            // load densities and the seven air entries at the end get generated ones. Cooling and
            // heating loads use ParameterType.HVACPower and the mechanical group taken from
            // SharedParametersManager.builtInParamGroupMechall.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_CALCULATED_COOLING_LOAD.ToString(), new Guid("167FFC6E-16F9-4DBE-91D5-BD59A14E3176"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_CALCULATED_HEATING_LOAD.ToString(), new Guid("4E13397B-C1EB-4B42-A704-C0F74AC1E1C7"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            // Both densities use ParameterType.HVACPowerDensity and no literal GUID. They appear
            // in both name maps but not in fixedGuids, so code that walks fixedGuids to list the
            // building parameters will not see these two.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_CALCULATED_COOLING_LOAD_DENSITY.ToString(), ParameterType.HVACPowerDensity, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_CALCULATED_HEATING_LOAD_DENSITY.ToString(), ParameterType.HVACPowerDensity, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Design temperatures use ParameterType.HVACTemperature, an absolute temperature. The
            // product section later uses HVACTemperatureDifference for delta values. The type is
            // part of the fixedGuids key, so switching it here would file the same GUID under a
            // different key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_DESIGN_COOLING_TEMPERATURE.ToString(), new Guid("EDF2C3DE-2F10-4690-828D-902A0268035D"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_DESIGN_HEATING_TEMPERATURE.ToString(), new Guid("38F46BB8-306F-4D43-B8A5-B153627B28F5"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            // Gross area goes to PG_GEOMETRY with ParameterType.Area. Total supplied area, a few
            // lines down, keeps the mechanical group; only the category differs, and the
            // fixedGuids key depends on group, name and type alone.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_GROSS_AREA.ToString(), new Guid("A681A9C0-46AD-45B0-BD2E-909EA0B8B714"), ParameterType.Area, BuiltInParameterGroup.PG_GEOMETRY, null);
            // The counts of circuits, connectors and radiators are ParameterType.Integer. The tab
            // runs before the category argument are only whitespace and do not change the call.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_NUMBER_OF_CIRCUITS.ToString(), new Guid("82828617-B113-4E78-B619-263B7300D556"), ParameterType.Integer				, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_NUMBER_OF_CONNECTORS.ToString(), new Guid("9E4E27EF-CE62-4C86-9565-0F96AC26DD34"), ParameterType.Integer			, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_NUMBER_OF_RADIATORS.ToString(), new Guid("F9ACD3CD-8CCC-45D9-B500-B8FA119E2067"), ParameterType.Integer				, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_TOTAL_PIPE_LENGTH.ToString(), new Guid("2373F496-78A7-4D34-9211-39CF6561FAB6"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_TOTAL_SUPPLIED_AREA.ToString(), new Guid("A3DE7532-AA1D-4BBE-9FC2-523A9B33E1E8"), ParameterType.Area				, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_WATER_VOLUME.ToString(), new Guid("AE7803B4-3297-45E9-AD09-E54B82382EBB"), ParameterType.Volume					, SharedParametersManager.builtInParamGroupMechall, null);
            // Description, number and name of this group go into
            // SharedParametersManager.builtInParamGroup rather than the mechanical group.
            // LIN_BA_NUMBER is Integer while LIN_BA_NAME is Text, so values read through these
            // definitions come back with different storage kinds.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_DESCRIPTION.ToString(), new Guid("00425D0C-475B-448D-8AB2-F7BB7258A380"), ParameterType.Text, SharedParametersManager.builtInParamGroup, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_NUMBER.ToString(), new Guid("6EE12CA6-145D-4A3A-858F-BE18E0A83823"), ParameterType.Integer, SharedParametersManager.builtInParamGroup, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_NAME.ToString(), new Guid("30A5CCCD-6580-43BF-BDE1-76775D127140"), ParameterType.Text, SharedParametersManager.builtInParamGroup, null);
            // LIN_BA_CONNECTED_AT and several labels down to LIN_BA_SYSTEM_NAME use
            // ParameterType.MultilineText. Number-like labels such as LIN_BA_MANIFOLD_NUMBER and
            // LIN_BA_PIPE_RUN_NUMBER are therefore stored as text, not as integers.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_CONNECTED_AT.ToString(), new Guid("1061a20c-1005-4cf1-007c-8c89d19011d0"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            // Feed pipe length is a Length in the mechanical group. It stands between two
            // MultilineText entries, so the type has to be read per line and cannot be assumed
            // from the block around it.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_FEED_PIPE_LENGTH.ToString(), new Guid("dade86ff-3ec5-6b3c-5024-482536ecb908"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_FLOOR_COVERING_NAME.ToString(), new Guid("383a87ff-bbaa-3e38-dc6e-2e98436c6fb3"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            // Uses ParameterType.HVACThermalResistance, which no other registration in this
            // constructor uses.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_FLOOR_COVERING_R_VALUE.ToString(), new Guid("740a4667-8768-49f0-693d-0de224321ac2"), ParameterType.HVACThermalResistance, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_FROM_COIL_NUMBER.ToString(), new Guid("7f9952b3-cb05-9312-ce25-a1c6209da56d"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_GRID_SPACING.ToString(), new Guid("39c62fa3-3a31-c8da-4041-ac7cd479696e"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_MANIFOLD_NAME.ToString(), new Guid("5ea11056-d066-3f16-65ec-3c36e786c587"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_MANIFOLD_NUMBER.ToString(), new Guid("5aeb859d-6b21-1b0c-af46-518a921df076"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_PIPE_RUN_NAME.ToString(), new Guid("7cde91b9-bd59-0a17-4bbe-9179914514e2"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_PIPE_RUN_NUMBER.ToString(), new Guid("7a89b1b6-1c51-5be1-000c-6145d5cc6698"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_SYSTEM_NAME.ToString(), new Guid("d7d5d0c0-94de-dac6-0aaa-f51966f1065e"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            // Zone area and zone pipe length (next line) go to PG_GEOMETRY, like gross area above,
            // and not to the mechanical group used by the surrounding building entries.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_ZONE_AREA.ToString(), new Guid("60f3e393-4d76-3e76-ceb6-1bd72a18e052"), ParameterType.Area, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_ZONE_PIPE_LENGTH.ToString(), new Guid("bbaa29ed-7fb3-3ea5-4907-d986aaa23231"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            // The seven air entries that end the building section, this line through the overflow
            // temperature, get generated GUIDs and bIsTypeParam false. Flow rates use HVACAirflow
            // and temperatures HVACTemperature; all of them stay in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_MECHANICAL_SUPPLY_AIR_FLOWRATE.ToString(), ParameterType.HVACAirflow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_MECHANICAL_SUPPLY_AIR_TEMPERATURE.ToString(), ParameterType.HVACTemperature	, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_MECHANICAL_EXHAUST_AIR_FLOWRATE.ToString(), ParameterType.HVACAirflow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_INFILTRATION_SUPPLY_AIR_FLOWRATE.ToString(), ParameterType.HVACAirflow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_INFILTRATION_SUPPLY_AIR_TEMPERATURE.ToString(), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_OVERFLOW_SUPPLY_AIR_FLOWRATE.ToString(), ParameterType.HVACAirflow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_BA_OVERFLOW_SUPPLY_AIR_TEMPERATURE.ToString(), ParameterType.HVACTemperature		, SharedParametersManager.builtInParamGroupMechall, null, false);

            /*********** COOLING ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_KAELTE;
            // The cooling section registers its first ten entries, this line through the "+VALVE"
            // literal, with fixed GUIDs and the rest with generated ones. LIN_CO_DESIGN_HEATRATE
            // is placed in PG_IDENTITY_DATA, unlike its HVACPower siblings, which use the
            // mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_DESIGN_HEATRATE.ToString(), new Guid("48CABEA4-B0F2-45F7-AD79-F4EE103B65B5"), ParameterType.HVACPower, BuiltInParameterGroup.PG_IDENTITY_DATA, null);
            // Return and supply design temperatures use ParameterType.PipingTemperature, the
            // piping flavour. Air-side temperatures in the building and ventilation sections use
            // HVACTemperature instead.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_DESIGN_TEMPERATURE_RETURN.ToString(), new Guid("B614FA27-EDEC-4DA1-998B-440FA37F5501"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_DESIGN_TEMPERATURE_SUPPLY.ToString(), new Guid("1AE738CF-3150-4B24-80CA-D0E9C9176FDF"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_HEATRATE_TO_INSIDE.ToString(), new Guid("B7692F73-4208-4DF8-9676-DB8700F67D5A"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_HEATRATE_TO_OUTSIDE.ToString(), new Guid("596478F1-86BF-425B-8F87-2545698D51C3"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            // Mass flow rates in this section, and in the heating and domestic-water sections, are
            // ParameterType.Number. Their values carry no Revit unit, unlike the PipingFlow volume
            // flow rates registered next to them.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MASSFLOWRATE.ToString(), new Guid("284A54C4-B2F6-469B-B954-F8AABAA844E8"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE.ToString(), new Guid("55C4D514-D288-48C3-BC1D-694725F900FB"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // The cooling valve setting uses MultilineText. Element setting and the RTV and THV
            // settings further down are plain Text; the names differ, so each one is a separate
            // entry in both maps.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_VALVE_SETTING.ToString(), new Guid("7cc532d3-8e91-8eda-18bd-4836bc6b8f48"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_PIPE.ToString(), new Guid("b99c9913-3727-db40-c38b-cdbaf7a0b792"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // The name is a string literal rather than an EParams member, because '+' cannot
            // appear in a C# identifier, so no enum member's ToString can produce it. Lookups need
            // this exact text. The case-insensitive getter folds only letter case:
            // "lin_co_pressure_difference_pipe+valve" matches, but a spelling without the plus
            // does not.
            addParam(sGroup, "LIN_CO_PRESSURE_DIFFERENCE_PIPE+VALVE", new Guid("d7221847-d4e6-e5df-252c-8252dd86eeb6"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // From here to the end of the cooling section, every entry takes the generated-GUID
            // overload with bIsTypeParam false. The CV values that open the run use
            // ParameterType.PipingFlow.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_CV_VALUE.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_CV_VALUE_PRIMARY.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_CV_VALUE_RTV.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_CV_VALUE_SECONDARY.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_CV_VALUE_TARGET.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_CV_VALUE_THV.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Fluid density uses ParameterType.PipingDensity. The heating section registers the
            // same kind of value as its one generated-GUID entry at its end.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_DENSITY.ToString(), ParameterType.PipingDensity, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_DESIGN_HEATRATE_100.ToString(), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Inside and outside diameters go to PG_GEOMETRY as Length. The element DN entries
            // that follow are Text in this section, while the gas section registers its DN values
            // as Integer, so DN definitions from different sections return different storage
            // kinds.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_DIAMETER_INSIDE.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_DIAMETER_OUTSIDE.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_ARTICLE_NUMBER.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_DN.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_DN_RTV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_DN_THV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // Manufacturer, model and type names, with their RTV and THV variants, sit in PG_TEXT.
            // The suffix is part of the name, so "LIN_CO_ELEMENT_MODEL_NAME" and
            // "LIN_CO_ELEMENT_MODEL_NAME_RTV" are independent entries with their own entities.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_MANUFACTURER_NAME.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_MANUFACTURER_NAME_RTV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_MANUFACTURER_NAME_THV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_MODEL_NAME.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_MODEL_NAME_RTV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_MODEL_NAME_THV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_NAME.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            // LIN_CO_ELEMENT_NUMBER is Integer but filed under PG_TEXT. Category and parameter
            // type are independent arguments, and only the type affects any key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_NUMBER.ToString(), ParameterType.Integer, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_SETTING.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_TYPE_NAME.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_TYPE_NAME_RTV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ELEMENT_TYPE_NAME_THV.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null, false);
            // Flow path number is Integer in the mechanical group. Together with the flow rate
            // entries that follow, it is registered with a generated GUID, so none of these
            // cooling names reach fixedGuids.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLOWPATH_NUMBER.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLOWRATE.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLOWRATE_PEAK.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLOWRATE_SUM.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLUID_NAME.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLUID_VOLUME.ToString(), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLUID_VOLUME_PRIMARY.ToString(), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_FLUID_VOLUME_SECONDARY.ToString(), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Generator percentage uses ParameterType.HVACFactor, the dimensionless factor type
            // that this constructor also uses for zeta values and simultaneity.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_GENERATOR_PERCENTAGE.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Insulation name is Text under PG_INSULATION. The heating, domestic-water and
            // wastewater sections file their insulation names the same way.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_INSULATION_NAME.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_INSULATION, null, false);
            // Leg DN is Integer in PG_GEOMETRY, while the element DN entries earlier in this same
            // section are Text. So the DN storage kind depends on the exact name, not only on the
            // section.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_LEG_DN.ToString(), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_LEG_HEIGHT.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_LEG_LENGTH.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_LEG_NUMBER.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_LINKAGE_NAME.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MANIFOLD_CIRCUITS.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MANIFOLD_CONNECTIONS.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MANIFOLD_NAME.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MANIFOLD_NUMBER.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Peak, sum and primary-supplement mass flow rates are Number, matching
            // LIN_CO_MASSFLOWRATE near the start of the section, which was registered with a
            // literal GUID.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MASSFLOWRATE_PEAK.ToString(), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MASSFLOWRATE_SUM.ToString(), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MASSFLOWRATE_SUPPLEMENT_PRIMARY.ToString(), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null, false);
            // The separator velocity uses ParameterType.PipingVelocity, as does LIN_CO_VELOCITY
            // further down; duct velocities in the ventilation section use HVACVelocity instead.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_MAX_VELOCITY_SEPARATOR.ToString(), ParameterType.PipingVelocity, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PIPE_DIMENSIONS.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PIPE_MATERIAL_DIMENSION.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            // The pressure differences from here down are PipingPressure in the mechanical group.
            // Each suffix (CV, FLOWPATH, PRIMARY, ZETA and so on) makes a separate key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_CV.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_FLOWPATH.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_MAX_SECONDARY.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_PRIMARY.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_SECONDARY.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_SETTING.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_TOTAL.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_DIFFERENCE_ZETA.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_EXPANSION_VESSEL.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            // The pressure gradient uses ParameterType.PipingFriction, a pressure drop per length,
            // rather than PipingPressure like the pressure differences around it.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_GRADIENT.ToString(), ParameterType.PipingFriction, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Pressure head is stored as ParameterType.Length, not as a pressure. Values read
            // through this definition are lengths in Revit's length units.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_HEAD.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_PRESSURE_RELIEF.ToString(), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_QUANTITY_RADIATOR_SECTIONS.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_RADIATOR_DEPTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_RADIATOR_GEOMETRY_NAME.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_RADIATOR_HEIGHT.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_RADIATOR_LENGTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // Room temperature is HVACTemperature under PG_IDENTITY_DATA. The surrounding pipe
            // temperatures are PipingTemperature in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ROOM_TEMPERATURE.ToString(), ParameterType.HVACTemperature, BuiltInParameterGroup.PG_IDENTITY_DATA, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_SETTING_RTV.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_SETTING_THV.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            // The key is the EParams member name exactly as spelled,
            // LIN_CO_SIMULTAEINITY_OPERATIVE (and _SETTING on the next line). A lookup with any
            // other spelling gets null from both getters.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_SIMULTAEINITY_OPERATIVE.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_SIMULTAEINITY_SETTING.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_SYSTEM_NAME.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_TEMPERATURE_AMBIENT.ToString(), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_TEMPERATURE_OPERATIVE.ToString(), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_VELOCITY.ToString(), ParameterType.PipingVelocity, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_VOLUME_EXPANSION_VESSEL.ToString(), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null, false);
            // The zeta entries to the end of the cooling section are HVACFactor in the mechanical
            // group. The CONJUNCT and DISJUNCT variants each have their own key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_CONJUNCT_BRANCH.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_CONJUNCT_COUNTERFLOW.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_CONJUNCT_TRANSIT.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_DISJUNCT_BRANCH.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_DISJUNCT_COUNTERFLOW.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_DISJUNCT_TRANSIT.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_IN.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_CO_ZETA_OUT.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null, false);

            /*********** GAS ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_GAS;
            // Every gas entry passes a literal GUID, so each one also lands in fixedGuids under
            // its group, name and type. A gas name repeated anywhere in this block would throw
            // ArgumentException out of the constructor, and getInstance would hand out no mapper.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_DESIGN_LOAD.ToString(), new Guid("119E2C45-A4C4-4B64-BAB2-8BC56A9F0482"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_DESIGN_LOAD_PEAK.ToString(), new Guid("42E05383-F02B-4711-BF0B-19EDB5A138B3"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_DESIGN_LOAD_SUM.ToString(), new Guid("7236BB3B-C58C-47ED-9408-0BABEA413049"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            // Gas diameters go to PG_GEOMETRY as Length, the same as in the cooling and heating
            // sections.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_DIAMETER_INSIDE.ToString(), new Guid("AADD08D8-0183-4D51-8E0E-57FF14357582"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_DIAMETER_OUTSIDE.ToString(), new Guid("FBC7F842-095F-4FC0-98F2-2086224AB251"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            // Gas element DN is Integer, unlike the Text-typed element DN in cooling and heating.
            // A caller reading DN has to check the ParamEntity's type rather than assume one.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ELEMENT_DN.ToString(), new Guid("B03E77DE-8651-4843-AD1C-E4791D156878"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            // Element name and short name are Text under PG_TEXT; the short-name entry is a
            // separate key and does not point to the same entity.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ELEMENT_NAME.ToString(), new Guid("0E049311-47E1-4D3E-8D90-9BB862C4F154"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ELEMENT_NAME_SHORT.ToString(), new Guid("C26DD2DC-CE03-4EE7-B7DF-9460828CE341"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ELEMENT_NUMBER.ToString(), new Guid("8CE9313E-12AE-4E94-9405-86AAF47AA5AF"), ParameterType.Integer, BuiltInParameterGroup.PG_TEXT, null);
            // The excess flow valve coefficient is HVACFactor; its closing and nominal flow rates
            // on the next two lines are PipingFlow.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_EXCESSFLOWVALVE_CLOSING_COEFFICIENT.ToString(), new Guid("6CAE68F7-AD0F-4A3D-AB97-227081CA59DB"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_EXCESSFLOWVALVE_CLOSING_FLOWRATE.ToString(), new Guid("F7A72783-7453-4D7A-B69B-CA65CE12DAE3"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_EXCESSFLOWVALVE_NOMINAL_FLOWRATE.ToString(), new Guid("865F27CE-7CD3-43F5-9C13-C8F586D4686C"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // Gas flow path number is Integer under PG_TEXT, while the cooling and heating flow
            // path numbers sit in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_NUMBER.ToString(), new Guid("B8FFD6CA-94CD-40C3-B344-B30539646F4D"), ParameterType.Integer, BuiltInParameterGroup.PG_TEXT, null);
            // Height of the pressure controller and the flow path lengths that follow are Length
            // in the mechanical group, not in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_HEIGHT_PRESSURE_CONTROLLER.ToString(), new Guid("4AB01572-D2C7-4366-AA79-F5A8CA0C7E49"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_LENGTH.ToString(), new Guid("23AB967D-4287-43BB-B99A-5317F10BE52B"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_LENGTH_EQUIVALENT_PIPE.ToString(), new Guid("21D4869F-40EE-4DA9-9C70-12ADA1F42884"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_LENGTH_TOTAL.ToString(), new Guid("8CCA2C71-0996-4DC9-8114-C93529B39006"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            // The flow path pressure differences down to the total are PipingPressure. The mean
            // gradient right after them is PipingFriction.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_PRESSURE_DIFFERENCE_HEIGHT.ToString(), new Guid("C24AF793-08E6-41D7-B4D5-6C8A9F4F0B98"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_PRESSURE_DIFFERENCE_PIPE_FITTING.ToString(), new Guid("1979821D-B484-4BFB-BAF7-611BFDB8488D"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_PRESSURE_DIFFERENCE_STATIC.ToString(), new Guid("6D9BAF23-2030-45D2-9669-0C2F9B44F331"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_PRESSURE_DIFFERENCE_TOTAL.ToString(), new Guid("56EC1698-57B2-4B95-9D03-5D720E519690"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWPATH_PRESSURE_GRADIENT_MEAN.ToString(), new Guid("4939677A-2149-435B-8C69-4CAA1C757A77"), ParameterType.PipingFriction, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWRATE_PEAK.ToString(), new Guid("627D6C7A-9559-4B51-A31C-0A514A33DB70"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_FLOWRATE_SUM.ToString(), new Guid("3148AD99-7875-4F4E-B9C1-B452EBB394D7"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LEG_HEIGHT.ToString(), new Guid("C5889BF6-4763-4C64-A3B2-3F414AF4DC00"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            // Leg DN is Integer in PG_GEOMETRY. It is registered between leg height and leg
            // length, which stay in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LEG_DN.ToString(), new Guid("BCB54590-B278-4C8A-A6BC-A93EB41261FF"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LEG_LENGTH.ToString(), new Guid("CEB43804-BA5C-4045-9929-F369CD8CAD21"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LEG_LENGTH_EQUIVALENT_PIPE.ToString(), new Guid("6D157535-DB44-40FB-B9D6-7678FBF5E182"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LEG_LENGTH_TOTAL.ToString(), new Guid("E7EED146-8303-4719-8082-C1865502D19E"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LEG_NUMBER.ToString(), new Guid("B867EDB4-5D7B-4982-999F-378A016E360D"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LENGTH_EQUIVALENT_PIPE.ToString(), new Guid("8A59BA92-E8D8-4C0D-AA93-781F1A147949"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_LINKAGE_NAME.ToString(), new Guid("868EA002-7E47-4680-9192-838D987B31C7"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Material name is Text under PG_MATERIALS. In the gas section only this entry uses
            // that category; ventilation uses it for several names.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_MATERIAL_NAME.ToString(), new Guid("3D9C57AE-43EE-45B9-A501-18B9571B9670"), ParameterType.Text, BuiltInParameterGroup.PG_MATERIALS, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PIPE_DIMENSIONS_NAME.ToString(), new Guid("7BC70B8F-D999-4474-9147-BE0D688D03C7"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_CONTROLER.ToString(), new Guid("A020FCAF-720A-4ECD-A02E-0995A6259D54"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_DIFFERENCE_FITTINGS.ToString(), new Guid("E6009DA2-8FAF-46A1-8EA1-AA397D48AA26"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_DIFFERENCE_PIPE.ToString(), new Guid("73184AC8-FEE4-44E5-8873-81D9FBFD3A3E"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_DIFFERENCE_PIPE_FITTINGS.ToString(), new Guid("C8272A31-128E-426B-BDB0-D0BF50D1212F"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_DIFFERENCE_TOTAL.ToString(), new Guid("C15EF222-F738-45F2-9299-F0CD17A864DE"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_DIFFERENCE_VALVE.ToString(), new Guid("17B94F1D-C459-454F-B2D9-03FD4A2C97DC"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_GRADIENT.ToString(), new Guid("1BB7ECF4-63C0-4F72-8C0B-BE403A85C2AA"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_PRESSURE_INITIAL.ToString(), new Guid("D31B7C99-18FC-4E90-9E14-2E59E805D82C"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // The key is the EParams member name as spelled, LIN_GS_SIMULATEINITY, and lookups
            // must use that spelling.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_SIMULATEINITY.ToString(), new Guid("A27A7DA6-746F-4E90-BB9A-E8545ABF796C"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            // Gas type name is Text in PG_TEXT, alongside element name and number; the zeta block
            // that follows returns to the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_TYPE_NAME.ToString(), new Guid("1BCA170B-F583-4D92-A551-21040DC17779"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_VELOCITY.ToString(), new Guid("9E6B7BCB-3BCE-40D5-9988-06C704FA1E2A"), ParameterType.PipingVelocity, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ZETA.ToString(), new Guid("52273717-776E-4F11-964B-D32794887AF6"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ZETA_CONJUNCT_BRANCH.ToString(), new Guid("E8F2B92D-71CD-4D45-A9D5-35F70365CC8C"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ZETA_CONJUNCT_COUNTERFLOW.ToString(), new Guid("9EB1645A-1620-455F-8F07-247CFF90886C"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ZETA_CONJUNCT_TRANSIT.ToString(), new Guid("15FA3D32-56DD-4F98-A013-EBAB4B7A0392"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ZETA_DISJUNCT_BRANCH.ToString(), new Guid("E0BE9C28-49D7-4C7E-9DC9-C2F9234BD77E"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ZETA_DISJUNCT_COUNTERFLOW.ToString(), new Guid("4F5C2706-E8E1-4B22-81BC-17DACC60988F"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_GS_ZETA_DISJUNCT_TRANSIT.ToString(), new Guid("56DE12CA-682C-41EF-93EE-63993F9C8881"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);

            /*********** HEAT ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_HEIZUNG;
            // The heating section passes literal GUIDs for every entry except LIN_HT_DENSITY at
            // its end. The CV values open the section as PipingFlow in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_CV_VALUE.ToString(), new Guid("85713B4F-9A9F-44D4-B425-0D41A5419431"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_CV_VALUE_PRIMARY.ToString(), new Guid("9D451BB1-EDE5-4721-94AA-65D2E7B00A6D"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_CV_VALUE_RTV.ToString(), new Guid("67CDFAEE-A140-44C2-88AE-93B2633C4EA1"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_CV_VALUE_SECONDARY.ToString(), new Guid("C29E0AE1-372D-427C-9AF0-19A34A61E2D5"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_CV_VALUE_TARGET.ToString(), new Guid("07C819C2-F84C-4684-BFDD-9E205F98EACC"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_CV_VALUE_THV.ToString(), new Guid("245A9493-E62B-42AD-85E8-BFC914FB5404"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // Design heat rate and its _100 variant are HVACPower. In cooling, the _100 variant
            // was registered with a generated GUID; here both have literal GUIDs.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_DESIGN_HEATRATE.ToString(), new Guid("060DAF9F-0F28-4E65-9013-6132EFFD1D9B"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_DESIGN_HEATRATE_100.ToString(), new Guid("9C621137-2D8F-41BA-8D71-8336081234DA"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            // Return and supply design temperatures are PipingTemperature, matching the cooling
            // section.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_DESIGN_TEMPERATURE_RETURN.ToString(), new Guid("6A0019E3-C0FB-4D29-9FE1-583C3A9D5DC3"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_DESIGN_TEMPERATURE_SUPPLY.ToString(), new Guid("612486BE-6447-4BA8-96D1-2E3B72828129"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            // Heating diameters go to PG_GEOMETRY as Length.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_DIAMETER_INSIDE.ToString(), new Guid("FF08D146-FE5C-43F9-A4BA-41960B72F916"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_DIAMETER_OUTSIDE.ToString(), new Guid("76E2E2EC-0CDE-4082-BDE3-7D5BC921D84C"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_ARTICLE_NUMBER.ToString(), new Guid("90BB8583-7337-4C47-9C1A-94E09F076B3B"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Heating element DN, with its RTV and THV variants, is Text in PG_GEOMETRY. Leg DN
            // further down is Integer, so the two DN kinds differ within this section too.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_DN.ToString(), new Guid("0EDA04B7-952B-4EF2-BE61-A31BC49B1EA3"), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_DN_RTV.ToString(), new Guid("379B8034-7200-479A-BC50-0D1EB4C84A65"), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_DN_THV.ToString(), new Guid("319D2BB9-AA12-4171-AF5F-CB6F36CD9CCB"), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null);
            // Manufacturer, model and type names and their RTV and THV variants are Text in
            // PG_TEXT; each suffix forms its own key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_MANUFACTURER_NAME.ToString(), new Guid("EBEE0162-4FAC-4FC1-AA7D-95B17DF0CCE8"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_MANUFACTURER_NAME_RTV.ToString(), new Guid("CA58C06D-58E6-4DDE-B2E6-F0A01969906E"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_MANUFACTURER_NAME_THV.ToString(), new Guid("34648C8A-0F8F-41B1-A7B9-F7F733D3D6CA"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_MODEL_NAME.ToString(), new Guid("C75432FD-D6A5-4C3A-A2F5-862E39242A7F"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_MODEL_NAME_RTV.ToString(), new Guid("F31200A4-9E0E-4B5C-988D-95F44647768F"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_MODEL_NAME_THV.ToString(), new Guid("ACCCDAF0-F114-40F4-B420-942D130BF28D"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_NAME.ToString(), new Guid("DB168889-2183-43F7-8645-93A21F8A2B23"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_NUMBER.ToString(), new Guid("E4B0AA4C-6C63-4D56-8F25-759D6D0B1FA9"), ParameterType.Integer, BuiltInParameterGroup.PG_TEXT, null);
            // Element setting is Text in the mechanical group; the valve setting later in this
            // section is MultilineText.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_SETTING.ToString(), new Guid("8BC0E173-76D1-4A30-98D4-A322862515D2"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_TYPE_NAME.ToString(), new Guid("127F65E3-A207-46D7-A8BD-EDB9AF4F52FB"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_TYPE_NAME_RTV.ToString(), new Guid("C95C9E52-1E1B-42F1-94AF-887942568672"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ELEMENT_TYPE_NAME_THV.ToString(), new Guid("1C4DDCE8-F77D-460D-990F-228C59C27DAC"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLOWPATH_NUMBER.ToString(), new Guid("1F0AC1DD-CCC4-4BA9-8457-C9AC0975F0A5"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // Flow rate, peak and sum are PipingFlow. The mass flow rates further down use Number.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLOWRATE.ToString(), new Guid("7FD5B268-93FE-4102-A7FD-8956D209175E"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLOWRATE_PEAK.ToString(), new Guid("3CDED236-1248-4AFE-AAA8-55B6CE6D01BD"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLOWRATE_SUM.ToString(), new Guid("F7F6DC2C-1060-4637-97C8-7A59D510312E"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLUID_NAME.ToString(), new Guid("86191404-4F4E-49E6-9561-40295ED41C12"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLUID_VOLUME.ToString(), new Guid("6CBEB1E0-457A-45F4-B675-4CB1A2B100E3"), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLUID_VOLUME_PRIMARY.ToString(), new Guid("432D21D1-ADEA-427C-B5E6-730FC9887143"), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_FLUID_VOLUME_SECONDARY.ToString(), new Guid("24D28531-0236-488E-B5F5-15E9A1824D98"), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null);
            // Generator percentage uses HVACFactor, as in cooling.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_GENERATOR_PERCENTAGE.ToString(), new Guid("A0322452-A75F-4E0A-A4E0-BFF7689A6FDF"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_HEATRATE_TO_INSIDE.ToString(), new Guid("BAE4A588-1330-47F4-8961-5B006E829E64"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_HEATRATE_TO_OUTSIDE.ToString(), new Guid("C8B1ADD1-6D34-4512-8DB4-64A2BE044E6A"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            // Heating insulation name is Text under PG_INSULATION.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_INSULATION_NAME.ToString(), new Guid("A27957A9-60FF-44B2-B9B5-35A4B72900B7"), ParameterType.Text, BuiltInParameterGroup.PG_INSULATION, null);
            // Leg DN is Integer in PG_GEOMETRY. Leg height and length, next, stay in the
            // mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_LEG_DN.ToString(), new Guid("D9C0BA1D-FC72-425B-9C77-1E36D158CE51"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_LEG_HEIGHT.ToString(), new Guid("60DD7593-313A-4950-9C65-0785010F0790"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_LEG_LENGTH.ToString(), new Guid("013D5199-1482-480B-B69D-9191A7898109"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_LEG_NUMBER.ToString(), new Guid("3DE8BDF2-DB98-4633-96EF-99879039E4E0"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_LINKAGE_NAME.ToString(), new Guid("2AC23A06-5F5B-4F05-8F29-7333B09EDEE1"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Manifold circuits, connections and number are Integer; manifold name is Text.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MANIFOLD_CIRCUITS.ToString(), new Guid("2A363086-EBAD-4C29-A84D-7AD133B2504A"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MANIFOLD_CONNECTIONS.ToString(), new Guid("C374B207-D2F7-4D0F-84E2-BAD7AAE37894"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MANIFOLD_NAME.ToString(), new Guid("C1A105FD-51F9-4360-9282-412AC47FD955"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MANIFOLD_NUMBER.ToString(), new Guid("89DF38B0-7E09-4BA3-BE5F-0DEA6CFB6279"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // Heating mass flow rates, through the primary supplement, are Number in the
            // mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MASSFLOWRATE.ToString(), new Guid("309FA611-C41B-477F-8721-A52AFEEC6F4F"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MASSFLOWRATE_PEAK.ToString(), new Guid("2400AED3-D27B-4322-B41C-AE2830707C51"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MASSFLOWRATE_SUM.ToString(), new Guid("24FF4BCD-1AEE-43AB-A9EE-C314ACE10FF3"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MASSFLOWRATE_SUPPLEMENT_PRIMARY.ToString(), new Guid("D0CF33FD-EECF-4D4A-8346-3842FF1D3B27"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_MAX_VELOCITY_SEPARATOR.ToString(), new Guid("B6493AC0-7F56-4C92-A303-6C020F4969A0"), ParameterType.PipingVelocity, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PIPE_DIMENSIONS.ToString(), new Guid("CCE5B320-6DE7-4538-B776-C5B0F769CAD6"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PIPE_MATERIAL_DIMENSION.ToString(), new Guid("5099942E-723A-4FDF-8E03-8CCA0817D098"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // LIN_HT_PRESSURE_DIFFERENCE is registered here with a literal GUID. The
            // pressure-difference variants that follow are each separate PipingPressure entries.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE.ToString(), new Guid("D78C29D5-B718-468C-B42B-49CC1F45C68B"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_CV.ToString(), new Guid("8EE086C3-D347-472F-99C4-4FF24AAD2253"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_FLOWPATH.ToString(), new Guid("3BC125C6-F178-4D5F-8DC0-29142FC31A2F"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_MAX_SECONDARY.ToString(), new Guid("8D666EB0-68A6-4902-BCDE-B14C3CF358CC"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_PIPE.ToString(), new Guid("80AE8774-E9BE-464B-87AE-0A028A7AC776"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // The name is a literal because '+' cannot be part of an EParams member name. The
            // string must match exactly, apart from letter case for the case-insensitive getter.
            addParam(sGroup, "LIN_HT_PRESSURE_DIFFERENCE_PIPE+VALVE", new Guid("1c8cadfb-a5db-eb6c-51b0-c4c5be709225"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_PRIMARY.ToString(), new Guid("F1CF1938-FA92-4149-B692-4425E26B73BD"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_SECONDARY.ToString(), new Guid("EAB56579-5BB3-48DA-85C6-B42048A2E3AF"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_SETTING.ToString(), new Guid("C65671D9-74F6-497F-B3BD-6894D2F43A9F"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_TOTAL.ToString(), new Guid("7B448D52-9418-469B-BDFF-5CF1EC6B3C4B"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_DIFFERENCE_ZETA.ToString(), new Guid("72A0801C-2686-4177-8292-3C90E4778ED0"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_EXPANSION_VESSEL.ToString(), new Guid("5B6BFE95-F4E7-4B51-893D-07181C230291"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // The heating pressure gradient is PipingFriction, like the cooling one.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_GRADIENT.ToString(), new Guid("2A9D2C0B-935C-4521-B105-7093131EF7FD"), ParameterType.PipingFriction, SharedParametersManager.builtInParamGroupMechall, null);
            // Pressure head is Length, as in cooling.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_HEAD.ToString(), new Guid("4CF93915-5AB4-4000-B3BE-30085965279F"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_PRESSURE_RELIEF.ToString(), new Guid("FEDA4C39-6743-44E9-8E4D-CDE8974E32C8"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // The count of radiator sections is Integer; radiator depth, height and length around
            // it are Length in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_QUANTITY_RADIATOR_SECTIONS.ToString(), new Guid("901818F2-2C3B-4AD5-8027-D1CB1141DA60"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_RADIATOR_DEPTH.ToString(), new Guid("26E8F34D-0244-489B-81D6-CD6539C9C18B"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_RADIATOR_GEOMETRY_NAME.ToString(), new Guid("601593DD-D43A-4F80-B5D6-3EDBB7B5B5BC"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_RADIATOR_HEIGHT.ToString(), new Guid("482E49FA-7E58-4894-A5C3-2E642C548BB8"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_RADIATOR_LENGTH.ToString(), new Guid("DFF5AEDA-ECBF-4539-8AEA-446B7C246464"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            // Room temperature is HVACTemperature under PG_IDENTITY_DATA.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ROOM_TEMPERATURE.ToString(), new Guid("396A5553-EE30-4354-9990-51D20FAB79F5"), ParameterType.HVACTemperature, BuiltInParameterGroup.PG_IDENTITY_DATA, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_SETTING_RTV.ToString(), new Guid("8505AB0B-2753-4677-8959-FD67FCB7DF50"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_SETTING_THV.ToString(), new Guid("4A57D819-F282-4D33-8EED-E977FF6D56DE"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // The keys keep the SIMULTAEINITY spelling of the EParams members.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_SIMULTAEINITY_OPERATIVE.ToString(), new Guid("8D99DD2E-6662-4E93-A009-422180420381"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_SIMULTAEINITY_SETTING.ToString(), new Guid("DF1FE92C-3608-414E-B34C-A5635DE5A59E"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_SYSTEM_NAME.ToString(), new Guid("872A2E6F-2161-46B1-A08D-9505FF085FA2"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_TEMPERATURE_AMBIENT.ToString(), new Guid("C91B68BF-120F-402C-9C11-E137BD1C630E"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_TEMPERATURE_OPERATIVE.ToString(), new Guid("E7038D45-B88C-4A95-96E6-3161C06FA355"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            // The heating valve setting is MultilineText with a literal GUID, like the cooling
            // one.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_VALVE_SETTING.ToString(), new Guid("c894d3ed-e057-07ef-ee31-7141b9c3c55f"), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_VELOCITY.ToString(), new Guid("2B74A3DB-E577-4621-9C63-ABD2144631AB"), ParameterType.PipingVelocity, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_VOLUME_EXPANSION_VESSEL.ToString(), new Guid("58E745BD-7872-4B09-B3BB-4AB7BFE4A9E2"), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null);
            // The heating zeta block, through ZETA_OUT, is HVACFactor in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA.ToString(), new Guid("ABFD21B0-BD87-423A-AF88-81F44CE45F38"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_CONJUNCT_BRANCH.ToString(), new Guid("E5447EC1-99A1-4DA1-9AE0-DB8A7956F14A"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_CONJUNCT_COUNTERFLOW.ToString(), new Guid("96CFF4AF-0097-4C33-881C-CEAEB7166420"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_CONJUNCT_TRANSIT.ToString(), new Guid("3841A721-5998-4ACF-A0D7-F7920D80016D"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_DISJUNCT_BRANCH.ToString(), new Guid("AA7EEDF4-DF3B-4E5D-9967-C80A0D339C9E"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_DISJUNCT_COUNTERFLOW.ToString(), new Guid("26BAFE13-EDE7-4A3A-AD59-6CA2227AB90D"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_DISJUNCT_TRANSIT.ToString(), new Guid("E693CE78-46DA-4250-A6B1-A155ECF32790"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_IN.ToString(), new Guid("D5589C9C-A41A-46AC-AF8F-252E41FDBBD8"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_ZETA_OUT.ToString(), new Guid("D6D50874-C36E-4151-8F82-36AD5BA6C924"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            // The only heating entry with a generated GUID. It appears in both name maps but not
            // in fixedGuids. Density uses ParameterType.PipingDensity.
            addParam(sGroup, SharedParamDefs.EParams.LIN_HT_DENSITY.ToString(), ParameterType.PipingDensity, SharedParametersManager.builtInParamGroupMechall, null, false);

            /*********** DHW ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_TRINKWASSER;
            // The section headed DHW registers this line through LIN_PW_DISCHARGE_TIME_PWH with
            // literal GUIDs, and its last twelve entries with generated ones. Circulation CV value
            // and throttle-valve pressure difference open the block.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_CIRC_CV_VALUE.ToString(), new Guid("DA5E0EC2-74B0-4AB1-80A1-CEC3D0FE7152"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_CIRC_PRESSURE_DIFFERENCE_THROTTLEVALVE.ToString(), new Guid("19032748-0F02-4BDE-A42B-432300D21709"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // Circulation inlet and outlet temperatures are PipingTemperature in the mechanical
            // group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_CIRC_TEMPERATURE_IN.ToString(), new Guid("BEE86894-0958-4F28-B719-0ACCDBCEBB8D"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_CIRC_TEMPERATURE_OUT.ToString(), new Guid("82AED258-D532-43CA-A64A-9B0B9F7B375E"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_CV_VALUE.ToString(), new Guid("10383CD3-F0DC-4E55-B28C-3383D8B01943"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // The design flow rates, including the PWC and PWH variants and their CONTINUOUS
            // forms, are separate PipingFlow entries with their own GUIDs.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_FLOWRATE.ToString(), new Guid("BF91F2BB-6E6F-422E-959A-B6C1D0E934D7"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_FLOWRATE_PWC.ToString(), new Guid("91C8E9A7-F014-41F2-83FB-9DE61E6DD278"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_FLOWRATE_PWC_CONTINUOUS.ToString(), new Guid("3C95F4E9-D6A7-4A2E-A1D8-5C3CA1CA7797"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_FLOWRATE_PWH.ToString(), new Guid("5FAD1DBE-9F88-483D-AC11-6F7CFBD744D6"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_FLOWRATE_PWH_CONTINUOUS.ToString(), new Guid("A1E3610F-4DB8-451F-9972-3F166D994853"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // Design loading units are Number, a unitless value, unlike the PipingFlow design flow
            // rates just above.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_LOADING_UNITS.ToString(), new Guid("7E636A59-D230-4CE0-BF04-B97FB7FDA090"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_SUM_FLOWRATE_PWC.ToString(), new Guid("7842687A-AC5C-444B-B97F-E4A5696969CD"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_SUM_FLOWRATE_PWH.ToString(), new Guid("DA5E2D19-00DA-4EBA-BB59-7FE887DA497F"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // Dimension name is Text in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DIMENSION_NAME.ToString(), new Guid("2E7B9668-0224-45C2-9A76-8F501884A270"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_ARTICLE_NUMBER.ToString(), new Guid("F203A763-4D80-4055-942D-061A394F70FF"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Element DN is Integer here. LIN_PW_ELEMENT_DN_X4, on the next line, is Text; both
            // sit in PG_GEOMETRY under separate keys.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_DN.ToString(), new Guid("84326595-B3CE-47B8-ABCE-9A8F207AF6D4"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_DN_X4.ToString(), new Guid("1CC6E57A-07BE-4F52-BB12-FCE408A0C8DB"), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null);
            // Manufacturer and model names go to PG_TEXT, while element name two lines down uses
            // the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_MANUFACTURER_NAME.ToString(), new Guid("E4F1FCE4-E792-4D43-A85A-C51EF3E43DDA"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_MODEL_NAME.ToString(), new Guid("B1A5D81E-9C05-4A97-B6F0-D81CA230985B"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            // Element name is in the mechanical group here, unlike the cooling and heating element
            // names, which use PG_TEXT.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_NAME.ToString(), new Guid("C8F35436-9C0B-45A2-B0E1-3DF68B6E54C7"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_NUMBER.ToString(), new Guid("C97F4D31-E565-48F2-B38B-44B893D179C7"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_SETTING.ToString(), new Guid("4B51E4F9-FD2A-47EE-B7FF-9EE651A8DF27"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ELEMENT_TYPE_NAME.ToString(), new Guid("5F3134BA-699D-49DD-A343-FCA6FB9111C6"), ParameterType.Text, BuiltInParameterGroup.PG_TEXT, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWPATH_NUMBER.ToString(), new Guid("CFF1BEA1-27DF-431A-AC21-CD449912DAD5"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // The DHW flow rates down to the PWH sum are PipingFlow. Each suffix (CONTINUOUS,
            // DESIGN, FIREPROTECT, MAX, PEAK and so on) makes its own entry.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE.ToString(), new Guid("49D3B9ED-4140-4460-B10F-D19D76769489"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_CONTINUOUS.ToString(), new Guid("5B167DE4-3B03-453C-B635-9CF3FD286638"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_DESIGN.ToString(), new Guid("D92CDEFD-5CEF-45CE-B9A0-BD17E63AA67C"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_FIREPROTECT.ToString(), new Guid("F1404233-9B5E-4482-9459-93A193E98BB8"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_MAX.ToString(), new Guid("95DDAEB3-3969-4D27-9DE2-9A4084347B5C"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PEAK.ToString(), new Guid("BD0883B7-38BC-4E7F-9DF6-603DBA5E3783"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PEAK_CONTINUOUS.ToString(), new Guid("354D25BD-13D4-4E13-9A9B-A9BB18289DD1"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PWC_CONTINUOUS.ToString(), new Guid("D23587AE-0FD7-4E87-BF62-C86048FD8C92"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PWH_C.ToString(), new Guid("627860E7-0120-4889-A32D-A58A5F1EB844"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PWH_CONTINUOUS.ToString(), new Guid("B63588C0-B4BC-493E-83B4-6A7E390AFEBE"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_SUM.ToString(), new Guid("907F7166-23DE-404C-95D5-111478E7378C"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_SUM_PWC.ToString(), new Guid("267C60EF-4FC2-4813-BD2D-7B286AE1A367"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_SUM_PWH.ToString(), new Guid("0A00A985-FBF0-43AA-A780-A73CF1ECE836"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLUID_VOLUME.ToString(), new Guid("33098A0D-F0EF-4125-B24C-2B983510F47A"), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null);
            // DHW insulation name is Text under PG_INSULATION.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_INSULATION_NAME.ToString(), new Guid("E582A31B-4E70-4AF5-B01C-6B8BC08A35EE"), ParameterType.Text, BuiltInParameterGroup.PG_INSULATION, null);
            // Leg inner and outer diameter, DN, length and height are all in PG_GEOMETRY. Heating
            // and cooling keep leg height and length in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_DIAMETER_INNER.ToString(), new Guid("59ABAE3C-977B-4D4E-8808-1B5589DFCEA5"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_DIAMETER_OUTER.ToString(), new Guid("F3C63CE3-3FDF-423D-BB50-BFC9ACAA4A02"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_DN.ToString(), new Guid("EB3031C6-7C20-4E7F-86A0-327417366978"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            // Leg flushing unit and tapping unit, a few lines down, are Number, with no Revit unit
            // attached.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_FLUSHING_UNIT.ToString(), new Guid("9F3E372E-DA78-45D0-8AC2-D48F589B88EB"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_LENGTH.ToString(), new Guid("9B9DE6F4-7840-45E5-A28E-72D66EF8353B"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_HEIGHT.ToString(), new Guid("DDA588E2-3015-479D-8AA4-0DBD545DB0FD"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_NUMBER.ToString(), new Guid("C06B1876-562A-4D30-ADB7-734AE6AB366E"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_TAPPING_UNIT.ToString(), new Guid("109F6AEC-9C2C-456A-8708-7537F77407AF"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LEG_TYPE_NAME.ToString(), new Guid("4DBEA9C6-AFDB-44A1-9688-A25AA417E6E1"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LINKAGE_NAME.ToString(), new Guid("357FD2E9-5E5D-4EEC-8F00-2E26862A2766"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_LOADING_UNITS.ToString(), new Guid("02D8EB4D-520B-4B09-9C2F-AE492692E8D1"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            // The PWH_C mass flow rate is Number, like the other mass flow rates in the
            // constructor.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_MASSFLOWRATE_PWH_C.ToString(), new Guid("580CA83A-DF00-439F-B426-516732B5FE33"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_MATERIAL_DIMENSION_INSULATION_NAME.ToString(), new Guid("C2704BEB-3066-40A5-9B80-788B4FAB839E"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_MATERIAL_DIMENSION_NAME.ToString(), new Guid("A6277EB7-197C-4B9D-BA7E-A9E4B6C6A861"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // The DHW pressure entries down to the relief value are PipingPressure, except that
            // pressure head and pump head are Length and LIN_PW_PRESSURE_INITIAL_NAME is Text.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_CONTROLER.ToString(), new Guid("285EE2F9-D54D-4C5F-B332-E10E47F765F2"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_DIFFERENCE.ToString(), new Guid("2C38D9BA-E199-44DD-BEF1-93C68DFDE269"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_DIFFERENCE_MAX.ToString(), new Guid("479AD2F3-D23F-454D-9D5F-7E88A7AB8F86"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_DIFFERENCE_PIPE.ToString(), new Guid("EBD964E1-9027-489F-999F-2EC563655159"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_DIFFERENCE_TOTAL.ToString(), new Guid("C407269A-A789-497A-A79D-6FC642220AA1"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_DIFFERENCE_TRANSIT.ToString(), new Guid("92A3899E-67EA-4595-AC41-E6E821C779F8"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_DIFFERENCE_VALVE.ToString(), new Guid("81C05C0E-A1D4-4039-8DE9-B79C4ADD0954"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_DIFFERENCE_ZETA.ToString(), new Guid("44632915-21C1-4F33-83F1-56F502EEC06B"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_EXPANSION_VESSEL.ToString(), new Guid("A35E5C52-483D-483A-87C9-E5D37EFCA6B8"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_GRADIENT.ToString(), new Guid("2A23EEF1-78DC-418A-8CC1-A2A40744C760"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_HEAD.ToString(), new Guid("76F06193-BB37-4BD8-B6FD-79A91DE186FA"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_HEAD_PUMP.ToString(), new Guid("EBDA280D-4F6B-439B-85E0-FBEE7411BE73"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_INITIAL.ToString(), new Guid("68FCC8D3-48B7-4449-B681-99037E29084C"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // This is a text name stored next to the numeric initial pressure. Its key differs
            // only by the _NAME suffix, so the two never collide.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_INITIAL_NAME.ToString(), new Guid("C5C5A4FE-06D8-4683-962B-4EC18E289FB5"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_MIN.ToString(), new Guid("FE616B8F-65A5-4B5B-8A56-8E939B869029"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PRESSURE_RELIEF.ToString(), new Guid("F8D2483E-E4F4-44A7-AFE9-C64D22BF0148"), ParameterType.PipingPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_SYSTEM_NAME.ToString(), new Guid("65A57E5A-78C8-467E-B343-FEA58FF7FF70"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // System NPSH is a Length in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_SYSTEM_NPSH.ToString(), new Guid("4EA42999-08A5-4555-AFC2-74B857F0F1AC"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            // Tapping units for PWC and PWH are Number.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_TAPPING_UNITS_PWC.ToString(), new Guid("4EFEB80F-9560-44FF-B557-D0DCF0BEEBDD"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_TAPPING_UNITS_PWH.ToString(), new Guid("EF39F4AD-079C-437F-A2A7-5743987BB631"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            // Tapping volume is registered as Text, not Volume. Values read through this
            // definition are strings.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_TAPPING_VOLUME.ToString(), new Guid("71C031E4-E3AB-4CBC-B297-82FF2E702D42"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Mixer and circulation temperatures are PipingTemperature.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_TEMPERATURE_MIXER.ToString(), new Guid("AB738F00-7360-4D44-8431-E6DBF5722BF9"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_TEMPERATURE_CIRC.ToString(), new Guid("CDA4DF97-22C4-48FC-B734-91AE6EA8FDC4"), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_USAGEUNIT_NAME.ToString(), new Guid("D0EBD1DA-144D-4604-BB84-80DDC52C88AE"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_VELOCITY.ToString(), new Guid("446BE7CE-27BC-4F72-B872-0EB443242E3D"), ParameterType.PipingVelocity, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_VOLUME_EXPANSION_VESSEL.ToString(), new Guid("3AE553CD-8BA4-4FE3-AD7E-409FC7892FE9"), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null);

            // The DHW zeta entries through LIN_PW_ZETA_BRANCH are HVACFactor with literal GUIDs,
            // including the PWC, PWH, TRANSIT and BRANCH variants that the other sections lack.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA.ToString(), new Guid("6797EE2F-6B37-4464-A152-5459E7A2A832"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_CONJUNCT_BRANCH.ToString(), new Guid("0527CB4A-0F7A-401E-8227-0115D95EBF55"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_CONJUNCT_COUNTERFLOW.ToString(), new Guid("92CCF2EB-5BF4-4CE3-92B0-A92A8A6D7B7E"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_CONJUNCT_TRANSIT.ToString(), new Guid("A7FAC07E-EAA1-4E52-A8D9-07AD5A7C4A38"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_DISJUNCT_BRANCH.ToString(), new Guid("7BA76388-DA03-4FEE-88D3-60478C1F95B0"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_DISJUNCT_COUNTERFLOW.ToString(), new Guid("0B0F6D4A-8498-4853-9164-E42F16334931"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_DISJUNCT_TRANSIT.ToString(), new Guid("74CF5CDF-DAF4-4AC2-BF05-FC667256BED0"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_IN.ToString(), new Guid("E1791520-EC81-4535-8A7E-B4EAD618161C"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_OUT.ToString(), new Guid("F30C5EBB-75C7-4A80-AD8F-BE8E62C4EE36"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_PWC.ToString(), new Guid("6DC51F0E-0AC0-4B97-9D52-831EFF544B10"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_PWH.ToString(), new Guid("A930C632-497C-46E0-8C1A-5CCCC3C83CDC"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_TRANSIT.ToString(), new Guid("787BCDD0-9F18-4A7A-BE39-7D9EEB0A0537"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_ZETA_BRANCH.ToString(), new Guid("8AB6C693-F4BF-44CE-9830-65816E6F7C64"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);

            // Design heat rate is HVACPower and mass flow rate is Number. The consumer and tapping
            // point counts after them are Integer.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DESIGN_HEATRATE.ToString(), new Guid("CF226822-EA9C-4013-A6FB-AF835DBBECAB"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_MASSFLOWRATE.ToString(), new Guid("475DD83D-C990-4031-B2E7-9F1EA3B88BDD"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_NMBR_WATER_CONSUMERS.ToString(), new Guid("6DF98F9B-684C-42D2-8E1A-63435F450292"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_NMBR_TAPPING_POINTS.ToString(), new Guid("545216EB-5F5B-4E7F-8CB5-0F865D645E65"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // The alpha and probability coefficients are HVACFactor. The wastewater section
            // registers entries with the same suffixes under its own names.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_COEFF_ALPHA.ToString(), new Guid("ED3BC9C3-F939-4001-BD0D-9098E068A100"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_COEFF_PROBABILITY.ToString(), new Guid("C84B22A7-34A3-4008-896C-1B59C043C08F"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            // Discharge time is Number, not Period. It is the last DHW entry with a literal GUID.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_DISCHARGE_TIME_PWH.ToString(), new Guid("92C75E2F-E195-443D-A67E-EB1749067FB3"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            // The twelve entries from here to the section's end use the generated-GUID overload
            // with bIsTypeParam false. Because inserts there are wrapped in try/catch, a clash
            // with an earlier DHW name would be skipped without any error.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_USE_FREQ.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_TAPPING_INTERVAL.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_MEDIUM_TYPE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_PEAK_FLOW_CONSIDERED.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            // The SURROUNDING entries (storey, room, strang, flat, misc) are Text in the
            // mechanical group, each under its own key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_SURROUNDING_STOREYNR.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_SURROUNDING_ROOMNR.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_SURROUNDING_STRANGNR.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_SURROUNDING_FLATNR.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_SURROUNDING_MISC.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            // Inlet and outlet flow rates for PWC, and outlet flow rate for PWH, are PipingFlow
            // with generated GUIDs, so they do not appear in fixedGuids.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PWC_IN.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PWC_OUT.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PW_FLOWRATE_PWH_OUT.ToString(), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null, false);

            /*********** WasteWater ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_ABWASSER;
            // Every wastewater entry passes a literal GUID, so each appears in fixedGuids. Cistern
            // volume uses ParameterType.Volume.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_CISTERN_VOLUME.ToString(), new Guid("5C53684A-24B9-4A34-A7C1-04C70343772A"), ParameterType.Volume, SharedParametersManager.builtInParamGroupMechall, null);
            // The three design rain values are Number, with no Revit unit; the rain flow rates
            // further down are PipingFlow.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DESIGN_RAIN.ToString(), new Guid("8CE85F21-18A0-4DFA-9BEC-335B901A9385"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DESIGN_RAIN_CENTURY.ToString(), new Guid("F52C7CF8-7673-40DE-B814-8D4311A63559"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DESIGN_RAIN_OPENAREA.ToString(), new Guid("51B31061-16DB-4FBD-8949-FE7F82028C1A"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            // Inner and outer diameters go to PG_GEOMETRY as Length.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DIAMETER_INNER.ToString(), new Guid("116A90AD-CA25-43FF-AD6A-CE89A61BF184"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DIAMETER_OUTER.ToString(), new Guid("D7CF8CE5-63EE-4FBC-B00F-B6000D183F52"), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DIMENSION_INSULATION_NAME.ToString(), new Guid("410695C2-CDA3-458C-894A-45A57B1B7CD1"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DIMENSIONS_NAME.ToString(), new Guid("4CD2F69A-D1A1-4FE5-9418-D2791AEC9129"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Discharge unit and its max-single variant are PipingFlow.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DISCHARGE_UNIT.ToString(), new Guid("43A75A41-991C-4D0A-A574-6629FA27C534"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DISCHARGE_UNIT_MAXSINGLE.ToString(), new Guid("0FE402DB-E445-4FE6-95ED-96AAD171AEB7"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // Vent DN and element DN are Integer in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_DN_VENT.ToString(), new Guid("4B4FF45D-7E12-4F53-8BDC-7C5259AE709B"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_ELEMENT_DN.ToString(), new Guid("8002ECE5-062F-4C7C-9AD3-D6C8C2B3612A"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_ELEMENT_NAME.ToString(), new Guid("463F05DF-9951-47A8-9E3F-EC90AE2BF1E5"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_ELEMENT_NUMBER.ToString(), new Guid("EE303845-C829-4F64-B954-8080CA89C44D"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // Filling degree is HVACFactor.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FILLING_DEGREE.ToString(), new Guid("47901F94-4214-40F0-BD8F-FA25248E1DFE"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWPATH_NUMBER.ToString(), new Guid("6365130B-9740-486B-B11E-F3CE527C8958"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // The wastewater flow rates through LIN_WW_FLOWRATE_WASTEWATER are PipingFlow, each
            // suffix with its own GUID.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE.ToString(), new Guid("BE1DC1A6-EA11-4756-BD56-310E92976E32"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_AIR.ToString(), new Guid("E52293AF-0F5D-4AF9-99FD-32ABC5D62DFD"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_CONTINUOUS.ToString(), new Guid("907C7869-F33B-48E5-974A-9D6E2AEB6373"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_DIFFERENCE.ToString(), new Guid("31AFBE60-2325-4774-BEE4-DA1CD779CA65"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_MIXED.ToString(), new Guid("B647F02E-5623-49FE-A6CF-B8CD1E992208"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_PUMP.ToString(), new Guid("089BA196-3027-4A42-B14D-D20C2CCF2FAE"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_RAIN.ToString(), new Guid("5F66B911-423D-4B05-AF05-371D7C64B594"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_RAIN_BALANCED.ToString(), new Guid("54191F55-1E1E-46BC-AE25-E6DECED29603"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_RAIN_CENTURY.ToString(), new Guid("7CFFED54-40C2-4A93-AE37-F48104D2B0BF"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_TOTAL.ToString(), new Guid("6CF768E9-0DD2-46C7-B3CE-F8AD92ACDDF0"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLOWRATE_WASTEWATER.ToString(), new Guid("5BDCDEA7-62EF-4A24-A65D-407DD7EB4DD3"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // Frequency factor is HVACFactor.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FREQUENCYFACTOR.ToString(), new Guid("66364537-947A-495D-80C5-1B4375935736"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            // Height, hose length and the leg height and length below are Length in the mechanical
            // group; leg DN is the only one in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_HEIGHT.ToString(), new Guid("8DA0DA96-1756-42FE-8A97-42C52FB16485"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_HOSE_LENGTH.ToString(), new Guid("7DCB2936-022A-4ECD-AE5A-A1945FD87F0A"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            // Hydraulic capacity is PipingFlow.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_HYDRAULIC_CAPACITY.ToString(), new Guid("3F767BE6-2D60-4C53-A003-BD274D3CDCE1"), ParameterType.PipingFlow, SharedParametersManager.builtInParamGroupMechall, null);
            // Insulation name is Text under PG_INSULATION.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_INSULATION_NAME.ToString(), new Guid("DDC2A162-1AD6-4937-ABF4-D5CD5E1307AE"), ParameterType.Text, BuiltInParameterGroup.PG_INSULATION, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_LEG_DN.ToString(), new Guid("8A8DC7C8-476B-4DD0-A3E9-6FB39F479FB5"), ParameterType.Integer, BuiltInParameterGroup.PG_GEOMETRY, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_LEG_HEIGHT.ToString(), new Guid("80B64654-E06E-4D84-AF67-BB05F3749169"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_LEG_LENGTH.ToString(), new Guid("7B8E2E5B-D854-42A8-8DA4-227324768ACB"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_LEG_NUMBER.ToString(), new Guid("DA9F267F-D5DC-46DD-9B7D-9CF1AC7089B7"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_LENGTH.ToString(), new Guid("667A4F56-E25F-4FF5-B842-9FEE7AE5B9A9"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_MATERIAL_DIMENSION_NAME.ToString(), new Guid("7A07CCEA-6E5F-4260-BA19-AD9D7C0D8DEA"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_TYPE_NAME.ToString(), new Guid("F55771A0-868C-4651-852E-C968BCE14A47"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_TYPE_NAME_SHORT.ToString(), new Guid("481C26B6-9944-4938-BC60-CF2EB9B183C1"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_PRESSURE_HEAD.ToString(), new Guid("B1C76A75-B5D8-450F-9536-119187B3E41A"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            // The counts of elbows, kitchen taps and WCs are Integer.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_QUANTITY_ELBOWS.ToString(), new Guid("2A3F0D1D-79FC-48A1-BBDE-F61E001B6F4B"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_QUANTITY_KITCHEN_TAPS.ToString(), new Guid("A74BD74D-6630-4C77-B88D-434E1B79D56A"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_QUANTITY_WC.ToString(), new Guid("490DB1C1-6900-4A4A-96F0-CA05A17E5BA3"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // Rain area and facade rain area are Area in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_RAIN_AREA.ToString(), new Guid("CE9BD59F-1B7A-4740-A47E-177E8BFD6EED"), ParameterType.Area, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_RAIN_AREA_FACADE.ToString(), new Guid("6A62EBFA-AB19-45D2-9396-7773AB1CAC67"), ParameterType.Area, SharedParametersManager.builtInParamGroupMechall, null);
            // Rain coefficient and simultaneity are HVACFactor.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_RAIN_COEFFICIENT.ToString(), new Guid("EAB127AC-E4BA-49D8-BCCC-6CA755A3E554"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_SIMULTANEITY.ToString(), new Guid("9EC50F8A-0EAB-4B78-ADA2-F415D0BFD339"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            // Slope uses ParameterType.PipingSlope, while the inverse slope on the next line is
            // Text. The two keys differ, so each keeps its own type.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_SLOPE.ToString(), new Guid("449ACD86-351E-4953-A7F5-63BFC292EC87"), ParameterType.PipingSlope, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_SLOPE_INVERS.ToString(), new Guid("857A7D34-4527-4B34-BBF4-89A8D0C033CD"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_SYSTEM_NAME.ToString(), new Guid("732298F1-58CF-4E91-A64E-A13583D51B21"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Tilt angle uses ParameterType.Angle.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_TILTANGLE.ToString(), new Guid("ED312349-5415-41E4-9BDF-B68B8F51CA58"), ParameterType.Angle, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_VELOCITY.ToString(), new Guid("442D063C-008E-422D-8051-E821506B9E4A"), ParameterType.PipingVelocity, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_WIDTH.ToString(), new Guid("858C8037-63EF-441B-A769-E0C4F95AB62E"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            // The wastewater zeta entries cover only the plain, CONJUNCT_BRANCH and
            // CONJUNCT_TRANSIT forms.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_ZETA.ToString(), new Guid("18036507-E5B6-4880-98FB-F2F70D1051B6"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_ZETA_CONJUNCT_BRANCH.ToString(), new Guid("962693E3-3391-4837-8B77-8C5875A8E077"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_ZETA_CONJUNCT_TRANSIT.ToString(), new Guid("36F2A592-960D-41F0-B6E9-E282F58727D6"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            // Fluid name and its short form are Text with separate keys.
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLUID_NAME.ToString(), new Guid("3C72527A-68DC-441F-9EFD-3E5ADFFB59F1"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_WW_FLUID_NAME_SHORT.ToString(), new Guid("860AA7AF-C392-4991-9D5E-0DA3F0A88A95"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
			// Indented with tabs while the lines above use spaces; the call is the same kind of
			// literal-GUID registration. Backwater level height is Length.
			addParam(sGroup, SharedParamDefs.EParams.LIN_WW_BACKWATERLEVEL_HEIGHT.ToString(), new Guid("7B2B6AB0-F675-4338-921C-14D9671FE3D3"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
			// Consumer and tapping point counts are Integer; the alpha and probability
			// coefficients after them are HVACFactor, as in DHW.
			addParam(sGroup, SharedParamDefs.EParams.LIN_WW_NMBR_WATER_CONSUMERS.ToString(), new Guid("9347ED6E-ACDC-4C04-AC57-C1F8BF8C7DD2"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
			addParam(sGroup, SharedParamDefs.EParams.LIN_WW_NMBR_TAPPING_POINTS.ToString(), new Guid("026B2413-227F-4BD9-8C98-35AE3254D940"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
			addParam(sGroup, SharedParamDefs.EParams.LIN_WW_COEFF_ALPHA.ToString(), new Guid("01A930AE-E106-4FFC-A8D4-B8B5D6D8842C"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
			addParam(sGroup, SharedParamDefs.EParams.LIN_WW_COEFF_PROBABILITY.ToString(), new Guid("9566073A-2F34-4C8C-B7F8-BEF5F7A16A56"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);

			/*********** VENTILATION ***********/
			sGroup = SharedParamDefs.ParamGroups.LINEAR_LUFTKANAL;
            // Every ventilation entry passes a literal GUID. Airflow rate uses
            // ParameterType.HVACAirflow, the duct-side flow type, rather than PipingFlow.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_AIRFLOWRATE.ToString(), new Guid("FB94C5EF-1B20-4791-85D8-E2038B35CC18"), ParameterType.HVACAirflow, SharedParametersManager.builtInParamGroupMechall, null);
            // Cooling and heating capacity are HVACPower.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_COOLING_CAPACITY.ToString(), new Guid("5A268800-D953-4002-995C-0E12033D9C7F"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            // Cross section is Area in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_CROSS_SECTION.ToString(), new Guid("6BCAD936-0239-449E-ACE6-FA672427F83D"), ParameterType.Area, SharedParametersManager.builtInParamGroupMechall, null);
            // LIN_VE_DIMENSION and its IN, OUT, OUT1 and OUT2 variants, plus LIN_VE_DIMENSIONS,
            // are six separate Text entries. The plural LIN_VE_DIMENSIONS is a different key from
            // the singular.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_DIMENSION.ToString(), new Guid("59D9C4CA-486E-47CC-AE7B-B4D83097A16C"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_DIMENSION_IN.ToString(), new Guid("ABB7EED7-2C9B-4596-984A-75A5E3682AC5"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_DIMENSION_OUT.ToString(), new Guid("3894E537-785B-41EA-B477-FF6581578D92"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_DIMENSION_OUT1.ToString(), new Guid("2B345B2A-1BB5-444A-9C43-80B17F076AC6"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_DIMENSION_OUT2.ToString(), new Guid("D2184A81-3858-413E-9A02-66ED3CB17AAF"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_DIMENSIONS.ToString(), new Guid("910D8362-1104-4000-B875-4F76DC33F755"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Elbow angle uses ParameterType.Angle.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ELBOW_ANGLE.ToString(), new Guid("7F7041EA-590A-4999-B327-D67AD08344EF"), ParameterType.Angle, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ELEMENT_NAME.ToString(), new Guid("B793B3B0-AD03-46E4-9EC8-16E890829C3A"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Element shortcut is Text; its lowercase GUID literal gives the same Guid as an
            // uppercase spelling would.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ELEMENT_SHORTCUT.ToString(), new Guid("6500ff7b-6657-4426-bbf5-aa640ae5de37"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ELEMENT_NUMBER.ToString(), new Guid("D72DD6DB-BEB1-4326-8601-2EE72C684EEE"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_FLOWRATE_SUM.ToString(), new Guid("AAAD774A-EE52-4CD7-81B7-7C124A1FB841"), ParameterType.HVACAirflow, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_HEATING_CAPACITY.ToString(), new Guid("C26C55B0-5BF6-49DB-8264-F827E7561C06"), ParameterType.HVACPower, SharedParametersManager.builtInParamGroupMechall, null);
            // Inlet, outlet, outside and room humidity are Integer, so fractional humidity values
            // cannot be stored through these definitions.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_HUMIDITY_IN.ToString(), new Guid("278A4DFB-D6B0-41C7-90B6-089AD15A0DB8"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_HUMIDITY_OUT.ToString(), new Guid("966E0E1A-ABE2-42A4-B48B-349989FE977B"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // The plain insulation name goes to PG_MATERIALS. The interior name and thickness go
            // to PG_LINING and the exterior pair to PG_INSULATION, so the _INT and _EXT variants
            // show up in different Revit property groups.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_INSULATION_NAME.ToString(), new Guid("80B2EE4D-AC0F-4959-B897-C12D2BAB8566"), ParameterType.Text, BuiltInParameterGroup.PG_MATERIALS, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_INSULATION_NAME_INT.ToString(), new Guid("DDC836EB-AADF-4EE1-B4F9-446FE1D95F62"), ParameterType.Text, BuiltInParameterGroup.PG_LINING, null);
            // Insulation thickness uses ParameterType.HVACDuctInsulationThickness, for both
            // interior and exterior entries.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_INSULATION_THICKNESS_INT.ToString(), new Guid("C96F6808-C32F-42C3-AFB1-BF7B60A6E6AD"), ParameterType.HVACDuctInsulationThickness, BuiltInParameterGroup.PG_LINING, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_INSULATION_NAME_EXT.ToString(), new Guid("B5432679-D583-4010-9521-F16E22EDDBC1"), ParameterType.Text, BuiltInParameterGroup.PG_INSULATION, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_INSULATION_THICKNESS_EXT.ToString(), new Guid("BC679362-7DCA-4F59-A7D4-88BEEF9A359C"), ParameterType.HVACDuctInsulationThickness, BuiltInParameterGroup.PG_INSULATION, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_LENGTH.ToString(), new Guid("7C288C01-7C1E-49B5-AA2D-73DB6B97D16B"), ParameterType.Length, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_LINKAGE_NAME.ToString(), new Guid("310D735B-BD1C-46C1-8E23-7247A3E97A78"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // LIN_VE_MAT_DIM_INS and the material name are Text under PG_MATERIALS.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_MAT_DIM_INS.ToString(), new Guid("3899C10A-5FED-437F-B7C8-9376CC47A944"), ParameterType.Text, BuiltInParameterGroup.PG_MATERIALS, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_MATERIAL_NAME.ToString(), new Guid("1E6B7920-D09F-4ED2-ACAE-DFF2EAEA02AC"), ParameterType.Text, BuiltInParameterGroup.PG_MATERIALS, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_OUTSIDE_HUMIDITY.ToString(), new Guid("EE5B29CB-C5A1-4C0C-B437-496C21BD286D"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // Outside sound levels and later sound levels are Number, with no Revit unit.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_OUTSIDE_PEAK_SOUNDLEVEL.ToString(), new Guid("22D1D288-5A83-49A9-8F0F-4164376E2046"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_OUTSIDE_SOUNDLEVEL.ToString(), new Guid("4E868F81-5730-4E3C-8A82-75AF50CAA15F"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            // Outside temperature and the room, inlet and outlet temperatures below are
            // HVACTemperature.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_OUTSIDE_TEMPERATURE.ToString(), new Guid("7325FAA2-DCF2-4AB6-AADE-19839EC41ED5"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            // Duct pressures in this section use ParameterType.HVACPressure, while the piping
            // sections use PipingPressure. So LIN_VE_PRESSURE_DIFFERENCE_PIPE and
            // LIN_HT_PRESSURE_DIFFERENCE_PIPE carry different types.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE.ToString(), new Guid("B4DD4515-6F52-4348-9A40-2A88F9577C1F"), ParameterType.HVACPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE_DIFFERENCE_CUMULATED.ToString(), new Guid("37577C09-EB73-46E4-8324-ACA0355615A7"), ParameterType.HVACPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE_DIFFERENCE_FITTINGS.ToString(), new Guid("C885FD4D-A1B1-4953-83A9-8EB8035C749A"), ParameterType.HVACPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE_DIFFERENCE_PIPE.ToString(), new Guid("F561CF1D-BB14-4C70-8AC8-D7E66871826D"), ParameterType.HVACPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE_DIFFERENCE_TOTAL.ToString(), new Guid("60F56E86-D3D9-46EF-80BA-94E81CCD61FB"), ParameterType.HVACPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE_DIFFERENCE_VALVES.ToString(), new Guid("E9E41017-F434-4889-BB48-BF35E6F1F34B"), ParameterType.HVACPressure, SharedParametersManager.builtInParamGroupMechall, null);
            // The ventilation pressure gradient uses HVACFriction, the duct-side counterpart of
            // the PipingFriction used in heating and cooling.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE_GRADIENT.ToString(), new Guid("8768C4BC-83A8-4966-B875-4485374A0A56"), ParameterType.HVACFriction, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_PRESSURE_LOSS.ToString(), new Guid("6BA66BAE-AA11-42CB-AF4F-5CFA00E06ADC"), ParameterType.HVACPressure, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ROOM_HUMIDITY.ToString(), new Guid("41DFCB8B-38E3-4323-B2F2-0A9FF2E1A236"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            // Room name and room number are Text in the mechanical group. Room number is stored as
            // Text, not Integer.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ROOM_NAME.ToString(), new Guid("956034AC-97F4-4427-87C7-DE5F88E24F6E"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ROOM_NR.ToString(), new Guid("12085DE6-0375-4FB9-AF4A-08AE4F4531B0"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ROOM_TEMPERATURE.ToString(), new Guid("EFB3F1FD-711D-4C7B-A344-D13D97F72919"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_SOUNDLEVEL.ToString(), new Guid("795F76EF-E6B7-4442-BC4F-7CA8059D5D4A"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_SYSTEM_NAME.ToString(), new Guid("4156EA2D-9ACF-417B-ABFF-CBB84007E446"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_SYSTEM_SHORTCUT.ToString(), new Guid("EEF18ED6-EA2E-4F34-8BCF-11677FF7BFA2"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TEMPERATURE_IN.ToString(), new Guid("4FDA4601-A90C-4D1E-97DE-D5963E658B33"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TEMPERATURE_OUT.ToString(), new Guid("46D704D5-E3A4-4391-805C-DBD98957A5F0"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            // Inlet and outlet temperatures for cooling and heating are four more HVACTemperature
            // entries with separate keys.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TEMPERATURE_IN_COOLING.ToString(), new Guid("17760E2B-4334-4A0D-A7F3-624ECCF534B8"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TEMPERATURE_IN_HEATING.ToString(), new Guid("C715DEA1-93E4-4FB2-A980-317941D43EC1"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TEMPERATURE_OUT_COOLING.ToString(), new Guid("F943D335-8465-4362-B9E4-65AA92A6876A"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TEMPERATURE_OUT_HEATING.ToString(), new Guid("3E35D978-FC5F-4316-9FE3-E3F2803261BE"), ParameterType.HVACTemperature, SharedParametersManager.builtInParamGroupMechall, null);
            // TS number is Integer and TS sound level is Number.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TS_NUMBER.ToString(), new Guid("F1648589-9294-4133-96B7-65602D54F862"), ParameterType.Integer, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TS_SOUND_LEVEL.ToString(), new Guid("A613446C-BCC0-4E60-84C1-21DA3007C2AD"), ParameterType.Number, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_TYPE.ToString(), new Guid("31CB3CEA-C01A-447B-8A26-D6DB7C2FCB8D"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            // Velocity uses ParameterType.HVACVelocity, not PipingVelocity.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_VELOCITY.ToString(), new Guid("1A88EDBD-10AB-4B0A-8344-5A2C0AFF33E3"), ParameterType.HVACVelocity, SharedParametersManager.builtInParamGroupMechall, null);
            // The ventilation zeta entries through LIN_VE_ZETA_VALUE are HVACFactor, including
            // BRANCH1, BRANCH2 and COUNTERFLOW forms.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA.ToString(), new Guid("A5E2F532-DE71-42D4-993F-54F7C2131700"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA_BRANCH.ToString(), new Guid("84C25811-D459-4A35-BA79-60A3C4B294D0"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA_BRANCH1.ToString(), new Guid("D76A256E-F207-4A94-B557-A2F21465E466"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA_BRANCH2.ToString(), new Guid("74DB0C8A-DED6-4F90-905A-CB4D7851583D"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA_COUNTERFLOW.ToString(), new Guid("59F25AC3-A801-4345-8846-14A918CCB960"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA_IN.ToString(), new Guid("CCC3BC21-7CC8-47AD-BE38-0D6C98A4044E"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA_TRANSIT.ToString(), new Guid("F6F1A36A-2D9D-4B64-9A0F-41D4E4FB4923"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ZETA_VALUE.ToString(), new Guid("33B36C89-FFD1-4178-9A15-7EFEF1F7AF2D"), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroupMechall, null);
            // Balancing setting, manufacturer name and article number close the section. They are
            // Text in the mechanical group, with lowercase GUID literals that parse the same as
            // uppercase ones.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_BALANCING_SETTING.ToString(), new Guid("f64282bc-1bc8-41fa-a58f-8712d431c177"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ELEMENT_MANUFACTURER_NAME.ToString(), new Guid("22d4d5e9-a202-49ab-ab94-c78de8f2b1da"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VE_ELEMENT_ARTICLE_NUMBER.ToString(), new Guid("5d759b3c-1779-4b70-a56f-17dcd264559f"), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null);

            /*********** VOID PLANNING ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_VOID_PLANNING;
            // The void planning section has no literal GUIDs: every entry here takes the
            // generated-GUID overload with bIsTypeParam false. Width, depth, height and diameter
            // are Length in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_WIDTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_DEPTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_HEIGHT.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_DIAMETER.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // Systems is MultilineText and disciplines is Text, both in the mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_SYSTEMS.ToString(), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_DISCIPLINES.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            // The six distance entries, with the UE, AXIS and BE prefixes and the BEC and UEUFL
            // suffixes, are Length in PG_GEOMETRY; each name stands as its own key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_UE_DIST_BEC.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_AXIS_DIST_BEC.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_BE_DIST_BEC.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_UE_DIST_UEUFL.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_AXIS_DIST_UEUFL.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_BE_DIST_UEUFL.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // Type is Text and the comment on the next line is MultilineText, both in the
            // mechanical group.
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_TYPE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroupMechall, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_VP_COMMENT.ToString(), ParameterType.MultilineText, SharedParametersManager.builtInParamGroupMechall, null, false);

            /*********** PRODUCT DATA ***********/
            sGroup = SharedParamDefs.ParamGroups.LINEAR_PRODUCT_DATA;
            // The product data section has no literal GUIDs, so none of these names enter
            // fixedGuids. Housing design and connection type are Text, yet filed under
            // PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_DESIGN.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_CONNECTION_TYPE.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // Housing material and surface are Text under PG_MATERIALS.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_MATERIAL.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_MATERIALS, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_SURFACE.ToString(), ParameterType.Text, BuiltInParameterGroup.PG_MATERIALS, null, false);
            // Valve type uses SharedParametersManager.builtInParamGroup, the category used for
            // most of the remaining product entries.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_VALVE_TYPE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // The KVS value and the permissible operating temperature and pressure go to
            // PG_PLUMBING, with PipingFlow, PipingTemperature and PipingPressure types.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_KVS_VALUE.ToString(), ParameterType.PipingFlow, BuiltInParameterGroup.PG_PLUMBING, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_PERMISSIBLE_OPERATING_PIPING_TEMPERATURE.ToString(), ParameterType.PipingTemperature, BuiltInParameterGroup.PG_PLUMBING, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_PERMISSIBLE_OPERATING_PIPING_PRESSURE.ToString(), ParameterType.PipingPressure, BuiltInParameterGroup.PG_PLUMBING, null, false);
            // The nominal length, width, height, diameter and size are Text, while the plain
            // length, height and width after them are Length in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_LENGTH.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_WIDTH.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_HEIGHT.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_DIAMETER.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_SIZE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_LENGTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HEIGHT.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_WIDTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // Mass uses ParameterType.Mass; net mass further down also uses Mass, under its own
            // key.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MASS.ToString(), ParameterType.Mass, SharedParametersManager.builtInParamGroup, null, false);
            // The recommended distances and the H1 and L limits are Length in builtInParamGroup,
            // not in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_RECOMMENDED_DISTANCE_A.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_RECOMMENDED_DISTANCE_B.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_H1_MINIMUM.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_H1_MAXIMUM.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_L_MINIMUM.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            // Minimum and maximum delta T use ParameterType.HVACTemperatureDifference, a
            // difference rather than an absolute temperature.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HVAC_DELTA_T_MINIMUM.ToString(), ParameterType.HVACTemperatureDifference, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HVAC_DELTA_T_MAXIMUM.ToString(), ParameterType.HVACTemperatureDifference, SharedParametersManager.builtInParamGroup, null, false);
            // Minimum airflow is HVACAirflow; the grid distance limit is Length.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MINIMUM_AIRFLOW.ToString(), ParameterType.HVACAirflow, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_LIMITING_DISTANCE_BETWEEN_VENTILATION_GRIDS.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            // Duct attachment count is Integer. The two attachment blocks that follow each have a
            // Length diameter, an Area effective area and a Number zeta.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NUMBER_OF_DUCT_ATTACHMENTS.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_DIAMETER_ATTACHMENT_1.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_AEFF_1.ToString(), ParameterType.Area, SharedParametersManager.builtInParamGroup, null, false);
            // Zeta here is Number, while the other sections register their zeta values as
            // HVACFactor.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_ZETA_1.ToString(), ParameterType.Number, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_DIAMETER_ATTACHMENT_2.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_AEFF_2.ToString(), ParameterType.Area, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_ZETA_2.ToString(), ParameterType.Number, SharedParametersManager.builtInParamGroup, null, false);
            // Maximum pivoting angle is Angle; ceiling compensation length is Length.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MAXIMUM_PIVOTING_ANGLE.ToString(), ParameterType.Angle, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_CEILING_COMPENSATION_LENGTH.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            // The housing width, height and diameter limits are Length in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_WIDTH_MIN.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_WIDTH_MAX.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_HEIGHT_MIN.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_HEIGHT_MAX.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_OUTER_DIAMETER.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_HOUSING_INNER_DIAMETER.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // The fitted length and gap width limits are Length in PG_GEOMETRY. Splitter counts
            // are Integer in builtInParamGroup.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_FITTED_LENGTH_MIN.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_FITTED_LENGTH_MAX.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_GAP_WIDTH_MIN.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_GAP_WIDTH_MAX.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NUMBER_OF_SPLITTERS_MIN.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NUMBER_OF_SPLITTERS_MAX.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_SPLITTER_THICKNESS.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            // Radius factor is Number but sits in PG_GEOMETRY.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_RADIUS_FACTOR.ToString(), ParameterType.Number, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_FITTED_LENGTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NUMBER_OF_SPLITTERS.ToString(), ParameterType.Integer, SharedParametersManager.builtInParamGroup, null, false);
            // Effective air flow area is Area; damper blade thickness is Length.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_EFFECTIVE_AIR_FLOW_AREA.ToString(), ParameterType.Area, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_THICKNESS_OF_DAMPER_BLADE.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            // Resistance and leakage coefficients are Number.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_RESISTANCE_COEFFICIENT.ToString(), ParameterType.Number, SharedParametersManager.builtInParamGroup, null, false);
            // Stability time uses ParameterType.Period, as does the starting current duration
            // further down.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_STABILITY_TIME.ToString(), ParameterType.Period, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_APPROVAL_NUMBER.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_LEAKAGE_COEFFICIENT.ToString(), ParameterType.Number, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_LENGTH_OF_SEAL_AROUND_DAMPER_BLADE.ToString(), ParameterType.Length, SharedParametersManager.builtInParamGroup, null, false);
            // The drive and actuator descriptors, down to the fields of application, are Text in
            // builtInParamGroup.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_DRIVE_TYPE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_PRODUCT_GROUP.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_ACTUATOR_CONTROL.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MECHANICAL_POWER_TRANSMISSION.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_DRIVE_CONNECTION.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_AXLE_MOUNTING.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_SHAFT_FOR_AXLE_MOUNTING.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_ACTUATOR_MOUNTING_ON_CONTROL_ELEMENTS.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_FIELDS_OF_APPLICATION.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // Nominal voltage and its type are Text, while the minimum and maximum voltages after
            // them use ParameterType.ElectricalPotential.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_OPERATING_VOLTAGE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_OPERATING_VOLTAGE_TYPE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_OPERATING_VOLTAGE_MIN.ToString(), ParameterType.ElectricalPotential, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_OPERATING_VOLTAGE_MAX.ToString(), ParameterType.ElectricalPotential, SharedParametersManager.builtInParamGroup, null, false);
            // Nominal frequency is Text, not a frequency type.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NOMINAL_FREQUENCY.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // This line and the next three use literal names containing '[', '/' and ']'. No C#
            // identifier can contain these, so no EParams member could supply them. They are Text,
            // and lookups need the exact bracketed spelling, apart from letter case.
            addParam(sGroup, "LIN_PR_POWER_CONSUMPTION_AC_AT_OPERATING_VOLTAGE_[V/A]", ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, "LIN_PR_POWER_CONSUMPTION_AC_WHILE_OPERATING_[V/A]", ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, "LIN_PR_POWER_CONSUMPTION_AC_MAX_AT_START_[V/A]", ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, "LIN_PR_POWER_CONSUMPTION_AC_MAX_AT_IDLE_TIME_[V/A]", ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // The DC power consumption entries use ParameterType.ElectricalPower, while the AC
            // counterparts above are Text.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_POWER_CONSUMPTION_DC_AT_OPERATING_VOLTAGE.ToString(), ParameterType.ElectricalPower, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_POWER_CONSUMPTION_DC_WHILE_OPERATING.ToString(), ParameterType.ElectricalPower, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_POWER_CONSUMPTION_DC_MAX_AT_START.ToString(), ParameterType.ElectricalPower, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_POWER_CONSUMPTION_DC_MAX_AT_IDLE_TIME.ToString(), ParameterType.ElectricalPower, SharedParametersManager.builtInParamGroup, null, false);
            // Starting current uses ParameterType.ElectricalCurrent.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_STARTING_CURRENT.ToString(), ParameterType.ElectricalCurrent, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_STARTING_CURRENT_DURATION.ToString(), ParameterType.Period, SharedParametersManager.builtInParamGroup, null, false);
            // Medium and ambient temperature limits, including the thermal-decoupling variants,
            // are PipingTemperature in builtInParamGroup.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MAX_MEDIUM_TEMPERATURE.ToString(), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MAX_MEDIUM_TEMPERATURE_WITH_THERMAL_DECOUPLING.ToString(), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MIN_MEDIUM_TEMPERATURE.ToString(), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MIN_MEDIUM_TEMPERATURE_WITH_THERMAL_DECOUPLING.ToString(), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MAX_AMBIENT_TEMPERATURE.ToString(), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MIN_AMBIENT_TEMPERATURE.ToString(), ParameterType.PipingTemperature, SharedParametersManager.builtInParamGroup, null, false);
            // Permissible ambient humidity is HVACFactor.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_PERMISSIBLE_AMBIENT_HUMIDITY.ToString(), ParameterType.HVACFactor, SharedParametersManager.builtInParamGroup, null, false);
            // The condensate, contamination and protection entries are Text.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_CONDENSATE_HUMIDITY_IS_PERMISSIBLE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_DEGREE_OF_CONTAMINATION.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_PROTECTION_TYPE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_PROTECTION_CLASS.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // A literal name containing brackets and parentheses, which no enum member name could
            // contain. It is stored as Text, not as a number.
            addParam(sGroup, "LIN_PR_SOUND_POWER_LEVEL_[dB(A)]", ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_NET_MASS.ToString(), ParameterType.Mass, SharedParametersManager.builtInParamGroup, null, false);
            // The four explosion-protection entries are Text.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_EXPLOSION_PROTECTION_DEVICE_CATEGORIES.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_EXPLOSION_PROTECTION_EXPLOSION_GROUPS.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_EXPLOSION_PROTECTION_TEMPERATURE_CLASSES.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_EXPLOSION_PROTECTION_CLASSIFICATION_INTO_DEVICE_GROUPS.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // Motor thermostat and anti-rotation device are Text.
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_MOTOR_THERMOSTAT.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            addParam(sGroup, SharedParamDefs.EParams.LIN_PR_ANTI_ROTATION_DEVICE.ToString(), ParameterType.Text, SharedParametersManager.builtInParamGroup, null, false);
            // The last registration, filed under the product data group with a Length in
            // PG_GEOMETRY. If LIN_DEPTH had already been registered, the try/catch in this
            // overload would drop this call without any sign.
            addParam(sGroup, SharedParamDefs.EParams.LIN_DEPTH.ToString(), ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, null, false);
        }
        /// <summary>
        /// Exact, case-sensitive lookup by the name used at registration, such as
        /// "LIN_HT_FLOWRATE". It returns null when the name is unknown. A null argument makes
        /// Dictionary throw ArgumentNullException.
        /// </summary>
        public ParamEntity getParamEntityByName(string in_sName)
        {
            ParamEntity p = null;
            // The bool result of TryGetValue is ignored. On a miss the out argument is set to
            // null, so a null return is the only sign that the name was not registered.
            paramEntities.TryGetValue(in_sName, out p);
            return p;
        }
        /// <summary>
        /// Lowercases the argument with ToLower and looks it up in paramEntitiesLower. For example,
        /// "Lin_Ht_Flowrate" becomes "lin_ht_flowrate" and returns the LIN_HT_FLOWRATE entity. A
        /// null argument throws NullReferenceException from ToLower.
        /// </summary>
        public ParamEntity getParamEntityByNameCaseInsensitive(string in_sName)
        {
            ParamEntity p = null;
            // Both registration and lookup use parameterless ToLower, which follows the current
            // culture. Keys therefore line up as long as the culture is the same when the mapper
            // is built and when it is queried.
            paramEntitiesLower.TryGetValue(in_sName.ToLower(), out p);
            return p;
        }

        /// <summary>
        /// Add known parameter at initialisation with a defined GUID
        /// </summary>
        /// <param name="in_sParamGroup">Name of the parameter group</param>
        /// <param name="in_sName">Name of the parameter</param>
        /// <param name="in_guid">GUID of the parameter</param>
        /// <param name="paramType">Type of the parameter</param>
        /// <param name="in_category">Category of the parameter</param>
        /// <param name="in_sDescription">Parameter description</param>
        void addParam(string in_sParamGroup, string in_sName, Guid in_guid, ParameterType paramType, BuiltInParameterGroup in_category, string in_sDescription = null)
        {
            // The literal-GUID path always sets bIsTypeParam to false in the new entity, so none
            // of these definitions are type parameters.
            ParamEntity param = new ParamEntity(in_sParamGroup, in_sName, in_guid,  paramType, in_category, in_sDescription,false);
            // Nothing in this overload catches, so a duplicate name makes Add throw
            // ArgumentException. The exception leaves the constructor, and getInstance leaves its
            // field null.
            paramEntities.Add(in_sName, param);
            // If two names differ only in letter case, the line above succeeds and this Add
            // throws. The partly filled mapper is discarded along with the exception.
            paramEntitiesLower.Add(in_sName.ToLower(), param);
            // Writes the GUID under the key getKeyThreePart builds from group, name and type. It
            // runs last, so the name maps already hold the entity when this insert is reached. If
            // it throws, the exception still aborts the whole build.
            fixedGuids.Add(GuidGenerator.getKeyThreePart(in_sParamGroup, in_sName, paramType), in_guid);
        }


		/// <summary>
        /// Add parameter at initialisation with a generated GUID
        /// </summary>
        /// <param name="in_sParamGroup">Name of the parameter group</param>
        /// <param name="in_sName">Name of the parameter</param>
        /// <param name="paramType">Type of the parameter</param>
        /// <param name="in_category">Category of the parameter</param>
        /// <param name="in_sDescription">Parameter description</param>
        /// <param name="bIsTypeParam">Whether the parameter is a type parameter</param>
        void addParam(string in_sParamGroup, string in_sName,  ParameterType paramType, BuiltInParameterGroup in_category, string in_sDescription = null, bool bIsTypeParam = false)
        {
            // The catch swallows any exception from entity creation, fillGuid or the inserts. The
            // constructor then continues with the next registration, so a failing entry is simply
            // missing from the maps.
            try
            {
                // The entity gets the caller's bIsTypeParam. It is created without a literal GUID,
                // and nothing in this overload writes to fixedGuids.
                ParamEntity param = new ParamEntity(in_sParamGroup, in_sName, Guid.Empty, paramType, in_category, in_sDescription, bIsTypeParam);
                // fillGuid runs before either insert. If it throws, neither name map receives the
                // entity.
                param.fillGuid();
                // If the name already exists, Add throws and the catch keeps the earlier entity.
                // The lowercase insert below is skipped, so both maps still agree.
                paramEntities.Add(in_sName, param);
                // If a name matches an earlier one only by letter case, the insert above succeeds
                // but this one throws. paramEntities then holds the new entity while
                // paramEntitiesLower keeps the earlier one, so the case-insensitive getter returns
                // the earlier entity for both spellings.
                paramEntitiesLower.Add(in_sName.ToLower(), param);
            }
            catch (Exception)
            {
            }
        }

    }
}
