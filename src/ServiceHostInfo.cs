using VALNEVIK.Huxley.ServiceModel.Server.ServiceHost;

namespace VALNEVIK.Huxley.Server.Common
{
    /// <summary>
    /// Pairs a service host with its fault count.
    /// </summary>
    internal class ServiceHostInfo
    {
        public HuxleyServiceHost ServiceHost;
        public int FaultCount;
    }
}
