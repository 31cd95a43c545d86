/*
 * A ServiceHost subclass with no behaviour of its own; it passes the service type and addresses to
 * its base.
 */
using System;

namespace VALNEVIK.Huxley.ServiceModel.Server.ServiceHost
{
    public class HuxleyServiceHost : System.ServiceModel.ServiceHost
    {
        public HuxleyServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        { }
    }
}
