// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only a few dozen units are offered in this stub, while Revit's UnitTypeId has far more, and
    /// each id here is a short "unit:Name" string, unlike Revit's longer schema-qualified unit ids,
    /// so code that compares TypeId text sees other strings than in Revit.
    /// </summary>
    public static class UnitTypeId
    {
        public static ForgeTypeId Bars => new ForgeTypeId("unit:Bars");
        public static ForgeTypeId BritishThermalUnitsPerHour => new ForgeTypeId("unit:BritishThermalUnitsPerHour");
        public static ForgeTypeId BritishThermalUnitsPerSecond => new ForgeTypeId("unit:BritishThermalUnitsPerSecond");
        public static ForgeTypeId CaloriesPerSecond => new ForgeTypeId("unit:CaloriesPerSecond");
        public static ForgeTypeId Celsius => new ForgeTypeId("unit:Celsius");
        public static ForgeTypeId CelsiusInterval => new ForgeTypeId("unit:CelsiusInterval");
        public static ForgeTypeId Centimeters => new ForgeTypeId("unit:Centimeters");
        public static ForgeTypeId CubicCentimeters => new ForgeTypeId("unit:CubicCentimeters");
        public static ForgeTypeId CubicFeet => new ForgeTypeId("unit:CubicFeet");
        public static ForgeTypeId CubicFeetPerMinute => new ForgeTypeId("unit:CubicFeetPerMinute");
        public static ForgeTypeId CubicInches => new ForgeTypeId("unit:CubicInches");
        public static ForgeTypeId CubicMeters => new ForgeTypeId("unit:CubicMeters");
        public static ForgeTypeId CubicMetersPerHour => new ForgeTypeId("unit:CubicMetersPerHour");
        public static ForgeTypeId CubicMetersPerSecond => new ForgeTypeId("unit:CubicMetersPerSecond");
        public static ForgeTypeId CubicMillimeters => new ForgeTypeId("unit:CubicMillimeters");
        public static ForgeTypeId CubicYards => new ForgeTypeId("unit:CubicYards");
        public static ForgeTypeId Custom => new ForgeTypeId("unit:Custom");
        public static ForgeTypeId Decimeters => new ForgeTypeId("unit:Decimeters");
        public static ForgeTypeId Fahrenheit => new ForgeTypeId("unit:Fahrenheit");
        public static ForgeTypeId FahrenheitInterval => new ForgeTypeId("unit:FahrenheitInterval");
        public static ForgeTypeId Feet => new ForgeTypeId("unit:Feet");
        public static ForgeTypeId FeetPerSecond => new ForgeTypeId("unit:FeetPerSecond");
        public static ForgeTypeId Hours => new ForgeTypeId("unit:Hours");
        public static ForgeTypeId Inches => new ForgeTypeId("unit:Inches");
        public static ForgeTypeId JoulesPerGramDegreeCelsius => new ForgeTypeId("unit:JoulesPerGramDegreeCelsius");
        public static ForgeTypeId Kelvin => new ForgeTypeId("unit:Kelvin");
        public static ForgeTypeId KelvinInterval => new ForgeTypeId("unit:KelvinInterval");
        public static ForgeTypeId KilocaloriesPerSecond => new ForgeTypeId("unit:KilocaloriesPerSecond");
        public static ForgeTypeId Kilograms => new ForgeTypeId("unit:Kilograms");
        public static ForgeTypeId KilogramsPerCubicMeter => new ForgeTypeId("unit:KilogramsPerCubicMeter");
        public static ForgeTypeId Kilowatts => new ForgeTypeId("unit:Kilowatts");
        public static ForgeTypeId Liters => new ForgeTypeId("unit:Liters");
        public static ForgeTypeId LitersPerMinute => new ForgeTypeId("unit:LitersPerMinute");
        public static ForgeTypeId LitersPerSecond => new ForgeTypeId("unit:LitersPerSecond");
        public static ForgeTypeId Meters => new ForgeTypeId("unit:Meters");
        public static ForgeTypeId MetersPerSecond => new ForgeTypeId("unit:MetersPerSecond");
        public static ForgeTypeId Millimeters => new ForgeTypeId("unit:Millimeters");
        public static ForgeTypeId Minutes => new ForgeTypeId("unit:Minutes");
        public static ForgeTypeId NewtonsPerSquareMeter => new ForgeTypeId("unit:NewtonsPerSquareMeter");
        public static ForgeTypeId Pascals => new ForgeTypeId("unit:Pascals");
        public static ForgeTypeId PascalsPerMeter => new ForgeTypeId("unit:PascalsPerMeter");
        public static ForgeTypeId PerMille => new ForgeTypeId("unit:PerMille");
        public static ForgeTypeId Percentage => new ForgeTypeId("unit:Percentage");
        public static ForgeTypeId Rankine => new ForgeTypeId("unit:Rankine");
        public static ForgeTypeId RankineInterval => new ForgeTypeId("unit:RankineInterval");
        public static ForgeTypeId Seconds => new ForgeTypeId("unit:Seconds");
        public static ForgeTypeId SlopeDegrees => new ForgeTypeId("unit:SlopeDegrees");
        public static ForgeTypeId SquareCentimeters => new ForgeTypeId("unit:SquareCentimeters");
        public static ForgeTypeId SquareFeet => new ForgeTypeId("unit:SquareFeet");
        public static ForgeTypeId SquareInches => new ForgeTypeId("unit:SquareInches");
        public static ForgeTypeId SquareMeterKelvinsPerWatt => new ForgeTypeId("unit:SquareMeterKelvinsPerWatt");
        public static ForgeTypeId SquareMeters => new ForgeTypeId("unit:SquareMeters");
        public static ForgeTypeId SquareMillimeters => new ForgeTypeId("unit:SquareMillimeters");
        public static ForgeTypeId Tonnes => new ForgeTypeId("unit:Tonnes");
        public static ForgeTypeId UsGallonsPerHour => new ForgeTypeId("unit:UsGallonsPerHour");
        public static ForgeTypeId UsGallonsPerMinute => new ForgeTypeId("unit:UsGallonsPerMinute");
        public static ForgeTypeId Volts => new ForgeTypeId("unit:Volts");
        public static ForgeTypeId Watts => new ForgeTypeId("unit:Watts");
        public static ForgeTypeId WattsPerCubicFoot => new ForgeTypeId("unit:WattsPerCubicFoot");
        public static ForgeTypeId WattsPerCubicMeter => new ForgeTypeId("unit:WattsPerCubicMeter");
        public static ForgeTypeId WattsPerMeterKelvin => new ForgeTypeId("unit:WattsPerMeterKelvin");
        public static ForgeTypeId WattsPerSquareMeter => new ForgeTypeId("unit:WattsPerSquareMeter");
        public static ForgeTypeId WattsPerSquareMeterKelvin => new ForgeTypeId("unit:WattsPerSquareMeterKelvin");
    }

    /// <summary>
    /// SpecTypeId offers only Custom in this stub, whereas Revit's class lists many specs.
    /// </summary>
    public static class SpecTypeId
    {
        public static ForgeTypeId Custom => new ForgeTypeId("spec:Custom");
    }
}
