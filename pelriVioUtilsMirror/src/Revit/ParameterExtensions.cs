/*
 * Reads Revit parameter values as booleans or nullable numbers, giving null when a parameter is
 * missing or unset.
 */
using System;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit
{
    public static class ParameterExtensions
    {
        public static Boolean AsBoolean(this Parameter parameter)
        {
            // A null parameter also throws here, since its null StorageType differs from Integer.
            if (parameter?.StorageType != StorageType.Integer)
                throw new ArgumentException("expected parameter of storage type integer", nameof(parameter));

            return Convert.ToBoolean(parameter.AsInteger());
        }

        public static Boolean? AsNullableBoolean(this Parameter parameter)
        {
            // A parameter that has a value but non-integer storage still throws from AsBoolean.
            return parameter?.HasValue == true ? parameter.AsBoolean() : (Boolean?)null;
        }

        public static int? AsNullableInteger(this Parameter parameter)
        {
            return parameter?.HasValue == true ? parameter.AsInteger() : (int?)null;
        }

        public static double? AsNullableDouble(this Parameter parameter)
        {
            return parameter?.HasValue == true ? parameter.AsDouble() : (double?)null;
        }
    }
}
