/*
 * Carries the service definitions to host and the per-host fault restart limit into the internal
 * HuxleySelfHostServer constructor.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Server.Common
{
    internal class HostingOptions
    {
        public IEnumerable<API.Configuration.ServiceDefinition> ServiceDefinitions
        {
            get;
            set;
        }

        public int MaxFaultRetries
        {
            get;
            set;
        }
    }
}
