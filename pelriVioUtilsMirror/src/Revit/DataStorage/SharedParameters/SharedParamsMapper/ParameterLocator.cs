/*
 * Finds a parameter on an element through a supplied lookup function, optionally first swapping
 * the element for a related one; Id, Name and Group only describe the locator.
 */
using Autodesk.Revit.DB;
using System;

namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters.SharedParamsMapper
{
    class ParameterLocator : IParameterLocator
    {
        private Func<Element, Parameter> ParamLocator { get; }
        private Func<Element, Element> ParamElementLocator { get; }
        public ParameterLocator(string id, string name, string group, Func<Element, Parameter> paramLocator, Func<Element, Element> paramElementLocator = null)
        {
            Id = id;
            Name = name;
            Group = group;

            ParamLocator = paramLocator;
            ParamElementLocator = paramElementLocator;
        }

        public string Id { get; }

        public string Name { get; }

        public string Group { get; }

        /// <summary>
        /// Writing is allowed only for locators that search the given element itself.
        /// </summary>
        public bool CanWrite => ParamElementLocator == null;

        /// <summary>
        /// If the element locator returns null, the original element is searched instead.
        /// </summary>
        Parameter IParameterLocator.Locate(Element element) => ParamLocator(ParamElementLocator?.Invoke(element) ?? element);
    }
}
