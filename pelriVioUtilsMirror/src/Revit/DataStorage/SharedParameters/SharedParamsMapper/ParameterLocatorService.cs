using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    /// <summary>
    /// Maps BuiltInParameters to parameter locators.
    /// </summary>
    public static class ParameterLocatorService
    {
        /// <summary>
        /// Keyed by the string from Encode, so lookups by id string and by BuiltInParameter use the
        /// same table. It is filled once in the static constructor, and entries are never removed.
        /// </summary>
        static Dictionary<string, IParameterLocator> paramIdToLocator = new Dictionary<string, IParameterLocator>();

        private static void AddBuiltInParameterLocator(BuiltInParameter p, string name, string group, Func<Element, Element> paramElementLocator = null)
        {
            // A later registration of the same parameter replaces the earlier one.
            paramIdToLocator[Encode(p)] = new ParameterLocator(Encode(p), name, group, e => e.get_Parameter(p), paramElementLocator);
        }

        static ParameterLocatorService()
        {
            AddBuiltInParameterLocator(BuiltInParameter.ROOM_NAME, i18n._TR("@Shared Parameter Beschreibung@Raumname"), i18n._TR("@Revit: space@aus MEP-Raum"));
            AddBuiltInParameterLocator(BuiltInParameter.ROOM_NUMBER, i18n._TR("@Shared Parameter Beschreibung@Raumnummer"), i18n._TR("@Revit: space@aus MEP-Raum"));
            // The value is read from the Space's Zone. For an element that is not a Space, the
            // element locator yields null.
            AddBuiltInParameterLocator(BuiltInParameter.ROOM_DESIGN_HEATING_TEMPERATURE, i18n._TR("Solltemperatur Heizung"), i18n._TR("@Revit@aus Zone"), e => (e as Autodesk.Revit.DB.Mechanical.Space)?.Zone);
            AddBuiltInParameterLocator(BuiltInParameter.ROOM_DESIGN_COOLING_TEMPERATURE, i18n._TR("Solltemperatur Kühlung"), i18n._TR("@Revit@aus Zone"), e => (e as Autodesk.Revit.DB.Mechanical.Space)?.Zone);
            AddBuiltInParameterLocator(BuiltInParameter.ROOM_HEATING_LOAD, i18n._TR("Bemessungslast Heizung"), i18n._TR("@Revit: space@aus MEP-Raum"));
            AddBuiltInParameterLocator(BuiltInParameter.ROOM_COOLING_LOAD, i18n._TR("Bemessungslast Kühlung"), i18n._TR("@Revit: space@aus MEP-Raum"));
            AddBuiltInParameterLocator(BuiltInParameter.ROOM_INFILTRATION_SUPPLY_AIR_FLOW, i18n._TR("@Supply air flow (infiltration)@Volumenstrom (Infiltration)"), i18n._TR("@Revit@aus Raumtyp"));
        }

        /// <summary>
        /// Try to get a locator for a parameter identified by id. 
        /// </summary>
        /// <param name="locatorId">must be BuiltInParameter or SharedParameter GUID</param>
        /// <param name="locator"></param>
        /// <returns></returns>
        public static bool TryGetLocator(string locatorId, out IParameterLocator locator)
        {
            // Only built-in entries are ever added, so the id must be in Encode's form, such as
            // "B:1001". A null id finds nothing.
            locator = null;
            return locatorId != null && paramIdToLocator.TryGetValue(locatorId, out locator);
        }

        /// <summary>
        /// Try to get a locator for a parameter from a given builtin parameter. 
        /// </summary>
        /// <param name="builtInParameter"></param>
        /// <param name="locator"></param>
        /// <returns></returns>
        public static bool TryGetLocator(BuiltInParameter builtInParameter, out IParameterLocator locator)
        {
            return paramIdToLocator.TryGetValue(Encode(builtInParameter), out locator);
        }

        /// <summary>
        /// Revit's BuiltInParameter values are negative, so the negation gives a positive number.
        /// For example, -1001 encodes as "B:1001". This string has no second colon, so
        /// ParameterDefinition.TryParse never mistakes it for the four-part shared form.
        /// </summary>
        static string Encode(BuiltInParameter p)
        {
            return string.Format("B:{0}", -(int)p);
        }
    }
}
