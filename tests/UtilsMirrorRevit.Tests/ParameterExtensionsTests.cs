/*
 * Checks the nullable parameter readers, which give null both for a null parameter and for one
 * holding no value, and the strict boolean reader, which throws instead.
 */
using System;
using Autodesk.Revit.DB;
using pelriVio.UtilsMirror.Revit;
using Xunit;

namespace UtilsMirrorRevit.Tests
{
    public class ParameterExtensionsTests
    {
        [Fact]
        public void NullableReaders_GiveNullForNoParameterOrNoValue()
        {
            Document doc = StandIn.NewProject();
            Element element = doc.GetElement(StandIn.Change(doc, () => Material.Create(doc, "Stahl")));
            Parameter yes = null, no = null, empty = null, count = null, length = null;
            StandIn.Change(doc, () =>
            {
                // The value is stored as 2, not 1, so any non-zero integer reads as true.
                yes = element.AddParameter(new InternalDefinition(BuiltInParameter.ROOM_NAME, "Ja", ParameterType.YesNo), false, 2);
                no = element.AddParameter(new InternalDefinition(BuiltInParameter.ROOM_NUMBER, "Nein", ParameterType.YesNo), false, 0);
                // This parameter is added without a value, so every nullable reader returns null
                // for it.
                empty = element.AddParameter(new InternalDefinition(BuiltInParameter.VIEW_PHASE, "Leer", ParameterType.Integer));
                count = element.AddParameter(new InternalDefinition(BuiltInParameter.OMNICLASS_CODE, "Anzahl", ParameterType.Integer), false, 5);
                // The length is stored as 1.25 and read back unconverted as 1.25.
                length = element.AddParameter(new InternalDefinition(BuiltInParameter.RBS_FLOW_PARAM, "Länge", ParameterType.Length), false, 1.25);
                return 0;
            });

            Assert.True(yes.AsNullableBoolean());
            Assert.False(no.AsNullableBoolean());
            Assert.Null(empty.AsNullableBoolean());
            Assert.Null(((Parameter)null).AsNullableBoolean());
            Assert.Equal(5, count.AsNullableInteger());
            Assert.Null(empty.AsNullableInteger());
            Assert.Null(((Parameter)null).AsNullableInteger());
            Assert.Equal(1.25, length.AsNullableDouble());
            Assert.Null(empty.AsNullableDouble());
            Assert.Null(((Parameter)null).AsNullableDouble());

            // a boolean is read only from an integer parameter
            Assert.Throws<ArgumentException>(() => length.AsNullableBoolean());
            // Unlike the nullable readers, AsBoolean throws ArgumentException for a null
            // parameter.
            Assert.Throws<ArgumentException>(() => ((Parameter)null).AsBoolean());
        }
    }
}
