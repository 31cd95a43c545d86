// Stand-in for the library access server, whose service is not in this project: it only logs its
// start and stop with its version.
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.ServiceModel.Server.LibraryAccess
{
    public class LibraryAccessServer : ILibraryAccessServer
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _version;

        public LibraryAccessServer(string version)
        {
            _version = version;
        }

        public void Start()
        {
            Logger.Information("Library access server {0} started", _version);
        }

        public void Stop()
        {
            Logger.Information("Library access server {0} stopped", _version);
        }
    }
}
