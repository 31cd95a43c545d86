/*
 * Checks the values that the self-host service and cloud configuration classes expose, including
 * their results for missing or invalid settings. It also checks that the cloud configuration posts
 * to Splunk and carries the same analytics values.
 */
using System;
using Xunit;

namespace VALNEVIK.Huxley.Server.Common.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ServiceConfigurationReadsSettingsAndFallsBackOnMissingOrInvalidOnes()
        {
            var configuration = new HuxleySelfHostServiceConfiguration();

            Assert.Equal("http://localhost/activation", configuration.ActivationServiceUrl);
            Assert.True(configuration.RunNewStack);
            Assert.True(configuration.AnalyticsLoggerEnabled);
            // A zero interval is the expected result here, not a positive expiry, so a change in
            // how this value is read breaks this assertion.
            Assert.Equal(TimeSpan.Zero, configuration.LoginSessionExpiryInterval);
            Assert.Equal(TimeSpan.FromSeconds(100), configuration.TrinityRequestTimeout);
            Assert.Equal(2, configuration.ServicePointConnectionLimit);
            Assert.Equal(100, configuration.AnalyticsLoggerMessageQueueBatchsize);
            Assert.Equal(50, configuration.AnalyticsLoggerBatchPeriodMilliseconds);
            Assert.Equal(string.Empty, configuration.AnalyticsRedisConnectionString);
            Assert.Equal(string.Empty, configuration.AnalyticsRedisListId);
            // The threshold is pinned at exactly -1, so any change in how it is derived must be
            // matched here.
            Assert.Equal(-1, configuration.AnalyticsOAuthCheckAccessElapsedTimeThresholdMs);
        }

        [Fact]
        public void CloudConfigurationPostsToSplunkAndHandsOnTheAnalyticsSettings()
        {
            var configuration = new HuxleySelfHostCloudConfiguration();

            // The analytics values asserted below equal those in the service test above, so the
            // two classes must agree on them.
            Assert.True(configuration.PostToSplunk);
            Assert.True(configuration.AnalyticsLoggerEnabled);
            Assert.Equal(100, configuration.AnalyticsLoggerMessageQueueBatchsize);
            Assert.Equal(50, configuration.AnalyticsLoggerBatchPeriodMilliseconds);
            Assert.Equal(string.Empty, configuration.AnalyticsRedisConnectionString);
            Assert.Equal(string.Empty, configuration.AnalyticsRedisListId);
        }
    }
}
