// Stand-in for Revit (the host): converting values between display units and Revit's internal
// units (feet, kilograms, seconds, kelvin, radians and what follows from them, as in Revit).
using System;
using System.Collections.Generic;
using static Autodesk.Revit.DB.DisplayUnitType;

namespace Autodesk.Revit.DB
{
	public static class UnitUtils
	{
		private const double M = 0.3048; // one foot in metres
		private const double CAL = 4.1868, BTU = 1055.05585262, GAL_US = 0.003785411784;

		/// <summary>Per display unit: what it measures, and internal value = value * factor + offset.</summary>
		private static readonly Dictionary<DisplayUnitType, Tuple<string, double, double>> s_units = new Dictionary<DisplayUnitType, Tuple<string, double, double>>();

		static UnitUtils()
		{
			Add("length", 1 / M, DUT_METERS, 0.1 / M, DUT_DECIMETERS, 0.01 / M, DUT_CENTIMETERS, 0.001 / M, DUT_MILLIMETERS, 1, DUT_DECIMAL_FEET, 1.0 / 12, DUT_DECIMAL_INCHES);
			Add("area", 1 / (M * M), DUT_SQUARE_METERS, 1e-4 / (M * M), DUT_SQUARE_CENTIMETERS, 1e-6 / (M * M), DUT_SQUARE_MILLIMETERS, 1, DUT_SQUARE_FEET, 1.0 / 144, DUT_SQUARE_INCHES);
			Add("volume", 1 / (M * M * M), DUT_CUBIC_METERS, 1e-3 / (M * M * M), DUT_LITERS, 1e-6 / (M * M * M), DUT_CUBIC_CENTIMETERS, 1e-9 / (M * M * M), DUT_CUBIC_MILLIMETERS,
				1, DUT_CUBIC_FEET, 1.0 / 1728, DUT_CUBIC_INCHES, 27, DUT_CUBIC_YARDS);
			Add("angle", Math.PI / 180, DUT_DECIMAL_DEGREES, Math.PI / 180, DUT_DEGREES_AND_MINUTES, Math.PI / 200, DUT_GRADS);
			Add("mass", 1, DUT_KILOGRAMS_MASS);
			Add("time", 1, DUT_SECONDS, 60, DUT_MINUTES, 3600, DUT_HOURS);
			Add("number", 1, DUT_GENERAL, 0.01, DUT_PERCENTAGE, 0.001, DUT_PER_MILLE);
			Add("temperature", 1, DUT_KELVIN, 5.0 / 9, DUT_RANKINE);
			s_units[DUT_CELSIUS] = Tuple.Create("temperature", 1.0, 273.15);
			s_units[DUT_FAHRENHEIT] = Tuple.Create("temperature", 5.0 / 9, 459.67 * 5 / 9);
			Add("temperature difference", 1, DUT_KELVIN_DIFFERENCE, 1, DUT_CELSIUS_DIFFERENCE, 5.0 / 9, DUT_FAHRENHEIT_DIFFERENCE, 5.0 / 9, DUT_RANKINE_DIFFERENCE);
			// Watt = kg m²/s³, so a watt is 1/M² internal units; pascal = kg/(m s²) is M.
			Add("power", 1 / (M * M), DUT_WATTS, CAL / (M * M), DUT_CALORIES_PER_SECOND, 1000 * CAL / (M * M), DUT_KILOCALORIES_PER_SECOND,
				BTU / 3600 / (M * M), DUT_BRITISH_THERMAL_UNITS_PER_HOUR, BTU / (M * M), DUT_BRITISH_THERMAL_UNITS_PER_SECOND);
			Add("energy", BTU / (M * M), DUT_BRITISH_THERMAL_UNIT);
			Add("power density", 1, DUT_WATTS_PER_SQUARE_METER);
			Add("power per volume", M, DUT_WATTS_PER_CUBIC_METER, 1 / (M * M), DUT_WATTS_PER_CUBIC_FOOT);
			Add("thermal conductivity", 1 / M, DUT_WATTS_PER_METER_KELVIN);
			Add("heat transfer coefficient", 1, DUT_WATTS_PER_SQUARE_METER_KELVIN);
			Add("thermal resistance", 1, DUT_SQUARE_METER_KELVIN_PER_WATT);
			Add("specific heat", 1000 / (M * M), DUT_JOULES_PER_GRAM_CELSIUS);
			Add("pressure", M, DUT_PASCALS, M, DUT_NEWTONS_PER_SQUARE_METER, 1e5 * M, DUT_BARS);
			Add("pressure gradient", M * M, DUT_PASCALS_PER_METER);
			Add("flow", 1 / (M * M * M), DUT_CUBIC_METERS_PER_SECOND, 1 / (M * M * M) / 3600, DUT_CUBIC_METERS_PER_HOUR, 1e-3 / (M * M * M), DUT_LITERS_PER_SECOND,
				1.0 / 60, DUT_CUBIC_FEET_PER_MINUTE, GAL_US / (M * M * M) / 60, DUT_GALLONS_US_PER_MINUTE, GAL_US / (M * M * M) / 3600, DUT_GALLONS_US_PER_HOUR);
			Add("velocity", 1 / M, DUT_METERS_PER_SECOND, 1, DUT_FEET_PER_SECOND);
			Add("density", M * M * M, DUT_KILOGRAMS_PER_CUBIC_METER);
			Add("electrical potential", 1 / (M * M), DUT_VOLTS);
		}

		private static void Add(string measure, params object[] factorsAndUnits)
		{
			for (int i = 0; i < factorsAndUnits.Length; i += 2)
				s_units[(DisplayUnitType)factorsAndUnits[i + 1]] = Tuple.Create(measure, System.Convert.ToDouble(factorsAndUnits[i]), 0.0);
		}

		private static Tuple<string, double, double> Of(DisplayUnitType unit)
		{
			Tuple<string, double, double> u;
			if (!s_units.TryGetValue(unit, out u))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The display unit is not a valid unit: " + unit);
			return u;
		}

		public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => value * Of(displayUnit).Item2 + Of(displayUnit).Item3;

		public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => (value - Of(displayUnit).Item3) / Of(displayUnit).Item2;

		public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit)
		{
			if (Of(currentDisplayUnit).Item1 != Of(desiredDisplayUnit).Item1)
				throw new Autodesk.Revit.Exceptions.ArgumentException("The display units do not measure the same.");
			return ConvertFromInternalUnits(ConvertToInternalUnits(value, currentDisplayUnit), desiredDisplayUnit);
		}
	}
}
