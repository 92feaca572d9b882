// Stand-in for Revit (the host): unit conversion of parameter values. Revit keeps values in its
// internal units (feet, square and cubic feet, radians, kelvin, kilograms, seconds); a parameter
// shows them in the display unit of its kind (here the metric units of a metric project).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public static class UnitUtils
	{
		private const double FT = 0.3048;

		/// <summary>Per display unit: its kind, how many internal units one of it is, and its zero offset (temperatures).</summary>
		private static readonly Dictionary<DisplayUnitType, Tuple<string, double, double>> s_units = new Dictionary<DisplayUnitType, Tuple<string, double, double>>
		{
			{ DisplayUnitType.DUT_GENERAL, U("number", 1) }, { DisplayUnitType.DUT_PERCENTAGE, U("number", 0.01) }, { DisplayUnitType.DUT_PER_MILLE, U("number", 0.001) },
			{ DisplayUnitType.DUT_METERS, U("length", 1 / FT) }, { DisplayUnitType.DUT_DECIMETERS, U("length", 0.1 / FT) },
			{ DisplayUnitType.DUT_CENTIMETERS, U("length", 0.01 / FT) }, { DisplayUnitType.DUT_MILLIMETERS, U("length", 0.001 / FT) },
			{ DisplayUnitType.DUT_DECIMAL_FEET, U("length", 1) }, { DisplayUnitType.DUT_DECIMAL_INCHES, U("length", 1 / 12.0) },
			{ DisplayUnitType.DUT_SQUARE_METERS, U("area", 1 / (FT * FT)) }, { DisplayUnitType.DUT_SQUARE_CENTIMETERS, U("area", 1e-4 / (FT * FT)) },
			{ DisplayUnitType.DUT_SQUARE_MILLIMETERS, U("area", 1e-6 / (FT * FT)) }, { DisplayUnitType.DUT_SQUARE_FEET, U("area", 1) },
			{ DisplayUnitType.DUT_SQUARE_INCHES, U("area", 1 / 144.0) },
			{ DisplayUnitType.DUT_CUBIC_METERS, U("volume", 1 / (FT * FT * FT)) }, { DisplayUnitType.DUT_LITERS, U("volume", 1e-3 / (FT * FT * FT)) },
			{ DisplayUnitType.DUT_CUBIC_CENTIMETERS, U("volume", 1e-6 / (FT * FT * FT)) }, { DisplayUnitType.DUT_CUBIC_MILLIMETERS, U("volume", 1e-9 / (FT * FT * FT)) },
			{ DisplayUnitType.DUT_CUBIC_FEET, U("volume", 1) }, { DisplayUnitType.DUT_CUBIC_INCHES, U("volume", 1 / 1728.0) }, { DisplayUnitType.DUT_CUBIC_YARDS, U("volume", 27) },
			{ DisplayUnitType.DUT_DECIMAL_DEGREES, U("angle", Math.PI / 180) }, { DisplayUnitType.DUT_DEGREES_AND_MINUTES, U("angle", Math.PI / 180) },
			{ DisplayUnitType.DUT_GRADS, U("angle", Math.PI / 200) },
			{ DisplayUnitType.DUT_KELVIN, U("temperature", 1) }, { DisplayUnitType.DUT_CELSIUS, U("temperature", 1, 273.15) },
			{ DisplayUnitType.DUT_RANKINE, U("temperature", 5 / 9.0) }, { DisplayUnitType.DUT_FAHRENHEIT, U("temperature", 5 / 9.0, 459.67) },
			{ DisplayUnitType.DUT_KELVIN_DIFFERENCE, U("temperature difference", 1) }, { DisplayUnitType.DUT_CELSIUS_DIFFERENCE, U("temperature difference", 1) },
			{ DisplayUnitType.DUT_RANKINE_DIFFERENCE, U("temperature difference", 5 / 9.0) }, { DisplayUnitType.DUT_FAHRENHEIT_DIFFERENCE, U("temperature difference", 5 / 9.0) },
			{ DisplayUnitType.DUT_KILOGRAMS_MASS, U("mass", 1) },
			{ DisplayUnitType.DUT_SECONDS, U("time", 1) }, { DisplayUnitType.DUT_MINUTES, U("time", 60) }, { DisplayUnitType.DUT_HOURS, U("time", 3600) },
			{ DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND, U("flow", 1 / (FT * FT * FT)) }, { DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR, U("flow", 1 / (3600 * FT * FT * FT)) },
			{ DisplayUnitType.DUT_LITERS_PER_SECOND, U("flow", 1e-3 / (FT * FT * FT)) }, { DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE, U("flow", 1 / 60.0) },
			{ DisplayUnitType.DUT_PASCALS, U("pressure", FT) }, { DisplayUnitType.DUT_BARS, U("pressure", 1e5 * FT) },
			{ DisplayUnitType.DUT_METERS_PER_SECOND, U("velocity", 1 / FT) }, { DisplayUnitType.DUT_FEET_PER_SECOND, U("velocity", 1) },
			{ DisplayUnitType.DUT_WATTS, U("power", 1 / (FT * FT)) },
		};

		private static Tuple<string, double, double> U(string kind, double factor, double offset = 0) => Tuple.Create(kind, factor, offset);

		private static Tuple<string, double, double> Unit(DisplayUnitType unit)
		{
			Tuple<string, double, double> u;
			if (!s_units.TryGetValue(unit, out u))
				throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in does not convert " + unit + ".");
			return u;
		}

		public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit)
		{
			Tuple<string, double, double> u = Unit(displayUnit);
			return (value + u.Item3) * u.Item2;
		}

		public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit)
		{
			Tuple<string, double, double> u = Unit(displayUnit);
			return value / u.Item2 - u.Item3;
		}

		public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit)
		{
			if (Unit(currentDisplayUnit).Item1 != Unit(desiredDisplayUnit).Item1)
				throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The units are of different kinds.");
			return ConvertFromInternalUnits(ConvertToInternalUnits(value, currentDisplayUnit), desiredDisplayUnit);
		}
	}

	public partial class Parameter
	{
		/// <summary>The display unit of the parameter's kind in a metric project; a plain number for the other kinds.</summary>
		public DisplayUnitType DisplayUnitType
		{
			get
			{
				switch (Definition.ParameterType)
				{
					case ParameterType.Length: return DisplayUnitType.DUT_MILLIMETERS;
					case ParameterType.Area: return DisplayUnitType.DUT_SQUARE_METERS;
					case ParameterType.Volume: return DisplayUnitType.DUT_CUBIC_METERS;
					case ParameterType.Angle: return DisplayUnitType.DUT_DECIMAL_DEGREES;
					case ParameterType.HVACTemperature: case ParameterType.PipingTemperature: return DisplayUnitType.DUT_CELSIUS;
					case ParameterType.HVACTemperatureDifference: case ParameterType.PipingTemperatureDifference: return DisplayUnitType.DUT_CELSIUS_DIFFERENCE;
					case ParameterType.Mass: return DisplayUnitType.DUT_KILOGRAMS_MASS;
					case ParameterType.Period: case ParameterType.TimeInterval: return DisplayUnitType.DUT_SECONDS;
					case ParameterType.HVACAirflow: return DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR;
					case ParameterType.PipingFlow: return DisplayUnitType.DUT_LITERS_PER_SECOND;
					case ParameterType.HVACPressure: case ParameterType.PipingPressure: return DisplayUnitType.DUT_PASCALS;
					case ParameterType.HVACVelocity: case ParameterType.PipingVelocity: return DisplayUnitType.DUT_METERS_PER_SECOND;
					case ParameterType.HVACPower: return DisplayUnitType.DUT_WATTS;
					case ParameterType.HVACFactor: return DisplayUnitType.DUT_PERCENTAGE;
					default: return DisplayUnitType.DUT_GENERAL;
				}
			}
		}
	}
}

namespace Autodesk.Revit.Exceptions
{
	public class ArgumentsInconsistentException : ArgumentException
	{
		public ArgumentsInconsistentException(string message) : base(message) { }
	}
}
