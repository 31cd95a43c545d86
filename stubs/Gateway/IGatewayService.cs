// Stand-in for the gateway service's contract, whose own operations are not in this project:
// one operation that echoes its input, so a caller can see that a call reached the host.
using System.ServiceModel;

namespace VALNEVIK.Huxley.Service.Gateway.API
{
    [ServiceContract]
    public interface IGatewayService
    {
        [OperationContract]
        string Echo(string text);
    }
}
