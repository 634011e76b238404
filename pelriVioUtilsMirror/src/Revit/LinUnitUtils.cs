/*
 * Turns the program's own unit enumeration into a Revit DisplayUnitType, so that a number from the
 * program can be handed to Revit with a unit Revit knows. The caller passes a unit and a value by
 * reference. A single switch then does one of three things: it picks a matching host unit and
 * leaves the value alone, it picks a nearby host unit and rescales the value by a fixed factor, or
 * it gives up with DUT_UNDEFINED. Nothing is stored between calls, so the only ordering rule is
 * that the caller uses the scaled value with the unit from the same call. A small helper also
 * reports the caller's source line through the compiler's CallerLineNumber attribute, which is why
 * System.Runtime.CompilerServices is imported.
 */
using System.Runtime.CompilerServices;

using Autodesk.Revit.DB;

using pelriVio.UtilsMirror.General;
using Enums = pelriVio.UtilsMirror.General.Enums;

namespace pelriVio.UtilsMirror.Revit
{
    /// <summary>
    /// Holds no fields and only static methods, so calls share no state and the class never needs
    /// an instance.
    /// </summary>
    public class LinUnitUtils
    {
        /// <summary>
        /// Maps a program unit to the host display unit and, where the host has no matching unit,
        /// rescales dValue in place so the number fits the unit returned. Callers must use the
        /// value after the call together with the returned unit. The scaled value and the unit only
        /// agree as a pair. Units with no host counterpart return DUT_UNDEFINED and leave dValue
        /// unchanged, as does any enum value not listed.
        /// </summary>
        public static DisplayUnitType getRevitUnitFromPelrivioUnit(Enums.EUnit ePelrivioUnit, ref double dValue)
        {
            // This is the fallback for the default branch and for every case that only sets
            // DUT_UNDEFINED. The caller has to treat it as "no conversion available".
            var displayUnitType = DisplayUnitType.DUT_UNDEFINED;
            // Each case scales dValue at most once, by a single multiply or divide, and the
            // scaling is applied again on every call. Calling twice with eUnitKW on the same
            // variable turns 2 into 2000 and then into 2,000,000. Zero stays zero under every
            // factor. NaN or infinity are not checked and pass through the arithmetic unchanged.
            switch (ePelrivioUnit)
            {
                // The metric length units each have an exact host counterpart, so only the unit is
                // chosen and dValue keeps its number. For example, 3.5 m stays 3.5 with
                // DUT_METERS.
                case Enums.EUnit.eUnitMeter:
                    displayUnitType = DisplayUnitType.DUT_METERS;
                    break;
                case Enums.EUnit.eUnitDecimeter:
                    displayUnitType = DisplayUnitType.DUT_DECIMETERS;
                    break;
                case Enums.EUnit.eUnitCentimeter:
                    displayUnitType = DisplayUnitType.DUT_CENTIMETERS;
                    break;
                case Enums.EUnit.eUnitMillimeter:
                    displayUnitType = DisplayUnitType.DUT_MILLIMETERS;
                    break;
                case Enums.EUnit.eUnitYard:
                    // The host has no yard display unit here, so yards are reported as decimal
                    // feet. For example, 2 yd becomes 6 ft.
                    displayUnitType = DisplayUnitType.DUT_DECIMAL_FEET;
                    dValue *= 3;
                    break;
                // Feet and inches map directly to the decimal feet and decimal inches units, so
                // 12.5 ft stays 12.5. Only yards needed rescaling above.
                case Enums.EUnit.eUnitFeet:
                    displayUnitType = DisplayUnitType.DUT_DECIMAL_FEET;
                    break;
                case Enums.EUnit.eUnitInch:
                    displayUnitType = DisplayUnitType.DUT_DECIMAL_INCHES;
                    break;
                case Enums.EUnit.eUnitMeter2:
                    displayUnitType = DisplayUnitType.DUT_SQUARE_METERS;
                    break;
                case Enums.EUnit.eUnitDecimeter2:
                    // Square decimeters are reported as square meters. For example, 250 dm²
                    // becomes 2.5 m².
                    displayUnitType = DisplayUnitType.DUT_SQUARE_METERS;
                    dValue /= 100;
                    break;
                // Square centimeters, square millimeters, square feet and square inches have host
                // units of their own, so they pass through unscaled. Square decimeters and square
                // yards are the only area units that get rescaled.
                case Enums.EUnit.eUnitCentimeter2:
                    displayUnitType = DisplayUnitType.DUT_SQUARE_CENTIMETERS;
                    break;
                case Enums.EUnit.eUnitMillimeter2:
                    displayUnitType = DisplayUnitType.DUT_SQUARE_MILLIMETERS;
                    break;
                case Enums.EUnit.eUnitYard2:
                    // Square yards are reported as square feet. For example, 2 yd² becomes 18 ft².
                    displayUnitType = DisplayUnitType.DUT_SQUARE_FEET;
                    dValue *= 9;
                    break;
                case Enums.EUnit.eUnitFeet2:
                    displayUnitType = DisplayUnitType.DUT_SQUARE_FEET;
                    break;
                case Enums.EUnit.eUnitInch2:
                    displayUnitType = DisplayUnitType.DUT_SQUARE_INCHES;
                    break;
                case Enums.EUnit.eUnitMeter3:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_METERS;
                    break;
                case Enums.EUnit.eUnitDecimeter3:
                    // A cubic decimeter equals one liter, so the value passes through unchanged.
                    displayUnitType = DisplayUnitType.DUT_LITERS;
                    break;
                case Enums.EUnit.eUnitLiter:
                    displayUnitType = DisplayUnitType.DUT_LITERS;
                    break;
                case Enums.EUnit.eUnitCentimeter3:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_CENTIMETERS;
                    break;
                case Enums.EUnit.eUnitMillimeter3:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_MILLIMETERS;
                    break;
                // Unlike linear and square yards, cubic yards have a direct host unit, so 4 yd³
                // stays 4 with DUT_CUBIC_YARDS and no factor is applied.
                case Enums.EUnit.eUnitYard3:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_YARDS;
                    break;
                case Enums.EUnit.eUnitFeet3:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_FEET;
                    break;
                case Enums.EUnit.eUnitInch3:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_INCHES;
                    break;
                // Kilograms are the common target for every mass unit here. Grams and tonnes are
                // rescaled into it below, while kilograms pass through unchanged.
                case Enums.EUnit.eUnitKilogramm:
                    displayUnitType = DisplayUnitType.DUT_KILOGRAMS_MASS;
                    break;
                case Enums.EUnit.eUnitGramm:
                    // Grams are reported as kilograms. For example, 2500 g becomes 2.5 kg.
                    displayUnitType = DisplayUnitType.DUT_KILOGRAMS_MASS;
                    dValue /= 1000;
                    break;
                case Enums.EUnit.eUnitTonne:
                    // Tonnes are reported as kilograms. For example, 1.5 t becomes 1500 kg.
                    displayUnitType = DisplayUnitType.DUT_KILOGRAMS_MASS;
                    dValue *= 1000;
                    break;
                // Absolute temperatures are mapped scale to scale, with no offset arithmetic. A
                // value stays in its own scale, so 20 °C stays 20 with DUT_CELSIUS and is not
                // turned into kelvin.
                case Enums.EUnit.eUnitAbsKelvin:
                    displayUnitType = DisplayUnitType.DUT_KELVIN;
                    break;
                case Enums.EUnit.eUnitAbsGradCelsius:
                    displayUnitType = DisplayUnitType.DUT_CELSIUS;
                    break;
                case Enums.EUnit.eUnitAbsFahrenheit:
                    displayUnitType = DisplayUnitType.DUT_FAHRENHEIT;
                    break;
                case Enums.EUnit.eUnitAbsGradRankine:
                    displayUnitType = DisplayUnitType.DUT_RANKINE;
                    break;
                // Temperature differences go to the delta units, not the absolute ones, so the
                // number remains a difference. For example, a 5 K rise stays 5 with
                // DUT_DELTA_KELVIN.
                case Enums.EUnit.eUnitDiffKelvin:
                    displayUnitType = DisplayUnitType.DUT_DELTA_KELVIN;
                    break;
                case Enums.EUnit.eUnitDiffGradCelsius:
                    displayUnitType = DisplayUnitType.DUT_DELTA_CELSIUS;
                    break;
                case Enums.EUnit.eUnitDiffFahrenheit:
                    displayUnitType = DisplayUnitType.DUT_DELTA_FAHRENHEIT;
                    break;
                case Enums.EUnit.eUnitDiffGradRankine:
                    displayUnitType = DisplayUnitType.DUT_DELTA_RANKINE;
                    break;
                case Enums.EUnit.eUnitMW:
                    // Megawatts are reported as watts. For example, 2 MW becomes 2,000,000 W.
                    displayUnitType = DisplayUnitType.DUT_WATTS;
                    dValue *= 1000000;
                    break;
                // Kilowatts share the watts target with megawatts, only with a smaller factor. For
                // example, 3 kW becomes 3000 W.
                case Enums.EUnit.eUnitKW:
                    displayUnitType = DisplayUnitType.DUT_WATTS;
                    dValue *= 1000;
                    break;
                case Enums.EUnit.eUnitW:
                    displayUnitType = DisplayUnitType.DUT_WATTS;
                    break;
                case Enums.EUnit.eUnitKCALpH:
                    // Kilocalories per hour are reported per second. For example, 7200 kcal/h
                    // becomes 2 kcal/s.
                    displayUnitType = DisplayUnitType.DUT_KILOCALORIES_PER_SECOND;
                    dValue /= 3600;
                    break;
                // Calories per second, BTU per hour and BTU per second each have their own host
                // unit, so their values are not touched. Only kilocalories per hour were converted
                // above.
                case Enums.EUnit.eUnitCALpS:
                    displayUnitType = DisplayUnitType.DUT_CALORIES_PER_SECOND;
                    break;
                case Enums.EUnit.eUnitBTUpH:
                    displayUnitType = DisplayUnitType.DUT_BRITISH_THERMAL_UNITS_PER_HOUR;
                    break;
                case Enums.EUnit.eUnitBTUpS:
                    displayUnitType = DisplayUnitType.DUT_BRITISH_THERMAL_UNITS_PER_SECOND;
                    break;
                // Kilowatts per square meter are reported in watts per square meter. For example,
                // 1.5 kW/m² becomes 1500 W/m².
                case Enums.EUnit.eUnitKWpM2:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_SQUARE_METER;
                    dValue *= 1000;
                    break;
                case Enums.EUnit.eUnitWpM2:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_SQUARE_METER;
                    break;
                case Enums.EUnit.eUnitWpCM2:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_SQUARE_METER;
                    // One square meter is 10,000 square centimeters. For example, 0.5 W/cm²
                    // becomes 5000 W/m².
                    dValue = dValue * 10000;
                    break;
                // This case and the kilocalorie and BTU heat-flux cases after it have no host
                // unit. They break out with DUT_UNDEFINED and leave dValue as the caller gave it.
                case Enums.EUnit.eUnitKCALpM2xH:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitKCALpFT2xH:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpFT2xH:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpFT2xS:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // Thermal conductivity in W/(m·K) maps directly. The calorie, kilocalorie and BTU
                // variants that follow all end as DUT_UNDEFINED.
                case Enums.EUnit.eUnitWpMxK:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_METER_KELVIN;
                    break;
                case Enums.EUnit.eUnitCALpCMxSxC:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitKCALpMxHxC:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitKCALpFTxHxC:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpFTxHxF:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpFTxSxF:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // The heat transfer coefficient W/(m²·K) maps directly. Its non-metric relatives
                // below are left undefined.
                case Enums.EUnit.eUnitWpM2xK:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_SQUARE_METER_KELVIN;
                    break;
                case Enums.EUnit.eUnitKCALpM2xHxC:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitKCALpFT2xHxC:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpFT2xHxF:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpFT2xSxF:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // Thermal resistance in m²·K/W maps directly. The kilocalorie and BTU based
                // resistances after it return DUT_UNDEFINED.
                case Enums.EUnit.eUnitM2xKpW:
                    displayUnitType = DisplayUnitType.DUT_SQUARE_METER_KELVIN_PER_WATT;
                    break;
                case Enums.EUnit.eUnitM2xHxCpKCAL:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitFT2xHxCpKCAL:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitFT2xHxFpBTU:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitFT2xSxFpBTU:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // Hours, minutes and seconds each have a host unit. Time values are never
                // converted between them, so 90 minutes stays 90 with DUT_MINUTES.
                case Enums.EUnit.eUnitHour:
                    displayUnitType = DisplayUnitType.DUT_HOURS;
                    break;
                case Enums.EUnit.eUnitMinute:
                    displayUnitType = DisplayUnitType.DUT_MINUTES;
                    break;
                case Enums.EUnit.eUnitSecond:
                    displayUnitType = DisplayUnitType.DUT_SECONDS;
                    break;
                // Specific heat per kelvin has no host unit here. The per degree Celsius form just
                // below does map, unscaled, because 1 kJ/kg equals 1 J/g: 4.2 kJ/(kg·°C) is 4.2
                // J/(g·°C).
                case Enums.EUnit.eUnitKJpKGxK:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitKJpKGxC:
                    displayUnitType = DisplayUnitType.DUT_JOULES_PER_GRAM_CELSIUS;
                    break;
                case Enums.EUnit.eUnitWHpKGxK:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitWHpKGxC:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpLBxF:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpLBxR:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // Heat per volume in W/m³ and W/ft³ maps directly. The kilojoule-per-second forms
                // below feed into these same two units.
                case Enums.EUnit.eUnitWpM3:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_CUBIC_METER;
                    break;
                case Enums.EUnit.eUnitWpFT3:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_CUBIC_FOOT;
                    break;
                case Enums.EUnit.eUnitKJpM3xS:
                    // One kilojoule per second is 1000 watts, so kJ/(m³·s) scales by 1000 into
                    // W/m³.
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_CUBIC_METER;
                    dValue *= 1000;
                    break;
                // Same factor as the metric case above, since one kJ/s is 1000 W. For example, 0.5
                // kJ/(ft³·s) becomes 500 W/ft³.
                case Enums.EUnit.eUnitKJpFT3xS:
                    displayUnitType = DisplayUnitType.DUT_WATTS_PER_CUBIC_FOOT;
                    dValue *= 1000;
                    break;
                case Enums.EUnit.eUnitBTUpM3xH:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitBTUpFT3xH:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // Cubic meters per hour, cubic meters per second and liters per second are all
                // native host flow units and pass through unscaled.
                case Enums.EUnit.eUnitM3pH:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR;
                    break;
                case Enums.EUnit.eUnitM3pS:
                    displayUnitType = DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND;
                    break;
                case Enums.EUnit.eUnitLpS:
                    displayUnitType = DisplayUnitType.DUT_LITERS_PER_SECOND;
                    break;
                case Enums.EUnit.eUnitLpMin:
                    // Liters per minute are reported as liters per second. For example, 120 L/min
                    // becomes 2 L/s.
                    displayUnitType = DisplayUnitType.DUT_LITERS_PER_SECOND;
                    dValue /= 60;
                    break;
                // Liters per hour are reported per second. For example, 7200 L/h becomes 2 L/s.
                case Enums.EUnit.eUnitLpH:
                    displayUnitType = DisplayUnitType.DUT_LITERS_PER_SECOND;
                    dValue /= 3600;
                    break;
                case Enums.EUnit.eUnitFT3pH:
                    // Cubic feet per hour are reported per minute. For example, 600 ft³/h becomes
                    // 10 ft³/min.
                    displayUnitType = DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE;
                    dValue /= 60;
                    break;
                case Enums.EUnit.eUnitFT3pS:
                    // Cubic feet per second are reported per minute. For example, 2 ft³/s becomes
                    // 120 ft³/min.
                    displayUnitType = DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE;
                    dValue *= 60;
                    break;
                case Enums.EUnit.eUnitYD3pH:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitYD3pS:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // US gallons per hour and per minute are native. Only per second is rescaled,
                // while the UK gallon units further down have no host counterpart.
                case Enums.EUnit.eUnitGALUSpH:
                    displayUnitType = DisplayUnitType.DUT_GALLONS_US_PER_HOUR;
                    break;
                case Enums.EUnit.eUnitGALUSpMIN:
                    displayUnitType = DisplayUnitType.DUT_GALLONS_US_PER_MINUTE;
                    break;
                case Enums.EUnit.eUnitGALUSpS:
                    // US gallons per second are reported per minute. For example, 3 gal/s becomes
                    // 180 gal/min.
                    displayUnitType = DisplayUnitType.DUT_GALLONS_US_PER_MINUTE;
                    dValue *= 60;
                    break;
                case Enums.EUnit.eUnitGALUKpH:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitGALUKpMIN:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitGALUKpS:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitKGpH:
                    // These cases return directly instead of breaking. The outcome is the same as
                    // the DUT_UNDEFINED cases above: dValue is not touched.
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitKGpMIN:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitKGpS:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitLBpH:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitLBpMIN:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitLBpS:
                    return DisplayUnitType.DUT_UNDEFINED;
                // Liters per second per hectare has no host unit. It breaks with DUT_UNDEFINED
                // rather than returning, which gives the same result.
                case Enums.EUnit.eUnitLpSHa:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // Pressure gradients all end in pascals per meter. Pa/m passes through, and the
                // hectopascal and millibar gradients below are multiplied by 100.
                case Enums.EUnit.eUnitPaM:
                    displayUnitType = DisplayUnitType.DUT_PASCALS_PER_METER;
                    break;
                case Enums.EUnit.eUnitHPapM:
                    displayUnitType = DisplayUnitType.DUT_PASCALS_PER_METER;
                    // One hectopascal is 100 pascals. For example, 3 hPa/m becomes 300 Pa/m.
                    dValue *= 100;
                    break;
                case Enums.EUnit.eUnitMbarpM:
                    displayUnitType = DisplayUnitType.DUT_PASCALS_PER_METER;
                    // One millibar equals one hectopascal, so it also scales by 100 into Pa/m.
                    dValue *= 100;
                    break;
                case Enums.EUnit.eUnitPascal:
                    displayUnitType = DisplayUnitType.DUT_PASCALS;
                    break;
                // Hectopascals are reported as pascals. For example, 1013 hPa becomes 101,300 Pa.
                case Enums.EUnit.eUnitHPascal:
                    displayUnitType = DisplayUnitType.DUT_PASCALS;
                    dValue *= 100;
                    break;
                case Enums.EUnit.eUnitMBar:
                    // Unlike plain millibar pressure below, which goes to pascals, millibar here
                    // goes to bars. For example, 1500 mbar becomes 1.5 bar.
                    displayUnitType = DisplayUnitType.DUT_BARS;
                    dValue /= 1000;
                    break;
                // Kilopascals are reported as pascals. For example, 2.5 kPa becomes 2500 Pa.
                case Enums.EUnit.eUnitKPascal:
                    displayUnitType = DisplayUnitType.DUT_PASCALS;
                    dValue *= 1000;
                    break;
                // Newtons per square meter and bars each have their own host unit, so they pass
                // through unscaled, even though N/m² is numerically the same as Pa.
                case Enums.EUnit.eUnitNpM2:
                    displayUnitType = DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER;
                    break;
                case Enums.EUnit.eUnitBar:
                    displayUnitType = DisplayUnitType.DUT_BARS;
                    break;
                // Torr and psi have no mapping. They leave with DUT_UNDEFINED, and dValue is
                // unchanged.
                case Enums.EUnit.eUnitTorr:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitPsi:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitMPascal:
                    displayUnitType = DisplayUnitType.DUT_PASCALS;
                    // For example, 0.2 MPa becomes 200,000 Pa.
                    dValue = dValue * 1000000;
                    break;
                // All densities given in kilograms are brought to kg/m³. The cubic-centimeter and
                // liter forms below are scaled up, while pound-based densities stay undefined.
                case Enums.EUnit.eUnitKGpM3:
                    displayUnitType = DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER;
                    break;
                case Enums.EUnit.eUnitKGpCM3:
                    displayUnitType = DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER;
                    // One cubic meter is 1,000,000 cubic centimeters. For example, 0.002 kg/cm³
                    // becomes 2000 kg/m³.
                    dValue *= 1000000;
                    break;
                case Enums.EUnit.eUnitKGpL:
                    displayUnitType = DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER;
                    // One cubic meter is 1000 liters. For example, 1.2 kg/L becomes 1200 kg/m³.
                    dValue *= 1000;
                    break;
                case Enums.EUnit.eUnitLBpFT3:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitLBpYD3:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // Meters per second and feet per second map directly. Yards per second has no host
                // unit and stays undefined rather than being rescaled to feet.
                case Enums.EUnit.eUnitMpS:
                    displayUnitType = DisplayUnitType.DUT_METERS_PER_SECOND;
                    break;
                case Enums.EUnit.eUnitFTpS:
                    displayUnitType = DisplayUnitType.DUT_FEET_PER_SECOND;
                    break;
                case Enums.EUnit.eUnitYDpS:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                case Enums.EUnit.eUnitEins:
                    // A dimensionless ratio is shown as a percentage. For example, 0.25 becomes 25
                    // %.
                    displayUnitType = DisplayUnitType.DUT_PERCENTAGE;
                    dValue *= 100;
                    break;
                // Percent and per mille map to their host units unchanged. For example, 12 % stays
                // 12.
                case Enums.EUnit.eUnitProzent:
                    displayUnitType = DisplayUnitType.DUT_PERCENTAGE;
                    break;
                case Enums.EUnit.eUnitPromille:
                    displayUnitType = DisplayUnitType.DUT_PERMILLE;
                    break;
                // Degrees map to the slope degree unit unscaled. Gon, in the next case, is
                // converted into the same unit.
                case Enums.EUnit.eUnitAltGrad:
                    displayUnitType = DisplayUnitType.DUT_SLOPE_DEGREES;
                    break;
                case Enums.EUnit.eUnitNeuGrad:
                    // One gon is 0.9 degrees. For example, 100 gon becomes 90°.
                    displayUnitType = DisplayUnitType.DUT_SLOPE_DEGREES;
                    dValue *= 0.9;
                    break;
                case Enums.EUnit.eUnitMMpM:
                    displayUnitType = DisplayUnitType.DUT_PERCENTAGE;
                    // One mm per m is 0.1 %. For example, 5 mm/m becomes 0.5 %.
                    dValue /= 10;
                    break;
                case Enums.EUnit.eUnitCMpM:
                    // One cm per m is 1 %, so the value passes through unchanged.
                    displayUnitType = DisplayUnitType.DUT_PERCENTAGE;
                    break;
                // A slope given in meters per meter is a plain ratio, so it is shown as a
                // percentage. For example, 0.02 m/m becomes 2 %.
                case Enums.EUnit.eUnitMpM:
                    displayUnitType = DisplayUnitType.DUT_PERCENTAGE;
                    dValue *= 100;
                    break;
                // Sound levels, flows at a reference pressure, and the text, integer and float
                // kinds all leave immediately with DUT_UNDEFINED.
                case Enums.EUnit.eUnitDb:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitDbA:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitM3pHAt1bar:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitUSgpmAt1psi:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitText:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitInteger:
                    return DisplayUnitType.DUT_UNDEFINED;
                case Enums.EUnit.eUnitFloat:
                    return DisplayUnitType.DUT_UNDEFINED;
                // Volts map directly and are not scaled.
                case Enums.EUnit.eUnitVolt:
                    displayUnitType = DisplayUnitType.DUT_VOLTS;
                    break;
                // Values already in host internal units get no display unit, and their value is
                // left as is.
                case Enums.EUnit.eUnitRevitInternal:
                    displayUnitType = DisplayUnitType.DUT_UNDEFINED;
                    break;
                // The default does nothing. Any EUnit member without a case of its own keeps the
                // DUT_UNDEFINED set before the switch.
                default:
                    break;
            }
            // Only the cases that break arrive here. The cases that return early skip this line,
            // but they produce the same DUT_UNDEFINED they would have produced here.
            return displayUnitType;
        }

        /// <summary>
        /// Returns the caller's source line number, which the compiler fills in through
        /// CallerLineNumber.
        /// </summary>
        static int __LINE__([CallerLineNumber] int lineNumber = 0)
        {
            // The compiler fills in the line of the call site only when no argument is given. An
            // explicit argument wins, so __LINE__(5) returns 5.
            return lineNumber;
        }

    }
}
