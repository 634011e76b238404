/*
 * Exception for an element that could not be modified; its message carries the element's name and
 * id.
 */
using System;

namespace pelriVio.UtilsMirror.Revit.Exceptions
{
    class ElementLockedException : Exception
    {
        public ElementLockedException(Autodesk.Revit.DB.Element element)
            : base($"Element '{element.Name}' ({element.Id}) could not be modified. It is locked by another user.")
        {
        }
    }
}
