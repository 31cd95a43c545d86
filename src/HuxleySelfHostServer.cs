/*
 * Hosts the gateway WCF service in-process and restarts it when it faults. Construction fixes a
 * version string, derives the base address from a registry port for that version, installs the
 * self-host cloud configuration and hooks an assembly resolver. StartServices stops anything
 * running, opens a fresh GatewayService host and starts the library access server; StopServices
 * and Dispose close them again. Each host sits in _serviceHosts with a fault count, and
 * OnServiceHostFaulted aborts a faulted host and opens a replacement until that count passes the
 * retry limit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Contracts;
using VALNEVIK.Huxley.Cloud.Configuration;
using VALNEVIK.Huxley.ServiceModel.Server.LibraryAccess;
using VALNEVIK.Huxley.ServiceModel.Server.ServiceHost;
using VALNEVIK.Huxley.Service.Gateway.API;
using VALNEVIK.Huxley.Service.Gateway.Service;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Context;
using VALNEVIK.Huxley.Utilities.WinRegistry;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.Server.Common
{
    public class HuxleySelfHostServer : IDisposable
    {
        #region Constants and Fields

        /// <summary>
        /// With the public constructor a host is reopened after each of its first three faults;
        /// after the fourth it stays aborted.
        /// </summary>
        private const int DefaultMaxFaultRetries = 3;
        private static readonly ILogger DiagnosticsLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Running totals that StartServices resets and GetStatistics reports; _openedCount also
        /// rises for each restart that opens successfully.
        /// </summary>
        private int _openedCount;
        private int _closedCount;
        private int _faultedCount;
        private readonly int _maxFaultRetries;
        private string _version;

        /// <summary>
        /// Keyed by service type, each entry holds the current host and its fault count; a restart
        /// swaps the host inside the same entry, so the count carries over.
        /// </summary>
        private readonly ConcurrentDictionary<Type, ServiceHostInfo> _serviceHosts = new ConcurrentDictionary<Type, ServiceHostInfo>();
        private readonly HuxleyServiceHostFactory _serviceHostFactory = new HuxleyServiceHostFactory();
        private readonly ILibraryAccessServer _libraryAccessServer;
        private readonly IEnumerable<ServiceDefinition> _serviceDefinitions;
        private readonly ResolveEventHandler _assemblyResolveHandler;

        #endregion

        #region Constructors and Finalisers

        /// <summary>
        /// Uses the single default definition from GetServiceDefinitions, the default retry limit,
        /// and a version taken from the executing assembly.
        /// </summary>
        public HuxleySelfHostServer()
            : this(null, GetServiceDefinitions(), DefaultMaxFaultRetries)
        { }

        /// <summary>
        /// hostingOptions is dereferenced at once, so null throws; a null or blank version falls
        /// back to the assembly version.
        /// </summary>
        internal HuxleySelfHostServer(HostingOptions hostingOptions, string version = null)
            : this(version, hostingOptions.ServiceDefinitions, hostingOptions.MaxFaultRetries)
        { }


        private HuxleySelfHostServer(string version, IEnumerable<ServiceDefinition> serviceDefinitions, int maxFaultRetries, ILibraryAccessServer libraryAccessServer = null, string baseAddress = null)
        {
            // SetVersion has to run first, because SetBaseAddress looks up the registry port by
            // _version.
            SetVersion(version);
            SetBaseAddress(baseAddress);

            _serviceDefinitions = serviceDefinitions;
            _maxFaultRetries = maxFaultRetries;

            CloudConfiguration.SetCloudConfiguration(new HuxleySelfHostCloudConfiguration());
            // Neither calling constructor passes a library access server, so one is created for
            // the resolved version.
            _libraryAccessServer = libraryAccessServer ?? new LibraryAccessServer(_version);

            // Each construction adds its own resolver handler to the AppDomain; Dispose removes it.
            _assemblyResolveHandler = (new ARLive.Dynamic.Resolver.DynamicAssemblyResolver()).ResolveEventHandler;
            AppDomain.CurrentDomain.AssemblyResolve += _assemblyResolveHandler;
        }

        #endregion

        #region Public Methods and Operators

        public void Dispose()
        {
            StopServices();
            AppDomain.CurrentDomain.AssemblyResolve -= _assemblyResolveHandler;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// After a fault restart this returns the replacement host, because the entry's ServiceHost
        /// is swapped.
        /// </summary>
        public ServiceHost GetServiceHost<TServiceHostType>()
        {
            // GetValueElseDefault on a missing type gives a null entry, so null is returned.
            return _serviceHosts == null ? null : _serviceHosts.GetValueElseDefault(typeof(TServiceHostType))?.ServiceHost;
        }

        public void ObtainPersistentConnection()
        {
            PersistentSqlCeConnection.Initialise();
        }

        public void StartServices()
        {
            // Stopping the library access server and any open hosts first lets StartServices be
            // called again as a restart.
            _libraryAccessServer.Stop();
            StopServices();

            // The list only feeds the log count, and duplicates are removed, so implementation
            // types A, A and B log 2.
            var serviceHostTypes = _serviceDefinitions.Select(x => x.ImplementationType).OrderBy(s => s.FullName).Distinct().ToList();

            DiagnosticsLogger.Information("Starting {0} services on {1}", serviceHostTypes.Count, ServerHostingHelper.BaseServerAddress);

            // Counters and the map are reset only after StopServices has closed the old hosts
            // through the map; clearing first would leave those hosts open and unreachable.
            _openedCount = 0;
            _closedCount = 0;
            _faultedCount = 0;
            _serviceHosts.Clear();

            // Gateway Service must be opened first.
            HuxleyServiceHost hostInstance = _serviceHostFactory.CreateServiceHost(typeof(GatewayService));
            // The entry is registered before Open, so a fault raised while opening finds it and
            // can be restarted.
            _serviceHosts[typeof(GatewayService)] = new ServiceHostInfo { ServiceHost = hostInstance };
            OpenServiceHost(hostInstance);

            _libraryAccessServer.Start();
        }

        public string GetBaseAddress()
        {
            return ServerHostingHelper.BaseServerAddress;
        }

        public void StopServices()
        {
            _libraryAccessServer.Stop();

            // Skips the close loop and its log line when the map is empty or every host is already
            // closed or closing.
            if (!AreThereServicesToStop())
            {
                return;
            }

            _serviceHosts.Values.Select(h => h.ServiceHost).ForEach(CloseServiceHost);
            DiagnosticsLogger.Information("Services closed");
        }

        public void ReleasePersistentConnection()
        {
            PersistentSqlCeConnection.Terminate();
        }

        private bool AreThereServicesToStop()
        {
            // True only when the map has entries and at least one host is in some state other than
            // Closed or Closing, such as Created, Opened or Faulted.
            return _serviceHosts.Any() && !_serviceHosts.All(x => x.Value.ServiceHost.State == CommunicationState.Closed || x.Value.ServiceHost.State == CommunicationState.Closing);
        }

        #endregion

        /// <summary>
        /// Open counts include Opening and closed counts include Closing; hosts in Created or
        /// Faulted state fall in neither, so the two current counts can add up to less than the map
        /// size.
        /// </summary>
        public ServerStatistics GetStatistics()
        {
            return new ServerStatistics
            {
                TotalOpenedHostsCount = _openedCount,
                TotalClosedHostsCount = _closedCount,
                TotalFaultedHostsCount = _faultedCount,
                CurrentlyOpenHostsCount = _serviceHosts.Count(x => x.Value.ServiceHost.State == CommunicationState.Opened || x.Value.ServiceHost.State == CommunicationState.Opening),
                CurrentlyClosedHostsCount = _serviceHosts.Count(x => x.Value.ServiceHost.State == CommunicationState.Closed || x.Value.ServiceHost.State == CommunicationState.Closing)
            };
        }

        #region Methods

        private void OnServiceHostFaulted(object sender, EventArgs e)
        {
            HuxleyServiceHost faultedServiceHost = sender as HuxleyServiceHost;
            if (faultedServiceHost == null)
            {
                throw new ArgumentException("Expected HuxleyServiceHost", "sender");
            }

            Type serviceType = faultedServiceHost.Description.ServiceType;
            DiagnosticsLogger.Error("Service host faulted: {0}", serviceType);

            // Abort the host to close it indiscriminately, as opposed to .Close() which may throw.
            faultedServiceHost.Faulted -= OnServiceHostFaulted;
            faultedServiceHost.Abort();

            // Counted before the lookup, so a fault from a host that has no entry still shows in
            // the statistics.
            _faultedCount++;

            // Restart the host
            ServiceHostInfo hostInfo;
            if (!_serviceHosts.TryGetValue(serviceType, out hostInfo))
            {
                DiagnosticsLogger.Error("Cannot recover host: {0}", serviceType);
                return;
            }

            // With a limit of 3, faults one to three each open a new host; the fourth leaves the
            // aborted host in the entry and nothing is reopened.
            hostInfo.FaultCount++;
            if (hostInfo.FaultCount <= _maxFaultRetries)
            {
                DiagnosticsLogger.Information("Restarting faulted service: " + serviceType);

                // Need to create a new ServiceHost because ServiceHost doesn't support Open/Close/Open
                HuxleyServiceHost serviceHost = _serviceHostFactory.CreateServiceHost(serviceType);
                // Stored before opening, so the entry, StopServices and GetServiceHost see the new
                // host even if it faults again while opening.
                hostInfo.ServiceHost = serviceHost;
                OpenServiceHost(serviceHost);
            }
        }

        private bool OpenServiceHost(ICommunicationObject serviceHost)
        {
            // Subscribed before Open so a fault during opening is handled too; a failed Open is
            // logged, returns false and is not counted.
            serviceHost.Faulted += OnServiceHostFaulted;

            try
            {
                serviceHost.Open();
                _openedCount++;
                return true;
            }
            catch (Exception e)
            {
                DiagnosticsLogger.ErrorException("Failed to open service host.", e);
                return false;
            }
        }

        private void CloseServiceHost(ICommunicationObject serviceHost)
        {
            if (serviceHost == null)
            {
                return;
            }

            // trying to close a host that is faulted will throw an exception.
            if (serviceHost.State == CommunicationState.Closed || serviceHost.State == CommunicationState.Closing)
            {
                return;
            }

            try
            {
                // Detached before Close so that a fault raised while closing does not start a
                // restart.
                serviceHost.Faulted -= OnServiceHostFaulted;
                serviceHost.Close();
                // Counted only when Close succeeds; the abort path below leaves _closedCount
                // unchanged.
                _closedCount++;
            }
            catch (Exception e)
            {
                DiagnosticsLogger.ErrorException("Failed to close service host.", e);
                try
                {
                    serviceHost.Abort();
                }
                catch (Exception ex)
                {
                    DiagnosticsLogger.ErrorException("Failed to abort service host.", ex);
                }
            }
        }

        /// <summary>
        /// Yields one definition, mapping IGatewayService to GatewayService.
        /// </summary>
        private static IEnumerable<ServiceDefinition> GetServiceDefinitions()
        {
            yield return
                new ServiceDefinition(typeof (IGatewayService), typeof (GatewayService));
        }

        private void SetVersion(string version)
        {
            _version = version;
            if (string.IsNullOrWhiteSpace(_version))
            {
                // set default version
                var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                _version = string.Format("{0}.{1}", assemblyVersion.Major, assemblyVersion.Minor);
            }
        }

        private void SetBaseAddress(string baseAddress)
        {
            if (!string.IsNullOrWhiteSpace(baseAddress))
            {
                return;
            }

            // The port is read for _version, and port 8080 makes the base address end in :8080/;
            // with no port found, BaseServerAddress keeps its previous value.
            var port = new WinRegistryHelper().GetServerPortNumber(_version);
            if (port == null)
            {
                return;
            }

            ServerHostingHelper.BaseServerAddress = string.Format("http://localhost:{0}/", port.Value);
        }

        #endregion
    }
}
