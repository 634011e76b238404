// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Automatic,
        Manual,
        ReadOnly,
    }

    public enum RegenerationOption
    {
        Automatic,
        Manual,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
        }
    }
}
