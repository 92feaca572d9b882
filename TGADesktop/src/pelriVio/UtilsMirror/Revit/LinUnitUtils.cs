/*
 * Maps a Linear unit enum value to the Revit DisplayUnitType used to store it and, through the ref
 * argument, rescales the caller's number when the chosen Revit unit is a different multiple of the
 * same quantity. The work is one stateless switch: each recognised unit either maps straight
 * across with the value untouched, or maps to a base unit with a factor applied. Units with no
 * mapping yield DUT_UNDEFINED and leave the value unchanged, so callers should test for
 * DUT_UNDEFINED before using the number. The two enums are aliased as EUnitLin and EUnitRvt to
 * keep the cases short.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.Enums;
using EUnitLin = pelriVio.UtilsMirror.General.Enums.EUnit;
using EUnitRvt = Autodesk.Revit.DB.DisplayUnitType;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Utilitaires pour la conversion d'unités Linear vers Revit
    /// </summary>
    public class LinUnitUtils
    {
        #region General

        /// <summary>
        /// Converts a Linear unit to the corresponding Revit DisplayUnitType and adjusts the value accordingly.
        /// Example:
        /// - If eLinearUnit = EUnit.eUnitCentimeter (value in cm) →
        ///   returns DisplayUnitType.DUT_CENTIMETERS and leaves dValue unchanged.
        /// - If eLinearUnit = EUnit.eUnitMeter (value in m) →
        ///   returns DisplayUnitType.DUT_METERS and leaves dValue unchanged.
        /// - If eLinearUnit = EUnit.eUnitYard (value in yd) →
        ///   returns DisplayUnitType.DUT_DECIMAL_FEET, sets dValue * 3.0, since 1 yd = 3 ft.
        /// The caller must then:
        /// 1) Retrieve the display unit used by the current document:
        ///    DisplayUnitType displayUnit = doc.GetUnits().GetFormatOptions(unitType).DisplayUnits;
        /// 2) Compare displayUnit with the DisplayUnitType returned here.
        /// 3) If they differ, convert dValue into displayUnit before passing it to AddOrSetParameter:
        ///    e.g. if displayUnit = DUT_MILLIMETERS and we called this function with eLinearUnit = EUnit.eUnitMeter and dValue = 2.0 (m),
        ///         then we get DisplayUnitType.DUT_METERS but must convert 2.0 m → 2000.0 mm manually before passing.
        /// </summary>
        /// <param name="eLinearUnit">Unit in which dValue is currently expressed.</param>
        /// <param name="dValue">Input value (in eLinearUnit). May be adjusted internally to match the returned display unit convention (e.g. grams→kg, yards→feet).</param>
        /// <returns>
        /// DisplayUnitType corresponding to the Revit unit for the converted parameter,
        /// or DisplayUnitType.DUT_UNDEFINED if no known mapping exists.
        /// </returns>
        public static Autodesk.Revit.DB.DisplayUnitType getRevitUnitFromLinearUnit(EUnitLin eLinearUnit, ref double dValue)
        {
            // Starting at DUT_UNDEFINED lets the cases that only break, such as the kcal and BTU
            // density units, end with an undefined result without assigning anything.
            Autodesk.Revit.DB.DisplayUnitType eRevitUnit = DisplayUnitType.DUT_UNDEFINED;

            // Only cases that assign a unit touch dValue, and each factor converts from
            // eLinearUnit into the returned unit, so the value and the unit stay consistent as a
            // pair.
            switch (eLinearUnit)
            {
                // Longueur
                case EUnitLin.eUnitMeter:
                    // Metric lengths, feet and inches have a direct Revit display unit, so the
                    // value is passed back as is.
                    eRevitUnit = EUnitRvt.DUT_METERS;
                    break;
                case EUnitLin.eUnitDecimeter:
                    eRevitUnit = EUnitRvt.DUT_DECIMETERS;
                    break;
                case EUnitLin.eUnitCentimeter:
                    eRevitUnit = EUnitRvt.DUT_CENTIMETERS;
                    break;
                case EUnitLin.eUnitMillimeter:
                    eRevitUnit = EUnitRvt.DUT_MILLIMETERS;
                    break;
                case EUnitLin.eUnitYard:
                    // Yards are expressed in feet instead of a yard unit; for example 4 yd becomes
                    // 12 ft.
                    eRevitUnit = EUnitRvt.DUT_DECIMAL_FEET;
                    dValue *= 3.0;
                    break;
                case EUnitLin.eUnitFeet:
                    eRevitUnit = EUnitRvt.DUT_DECIMAL_FEET;
                    break;
                case EUnitLin.eUnitInch:
                    // Inches map to decimal inches, not to feet, so no factor of 12 is applied.
                    eRevitUnit = EUnitRvt.DUT_DECIMAL_INCHES; 
                    break;

                // Surface
                case EUnitLin.eUnitMeter2:
                    eRevitUnit = EUnitRvt.DUT_SQUARE_METERS;
                    break;
                case EUnitLin.eUnitDecimeter2:
                    // Square decimetres are expressed in square metres; 1 m² holds 100 dm², so 250
                    // dm² becomes 2.5 m².
                    eRevitUnit = EUnitRvt.DUT_SQUARE_METERS;
                    dValue /= 100;
                    break;
                case EUnitLin.eUnitCentimeter2:
                    eRevitUnit = EUnitRvt.DUT_SQUARE_CENTIMETERS;
                    break;
                case EUnitLin.eUnitMillimeter2:
                    eRevitUnit = EUnitRvt.DUT_SQUARE_MILLIMETERS;
                    break;
                case EUnitLin.eUnitYard2:
                    // Square yards become square feet at 9 ft² per yd², so 2 yd² becomes 18 ft².
                    eRevitUnit = EUnitRvt.DUT_SQUARE_FEET;
                    dValue *= 9.0;
                    break;
                case EUnitLin.eUnitFeet2:
                    eRevitUnit = EUnitRvt.DUT_SQUARE_FEET;
                    break;
                case EUnitLin.eUnitInch2:
                    eRevitUnit = EUnitRvt.DUT_SQUARE_INCHES;
                    break;

                // Volume
                case EUnitLin.eUnitMeter3:
                    eRevitUnit = EUnitRvt.DUT_CUBIC_METERS;
                    break;
                case EUnitLin.eUnitDecimeter3:
                    // A cubic decimetre equals one litre, so this case and the litre case share
                    // DUT_LITERS and neither rescales the value.
                    eRevitUnit = EUnitRvt.DUT_LITERS;
                    break;
                case EUnitLin.eUnitLiter:
                    eRevitUnit = EUnitRvt.DUT_LITERS;
                    break;
                case EUnitLin.eUnitCentimeter3:
                    eRevitUnit = EUnitRvt.DUT_CUBIC_CENTIMETERS;
                    break;
                case EUnitLin.eUnitMillimeter3:
                    eRevitUnit = EUnitRvt.DUT_CUBIC_MILLIMETERS;
                    break;
                case EUnitLin.eUnitYard3:
                    // Cubic yards keep their own Revit unit, unlike linear and square yards which
                    // are converted to feet.
                    eRevitUnit = EUnitRvt.DUT_CUBIC_YARDS;
                    break;
                case EUnitLin.eUnitFeet3:
                    eRevitUnit = EUnitRvt.DUT_CUBIC_FEET;
                    break;
                case EUnitLin.eUnitInch3:
                    eRevitUnit = EUnitRvt.DUT_CUBIC_INCHES;
                    break;

                // Poids
                case EUnitLin.eUnitKilogramm:
                    // Kilograms are the base mass unit; grams and tonnes below are rescaled into
                    // it.
                    eRevitUnit = EUnitRvt.DUT_KILOGRAMS_MASS;
                    break;
                case EUnitLin.eUnitGramm:
                    // Grams are expressed in kilograms; 2500 g becomes 2.5 kg.
                    eRevitUnit = EUnitRvt.DUT_KILOGRAMS_MASS;
                    dValue /= 1000.0;
                    break;
                case EUnitLin.eUnitTonne:
                    // Tonnes are expressed in kilograms; 1.2 t becomes 1200 kg.
                    eRevitUnit = EUnitRvt.DUT_KILOGRAMS_MASS;
                    dValue *= 1000.0;
                    break;

                // Température
                case EUnitLin.eUnitAbsKelvin:
                    // Each absolute temperature scale has a matching Revit unit, so no offset
                    // between scales is needed and the value is returned unchanged.
                    eRevitUnit = EUnitRvt.DUT_KELVIN;
                    break;
                case EUnitLin.eUnitAbsGradCelsius:
                    eRevitUnit = EUnitRvt.DUT_CELSIUS;
                    break;
                case EUnitLin.eUnitAbsFahrenheit:
                    eRevitUnit = EUnitRvt.DUT_FAHRENHEIT;
                    break;
                case EUnitLin.eUnitAbsGradRankine:
                    eRevitUnit = EUnitRvt.DUT_RANKINE;
                    break;
                case EUnitLin.eUnitDiffKelvin:
                    // Temperature differences use Revit's separate difference units, which keep
                    // interval values apart from absolute readings on the same scale.
                    eRevitUnit = EUnitRvt.DUT_KELVIN_DIFFERENCE;
                    break;
                case EUnitLin.eUnitDiffGradCelsius:
                    eRevitUnit = EUnitRvt.DUT_CELSIUS_DIFFERENCE;
                    break;
                case EUnitLin.eUnitDiffFahrenheit:
                    eRevitUnit = EUnitRvt.DUT_FAHRENHEIT_DIFFERENCE;
                    break;
                case EUnitLin.eUnitDiffGradRankine:
                    eRevitUnit = EUnitRvt.DUT_RANKINE_DIFFERENCE;
                    break;

                // Puissance
                case EUnitLin.eUnitMW:
                    // Megawatts are expressed in watts; 0.5 MW becomes 500000 W.
                    eRevitUnit = EUnitRvt.DUT_WATTS;
                    dValue *= 1.0e6;
                    break;
                case EUnitLin.eUnitKW:
                    eRevitUnit = EUnitRvt.DUT_WATTS;
                    dValue *= 1000;
                    break;
                case EUnitLin.eUnitW:
                    eRevitUnit = EUnitRvt.DUT_WATTS;
                    break;
                case EUnitLin.eUnitKCALpH:
                    // Kilocalories per hour become kilocalories per second by dividing by 3600
                    // seconds per hour; 7200 kcal/h becomes 2 kcal/s.
                    eRevitUnit = EUnitRvt.DUT_KILOCALORIES_PER_SECOND;
                    dValue /= 3600;
                    break;
                case EUnitLin.eUnitCALpS:
                    eRevitUnit = EUnitRvt.DUT_CALORIES_PER_SECOND;
                    break;
                case EUnitLin.eUnitBTUpH:
                    eRevitUnit = EUnitRvt.DUT_BRITISH_THERMAL_UNITS_PER_HOUR;
                    break;
                case EUnitLin.eUnitBTUpS:
                    eRevitUnit = EUnitRvt.DUT_BRITISH_THERMAL_UNITS_PER_SECOND;
                    break;

                // Densité de puissance
                case EUnitLin.eUnitKWpM2:
                    // Kilowatts per square metre become watts per square metre; 1.5 kW/m² becomes
                    // 1500 W/m².
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_SQUARE_METER;
                    dValue *= 1000;
                    break;
                case EUnitLin.eUnitWpM2:
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_SQUARE_METER;
                    break;
                case EUnitLin.eUnitWpCM2:
                    // A square metre holds 10000 cm², so 0.02 W/cm² becomes 200 W/m².
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_SQUARE_METER;
                    dValue *= 10000;
                    break;
                case EUnitLin.eUnitKCALpM2xH:
                    // Empty cases such as this one have no Revit mapping: the result stays
                    // DUT_UNDEFINED and dValue is left unchanged.
                    break;
                case EUnitLin.eUnitKCALpFT2xH:
                    break;
                case EUnitLin.eUnitBTUpFT2xH:
                    break;
                case EUnitLin.eUnitBTUpFT2xS:
                    break;

                // Densité de puissance (corrigée)
                case EUnitLin.eUnitWpMxK:
                    // Of the conductivity units in this group, only W/(m·K) is mapped; the calorie
                    // and BTU variants below fall through to DUT_UNDEFINED.
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_METER_KELVIN;
                    break;
                case EUnitLin.eUnitCALpCMxSxC:
                    break;
                case EUnitLin.eUnitKCALpMxHxC:
                    break;
                case EUnitLin.eUnitKCALpFTxHxC:
                    break;
                case EUnitLin.eUnitBTUpFTxHxF:
                    break;
                case EUnitLin.eUnitBTUpFTxSxF:
                    break;

                // Densité de puissance (carré)
                case EUnitLin.eUnitWpM2xK:
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_SQUARE_METER_KELVIN;
                    break;
                case EUnitLin.eUnitKCALpM2xHxC:
                    break;
                case EUnitLin.eUnitKCALpFT2xHxC:
                    break;
                case EUnitLin.eUnitBTUpFT2xHxF:
                    break;
                case EUnitLin.eUnitBTUpFT2xSxF:
                    break;

                // Densité de puissance (carré - corrigée)
                case EUnitLin.eUnitM2xKpW:
                    eRevitUnit = EUnitRvt.DUT_SQUARE_METER_KELVIN_PER_WATT;
                    break;
                case EUnitLin.eUnitM2xHxCpKCAL:
                    break;
                case EUnitLin.eUnitFT2xHxCpKCAL:
                    break;
                case EUnitLin.eUnitFT2xHxFpBTU:
                    break;
                case EUnitLin.eUnitFT2xSxFpBTU:
                    break;

                // Temps
                case EUnitLin.eUnitHour:
                    // Hours, minutes and seconds each have their own Revit unit, so time values
                    // are never rescaled.
                    eRevitUnit = EUnitRvt.DUT_HOURS;
                    break;
                case EUnitLin.eUnitMinute:
                    eRevitUnit = EUnitRvt.DUT_MINUTES;
                    break;
                case EUnitLin.eUnitSecond:
                    eRevitUnit = EUnitRvt.DUT_SECONDS;
                    break;

                // Chaleur massique (température corrigée)
                case EUnitLin.eUnitKJpKGxK:
                    break;
                case EUnitLin.eUnitKJpKGxC:
                    // A kilojoule per kilogram equals a joule per gram, so this maps to the
                    // per-gram Celsius unit without rescaling; the Kelvin variant above stays
                    // undefined.
                    eRevitUnit = EUnitRvt.DUT_JOULES_PER_GRAM_CELSIUS;
                    break;
                case EUnitLin.eUnitWHpKGxK:
                    break;
                case EUnitLin.eUnitWHpKGxC:
                    break;
                case EUnitLin.eUnitBTUpLBxF:
                    break;
                case EUnitLin.eUnitBTUpLBxR:
                    break;

                // Action de puissance
                case EUnitLin.eUnitWpM3:
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_CUBIC_METER;
                    break;
                case EUnitLin.eUnitWpFT3:
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_CUBIC_FOOT;
                    break;
                case EUnitLin.eUnitKJpM3xS:
                    // A kilojoule per second is a kilowatt, so 0.3 kJ/(m³·s) becomes 300 W/m³; the
                    // cubic-foot case below uses the same factor.
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_CUBIC_METER;
                    dValue *= 1000;
                    break;
                case EUnitLin.eUnitKJpFT3xS:
                    eRevitUnit = EUnitRvt.DUT_WATTS_PER_CUBIC_FOOT;
                    dValue *= 1000;
                    break;
                case EUnitLin.eUnitBTUpM3xH:
                    break;
                case EUnitLin.eUnitBTUpFT3xH:
                    break;

                // Débit volumique
                case EUnitLin.eUnitM3pH:
                    // Cubic metres per hour and per second, and litres per second, map directly;
                    // the other litre rates are converted to per second.
                    eRevitUnit = EUnitRvt.DUT_CUBIC_METERS_PER_HOUR;
                    break;
                case EUnitLin.eUnitM3pS:
                    eRevitUnit = EUnitRvt.DUT_CUBIC_METERS_PER_SECOND;
                    break;
                case EUnitLin.eUnitLpS:
                    eRevitUnit = EUnitRvt.DUT_LITERS_PER_SECOND;
                    break;
                case EUnitLin.eUnitLpMin:
                    // Litres per minute become litres per second; 90 L/min becomes 1.5 L/s. Litres
                    // per hour below divide by 3600 instead.
                    eRevitUnit = EUnitRvt.DUT_LITERS_PER_SECOND;
                    dValue /= 60;
                    break;
                case EUnitLin.eUnitLpH:
                    eRevitUnit = EUnitRvt.DUT_LITERS_PER_SECOND;
                    dValue /= 3600;
                    break;
                case EUnitLin.eUnitFT3pH:
                    // Cubic feet per hour are expressed per minute; 120 ft³/h becomes 2 ft³/min.
                    eRevitUnit = EUnitRvt.DUT_CUBIC_FEET_PER_MINUTE;
                    dValue /= 60;
                    break;
                case EUnitLin.eUnitFT3pS:
                    eRevitUnit = EUnitRvt.DUT_CUBIC_FEET_PER_MINUTE;
                    // Cubic feet per second are expressed per minute; 2 ft³/s becomes 120 ft³/min.
                    dValue *= 60;
                    break;
                case EUnitLin.eUnitYD3pH:
                    break;
                case EUnitLin.eUnitYD3pS:
                    break;
                case EUnitLin.eUnitGALUSpH:
                    eRevitUnit = EUnitRvt.DUT_GALLONS_US_PER_HOUR;
                    break;
                case EUnitLin.eUnitGALUSpMIN:
                    eRevitUnit = EUnitRvt.DUT_GALLONS_US_PER_MINUTE;
                    break;
                case EUnitLin.eUnitGALUSpS:
                    // US gallons per second are expressed per minute; 0.5 gal/s becomes 30
                    // gal/min. The UK gallon flows below stay undefined.
                    eRevitUnit = EUnitRvt.DUT_GALLONS_US_PER_MINUTE;
                    dValue *= 60;
                    break;
                case EUnitLin.eUnitGALUKpH:
                    break;
                case EUnitLin.eUnitGALUKpMIN:
                    break;
                case EUnitLin.eUnitGALUKpS:
                    break;

                // Débit massique - No equivalents
                case EUnitLin.eUnitKGpH:
                    // Mass flow units return at once; the result matches leaving the switch with
                    // DUT_UNDEFINED, and dValue is not touched.
                    return EUnitRvt.DUT_UNDEFINED;
                case EUnitLin.eUnitKGpMIN:
                    return EUnitRvt.DUT_UNDEFINED;
                case EUnitLin.eUnitKGpS:
                    return EUnitRvt.DUT_UNDEFINED;
                case EUnitLin.eUnitLBpH:
                    return EUnitRvt.DUT_UNDEFINED;
                case EUnitLin.eUnitLBpMIN:
                    return EUnitRvt.DUT_UNDEFINED;
                case EUnitLin.eUnitLBpS:
                    return EUnitRvt.DUT_UNDEFINED;

                // Flux d'air
                case EUnitLin.eUnitLpSHa:
                    break;

                // Pression
                case EUnitLin.eUnitPaM:
                    eRevitUnit = EUnitRvt.DUT_PASCALS_PER_METER;
                    break;
                case EUnitLin.eUnitHPapM:
                    // Hectopascals per metre become pascals per metre; 3 hPa/m becomes 300 Pa/m.
                    // Millibars per metre below use the same factor, as one millibar equals one
                    // hectopascal.
                    eRevitUnit = EUnitRvt.DUT_PASCALS_PER_METER;
                    dValue *= 100;
                    break;
                case EUnitLin.eUnitMbarpM:
                    eRevitUnit = EUnitRvt.DUT_PASCALS_PER_METER;
                    dValue *= 100;
                    break;
                // Pression (corrigée)
                case EUnitLin.eUnitPascal:
                    eRevitUnit = EUnitRvt.DUT_PASCALS;
                    break;
                case EUnitLin.eUnitHPascal:
                    eRevitUnit = EUnitRvt.DUT_PASCALS;
                    dValue *= 100;
                    break;
                case EUnitLin.eUnitMBar:
                    // Millibars are expressed in bars, not in pascals as hectopascals are; 250
                    // mbar becomes 0.25 bar.
                    eRevitUnit = EUnitRvt.DUT_BARS;
                    dValue /= 1000;
                    break;
                case EUnitLin.eUnitKPascal:
                    eRevitUnit = EUnitRvt.DUT_PASCALS;
                    // Kilopascals become pascals; 1.5 kPa becomes 1500 Pa.
                    dValue *= 1000;
                    break;
                case EUnitLin.eUnitNpM2:
                    eRevitUnit = EUnitRvt.DUT_NEWTONS_PER_SQUARE_METER;
                    break;
                case EUnitLin.eUnitBar:
                    eRevitUnit = EUnitRvt.DUT_BARS;
                    break;
                case EUnitLin.eUnitTorr:
                    break;
                case EUnitLin.eUnitPsi:
                    break;
                case EUnitLin.eUnitMPascal:
                    eRevitUnit = EUnitRvt.DUT_PASCALS;
                    // Megapascals become pascals; 0.2 MPa becomes 200000 Pa.
                    dValue *= 1.0e6;
                    break;
                case EUnitLin.eUnitKGpM3:
                    // Densities sit under the pressure heading but map to kilograms per cubic
                    // metre, with the larger volume units rescaled below.
                    eRevitUnit = EUnitRvt.DUT_KILOGRAMS_PER_CUBIC_METER;
                    break;
                case EUnitLin.eUnitKGpCM3:
                    eRevitUnit = EUnitRvt.DUT_KILOGRAMS_PER_CUBIC_METER;
                    // A cubic metre holds one million cubic centimetres, so 0.0078 kg/cm³ becomes
                    // 7800 kg/m³.
                    dValue *= 1.0e6;
                    break;
                case EUnitLin.eUnitKGpL:
                    eRevitUnit = EUnitRvt.DUT_KILOGRAMS_PER_CUBIC_METER;
                    // A cubic metre holds 1000 litres, so 1.2 kg/L becomes 1200 kg/m³.
                    dValue *= 1000;
                    break;
                case EUnitLin.eUnitLBpFT3:
                    break;
                case EUnitLin.eUnitLBpYD3:
                    break;

                // Vitesse
                case EUnitLin.eUnitMpS:
                    // Metres and feet per second map directly; yards per second stay undefined.
                    eRevitUnit = EUnitRvt.DUT_METERS_PER_SECOND;
                    break;
                case EUnitLin.eUnitFTpS:
                    eRevitUnit = EUnitRvt.DUT_FEET_PER_SECOND;
                    break;
                case EUnitLin.eUnitYDpS:
                    break;

                // Coefficient
                case EUnitLin.eUnitEins:
                    // eUnitEins is turned into a percentage by multiplying by 100, so 0.25 becomes
                    // 25 %.
                    eRevitUnit = EUnitRvt.DUT_PERCENTAGE;
                    dValue *= 100;
                    break;
                case EUnitLin.eUnitProzent:
                    eRevitUnit = EUnitRvt.DUT_PERCENTAGE;
                    break;
                case EUnitLin.eUnitPromille:
                    // Per mille values keep their own Revit unit and are not rescaled.
                    eRevitUnit = EUnitRvt.DUT_PER_MILLE;
                    break;
                case EUnitLin.eUnitAltGrad:
                    // eUnitAltGrad maps to decimal degrees and eUnitNeuGrad to grads, both without
                    // rescaling.
                    eRevitUnit = EUnitRvt.DUT_DECIMAL_DEGREES;
                    break;
                case EUnitLin.eUnitNeuGrad:
                    eRevitUnit = EUnitRvt.DUT_GRADS;
                    break;
                case EUnitLin.eUnitMMpM:
                    eRevitUnit = EUnitRvt.DUT_PERCENTAGE;
                    // A millimetre per metre is a tenth of a percent, so 5 mm/m becomes 0.5 %.
                    dValue /= 10;
                    break;
                case EUnitLin.eUnitCMpM:
                    eRevitUnit = EUnitRvt.DUT_PERCENTAGE;
                    // A centimetre per metre is exactly one percent, so the value passes through
                    // unchanged.
                    break;
                case EUnitLin.eUnitMpM:
                    eRevitUnit = EUnitRvt.DUT_PERCENTAGE;
                    // A metre per metre is a plain ratio, so 0.02 m/m becomes 2 %.
                    dValue *= 100;
                    break;

                // Acoustique
                case EUnitLin.eUnitDb:
                    break;
                case EUnitLin.eUnitDbA:
                    break;

                // Texte
                case EUnitLin.eUnitText:
                    // Text, integer and float kinds carry no physical unit and return
                    // DUT_UNDEFINED with the value untouched.
                    return EUnitRvt.DUT_UNDEFINED;

                // Entier
                case EUnitLin.eUnitInteger:
                    return EUnitRvt.DUT_UNDEFINED;

                // Flottant
                case EUnitLin.eUnitFloat:
                    return EUnitRvt.DUT_UNDEFINED;

                // Electricité
                case EUnitLin.eUnitVolt:
                    eRevitUnit = EUnitRvt.DUT_VOLTS;
                    break;
                default:
                    // Any enum value not listed above yields DUT_UNDEFINED with dValue unchanged.
                    eRevitUnit = EUnitRvt.DUT_UNDEFINED;
                    break;
            }

            // By this point dValue has been rescaled where needed, so the caller's variable and
            // the returned unit describe the same quantity.
            return eRevitUnit;
        }

        #endregion
    }
}
