/*
 * Records a tracked property's successive values as BSON byte arrays. Each MemorizeCurrentState
 * call reads the current value through the property chain and appends its encoding, using the
 * serializer settings given at construction, which may be null.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Json;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ZenmeTix.MonteCarlo
{
    internal class BsonEncodedTrialMemento<TInstance, TProperty>
        : IBsonEncodedTrialMemento where TInstance : class
    {

        private readonly JsonSerializerSettings serializerSettings;

        public BsonEncodedTrialMemento(ITrackedProperty property, JsonSerializerSettings serializerSettings = null, int? capacity = null)
        {
            // Capacity only presizes the list and does not cap how many snapshots can be added.
            EncodedTrialData = capacity.HasValue ? new List<byte[]>(capacity.Value) : new List<byte[]>();
            Property = property;
            this.serializerSettings = serializerSettings;
        }

        public IList<byte[]> EncodedTrialData { get; protected set; }

        [JsonIgnore]
        public TProperty Value
        {
            get
            {
                if (!Reflection.TryGetValueForPropertyChain<TProperty>(
                        out TProperty r,
                        Property.Instance,
                        Property.PropertyExpression.GetExpressionChain()))
                {
                    // If the property chain can't be resolved, the default of TProperty is
                    // returned, and that default is what gets encoded.
                    return default;
                }
                return r;
            }
        }

        public ITrackedProperty Property { get; }
        public void MemorizeCurrentState()
        {
            EncodedTrialData.Add(Value.ToBson(serializerSettings));
        }
    }
}
