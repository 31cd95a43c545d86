/*
 * Supplies the cloud configuration for the self-hosted server. Most members return null, false or
 * fixed constants. The analytics logger members forward to a HuxleySelfHostServiceConfiguration
 * built in the constructor, which reads them from app settings. HuxleySelfHostServer installs an
 * instance through CloudConfiguration.SetCloudConfiguration while it is being constructed.
 */
using System;
using System.ServiceModel;
using VALNEVIK.Huxley.Cloud.Configuration;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.Server.Common
{
    public class HuxleySelfHostCloudConfiguration : ICloudConfiguration
    {
        /// <summary>
        /// Built once in the constructor, and read by the five analytics properties at the end, so
        /// they return whatever that object captured from app settings.
        /// </summary>
        readonly IHuxleyServicesConfiguration _huxleyServicesConfiguration;

        public HuxleySelfHostCloudConfiguration()
        {
            _huxleyServicesConfiguration = new HuxleySelfHostServiceConfiguration();
        }

        public IHuxleyServicesConfiguration HuxleyServicesConfiguration { get { return _huxleyServicesConfiguration; } }
        /// <summary>
        /// These members, like the other addresses and connection strings below, return null
        /// instead of a configured value, so callers reading them must handle null.
        /// </summary>
        public ICompanyFileStsConfiguration CompanyFileStsConfiguration { get { return null; } }
        public ICollaborationServicesConfiguration CollaborationServicesConfiguration { get { return null; } }
        public IEventWranglerConfiguration EventWranglerConfiguration { get { return null; } }
        public IEventHubConfiguration EventHubConfiguration { get { return null; } }
        public string OAuthServiceBaseAddress { get { return null; } }
        public string OAuthTokenCacheConnectionString { get { return null; } }
        public string ValnevikIdentityProviderUrl { get { return null; } }
        public string TrustedIssuerStorageConnectionString { get { return null; } }
        public string AuditConnectionString { get { return null; } }
        /// <summary>
        /// Fixed values that read no setting: 60 seconds here, and below 256 MB buffer quotas, 30,
        /// 30 and 1 minute transfer periods and a one hour recycle time.
        /// </summary>
        public int ServiceDelayTimeSeconds { get { return 60; } }
        public string DelayedServiceOperations { get { return null; } }
        public bool PostToGoogleAnalytics { get { return false; } }
        public string GoogleAnalyticsName { get { return string.Empty; } }
        /// <summary>
        /// Only this member reads a setting through ConfigurationHelper: the SendClientAnalytics
        /// app setting, with false passed as its fallback.
        /// </summary>
        public bool PostToSplunk { get { return ConfigurationHelper.Instance.GetAppSetting("SendClientAnalytics", false); } }
        public int InfrastructureLogsBufferQuotaInMb { get { return 256; } }
        public TimeSpan InfrastructureLogsScheduledTranferPeriodInMin { get { return TimeSpan.FromMinutes(30); } }
        public int WindowsEventLogsBufferQuotaInMb { get { return 256; } }
        public TimeSpan WindowsEventLogsScheduledTranferPeriodInMin { get { return TimeSpan.FromMinutes(30); } }
        public TimeSpan DiagnosticsMonitorLogsScheduledTranferPeriodMin { get { return TimeSpan.FromMinutes(1); } }
        public TimeSpan IisRecycleTime { get { return TimeSpan.FromHours(1); } }
        /// <summary>
        /// Both role environment flags are false, and the deployment and instance ids below are
        /// null.
        /// </summary>
        public bool RoleEnvironmentIsAvailable { get { return false; } }
        public bool RoleEnvironmentIsEmulated { get { return false; } }
        public string RoleEnvironmentDeploymentId { get { return null; } }
        public string RoleEnvironmentInstanceId { get { return null; } }
        public bool IncludeExceptionDetailInFaults { get { return false; } }
        public string IdamAuthority { get { return null; } }

        public string IdamValidAudience { get { return null; } }
        public string IdamCollabAudience { get { return null; } }

        /// <summary>
        /// These forward to _huxleyServicesConfiguration and keep its fallbacks: false when the
        /// enabled flag is missing, 100 for the batch size, and an empty string for a missing Redis
        /// connection string.
        /// </summary>
        public bool AnalyticsLoggerEnabled { get { return _huxleyServicesConfiguration.AnalyticsLoggerEnabled; } }

        public int AnalyticsLoggerMessageQueueBatchsize { get { return _huxleyServicesConfiguration.AnalyticsLoggerMessageQueueBatchsize; } }

        public int AnalyticsLoggerBatchPeriodMilliseconds { get { return _huxleyServicesConfiguration.AnalyticsLoggerBatchPeriodMilliseconds; } }

        public string AnalyticsRedisConnectionString { get { return _huxleyServicesConfiguration.AnalyticsRedisConnectionString; } }

        public string AnalyticsRedisListId { get { return _huxleyServicesConfiguration.AnalyticsRedisListId; } }
    }
}
