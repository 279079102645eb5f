using System;
using Newtonsoft.Json.Serialization;
using ZenmeTix.TinyIoC;

namespace ZenmeTix.Json
{
    /// <summary>
    /// Lets Json.NET create interface and abstract types that the container can resolve, e.g. an
    /// INoteCollection property is filled with the registered NoteCollection.
    /// </summary>
    public class IoCContractResolver : DefaultContractResolver
    {
        private readonly TinyIoCContainer _container;

        public IoCContractResolver(TinyIoCContainer container)
        {
            _container = container;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            if (_container != null
                && (objectType.IsInterface || objectType.IsAbstract)
                && _container.CanResolve(objectType))
            {
                // The contract of the type the container builds, so its own members (also the
                // non-public ones marked [JsonProperty]) are read and written.
                var contract = base.CreateContract(_container.Resolve(objectType).GetType());
                // A list is filled from the JSON, so it starts empty as its own parameterless
                // constructor builds it (the container builds CorrelationList(ICorrelation), seeded).
                if (contract is JsonArrayContract) return contract;
                contract.DefaultCreator = () => _container.Resolve(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }

            return base.CreateContract(objectType);
        }
    }
}
