/*
 * Declares no members, so it places no requirements on implementers.
 */
namespace VALNEVIK.Huxley.Cloud.Configuration
{
    public interface IEventHubConfiguration
    {
    }
}
