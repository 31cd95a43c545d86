using System;

namespace VALNEVIK.Huxley.ServiceModel.Server.ServiceHost
{
    /// <summary>
    /// Creates a host for a service type at the base server address followed by the type's name.
    /// </summary>
    public class HuxleyServiceHostFactory
    {
        public HuxleyServiceHost CreateServiceHost(Type serviceType)
        {
            return new HuxleyServiceHost(serviceType, new Uri(ServerHostingHelper.BaseServerAddress + serviceType.Name));
        }
    }
}
