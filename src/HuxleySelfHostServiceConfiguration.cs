/*
 * Loads the self-hosted service settings from the application's appSettings once, in the
 * constructor, and exposes them through read-only properties. Plain string settings are stored as
 * read, so a missing key yields null. Numeric, boolean and time settings are parsed, with a fixed
 * fallback when parsing fails. The analytics settings go through GetConfigurationSetting, which
 * also turns an exception while reading configuration into null, and then through small helpers
 * that apply their defaults. The other members return fixed zeros, nulls or false, and
 * HuxleySelfHostCloudConfiguration forwards its analytics members to an instance of this class.
 */
using System;
using System.Configuration;
using VALNEVIK.Huxley.Cloud.Configuration;

namespace VALNEVIK.Huxley.Server.Common
{
    public class HuxleySelfHostServiceConfiguration : IHuxleyServicesConfiguration, ICloudConfigurationElement
    {
        /// <summary>
        /// Holds UserSessionTimeout read as whole minutes; it is zero when the setting is missing
        /// or is not an integer.
        /// </summary>
        private readonly TimeSpan _loginSessionExpiry;

        /// <summary>
        /// These string fields hold the raw app setting values, and any of them is null when its
        /// key is absent.
        /// </summary>
        private readonly string _bankFeedsUrl;
        private readonly string _bankFeedsUrlSourceParameter;
        private readonly string _liveSuperApiUrl;
        private readonly string _activationServiceUrl;
        private readonly bool _runNewStack;

        private readonly bool _analyticsLoggerEnabled;
        private readonly int _analyticsLoggerMessageQueueBatchsize;
        private readonly int _analyticsLoggerBatchPeriodMilliseconds;
        private readonly string _analyticsRedisConnectionString;
        private readonly string _analyticsRedisListId;
        private readonly string _popeyeApiDeveloperKey;
        private readonly string _popeyeApiUrl;
        private readonly string _payDirectApiUrl;

        private readonly string _featureSwitchApiDeveloperKey;
        private readonly string _featureSwitchApiUrl;
        private readonly string _trinityApiDeveloperKey;
        private readonly string _trinityApiUrl;
        /// <summary>
        /// Nullable by type, but the constructor always gives it a value: either the parsed one or
        /// the 100 second fallback.
        /// </summary>
        private readonly TimeSpan? _trinityRequestTimeout;

        private readonly int _servicePointConnectionLimit;

        private readonly string _onlineEmailQueueName;
        private readonly string _onlineEmailQueueCredentails;
        private readonly string _coreServicesApiUrl;
        private readonly string _coreServicesApiCertificateThumbprint;
        private readonly long _analyticsOAuthCheckAccessElapsedTimeThresholdMs;

        private readonly string _huxleyClientId;
        private readonly string _huxleyClientSecret;
        private readonly string _authorizationServerHost;
        private readonly string _payDirectResourceId;

        /// <summary>
        /// Each setting is read once here into readonly fields, and the getters never read
        /// configuration again, so changes made after construction are not seen.
        /// </summary>
        public HuxleySelfHostServiceConfiguration()
        {
            // A direct AppSettings lookup like this gives null for a missing key, and that null is
            // stored and returned unchanged.
            _activationServiceUrl = ConfigurationManager.AppSettings["activationServiceUrl"];
            int sessionExpiry;
            // A failed parse leaves sessionExpiry at 0, so a missing or non-numeric value gives a
            // zero interval; a value of 20 gives 20 minutes.
            int.TryParse(ConfigurationManager.AppSettings["UserSessionTimeout"], out sessionExpiry);
            _loginSessionExpiry = TimeSpan.FromMinutes(sessionExpiry);

            _bankFeedsUrl = ConfigurationManager.AppSettings["bankFeedsUrl"];
            _bankFeedsUrlSourceParameter = ConfigurationManager.AppSettings["bankFeedsUrlSourceParameter"];

            _liveSuperApiUrl = ConfigurationManager.AppSettings["LiveSuperApiUrl"];

            Boolean runNewStack;
            // Boolean.TryParse ignores case, so True and true both turn it on; any other value, or
            // a missing key, leaves it false.
            Boolean.TryParse(ConfigurationManager.AppSettings["RunNewStack"], out runNewStack);
            _runNewStack = runNewStack;

            // The analytics values go through GetConfigurationSetting and the helpers further
            // down, which supply defaults in place of null or bad input.
            _analyticsLoggerEnabled = GetAnalyticsLoggerEnabled();
            _analyticsLoggerMessageQueueBatchsize = GetAnalyticsLoggerMessageQueueBatchsize();
            _analyticsLoggerBatchPeriodMilliseconds = GetAnalyticsLoggerBatchPeriodMilliseconds();
            _analyticsRedisConnectionString = GetAnalyticsRedisConnectionString();
            _analyticsRedisListId = GetAnalyticsRedisListId();
            _analyticsOAuthCheckAccessElapsedTimeThresholdMs = GetOAuthCheckAccessElapsedTimeThresholdMs();

            _popeyeApiDeveloperKey = ConfigurationManager.AppSettings["PopeyeApiDeveloperKey"];
            _popeyeApiUrl = ConfigurationManager.AppSettings["PopeyeApiUrl"];

            _featureSwitchApiDeveloperKey = ConfigurationManager.AppSettings["FeatureSwitchApiDeveloperKey"];
            _featureSwitchApiUrl = ConfigurationManager.AppSettings["FeatureSwitchApiUrl"];

            _trinityApiDeveloperKey = ConfigurationManager.AppSettings["TrinityApiDeveloperKey"];
            _trinityApiUrl = ConfigurationManager.AppSettings["TrinityApiUrl"];

            string timeSpanString = ConfigurationManager.AppSettings["TrinityRequestTimeout"];
            TimeSpan timeSpan;
            // TimeSpan syntax is expected: 00:02:00 gives two minutes, but a bare 30 parses as 30
            // days; a missing or invalid value falls back to 100 seconds.
            if (!TimeSpan.TryParse(timeSpanString, out timeSpan))
            {
                timeSpan = TimeSpan.FromSeconds(100);
            }
            _trinityRequestTimeout = timeSpan;

            int servicePointConnectionLimit;
            
            // Any integer that parses is kept, including zero or a negative number; only a missing
            // or non-numeric value falls back to 2.
            if (!Int32.TryParse(ConfigurationManager.AppSettings["ServicePointConnectionLimit"],
                    out servicePointConnectionLimit))
            {
                servicePointConnectionLimit = 2;
            }
            _servicePointConnectionLimit = servicePointConnectionLimit;

            _onlineEmailQueueName = ConfigurationManager.AppSettings["OnlineEmailQueueName"];
            _onlineEmailQueueCredentails = ConfigurationManager.AppSettings["OnlineEmailQueueCredentails"];

            _coreServicesApiUrl = ConfigurationManager.AppSettings["CoreServicesApiUrl"];
            _coreServicesApiCertificateThumbprint = ConfigurationManager.AppSettings["CoreServicesApiCertificateThumbprint"];

            _payDirectApiUrl = ConfigurationManager.AppSettings["PayDirectApiUrl"];

            _huxleyClientId = ConfigurationManager.AppSettings["HuxleyClientId"];
            _huxleyClientSecret = ConfigurationManager.AppSettings["HuxleyClientSecret"];
            _authorizationServerHost = ConfigurationManager.AppSettings["AuthorizationServerHost"];
            _payDirectResourceId = ConfigurationManager.AppSettings["PayDirectResourceId"];
        }

        /// <summary>
        /// Wraps the AppSettings lookup so that an exception while reading configuration gives
        /// null, the same result as a missing key.
        /// </summary>
        private static String GetConfigurationSetting(string settingName)
        {
            try
            {
                return ConfigurationManager.AppSettings[settingName];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// These fixed members read no setting: zero delays and retry counts, null identity
        /// provider and certificate values, and AncEnabled false.
        /// </summary>
        public int CompanyFileTokenCacheEntryDeleteDelayMilliseconds
        {
            get { return 0; }
        }

        public string CompanyFileIdentityProviderUrl
        {
            get { return null; }
        }

        public string ServiceCertificateSubjectName
        {
            get { return null; }
        }

        public int DatabaseOpenRetryCount
        {
            get { return 0; }
        }

        public int DatabaseOpenRetryIntervalMilliseconds
        {
            get { return 0; }
        }

        public string ActivationServiceUrl
        {
            get { return _activationServiceUrl; }
        }

        public bool AncEnabled
        {
            get { return false; }
        }

        public TimeSpan LoginSessionExpiryInterval
        {
            get { return _loginSessionExpiry; }
        }

        public string BankFeedsUrl
        {
            get { return _bankFeedsUrl; }
        }

        public string BankFeedsUrlSourceParameter
        {
            get { return _bankFeedsUrlSourceParameter; }
        }

        public string LiveSuperApiUrl
        {
            get { return _liveSuperApiUrl; }
        }

        public string PayDirectApiUrl
        {
            get { return _payDirectApiUrl; }
        }

        public string PopeyeApiUrl
        {
            get { return _popeyeApiUrl; }
        }

        public string PopeyeApiDeveloperKey
        {
            get { return _popeyeApiDeveloperKey; }
        }

        public string FeatureSwitchApiUrl
        {
            get { return _featureSwitchApiUrl; }
        }

        public string FeatureSwitchApiDeveloperKey
        {
            get { return _featureSwitchApiDeveloperKey; }
        }

        /// <summary>
        /// Returns null; the HuxleySelfHostCloudConfiguration that creates this object gets no
        /// reference back to itself through it.
        /// </summary>
        public ICloudConfiguration CloudConfiguration
        {
            get { return null; }
        }

        public bool RunNewStack
        {
            get { return _runNewStack; }
        }

        public string TrinityApiDeveloperKey 
        { 
            get { return _trinityApiDeveloperKey; }
        }

        public string TrinityApiUrl 
        {
            get { return _trinityApiUrl; }
        }

        public TimeSpan? TrinityRequestTimeout
        {
            get { return _trinityRequestTimeout; }
        }

        public int ServicePointConnectionLimit 
        { 
            get { return _servicePointConnectionLimit; }
        }

        public string OnlineEmailQueueName
        {
            get { return _onlineEmailQueueName; }
        }

        public string OnlineEmailQueueCredentails
        {
            get { return _onlineEmailQueueCredentails; }
        }

        public string CoreServicesApiUrl
        {
            get { return _coreServicesApiUrl; }
        }

        public string CoreServicesApiCertificateThumbprint
        {
            get { return _coreServicesApiCertificateThumbprint; }
        }

        public string PayDirectResourceId
        {
            get { return _payDirectResourceId; }
        }

        public string HuxleyClientId
        {
            get { return _huxleyClientId; }
        }

        public string HuxleyClientSecret
        {
            get { return _huxleyClientSecret; }
        }

        public string AuthorizationServerHost
        {
            get { return _authorizationServerHost; }
        }

        public long AnalyticsOAuthCheckAccessElapsedTimeThresholdMs
        {
            get { return _analyticsOAuthCheckAccessElapsedTimeThresholdMs; }
        }

        public bool AnalyticsLoggerEnabled
        {
            get { return _analyticsLoggerEnabled; }
        }

        public int AnalyticsLoggerMessageQueueBatchsize
        {
            get { return _analyticsLoggerMessageQueueBatchsize; }
        }

        public int AnalyticsLoggerBatchPeriodMilliseconds
        {
            get { return _analyticsLoggerBatchPeriodMilliseconds; }
        }

        public string AnalyticsRedisConnectionString
        {
            get { return _analyticsRedisConnectionString; }
        }

        public string AnalyticsRedisListId
        {
            get { return _analyticsRedisListId; }
        }

        #region Private Methods

        /// <summary>
        /// A missing, unreadable or unparsable value leaves result false, so the analytics logger
        /// is off unless the setting says true.
        /// </summary>
        private static bool GetAnalyticsLoggerEnabled()
        {
            Boolean result;
            Boolean.TryParse(GetConfigurationSetting("Analytics.Logger.Enabled"), out result);
            return result;
        }

        /// <summary>
        /// Falls back to 100 only when the value is missing or not an integer; zero or a negative
        /// value is returned as parsed.
        /// </summary>
        private static int GetAnalyticsLoggerMessageQueueBatchsize()
        {
            int analyticsLoggerMessageQueueBatchsize;
            if (!Int32.TryParse(GetConfigurationSetting("Analytics.Logger.MessageQueueBatchSize"), out analyticsLoggerMessageQueueBatchsize))
            {
                analyticsLoggerMessageQueueBatchsize = 100;
            }

            return analyticsLoggerMessageQueueBatchsize;
        }

        /// <summary>
        /// An empty or non-numeric value gives 50, while a value of 200 gives 200.
        /// </summary>
        private static int GetAnalyticsLoggerBatchPeriodMilliseconds()
        {
            int analyticsLoggerBatchPeriodMilliseconds;
            if (!Int32.TryParse(GetConfigurationSetting("Analytics.Logger.BatchPeriodMilliSeconds"),
                out analyticsLoggerBatchPeriodMilliseconds))
            {
                analyticsLoggerBatchPeriodMilliseconds = 50;
            }

            return analyticsLoggerBatchPeriodMilliseconds;
        }

        /// <summary>
        /// Null becomes an empty string, so this value and the list id below are never null, though
        /// either may be empty.
        /// </summary>
        private static string GetAnalyticsRedisConnectionString()
        {
            return GetConfigurationSetting("Analytics.Redis.ConnectionString") ?? String.Empty;
        }

        private static string GetAnalyticsRedisListId()
        {
            return GetConfigurationSetting("Analytics.Redis.ListId") ?? String.Empty;
        }

        /// <summary>
        /// Any value that parses as a long is kept, so 250 gives 250; a missing or non-numeric
        /// value yields -1.
        /// </summary>
        private static long GetOAuthCheckAccessElapsedTimeThresholdMs()
        {
            long analyticsOAuthCheckAccessElapsedTimeThresholdMs;
            if (!long.TryParse(GetConfigurationSetting("Analytics.OAuthCheckAccess.ElapsedTimeThresholdMs"),
                out analyticsOAuthCheckAccessElapsedTimeThresholdMs))
            {
                analyticsOAuthCheckAccessElapsedTimeThresholdMs = -1;
            }

            return analyticsOAuthCheckAccessElapsedTimeThresholdMs;
        }

        #endregion
    }
}
