// Plain stand-in for Revit's API, so that the add-ins build and run outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId
    {
        internal ExternalServiceId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is ExternalServiceId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }

    // The services Revit has built in.
    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId DirectContext3DService { get; } = new ExternalServiceId(new Guid("3e8a1c5b-7d2f-4b90-9c61-0f4d2a8e6b13"));
        }
    }

    public interface IExternalServer
    {
        Guid GetServerId();
        ExternalServiceId GetServiceId();
        string GetName();
        string GetVendorId();
        string GetDescription();
    }

    // A service holds the servers registered for it.
    public abstract class ExternalService
    {
        protected readonly List<IExternalServer> servers = new List<IExternalServer>();

        internal ExternalService(ExternalServiceId serviceId)
        {
            ServiceId = serviceId;
        }

        internal ExternalServiceId ServiceId { get; }

        public void AddServer(IExternalServer server)
        {
            if (server == null)
                throw new Exceptions.ArgumentNullException("server");
            if (!server.GetServiceId().Equals(ServiceId))
                throw new Exceptions.ArgumentException("The server is not a server of this service.");
            if (servers.Any(s => s.GetServerId() == server.GetServerId()))
                throw new Exceptions.ArgumentException("A server with the id " + server.GetServerId() + " is already registered.");
            servers.Add(server);
        }

        public void RemoveServer(Guid serverId)
        {
            if (servers.RemoveAll(s => s.GetServerId() == serverId) == 0)
                throw new Exceptions.ArgumentException("No server with the id " + serverId + " is registered.");
            OnRemoved(serverId);
        }

        public IExternalServer GetServer(Guid serverId) => servers.FirstOrDefault(s => s.GetServerId() == serverId);

        public IList<Guid> GetRegisteredServerIds() => servers.Select(s => s.GetServerId()).ToList();

        internal virtual void OnRemoved(Guid serverId)
        {
        }
    }

    // A service that can have several servers active at once.
    public class MultiServerService : ExternalService
    {
        private readonly List<Guid> active = new List<Guid>();

        internal MultiServerService(ExternalServiceId serviceId) : base(serviceId)
        {
        }

        public IList<Guid> GetActiveServerIds() => active.ToList();

        public void SetActiveServers(IList<Guid> serverIds)
        {
            if (serverIds.Any(id => GetServer(id) == null))
                throw new Exceptions.ArgumentException("A server to activate is not registered.");
            active.Clear();
            active.AddRange(serverIds.Distinct());
        }

        internal override void OnRemoved(Guid serverId)
        {
            active.Remove(serverId);
        }
    }

    public static class ExternalServiceRegistry
    {
        /// <summary>
        /// Only the DirectContext3D service is registered here, so GetService gives null for every
        /// other built-in service that Revit provides.
        /// </summary>
        private static readonly Dictionary<Guid, ExternalService> services = new Dictionary<Guid, ExternalService>
        {
            { ExternalServices.BuiltInExternalServices.DirectContext3DService.Guid, new MultiServerService(ExternalServices.BuiltInExternalServices.DirectContext3DService) },
        };

        public static ExternalService GetService(ExternalServiceId serviceId)
        {
            ExternalService service;
            return services.TryGetValue(serviceId.Guid, out service) ? service : null;
        }
    }
}
