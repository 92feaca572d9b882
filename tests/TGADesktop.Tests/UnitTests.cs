/*
 * Checks that mapping a unit enum to a Revit display unit also rescales the value passed by
 * reference into that unit. Units with no Revit match, text, and unknown enum values fall back to
 * DUT_UNDEFINED and leave the value as it was.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit;
using Xunit;

namespace TGADesktop.Tests
{
	public class UnitTests
	{
		/// <summary>
		/// Joins the returned unit with the value as it stands after the by-ref call, so one string
		/// checks both. Invariant culture keeps the decimal point a dot, giving 2.5 rather than
		/// 2,5.
		/// </summary>
		static string Revit(EUnit unit, double value) => LinUnitUtils.getRevitUnitFromLinearUnit(unit, ref value) + " " + value.ToString(System.Globalization.CultureInfo.InvariantCulture);

		[Fact]
		public void LinUnitUtils_GivesRevitsUnitAndRescalesTheValue()
		{
			Assert.Equal("DUT_MILLIMETERS 304.8", Revit(EUnit.eUnitMillimeter, 304.8));
			// Yards become feet: 2 yd times 3 gives 6.
			Assert.Equal("DUT_DECIMAL_FEET 6", Revit(EUnit.eUnitYard, 2));
			// Grams become kilograms: 2500 divided by 1000 gives 2.5.
			Assert.Equal("DUT_KILOGRAMS_MASS 2.5", Revit(EUnit.eUnitGramm, 2500));
			// Per-minute flow becomes per-second: 120 divided by 60 gives 2.
			Assert.Equal("DUT_LITERS_PER_SECOND 2", Revit(EUnit.eUnitLpMin, 120));
			// Slopes all end as percent: 0.02 m/m times 100 and 20 mm/m divided by 10 both give 2,
			// and cm/m passes through as 3.
			Assert.Equal("DUT_PERCENTAGE 2", Revit(EUnit.eUnitMpM, 0.02));
			Assert.Equal("DUT_PERCENTAGE 2", Revit(EUnit.eUnitMMpM, 20));
			Assert.Equal("DUT_PERCENTAGE 3", Revit(EUnit.eUnitCMpM, 3));
			// Per-second gallons become per-minute: 2 times 60 gives 120.
			Assert.Equal("DUT_GALLONS_US_PER_MINUTE 120", Revit(EUnit.eUnitGALUSpS, 2));
			Assert.Equal("DUT_DECIMAL_DEGREES 90", Revit(EUnit.eUnitAltGrad, 90));
			// Units without a Revit counterpart, text, and units the code does not know.
			Assert.Equal("DUT_UNDEFINED 7", Revit(EUnit.eUnitKCALpM2xH, 7));
			Assert.Equal("DUT_UNDEFINED 7", Revit(EUnit.eUnitKGpH, 7));
			Assert.Equal("DUT_UNDEFINED 7", Revit(EUnit.eUnitText, 7));
			Assert.Equal("DUT_UNDEFINED 7", Revit((EUnit)123456, 7));
			// What a caller does next: into Revit's internal units (feet).
			double mm = 304.8;
			// Millimetres need no rescaling, so mm stays 304.8, and converting that to Revit's
			// internal feet gives 1 to nine decimal places.
			Assert.Equal(1, UnitUtils.ConvertToInternalUnits(mm, LinUnitUtils.getRevitUnitFromLinearUnit(EUnit.eUnitMillimeter, ref mm)), 9);
		}
	}
}
