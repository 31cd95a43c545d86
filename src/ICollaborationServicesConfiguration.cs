/*
 * Declares no members, so any class can implement it without adding code.
 */
namespace VALNEVIK.Huxley.Cloud.Configuration
{
    public interface ICollaborationServicesConfiguration
    {
    }
}
