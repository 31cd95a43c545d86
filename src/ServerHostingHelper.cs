/*
 * Holds a settable, process-wide base address with a localhost default, which the host factory
 * puts in front of each service name.
 */
namespace VALNEVIK.Huxley.ServiceModel.Server.ServiceHost
{
    public static class ServerHostingHelper
    {
        private static string _baseServerAddress = "http://localhost:8080/";

        public static string BaseServerAddress
        {
            get { return _baseServerAddress; }
            // Keep the trailing slash, because the factory appends the type name directly.
            set { _baseServerAddress = value; }
        }
    }
}
