/*
 * Contract that finds a parameter on a Revit element and reports its id, name, group and
 * writability.
 */
using Autodesk.Revit.DB;


namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    public interface IParameterLocator
    {
        string Id { get; }
        string Name { get; }
        string Group { get; }
        bool CanWrite { get; }

        Parameter Locate(Element element);
    }
}
