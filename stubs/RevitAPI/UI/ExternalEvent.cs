// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum ExternalEventRequest
    {
        Accepted,
        Pending,
        Denied,
        TimedOut,
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    // Raise queues the handler; Revit runs it on its next idle turn (UIControlledApplication.Idle).
    public class ExternalEvent : System.IDisposable
    {
        private static readonly List<ExternalEvent> raised = new List<ExternalEvent>();
        private readonly IExternalEventHandler handler;
        private bool disposed;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            return new ExternalEvent(handler ?? throw new Exceptions.ArgumentNullException("handler"));
        }

        public ExternalEventRequest Raise()
        {
            if (disposed)
                return ExternalEventRequest.Denied;
            lock (raised)
            {
                if (raised.Contains(this))
                    return ExternalEventRequest.Pending;
                raised.Add(this);
            }
            return ExternalEventRequest.Accepted;
        }

        // Runs the handlers raised so far, in the order raised.
        internal static void RunRaised(UIApplication app)
        {
            List<ExternalEvent> due;
            lock (raised)
            {
                due = new List<ExternalEvent>(raised);
                raised.Clear();
            }
            foreach (ExternalEvent externalEvent in due)
                externalEvent.handler.Execute(app);
        }

        public void Dispose()
        {
            disposed = true;
            lock (raised)
                raised.Remove(this);
        }
    }
}
