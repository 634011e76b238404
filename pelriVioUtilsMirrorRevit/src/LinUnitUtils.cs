/*
 * Maps an EUnit value to a Revit ForgeTypeId unit. Where Revit has no exact unit but has one for
 * the same quantity at another scale, it rescales the caller's value through the ref parameter so
 * the number is expressed in the returned unit. Callers must use the adjusted dValue together with
 * the returned unit. A null result means there is no mapping; on that path dValue is left as
 * passed. EUnit values not listed in the switch also return null, since it has no default.
 */
using Autodesk.Revit.DB;
using System.Runtime.CompilerServices;
using pelriVio.UtilsMirror.General;
using pelriVio.UtilsMirror.General.Enums;

namespace pelriVio.UtilsMirror.Revit {
  public class LinUnitUtils {
    /// <summary>
    /// Example: dValue 2 with eUnitYard returns UnitTypeId.Feet and leaves dValue at 6. Every
    /// rescale is a multiplication or division by a constant, so the temperature cases, which would
    /// need an offset, are mapped one-to-one with no scaling.
    /// </summary>
    static public ForgeTypeId getRevitUnitFromLinearUnitForge(EUnit eLinearUnit, ref double dValue) {
      // Stays null for any case that sets no unit and for any enum value the switch does not list.
      ForgeTypeId linearUnit = null;
      switch (eLinearUnit) {
        case EUnit.eUnitMeter:
          linearUnit = UnitTypeId.Meters;
          break;
        case EUnit.eUnitDecimeter:
          linearUnit = UnitTypeId.Decimeters;
          break;
        case EUnit.eUnitCentimeter:
          linearUnit = UnitTypeId.Centimeters;
          break;
        case EUnit.eUnitMillimeter:
          linearUnit = UnitTypeId.Millimeters;
          break;
        case EUnit.eUnitYard:
          // One yard is three feet, so 2.5 yd becomes 7.5 ft.
          linearUnit = UnitTypeId.Feet;
          dValue *= 3;
          break;
        case EUnit.eUnitFeet:
          linearUnit = UnitTypeId.Feet;
          break;
        case EUnit.eUnitInch:
          linearUnit = UnitTypeId.Inches;
          break;
        case EUnit.eUnitMeter2:
          linearUnit = UnitTypeId.SquareMeters;
          break;
        case EUnit.eUnitDecimeter2:
          // 100 dm² make 1 m², so 250 dm² becomes 2.5 m².
          linearUnit = UnitTypeId.SquareMeters;
          dValue /= 100;
          break;
        case EUnit.eUnitCentimeter2:
          linearUnit = UnitTypeId.SquareCentimeters;
          break;
        case EUnit.eUnitMillimeter2:
          linearUnit = UnitTypeId.SquareMillimeters;
          break;
        case EUnit.eUnitYard2:
          linearUnit = UnitTypeId.SquareFeet;
          // One square yard is nine square feet, so 2 yd² becomes 18 ft².
          dValue *= 9;
          break;
        case EUnit.eUnitFeet2:
          linearUnit = UnitTypeId.SquareFeet;
          break;
        case EUnit.eUnitInch2:
          linearUnit = UnitTypeId.SquareInches;
          break;
        case EUnit.eUnitMeter3:
          linearUnit = UnitTypeId.CubicMeters;
          break;
        case EUnit.eUnitDecimeter3:
          // A cubic decimetre equals a litre, so the value is kept as it is.
          linearUnit = UnitTypeId.Liters;
          break;
        case EUnit.eUnitLiter:
          linearUnit = UnitTypeId.Liters;
          break;
        case EUnit.eUnitCentimeter3:
          linearUnit = UnitTypeId.CubicCentimeters;
          break;
        case EUnit.eUnitMillimeter3:
          linearUnit = UnitTypeId.CubicMillimeters;
          break;
        case EUnit.eUnitYard3:
          linearUnit = UnitTypeId.CubicYards;
          break;
        case EUnit.eUnitFeet3:
          linearUnit = UnitTypeId.CubicFeet;
          break;
        case EUnit.eUnitInch3:
          linearUnit = UnitTypeId.CubicInches;
          break;
        case EUnit.eUnitKilogramm:
          linearUnit = UnitTypeId.Kilograms;
          break;
        case EUnit.eUnitGramm:
          // Grams are stored as kilograms, so 1500 g becomes 1.5 kg.
          linearUnit = UnitTypeId.Kilograms;
          dValue /= 1000;
          break;
        case EUnit.eUnitTonne:
          linearUnit = UnitTypeId.Tonnes;
          break;
        case EUnit.eUnitAbsKelvin:
          // Absolute temperatures map to Revit's absolute units, while the Diff cases below map to
          // the interval units, which carry no zero offset.
          linearUnit = UnitTypeId.Kelvin;
          break;
        case EUnit.eUnitAbsGradCelsius:
          linearUnit = UnitTypeId.Celsius;
          break;
        case EUnit.eUnitAbsFahrenheit:
          linearUnit = UnitTypeId.Fahrenheit;
          break;
        case EUnit.eUnitAbsGradRankine:
          linearUnit = UnitTypeId.Rankine;
          break;
         case EUnit.eUnitDiffKelvin:
          linearUnit = UnitTypeId.KelvinInterval;
          break;
        case EUnit.eUnitDiffGradCelsius:
          linearUnit = UnitTypeId.CelsiusInterval;
          break;
        case EUnit.eUnitDiffFahrenheit:
          linearUnit = UnitTypeId.FahrenheitInterval;
          break;
        case EUnit.eUnitDiffGradRankine:
          linearUnit = UnitTypeId.RankineInterval;
          break;
        case EUnit.eUnitMW:
          // Megawatts become kilowatts, so 2.5 MW becomes 2500 kW.
          linearUnit = UnitTypeId.Kilowatts;
          dValue *= 1000;
          break;
        case EUnit.eUnitKW:
          linearUnit = UnitTypeId.Kilowatts;
          break;
        case EUnit.eUnitW:
          linearUnit = UnitTypeId.Watts;
          break;
        case EUnit.eUnitKCALpH:
          // Per hour becomes per second by dividing by 3600, so 7200 kcal/h becomes 2 kcal/s.
          linearUnit = UnitTypeId.KilocaloriesPerSecond;
          dValue /= 3600.0;
          break;
        case EUnit.eUnitCALpS:
          linearUnit = UnitTypeId.CaloriesPerSecond;
          break;
        case EUnit.eUnitBTUpH:
          linearUnit = UnitTypeId.BritishThermalUnitsPerHour;
          break;
        case EUnit.eUnitBTUpS:
          linearUnit = UnitTypeId.BritishThermalUnitsPerSecond;
          break;
        case EUnit.eUnitKWpM2:
          linearUnit = UnitTypeId.WattsPerSquareMeter;
          // kW/m² is rescaled to W/m², so 1.2 becomes 1200.
          dValue *= 1000;
          break;
        case EUnit.eUnitWpM2:
          linearUnit = UnitTypeId.WattsPerSquareMeter;
          break;
        case EUnit.eUnitWpCM2:
          // One square metre is 10000 cm², so 0.5 W/cm² becomes 5000 W/m².
          linearUnit = UnitTypeId.WattsPerSquareMeter;
          dValue *= 10000;
          break;
        case EUnit.eUnitKCALpM2xH:
          // Cases that set null and break return null with dValue untouched, the same outcome as
          // the early return statements used further down.
          linearUnit = null;
          break;
        case EUnit.eUnitKCALpFT2xH:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpFT2xH:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpFT2xS:
          linearUnit = null;
          break;
        case EUnit.eUnitWpMxK:
          linearUnit = UnitTypeId.WattsPerMeterKelvin;
          break;
        case EUnit.eUnitCALpCMxSxC:
          linearUnit = null;
          break;
        case EUnit.eUnitKCALpMxHxC:
          linearUnit = null;
          break;
        case EUnit.eUnitKCALpFTxHxC:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpFTxHxF:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpFTxSxF:
          linearUnit = null;
          break;
        case EUnit.eUnitWpM2xK:
          linearUnit = UnitTypeId.WattsPerSquareMeterKelvin;
          break;
        case EUnit.eUnitKCALpM2xHxC:
          linearUnit = null;
          break;
        case EUnit.eUnitKCALpFT2xHxC:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpFT2xHxF:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpFT2xSxF:
          linearUnit = null;
          break;
        case EUnit.eUnitM2xKpW:
          linearUnit = UnitTypeId.SquareMeterKelvinsPerWatt;
          break;
        case EUnit.eUnitM2xHxCpKCAL:
          linearUnit = null;
          break;
        case EUnit.eUnitFT2xHxCpKCAL:
          linearUnit = null;
          break;
        case EUnit.eUnitFT2xHxFpBTU:
          linearUnit = null;
          break;
        case EUnit.eUnitFT2xSxFpBTU:
          linearUnit = null;
          break;
        case EUnit.eUnitHour:
          linearUnit = UnitTypeId.Hours;
          break;
        case EUnit.eUnitMinute:
          linearUnit = UnitTypeId.Minutes;
          break;
        case EUnit.eUnitSecond:
          linearUnit = UnitTypeId.Seconds;
          break;
        case EUnit.eUnitKJpKGxK:
          linearUnit = null;
          break;
        case EUnit.eUnitKJpKGxC:
          // kJ/(kg·°C) equals J/(g·°C), so no rescale is needed.
          linearUnit = UnitTypeId.JoulesPerGramDegreeCelsius;
          break;
        case EUnit.eUnitWHpKGxK:
          linearUnit = null;
          break;
        case EUnit.eUnitWHpKGxC:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpLBxF:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpLBxR:
          linearUnit = null;
          break;
        case EUnit.eUnitWpM3:
          linearUnit = UnitTypeId.WattsPerCubicMeter;
          break;
        case EUnit.eUnitWpFT3:
          linearUnit = UnitTypeId.WattsPerCubicFoot;
          break;
        case EUnit.eUnitKJpM3xS:
          // A kilojoule per second is a kilowatt, so multiplying by 1000 gives W/m³; for example
          // 0.3 becomes 300.
          linearUnit = UnitTypeId.WattsPerCubicMeter;
          dValue *= 1000;
          break;
        case EUnit.eUnitKJpFT3xS:
          linearUnit = UnitTypeId.WattsPerCubicFoot;
          // Same kJ/s-to-watt step per cubic foot, so 0.3 becomes 300 W/ft³.
          dValue *= 1000;
          break;
        case EUnit.eUnitBTUpM3xH:
          linearUnit = null;
          break;
        case EUnit.eUnitBTUpFT3xH:
          linearUnit = null;
          break;
        case EUnit.eUnitM3pH:
          linearUnit = UnitTypeId.CubicMetersPerHour;
          break;
        case EUnit.eUnitM3pS:
          linearUnit = UnitTypeId.CubicMetersPerSecond;
          break;
        case EUnit.eUnitLpS:
          linearUnit = UnitTypeId.LitersPerSecond;
          break;
        case EUnit.eUnitLpMin:
          linearUnit = UnitTypeId.LitersPerMinute;
          break;
        case EUnit.eUnitLpH:
          // Per hour becomes per minute by dividing by 60, so 120 L/h becomes 2 L/min.
          linearUnit = UnitTypeId.LitersPerMinute;
          dValue /= 60;
          break;
        case EUnit.eUnitFT3pH:
          linearUnit = UnitTypeId.CubicFeetPerMinute;
          // Cubic feet per hour become per minute, so 600 becomes 10.
          dValue /= 60;
          break;
        case EUnit.eUnitFT3pS:
          linearUnit = UnitTypeId.CubicFeetPerMinute;
          // Per second becomes per minute by multiplying by 60, so 2 ft³/s becomes 120 ft³/min.
          dValue *= 60;
          break;
        case EUnit.eUnitYD3pH:
          linearUnit = null;
          break;
        case EUnit.eUnitYD3pS:
          linearUnit = null;
          break;
        case EUnit.eUnitGALUSpH:
          linearUnit = UnitTypeId.UsGallonsPerHour;
          break;
        case EUnit.eUnitGALUSpMIN:
          linearUnit = UnitTypeId.UsGallonsPerMinute;
          break;
        case EUnit.eUnitGALUSpS:
          linearUnit = UnitTypeId.UsGallonsPerMinute;
          // US gallons per second become per minute, so 0.5 becomes 30.
          dValue *= 60;
          break;
        case EUnit.eUnitGALUKpH:
          linearUnit = null;
          break;
        case EUnit.eUnitGALUKpMIN:
          linearUnit = null;
          break;
        case EUnit.eUnitGALUKpS:
          linearUnit = null;
          break;
        case EUnit.eUnitKGpH:
          // Mass-flow units return at once with no unit, so dValue is never changed for them.
          return null;
        case EUnit.eUnitKGpMIN:
          return null;
        case EUnit.eUnitKGpS:
          return null;
        case EUnit.eUnitLBpH:
          return null;
        case EUnit.eUnitLBpMIN:
          return null;
        case EUnit.eUnitLBpS:
          return null;
        case EUnit.eUnitLpSHa:
          linearUnit = null;
          break;
        case EUnit.eUnitPaM:
          linearUnit = UnitTypeId.PascalsPerMeter;
          break;
        case EUnit.eUnitHPapM:
          linearUnit = UnitTypeId.PascalsPerMeter;
          // One hectopascal is 100 Pa, so 4 hPa/m becomes 400 Pa/m.
          dValue *= 100;
          break;
        case EUnit.eUnitMbarpM:
          linearUnit = UnitTypeId.PascalsPerMeter;
          // One millibar is 100 Pa, so 3 mbar/m becomes 300 Pa/m.
          dValue *= 100;
          break;
        case EUnit.eUnitPascal:
          linearUnit = UnitTypeId.Pascals;
          break;
        case EUnit.eUnitHPascal:
          linearUnit = UnitTypeId.Pascals;
          dValue *= 100;
          break;
        case EUnit.eUnitMBar:
          linearUnit = UnitTypeId.Bars;
          // One bar is 1000 mbar, so 500 mbar becomes 0.5 bar.
          dValue /= 1000;
          break;
        case EUnit.eUnitKPascal:
          linearUnit = UnitTypeId.Pascals;
          // Kilopascals become pascals, so 1.5 kPa becomes 1500 Pa.
          dValue *= 1000;
          break;
        case EUnit.eUnitNpM2:
          linearUnit = UnitTypeId.NewtonsPerSquareMeter;
          break;
        case EUnit.eUnitBar:
          linearUnit = UnitTypeId.Bars;
          break;
        case EUnit.eUnitTorr:
          linearUnit = null;
          break;
        case EUnit.eUnitPsi:
          linearUnit = null;
          break;
        case EUnit.eUnitMPascal:
          linearUnit = UnitTypeId.Pascals;
          // Megapascals become pascals, so 0.2 MPa becomes 200000 Pa.
          dValue *= 1000000;
          break;
        case EUnit.eUnitKGpM3:
          linearUnit = UnitTypeId.KilogramsPerCubicMeter;
          break;
        case EUnit.eUnitKGpCM3:
          linearUnit = UnitTypeId.KilogramsPerCubicMeter;
          // A cubic metre holds one million cubic centimetres, so 0.001 kg/cm³ becomes 1000 kg/m³.
          dValue *= 1000000;
          break;
        case EUnit.eUnitKGpL:
          linearUnit = UnitTypeId.KilogramsPerCubicMeter;
          // A cubic metre holds 1000 litres, so 1.2 kg/L becomes 1200 kg/m³.
          dValue *= 1000;
          break;
        case EUnit.eUnitLBpFT3:
          linearUnit = null;
          break;
        case EUnit.eUnitLBpYD3:
          linearUnit = null;
          break;
        case EUnit.eUnitMpS:
          linearUnit = UnitTypeId.MetersPerSecond;
          break;
        case EUnit.eUnitFTpS:
          linearUnit = UnitTypeId.FeetPerSecond;
          break;
        case EUnit.eUnitYDpS:
          linearUnit = null;
          break;
        case EUnit.eUnitEins:
          linearUnit = UnitTypeId.Percentage;
          // The value is scaled by 100 into a percentage, so 0.25 becomes 25%.
          dValue *= 100D;
          break;
        case EUnit.eUnitProzent:
          linearUnit = UnitTypeId.Percentage;
          break;
        case EUnit.eUnitPromille:
          // Per mille maps to Revit's per-mille unit with no scaling.
          linearUnit = UnitTypeId.PerMille;
          break;
        case EUnit.eUnitAltGrad:
          // Degrees of slope map directly, with no scaling.
          linearUnit = UnitTypeId.SlopeDegrees;
          break;
        case EUnit.eUnitNeuGrad:
          // One gon is 0.9 degrees, so 100 gon becomes 90°.
          linearUnit = UnitTypeId.SlopeDegrees;
          dValue *= 0.9D;
          break;
        case EUnit.eUnitMMpM:
          // One mm per metre is 0.1%, so 5 mm/m becomes 0.5%.
          linearUnit = UnitTypeId.Percentage;
          dValue /= 10D;
          break;
        case EUnit.eUnitCMpM:
          // One cm per metre is 1%, so the value is kept.
          linearUnit = UnitTypeId.Percentage;
          break;
        case EUnit.eUnitMpM:
          linearUnit = UnitTypeId.Percentage;
          // A ratio in metres per metre times 100 is a percentage, so 0.02 becomes 2%.
          dValue *= 100D;
          break;
        case EUnit.eUnitDb:
          // Sound levels and the text, integer and float kinds return at once with no unit and
          // leave dValue unchanged.
          return null;
        case EUnit.eUnitDbA:
          return null;
        case EUnit.eUnitM3pHAt1bar:
          return null;
        case EUnit.eUnitUSgpmAt1psi:
          return null;
        case EUnit.eUnitText:
          return null;
        case EUnit.eUnitInteger:
          return null;
        case EUnit.eUnitFloat:
          return null;
        case EUnit.eUnitVolt:
          // Volts map directly, with no scaling.
          linearUnit = UnitTypeId.Volts;
          break;
        case EUnit.eUnitRevitInternal:
          linearUnit = null;
          break;
      }
      // Only cases that end with break reach this point; the early-return cases never do.
      return linearUnit;
    }

    private static int __LINE__([CallerLineNumber] int lineNumber = 0) => lineNumber;
  }
}
