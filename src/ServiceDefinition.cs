using System;

namespace VALNEVIK.Huxley.API.Configuration
{
    /// <summary>
    /// Pairs a service contract with the type that implements it.
    /// </summary>
    public class ServiceDefinition
    {
        public ServiceDefinition(Type contractType, Type implementationType)
        {
            ContractType = contractType;
            ImplementationType = implementationType;
        }

        public Type ContractType { get; private set; }

        public Type ImplementationType { get; private set; }
    }
}
