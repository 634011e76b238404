/*
 * Four parameter kinds numbered 0 to 3 in declaration order, built-in first.
 */
namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    public enum ParameterDefinitionType
    {
        BuiltInParameter = 0,
        SharedParameterReadOnly,
        SharedParameterWrite,
        SharedParameterCreate
    }
}
