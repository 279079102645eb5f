using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZenmeTix
{
    /// <summary>
    /// Serializable dictionary mapping a product into a unit of measurement.
    /// </summary>
    [Serializable]
    public class ProductToUnitOfMeasurementMap : 
        Dictionary<Product, UnitOfMeasurement>, IProductToUnitOfMeasurementMap
    {
        /// <summary>
        /// This is the only declared constructor, so instances come only from deserialization or
        /// derived classes.
        /// </summary>
        protected ProductToUnitOfMeasurementMap(SerializationInfo serializationInfo, 
                                                StreamingContext streamingContext) 
            : base(serializationInfo, streamingContext) { }
    }
}
