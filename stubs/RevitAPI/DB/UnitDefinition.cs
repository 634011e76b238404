// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    // Internal units are feet, kilograms, seconds and kelvin (and what derives from them: square
    // and cubic feet, radians, kg·ft²/s³ for power, ...). A unit is held as its quantity, the
    // factor to the internal unit and an offset (value + offset) * factor, for temperatures.
    internal sealed class UnitDefinition
    {
        private const double M3 = 1.0 / (0.3048 * 0.3048 * 0.3048);
        private const double W = 1.0 / (0.3048 * 0.3048);
        private const double BTU = 1055.05585262;
        private const double GAL = 0.003785411784;

        private UnitDefinition(string quantity, double factor, double offset)
        {
            Quantity = quantity;
            Factor = factor;
            Offset = offset;
        }

        internal string Quantity { get; }
        internal double Factor { get; }
        internal double Offset { get; }

        internal double ToInternal(double value)
        {
            if (Quantity == "slope")
                return Math.Tan(value * Math.PI / 180.0);
            return (value + Offset) * Factor;
        }

        internal double FromInternal(double value)
        {
            if (Quantity == "slope")
                return Math.Atan(value) * 180.0 / Math.PI;
            return value / Factor - Offset;
        }

        /// <summary>
        /// This table covers only part of Revit's display units. A unit that Revit knows but that
        /// is not listed here has no entry.
        /// </summary>
        internal static readonly Dictionary<DisplayUnitType, UnitDefinition> ByDisplayUnit = new Dictionary<DisplayUnitType, UnitDefinition>
        {
            { DisplayUnitType.DUT_CUSTOM, new UnitDefinition("custom", 1.0, 0.0) },
            { DisplayUnitType.DUT_METERS, new UnitDefinition("L", 1.0 / 0.3048, 0.0) },
            { DisplayUnitType.DUT_DECIMETERS, new UnitDefinition("L", 0.1 / 0.3048, 0.0) },
            { DisplayUnitType.DUT_CENTIMETERS, new UnitDefinition("L", 0.01 / 0.3048, 0.0) },
            { DisplayUnitType.DUT_MILLIMETERS, new UnitDefinition("L", 0.001 / 0.3048, 0.0) },
            { DisplayUnitType.DUT_DECIMAL_FEET, new UnitDefinition("L", 1.0, 0.0) },
            { DisplayUnitType.DUT_DECIMAL_INCHES, new UnitDefinition("L", 1.0 / 12.0, 0.0) },
            { DisplayUnitType.DUT_SQUARE_METERS, new UnitDefinition("L2", 1.0 / (0.3048 * 0.3048), 0.0) },
            { DisplayUnitType.DUT_SQUARE_CENTIMETERS, new UnitDefinition("L2", 1.0e-4 / (0.3048 * 0.3048), 0.0) },
            { DisplayUnitType.DUT_SQUARE_MILLIMETERS, new UnitDefinition("L2", 1.0e-6 / (0.3048 * 0.3048), 0.0) },
            { DisplayUnitType.DUT_SQUARE_FEET, new UnitDefinition("L2", 1.0, 0.0) },
            { DisplayUnitType.DUT_SQUARE_INCHES, new UnitDefinition("L2", 1.0 / 144.0, 0.0) },
            { DisplayUnitType.DUT_CUBIC_METERS, new UnitDefinition("L3", M3, 0.0) },
            { DisplayUnitType.DUT_LITERS, new UnitDefinition("L3", 1.0e-3 * M3, 0.0) },
            { DisplayUnitType.DUT_CUBIC_CENTIMETERS, new UnitDefinition("L3", 1.0e-6 * M3, 0.0) },
            { DisplayUnitType.DUT_CUBIC_MILLIMETERS, new UnitDefinition("L3", 1.0e-9 * M3, 0.0) },
            { DisplayUnitType.DUT_CUBIC_YARDS, new UnitDefinition("L3", 27.0, 0.0) },
            { DisplayUnitType.DUT_CUBIC_FEET, new UnitDefinition("L3", 1.0, 0.0) },
            { DisplayUnitType.DUT_CUBIC_INCHES, new UnitDefinition("L3", 1.0 / 1728.0, 0.0) },
            { DisplayUnitType.DUT_KILOGRAMS_MASS, new UnitDefinition("M", 1.0, 0.0) },
            { DisplayUnitType.DUT_KELVIN, new UnitDefinition("T", 1.0, 0.0) },
            { DisplayUnitType.DUT_CELSIUS, new UnitDefinition("T", 1.0, 273.15) },
            { DisplayUnitType.DUT_FAHRENHEIT, new UnitDefinition("T", 5.0 / 9.0, 459.67) },
            { DisplayUnitType.DUT_RANKINE, new UnitDefinition("T", 5.0 / 9.0, 0.0) },
            { DisplayUnitType.DUT_DELTA_KELVIN, new UnitDefinition("dT", 1.0, 0.0) },
            { DisplayUnitType.DUT_DELTA_CELSIUS, new UnitDefinition("dT", 1.0, 0.0) },
            { DisplayUnitType.DUT_DELTA_FAHRENHEIT, new UnitDefinition("dT", 5.0 / 9.0, 0.0) },
            { DisplayUnitType.DUT_DELTA_RANKINE, new UnitDefinition("dT", 5.0 / 9.0, 0.0) },
            { DisplayUnitType.DUT_WATTS, new UnitDefinition("P", W, 0.0) },
            { DisplayUnitType.DUT_KILOCALORIES_PER_SECOND, new UnitDefinition("P", 4186.8 * W, 0.0) },
            { DisplayUnitType.DUT_CALORIES_PER_SECOND, new UnitDefinition("P", 4.1868 * W, 0.0) },
            { DisplayUnitType.DUT_BRITISH_THERMAL_UNITS_PER_HOUR, new UnitDefinition("P", BTU / 3600.0 * W, 0.0) },
            { DisplayUnitType.DUT_BRITISH_THERMAL_UNITS_PER_SECOND, new UnitDefinition("P", BTU * W, 0.0) },
            { DisplayUnitType.DUT_WATTS_PER_SQUARE_METER, new UnitDefinition("P/L2", 1.0, 0.0) },
            { DisplayUnitType.DUT_WATTS_PER_METER_KELVIN, new UnitDefinition("P/(L*dT)", 1.0 / 0.3048, 0.0) },
            { DisplayUnitType.DUT_WATTS_PER_SQUARE_METER_KELVIN, new UnitDefinition("P/(L2*dT)", 1.0, 0.0) },
            { DisplayUnitType.DUT_SQUARE_METER_KELVIN_PER_WATT, new UnitDefinition("L2*dT/P", 1.0, 0.0) },
            { DisplayUnitType.DUT_HOURS, new UnitDefinition("t", 3600.0, 0.0) },
            { DisplayUnitType.DUT_MINUTES, new UnitDefinition("t", 60.0, 0.0) },
            { DisplayUnitType.DUT_SECONDS, new UnitDefinition("t", 1.0, 0.0) },
            { DisplayUnitType.DUT_JOULES_PER_GRAM_CELSIUS, new UnitDefinition("E/(M*dT)", 1000.0 * W, 0.0) },
            { DisplayUnitType.DUT_WATTS_PER_CUBIC_METER, new UnitDefinition("P/L3", 0.3048, 0.0) },
            { DisplayUnitType.DUT_WATTS_PER_CUBIC_FOOT, new UnitDefinition("P/L3", W, 0.0) },
            { DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR, new UnitDefinition("L3/t", M3 / 3600.0, 0.0) },
            { DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND, new UnitDefinition("L3/t", M3, 0.0) },
            { DisplayUnitType.DUT_LITERS_PER_SECOND, new UnitDefinition("L3/t", 1.0e-3 * M3, 0.0) },
            { DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE, new UnitDefinition("L3/t", 1.0 / 60.0, 0.0) },
            { DisplayUnitType.DUT_GALLONS_US_PER_HOUR, new UnitDefinition("L3/t", GAL * M3 / 3600.0, 0.0) },
            { DisplayUnitType.DUT_GALLONS_US_PER_MINUTE, new UnitDefinition("L3/t", GAL * M3 / 60.0, 0.0) },
            { DisplayUnitType.DUT_PASCALS, new UnitDefinition("p", 0.3048, 0.0) },
            { DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER, new UnitDefinition("p", 0.3048, 0.0) },
            { DisplayUnitType.DUT_BARS, new UnitDefinition("p", 1.0e5 * 0.3048, 0.0) },
            { DisplayUnitType.DUT_PASCALS_PER_METER, new UnitDefinition("p/L", 0.3048 * 0.3048, 0.0) },
            { DisplayUnitType.DUT_METERS_PER_SECOND, new UnitDefinition("L/t", 1.0 / 0.3048, 0.0) },
            { DisplayUnitType.DUT_FEET_PER_SECOND, new UnitDefinition("L/t", 1.0, 0.0) },
            { DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER, new UnitDefinition("M/L3", 1.0 / M3, 0.0) },
            { DisplayUnitType.DUT_DECIMAL_DEGREES, new UnitDefinition("angle", Math.PI / 180.0, 0.0) },
            { DisplayUnitType.DUT_SLOPE_DEGREES, new UnitDefinition("slope", 0.0, 0.0) },
            { DisplayUnitType.DUT_PERCENTAGE, new UnitDefinition("ratio", 0.01, 0.0) },
            { DisplayUnitType.DUT_PERMILLE, new UnitDefinition("ratio", 0.001, 0.0) },
            { DisplayUnitType.DUT_VOLTS, new UnitDefinition("U", W, 0.0) },
        };

        internal static readonly Dictionary<string, UnitDefinition> ByForgeUnit = new Dictionary<string, UnitDefinition>
        {
            { "Bars", ByDisplayUnit[DisplayUnitType.DUT_BARS] },
            { "BritishThermalUnitsPerHour", ByDisplayUnit[DisplayUnitType.DUT_BRITISH_THERMAL_UNITS_PER_HOUR] },
            { "BritishThermalUnitsPerSecond", ByDisplayUnit[DisplayUnitType.DUT_BRITISH_THERMAL_UNITS_PER_SECOND] },
            { "CaloriesPerSecond", ByDisplayUnit[DisplayUnitType.DUT_CALORIES_PER_SECOND] },
            { "Celsius", ByDisplayUnit[DisplayUnitType.DUT_CELSIUS] },
            { "CelsiusInterval", ByDisplayUnit[DisplayUnitType.DUT_DELTA_CELSIUS] },
            { "Centimeters", ByDisplayUnit[DisplayUnitType.DUT_CENTIMETERS] },
            { "CubicCentimeters", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_CENTIMETERS] },
            { "CubicFeet", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_FEET] },
            { "CubicFeetPerMinute", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE] },
            { "CubicInches", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_INCHES] },
            { "CubicMeters", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_METERS] },
            { "CubicMetersPerHour", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR] },
            { "CubicMetersPerSecond", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND] },
            { "CubicMillimeters", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_MILLIMETERS] },
            { "CubicYards", ByDisplayUnit[DisplayUnitType.DUT_CUBIC_YARDS] },
            { "Custom", ByDisplayUnit[DisplayUnitType.DUT_CUSTOM] },
            { "Decimeters", ByDisplayUnit[DisplayUnitType.DUT_DECIMETERS] },
            { "Fahrenheit", ByDisplayUnit[DisplayUnitType.DUT_FAHRENHEIT] },
            { "FahrenheitInterval", ByDisplayUnit[DisplayUnitType.DUT_DELTA_FAHRENHEIT] },
            { "Feet", ByDisplayUnit[DisplayUnitType.DUT_DECIMAL_FEET] },
            { "FeetPerSecond", ByDisplayUnit[DisplayUnitType.DUT_FEET_PER_SECOND] },
            { "Hours", ByDisplayUnit[DisplayUnitType.DUT_HOURS] },
            { "Inches", ByDisplayUnit[DisplayUnitType.DUT_DECIMAL_INCHES] },
            { "JoulesPerGramDegreeCelsius", ByDisplayUnit[DisplayUnitType.DUT_JOULES_PER_GRAM_CELSIUS] },
            { "Kelvin", ByDisplayUnit[DisplayUnitType.DUT_KELVIN] },
            { "KelvinInterval", ByDisplayUnit[DisplayUnitType.DUT_DELTA_KELVIN] },
            { "KilocaloriesPerSecond", ByDisplayUnit[DisplayUnitType.DUT_KILOCALORIES_PER_SECOND] },
            { "Kilograms", ByDisplayUnit[DisplayUnitType.DUT_KILOGRAMS_MASS] },
            { "KilogramsPerCubicMeter", ByDisplayUnit[DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER] },
            { "Liters", ByDisplayUnit[DisplayUnitType.DUT_LITERS] },
            { "LitersPerSecond", ByDisplayUnit[DisplayUnitType.DUT_LITERS_PER_SECOND] },
            { "Meters", ByDisplayUnit[DisplayUnitType.DUT_METERS] },
            { "MetersPerSecond", ByDisplayUnit[DisplayUnitType.DUT_METERS_PER_SECOND] },
            { "Millimeters", ByDisplayUnit[DisplayUnitType.DUT_MILLIMETERS] },
            { "Minutes", ByDisplayUnit[DisplayUnitType.DUT_MINUTES] },
            { "NewtonsPerSquareMeter", ByDisplayUnit[DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER] },
            { "Pascals", ByDisplayUnit[DisplayUnitType.DUT_PASCALS] },
            { "PascalsPerMeter", ByDisplayUnit[DisplayUnitType.DUT_PASCALS_PER_METER] },
            { "PerMille", ByDisplayUnit[DisplayUnitType.DUT_PERMILLE] },
            { "Percentage", ByDisplayUnit[DisplayUnitType.DUT_PERCENTAGE] },
            { "Rankine", ByDisplayUnit[DisplayUnitType.DUT_RANKINE] },
            { "RankineInterval", ByDisplayUnit[DisplayUnitType.DUT_DELTA_RANKINE] },
            { "Seconds", ByDisplayUnit[DisplayUnitType.DUT_SECONDS] },
            { "SlopeDegrees", ByDisplayUnit[DisplayUnitType.DUT_SLOPE_DEGREES] },
            { "SquareCentimeters", ByDisplayUnit[DisplayUnitType.DUT_SQUARE_CENTIMETERS] },
            { "SquareFeet", ByDisplayUnit[DisplayUnitType.DUT_SQUARE_FEET] },
            { "SquareInches", ByDisplayUnit[DisplayUnitType.DUT_SQUARE_INCHES] },
            { "SquareMeterKelvinsPerWatt", ByDisplayUnit[DisplayUnitType.DUT_SQUARE_METER_KELVIN_PER_WATT] },
            { "SquareMeters", ByDisplayUnit[DisplayUnitType.DUT_SQUARE_METERS] },
            { "SquareMillimeters", ByDisplayUnit[DisplayUnitType.DUT_SQUARE_MILLIMETERS] },
            { "UsGallonsPerHour", ByDisplayUnit[DisplayUnitType.DUT_GALLONS_US_PER_HOUR] },
            { "UsGallonsPerMinute", ByDisplayUnit[DisplayUnitType.DUT_GALLONS_US_PER_MINUTE] },
            { "Volts", ByDisplayUnit[DisplayUnitType.DUT_VOLTS] },
            { "Watts", ByDisplayUnit[DisplayUnitType.DUT_WATTS] },
            { "WattsPerCubicFoot", ByDisplayUnit[DisplayUnitType.DUT_WATTS_PER_CUBIC_FOOT] },
            { "WattsPerCubicMeter", ByDisplayUnit[DisplayUnitType.DUT_WATTS_PER_CUBIC_METER] },
            { "WattsPerMeterKelvin", ByDisplayUnit[DisplayUnitType.DUT_WATTS_PER_METER_KELVIN] },
            { "WattsPerSquareMeter", ByDisplayUnit[DisplayUnitType.DUT_WATTS_PER_SQUARE_METER] },
            { "WattsPerSquareMeterKelvin", ByDisplayUnit[DisplayUnitType.DUT_WATTS_PER_SQUARE_METER_KELVIN] },
            { "Kilowatts", new UnitDefinition("P", 1000.0 * W, 0.0) },
            { "LitersPerMinute", new UnitDefinition("L3/t", 1.0e-3 * M3 / 60.0, 0.0) },
            { "Tonnes", new UnitDefinition("M", 1000.0, 0.0) },
        };
    }
}
