// Stand-in for Revit (the host): the enumerations the add-in uses (numbers are the stand-in's own).
namespace Autodesk.Revit.DB
{
	/// <summary>
	/// Members after the first explicit value count up by one. So OST_Rooms is -2000099 and
	/// OST_Walls is -2000097, not Revit's -2000011. ElementId(BuiltInCategory) and Category.Of use
	/// these numbers as category ids.
	/// </summary>
	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_ProjectInformation = -2000100, OST_Rooms, OST_MEPSpaces, OST_Walls, OST_Materials, OST_RvtLinks, OST_GenericModel,
		OST_DuctCurves, OST_PipeCurves, OST_DuctFitting, OST_PipeFitting, OST_DuctAccessory, OST_PipeAccessory, OST_DuctTerminal,
		OST_MechanicalEquipment, OST_PlumbingFixtures, OST_Lines, OST_CLines, OST_Views, OST_SharedBasePoint
	}

	/// <summary>
	/// These numbers become parameter ids through ElementId(BuiltInParameter), so ids read from
	/// real Revit files or compared with Revit's own values will not match.
	/// </summary>
	public enum BuiltInParameter
	{
		INVALID = -1,
		ALL_MODEL_INSTANCE_COMMENTS = -1001000,
		ALL_MODEL_MANUFACTURER = -1001001,
		ALL_MODEL_MODEL = -1001002,
		CONNECTOR_DIAMETER = -1001003,
		ELEM_FAMILY_PARAM = -1001004,
		ELEM_TYPE_PARAM = -1001005,
		FAMILY_CONTENT_PART_TYPE = -1001006,
		RBS_AD_CALCULATION_PARAM = -1001007,
		RBS_CONNECTOR_DIRECTION = -1001008,
		RBS_CONNECTOR_DIRECTION_PARAM = -1001009,
		RBS_CONNECTOR_HEIGHT = -1001010,
		RBS_CONNECTOR_WIDTH = -1001011,
		RBS_CURVE_HEIGHT_PARAM = -1001012,
		RBS_CURVE_WIDTH_PARAM = -1001013,
		RBS_DUCT_FLOW_DIRECTION_PARAM = -1001014,
		RBS_DUCT_FLOW_PARAM = -1001015,
		RBS_DUCT_SYSTEM_TYPE_PARAM = -1001016,
		RBS_FLOW_DIRECTION_PARAM = -1001017,
		RBS_PIPE_CONNECTOR_TYPE_PARAM = -1001018,
		RBS_PIPE_FLOW_DIRECTION_PARAM = -1001019,
		RBS_PIPING_SYSTEM_TYPE_PARAM = -1001020,
		ROOM_CALCULATION_POINT = -1001021,
		ROOM_NAME = -1001022,
		ROOM_NUMBER = -1001023,
		SYMBOL_NAME_PARAM = -1001024,
		UNIFORMAT_CODE = -1001025,
		VIEW_PHASE = -1001026,
	}

	public enum ParameterType
	{
		Invalid = 0, Acceleration, Angle, Area, AreaForce, AreaForcePerLength, BarDiameter, ColorTemperature, CrackWidth, Currency, DisplacementDeflection, ElectricalApparentPower, ElectricalCableTraySize, ElectricalConduitSize, ElectricalCurrent, ElectricalDemandFactor, ElectricalEfficacy, ElectricalFrequency, ElectricalIlluminance, ElectricalLuminance, ElectricalLuminousFlux, ElectricalLuminousIntensity, ElectricalPotential, ElectricalPower, ElectricalPowerDensity, ElectricalResistivity, ElectricalTemperature, ElectricalWattage, Energy, FamilyType, FixtureUnit, Force, ForceLengthPerAngle, ForcePerLength, HVACAirflow, HVACAirflowDensity, HVACAirflowDividedByCoolingLoad, HVACAirflowDividedByVolume, HVACAreaDividedByCoolingLoad, HVACAreaDividedByHeatingLoad, HVACCoefficientOfHeatTransfer, HVACCoolingLoad, HVACCoolingLoadDividedByArea, HVACCoolingLoadDividedByVolume, HVACCrossSection, HVACDensity, HVACDuctInsulationThickness, HVACDuctLiningThickness, HVACDuctSize, HVACEnergy, HVACFactor, HVACFriction, HVACHeatGain, HVACHeatingLoad, HVACHeatingLoadDividedByArea, HVACHeatingLoadDividedByVolume, HVACPermeability, HVACPower, HVACPowerDensity, HVACPressure, HVACRoughness, HVACSlope, HVACSpecificHeat, HVACSpecificHeatOfVaporization, HVACTemperature, HVACTemperatureDifference, HVACThermalConductivity, HVACThermalMass, HVACThermalResistance, HVACVelocity, HVACViscosity, Image, Integer, Length, LinearForce, LinearForceLengthPerAngle, LinearForcePerLength, LinearMoment, LoadClassification, Mass, MassDensity, MassPerUnitArea, MassPerUnitLength, Material, Moment, MomentOfInertia, MultilineText, Number, NumberOfPoles, Period, PipeDimension, PipeInsulationThickness, PipeMass, PipeMassPerUnitLength, PipeSize, PipingDensity, PipingFlow, PipingFriction, PipingPressure, PipingRoughness, PipingSlope, PipingTemperature, PipingTemperatureDifference, PipingVelocity, PipingViscosity, PipingVolume, Pulsation, ReinforcementArea, ReinforcementAreaPerUnitLength, ReinforcementCover, ReinforcementLength, ReinforcementSpacing, ReinforcementVolume, Rotation, SectionArea, SectionDimension, SectionModulus, SectionProperty, Slope, SpecificHeat, Stress, StructuralFrequency, StructuralVelocity, SurfaceArea, Text, ThermalConductivity, ThermalExpansionCoefficient, TimeInterval, URL, UnitWeight, Volume, WarpingConstant, Weight, WeightPerUnitLength, WireSize, YesNo
	}

	public enum BuiltInParameterGroup
	{
		/// <summary>
		/// PG_CONSTRAINTS is set explicitly, and each later group counts up from it, so
		/// PG_CONSTRUCTION is -4999999 and PG_GENERAL is -4999988.
		/// </summary>
		INVALID = -1, PG_CONSTRAINTS = -5000000, PG_CONSTRUCTION, PG_GEOMETRY, PG_IDENTITY_DATA, PG_INSULATION, PG_LINING, PG_MATERIALS,
		PG_MECHANICAL, PG_MECHANICAL_AIRFLOW, PG_PLUMBING, PG_TEXT, PG_DATA, PG_GENERAL
	}

	public enum DisplayUnitType
	{
		DUT_UNDEFINED = -2, DUT_CUSTOM = -1, DUT_BARS, DUT_BRITISH_THERMAL_UNIT, DUT_BRITISH_THERMAL_UNITS_PER_HOUR, DUT_BRITISH_THERMAL_UNITS_PER_SECOND, DUT_CALORIES_PER_SECOND, DUT_CELSIUS, DUT_CELSIUS_DIFFERENCE, DUT_CENTIMETERS, DUT_CUBIC_CENTIMETERS, DUT_CUBIC_FEET, DUT_CUBIC_FEET_PER_MINUTE, DUT_CUBIC_INCHES, DUT_CUBIC_METERS, DUT_CUBIC_METERS_PER_HOUR, DUT_CUBIC_METERS_PER_SECOND, DUT_CUBIC_MILLIMETERS, DUT_CUBIC_YARDS, DUT_DECIMAL_DEGREES, DUT_DECIMAL_FEET, DUT_DECIMAL_INCHES, DUT_DECIMETERS, DUT_DEGREES_AND_MINUTES, DUT_FAHRENHEIT, DUT_FAHRENHEIT_DIFFERENCE, DUT_FEET_PER_SECOND, DUT_GALLONS_US_PER_HOUR, DUT_GALLONS_US_PER_MINUTE, DUT_GENERAL, DUT_GRADS, DUT_HOURS, DUT_JOULES_PER_GRAM_CELSIUS, DUT_KELVIN, DUT_KELVIN_DIFFERENCE, DUT_KILOCALORIES_PER_SECOND, DUT_KILOGRAMS_MASS, DUT_KILOGRAMS_PER_CUBIC_METER, DUT_LITERS, DUT_LITERS_PER_SECOND, DUT_METERS, DUT_METERS_PER_SECOND, DUT_MILLIMETERS, DUT_MINUTES, DUT_NEWTONS_PER_SQUARE_METER, DUT_PASCALS, DUT_PASCALS_PER_METER, DUT_PERCENTAGE, DUT_PER_MILLE, DUT_RANKINE, DUT_RANKINE_DIFFERENCE, DUT_SECONDS, DUT_SQUARE_CENTIMETERS, DUT_SQUARE_FEET, DUT_SQUARE_INCHES, DUT_SQUARE_METERS, DUT_SQUARE_METER_KELVIN_PER_WATT, DUT_SQUARE_MILLIMETERS, DUT_VOLTS, DUT_WATTS, DUT_WATTS_PER_CUBIC_FOOT, DUT_WATTS_PER_CUBIC_METER, DUT_WATTS_PER_METER_KELVIN, DUT_WATTS_PER_SQUARE_METER, DUT_WATTS_PER_SQUARE_METER_KELVIN
	}

	public enum UnitType { UT_Undefined = -2, UT_Custom = -1, UT_Length = 0, UT_Area, UT_Volume, UT_Angle, UT_Number, UT_Text }

	public enum UnitSystem { Metric, Imperial }
}

namespace Autodesk.Revit.DB.Electrical
{
	public enum ElectricalSystemType { UndefinedSystemType, Data, PowerCircuit, SwitchingCircuit }
}
