// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : DB.Events.RevitAPIEventArgs
    {
        internal IdlingEventArgs()
        {
        }
    }

    public class ViewActivatingEventArgs : DB.Events.RevitAPIPreDocEventArgs
    {
        internal ViewActivatingEventArgs(Document document, View currentActiveView, View newActiveView) : base(document)
        {
            CurrentActiveView = currentActiveView;
            NewActiveView = newActiveView;
        }

        internal View CurrentActiveView { get; }

        internal View NewActiveView { get; }
    }
}
