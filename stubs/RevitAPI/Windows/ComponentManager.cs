// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        // The main window's handle; there is no window here.
        public static IntPtr ApplicationWindow => IntPtr.Zero;
    }
}
