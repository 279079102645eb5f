using ZenmeTix.Json;
using ZenmeTix.TinyIoC;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics
{
    public class Serializer : JsonSerializer
    {
        public Serializer() : this(null) { }

        /// <summary>
        /// With a null container, the parameterless constructor still installs a fresh resolver.
        /// </summary>
        public Serializer(TinyIoCContainer container)
        {
            // Contract Resolver is a static instance shared among all instances of JsonSerializers. Do not modify the IoCContractResolver on base Serializer
            this.ContractResolver = new IoCContractResolver(container);
            this.Formatting = Formatting.Indented;
            // Null members are left out of the JSON, so they come back with their constructor
            // defaults on load.
            this.NullValueHandling = NullValueHandling.Ignore;
        }
    }
}
