// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId)
        {
            TypeId = typeId ?? "";
        }

        public string TypeId { get; }

        public bool Empty() => TypeId.Length == 0;

        public bool Equals(ForgeTypeId other) => !ReferenceEquals(other, null) && other.TypeId == TypeId;

        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);

        public override int GetHashCode() => TypeId.GetHashCode();

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);

        public override string ToString() => TypeId;
    }

    public static class UnitUtils
    {
        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit) => Definition(displayUnit).ToInternal(value);

        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit) => Definition(displayUnit).FromInternal(value);

        public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit)
        {
            return Convert(value, Definition(currentDisplayUnit), Definition(desiredDisplayUnit));
        }

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => Definition(unitTypeId).ToInternal(value);

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => Definition(unitTypeId).FromInternal(value);

        public static double Convert(double value, ForgeTypeId currentUnit, ForgeTypeId desiredUnit)
        {
            return Convert(value, Definition(currentUnit), Definition(desiredUnit));
        }

        private static double Convert(double value, UnitDefinition from, UnitDefinition to)
        {
            if (from.Quantity != to.Quantity)
                throw new Exceptions.ArgumentsInconsistentException("The units measure different quantities.");
            return to.FromInternal(from.ToInternal(value));
        }

        private static UnitDefinition Definition(DisplayUnitType displayUnit)
        {
            UnitDefinition definition;
            if (!UnitDefinition.ByDisplayUnit.TryGetValue(displayUnit, out definition))
                throw new Exceptions.ArgumentException("The display unit " + displayUnit + " cannot be converted.");
            return definition;
        }

        private static UnitDefinition Definition(ForgeTypeId unitTypeId)
        {
            UnitDefinition definition = null;
            string typeId = unitTypeId?.TypeId ?? "";
            // Only ids of the form "unit:Name" made by UnitTypeId here are accepted; a null unit
            // becomes an empty id and raises ArgumentException in this stub, unlike Revit, which
            // throws its ArgumentNullException for a null argument.
            if (!typeId.StartsWith("unit:") || !UnitDefinition.ByForgeUnit.TryGetValue(typeId.Substring(5), out definition))
                throw new Exceptions.ArgumentException("The unit '" + typeId + "' cannot be converted.");
            return definition;
        }

        // The unit in which parameters of the type show their values (a metric project's units).
        internal static DisplayUnitType GetDisplayUnit(ParameterType type)
        {
            // The unit here depends on the parameter type alone; in Revit the unit a parameter
            // shows comes from the document's unit settings, which users can change.
            switch (type)
            {
                case ParameterType.Length:
                case ParameterType.PipeSize:
                case ParameterType.HVACDuctSize:
                case ParameterType.PipeDimension:
                case ParameterType.SectionDimension:
                case ParameterType.BarDiameter:
                case ParameterType.CrackWidth:
                case ParameterType.DisplacementDeflection:
                case ParameterType.HVACDuctInsulationThickness:
                case ParameterType.HVACDuctLiningThickness:
                case ParameterType.PipeInsulationThickness:
                case ParameterType.ReinforcementCover:
                case ParameterType.ReinforcementLength:
                case ParameterType.ReinforcementSpacing:
                case ParameterType.WireSize:
                    return DisplayUnitType.DUT_MILLIMETERS;
                case ParameterType.Area:
                case ParameterType.SurfaceArea:
                case ParameterType.HVACCrossSection:
                case ParameterType.SectionArea:
                case ParameterType.ReinforcementArea:
                    return DisplayUnitType.DUT_SQUARE_METERS;
                case ParameterType.Volume:
                case ParameterType.PipingVolume:
                case ParameterType.ReinforcementVolume:
                    return DisplayUnitType.DUT_CUBIC_METERS;
                case ParameterType.Angle:
                case ParameterType.Rotation:
                    return DisplayUnitType.DUT_DECIMAL_DEGREES;
                case ParameterType.Slope:
                case ParameterType.HVACSlope:
                case ParameterType.PipingSlope:
                case ParameterType.HVACFactor:
                    return DisplayUnitType.DUT_PERCENTAGE;
                case ParameterType.HVACTemperature:
                case ParameterType.PipingTemperature:
                case ParameterType.ElectricalTemperature:
                    return DisplayUnitType.DUT_CELSIUS;
                case ParameterType.ColorTemperature:
                    return DisplayUnitType.DUT_KELVIN;
                case ParameterType.HVACTemperatureDifference:
                case ParameterType.PipingTemperatureDifference:
                case ParameterType.ElectricalTemperatureDifference:
                    return DisplayUnitType.DUT_DELTA_CELSIUS;
                case ParameterType.HVACPower:
                case ParameterType.HVACCoolingLoad:
                case ParameterType.HVACHeatingLoad:
                case ParameterType.HVACHeatGain:
                case ParameterType.ElectricalPower:
                case ParameterType.ElectricalWattage:
                case ParameterType.ElectricalApparentPower:
                    return DisplayUnitType.DUT_WATTS;
                case ParameterType.HVACPowerDensity:
                case ParameterType.HVACCoolingLoadDividedByArea:
                case ParameterType.HVACHeatingLoadDividedByArea:
                case ParameterType.ElectricalPowerDensity:
                    return DisplayUnitType.DUT_WATTS_PER_SQUARE_METER;
                case ParameterType.HVACCoolingLoadDividedByVolume:
                case ParameterType.HVACHeatingLoadDividedByVolume:
                    return DisplayUnitType.DUT_WATTS_PER_CUBIC_METER;
                case ParameterType.HVACAirflow:
                    return DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR;
                case ParameterType.PipingFlow:
                    return DisplayUnitType.DUT_LITERS_PER_SECOND;
                case ParameterType.HVACPressure:
                case ParameterType.PipingPressure:
                case ParameterType.Stress:
                    return DisplayUnitType.DUT_PASCALS;
                case ParameterType.HVACFriction:
                case ParameterType.PipingFriction:
                    return DisplayUnitType.DUT_PASCALS_PER_METER;
                case ParameterType.HVACVelocity:
                case ParameterType.PipingVelocity:
                case ParameterType.StructuralVelocity:
                case ParameterType.Speed:
                    return DisplayUnitType.DUT_METERS_PER_SECOND;
                case ParameterType.Mass:
                case ParameterType.PipeMass:
                    return DisplayUnitType.DUT_KILOGRAMS_MASS;
                case ParameterType.MassDensity:
                case ParameterType.PipingDensity:
                case ParameterType.HVACDensity:
                    return DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER;
                case ParameterType.ThermalConductivity:
                    return DisplayUnitType.DUT_WATTS_PER_METER_KELVIN;
                case ParameterType.HVACCoefficientOfHeatTransfer:
                    return DisplayUnitType.DUT_WATTS_PER_SQUARE_METER_KELVIN;
                case ParameterType.HVACThermalResistance:
                    return DisplayUnitType.DUT_SQUARE_METER_KELVIN_PER_WATT;
                case ParameterType.SpecificHeat:
                    return DisplayUnitType.DUT_JOULES_PER_GRAM_CELSIUS;
                case ParameterType.Period:
                case ParameterType.TimeInterval:
                    return DisplayUnitType.DUT_SECONDS;
                case ParameterType.ElectricalPotential:
                    return DisplayUnitType.DUT_VOLTS;
                default:
                    return DisplayUnitType.DUT_UNDEFINED;
            }
        }
    }
}
