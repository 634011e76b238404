/*
 * Extension methods that read a Revit Parameter as a bool, or as a nullable bool, int or double.
 * The nullable readers give null when the parameter is null or has no value. Only AsBoolean checks
 * the storage type, throwing if it is not Integer.
 */
using System;
using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit {
  public static class ParameterExtensions
  {
    public static bool AsBoolean(this Parameter parameter) {
      // A null parameter also fails this test, because its StorageType is null rather than
      // Integer, so it throws too. Any nonzero integer becomes true.
      if (parameter?.StorageType != StorageType.Integer) throw new ArgumentException("expected parameter of storage type integer", nameof(parameter));
      return Convert.ToBoolean(parameter.AsInteger());
    }
    public static bool? AsNullableBoolean(this Parameter parameter) {
      // A parameter with no value gives null, but one that has a value and is not Integer-stored
      // still throws inside AsBoolean.
      return parameter?.HasValue == true ? parameter.AsBoolean() : null;
    }
    public static int? AsNullableInteger(this Parameter parameter) {
      return parameter?.HasValue == true ? parameter.AsInteger() : null;
    }
    public static double? AsNullableDouble(this Parameter parameter) {
      return parameter?.HasValue == true ? parameter.AsDouble() : null;
    }
  }
}
