/*
 * Read-only analytics logger settings: an on switch, the batch size, the batch period in
 * milliseconds, and a Redis connection string and list id.
 */
namespace VALNEVIK.Huxley.Cloud.Configuration
{
    public interface IHuxleyServicesConfiguration
    {
        bool AnalyticsLoggerEnabled { get; }

        int AnalyticsLoggerMessageQueueBatchsize { get; }

        int AnalyticsLoggerBatchPeriodMilliseconds { get; }

        string AnalyticsRedisConnectionString { get; }

        string AnalyticsRedisListId { get; }
    }
}
