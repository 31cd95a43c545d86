// Stand-in for the gateway service: answers Echo with its input.
using VALNEVIK.Huxley.Service.Gateway.API;

namespace VALNEVIK.Huxley.Service.Gateway.Service
{
    public class GatewayService : IGatewayService
    {
        public string Echo(string text)
        {
            return text;
        }
    }
}
