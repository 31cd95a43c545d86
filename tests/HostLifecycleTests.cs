/*
 * Exercises the server's host lifecycle. Stopping closes the gateway host and moves the open and
 * closed counters. GetServiceHost finds a host by implementation type only. A faulted host is
 * reopened while retries remain, and a second start resets the counters. Each test builds its
 * server through ServerTests.CreateServer, which registers a port first, and disposes the server
 * at the end.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Service.Gateway.API;
using VALNEVIK.Huxley.Service.Gateway.Service;
using Xunit;

namespace VALNEVIK.Huxley.Server.Common.Tests
{
    public class HostLifecycleTests
    {
        [Fact]
        public void StopServicesClosesTheGatewayAndCountsIt()
        {
            using (var server = ServerTests.CreateServer())
            {
                server.StartServices();
                // The host is captured before stopping, so its state can still be checked after
                // the server has closed it.
                var host = server.GetServiceHost<GatewayService>();

                server.StopServices();

                var statistics = server.GetStatistics();
                Assert.Equal(CommunicationState.Closed, host.State);
                // One closed host and none open match the single gateway host that a default
                // server starts, as the last test also shows.
                Assert.Equal(1, statistics.TotalClosedHostsCount);
                Assert.Equal(1, statistics.CurrentlyClosedHostsCount);
                Assert.Equal(0, statistics.CurrentlyOpenHostsCount);
            }
        }

        [Fact]
        public void GetServiceHostReturnsTheOpenGatewayHostAndNullForOtherTypes()
        {
            using (var server = ServerTests.CreateServer())
            {
                server.StartServices();

                var host = server.GetServiceHost<GatewayService>();

                Assert.Equal(typeof(GatewayService), host.Description.ServiceType);
                Assert.Equal(CommunicationState.Opened, host.State);
                // Lookup is by implementation type, so asking by the contract type gives null.
                Assert.Null(server.GetServiceHost<IGatewayService>());
            }
        }

        [Fact]
        public void AFaultedHostIsReopenedUntilItsRetriesRunOut()
        {
            // One gateway definition and a single fault retry, so the first fault is recovered
            // from and the second uses up the retries.
            var hostingOptions = new HostingOptions
            {
                ServiceDefinitions = new[] { new ServiceDefinition(typeof(IGatewayService), typeof(GatewayService)) },
                MaxFaultRetries = 1
            };
            using (var server = ServerTests.CreateServer(hostingOptions))
            {
                server.StartServices();

                Fault(server.GetServiceHost<GatewayService>());

                // A faulted WCF host cannot be opened again, so the host is fetched afresh instead
                // of reusing the faulted reference.
                var reopened = server.GetServiceHost<GatewayService>();
                Assert.Equal(CommunicationState.Opened, reopened.State);
                Assert.Equal("again", ServerTests.Echo(server, "again"));
                Assert.Equal(1, server.GetStatistics().TotalFaultedHostsCount);
                // Two opens: the first start plus the reopen after the fault, with one fault
                // counted so far.
                Assert.Equal(2, server.GetStatistics().TotalOpenedHostsCount);

                Fault(reopened);

                // With the one retry spent, the second fault still raises the fault count to 2 but
                // leaves no open host.
                Assert.Equal(2, server.GetStatistics().TotalFaultedHostsCount);
                Assert.Equal(0, server.GetStatistics().CurrentlyOpenHostsCount);
            }
        }

        [Fact]
        public void StartingAgainResetsTheCountersAndLeavesOneOpenHost()
        {
            using (var server = ServerTests.CreateServer())
            {
                server.StartServices();
                // A second start without a stop in between; the counters must read as after a
                // single start, with one open host, not two.
                server.StartServices();

                var statistics = server.GetStatistics();
                Assert.Equal(1, statistics.TotalOpenedHostsCount);
                Assert.Equal(0, statistics.TotalClosedHostsCount);
                Assert.Equal(1, statistics.CurrentlyOpenHostsCount);
            }
        }

        /// <summary>
        /// Faults the host as a broken channel would. Mono throws InvalidOperationException once
        /// the Faulted handlers have run, since the server's handler aborts the host, leaving it
        /// Closed rather than Faulted; the handlers' work is done by then.
        /// </summary>
        private static void Fault(CommunicationObject host)
        {
            try
            {
                // Fault is a non-public, parameterless instance method of CommunicationObject, so
                // it is reached by reflection; Invoke wraps any thrown exception in
                // TargetInvocationException, hence the filter on the inner exception.
                typeof(CommunicationObject).GetMethod("Fault", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(host, null);
            }
            catch (TargetInvocationException e) when (e.InnerException is InvalidOperationException)
            {
            }
        }
    }
}
