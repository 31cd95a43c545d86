// Stand-in for the library access server's interface: only the two calls the server makes.
namespace VALNEVIK.Huxley.ServiceModel.Server.LibraryAccess
{
    public interface ILibraryAccessServer
    {
        void Start();

        void Stop();
    }
}
