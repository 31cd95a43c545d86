// The server names this namespace in a using; none of its types is used here.
namespace VALNEVIK.Huxley.API.Contracts
{
}
