/*
 * Five counters of open, closed and faulted hosts.
 */
namespace VALNEVIK.Huxley.Server.Common
{
    public struct ServerStatistics
    {
        public int CurrentlyOpenHostsCount;
        public int CurrentlyClosedHostsCount;
        public int TotalOpenedHostsCount;
        public int TotalClosedHostsCount;
        public int TotalFaultedHostsCount;
    }
}
