/*
 * Checks that getRevitUnitFromLinearUnitForge maps a unit to a Revit unit id and rescales the ref
 * value into it, or returns null and leaves the value as it is.
 */
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.General.Enums;
using pelriVio.UtilsMirror.Revit;
using Xunit;

namespace UtilsMirrorRevit.Tests
{
    public class LinUnitUtilsTests
    {
        [Fact]
        public void GetRevitUnit_RescalesToTheTargetUnitOrGivesNullAndLeavesTheValue()
        {
            double value = 2;
            // 2 yards become 6 feet.
            Assert.Equal(UnitTypeId.Feet, LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitYard, ref value));
            Assert.Equal(6, value);
            value = 1500;
            // 1500 grams become 1.5 kilograms.
            Assert.Equal(UnitTypeId.Kilograms, LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitGramm, ref value));
            Assert.Equal(1.5, value);
            value = 3;
            Assert.Equal(UnitTypeId.Meters, LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitMeter, ref value));
            Assert.Equal(3, value);
            // Slopes per metre become percentages, gon become degrees.
            value = 5;
            // 5 mm per metre is 0.005, that is 0.5 percent; cm per metre already equals percent,
            // so 3 stays 3.
            Assert.Equal(UnitTypeId.Percentage, LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitMMpM, ref value));
            Assert.Equal(0.5, value, 9);
            value = 3;
            Assert.Equal(UnitTypeId.Percentage, LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitCMpM, ref value));
            Assert.Equal(3, value);
            value = 100;
            // 100 gon times 0.9 gives 90 degrees.
            Assert.Equal(UnitTypeId.SlopeDegrees, LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitNeuGrad, ref value));
            Assert.Equal(90, value, 9);

            value = 4;
            // Units without a mapping give null, and the value 4 survives all three calls
            // unchanged.
            Assert.Null(LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitKCALpM2xH, ref value));
            Assert.Null(LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitKGpH, ref value));
            Assert.Null(LinUnitUtils.getRevitUnitFromLinearUnitForge(EUnit.eUnitUndefined, ref value));
            Assert.Equal(4, value);
        }
    }
}
