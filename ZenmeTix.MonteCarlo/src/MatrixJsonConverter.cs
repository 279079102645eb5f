/*
 * Stores a MathNet double matrix in JSON as an array of row arrays and rebuilds a dense matrix
 * from one, e.g. [[1,0.5],[0.5,1]] for a 2×2 correlation matrix.
 */
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Formats MathNet matricies using Json
    /// </summary>
    public class MatrixJsonConverter : JsonConverter
    {
        public override bool CanWrite => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var matrix = value as Matrix<double>;
            // Values that are not double matrices write nothing.
            if (matrix == null)
                return;

            serializer.Serialize(writer, matrix.ToRowArrays());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                double[][] data = JArray.Load(reader).ToObject<double[][]>();
                return Matrix<double>.Build.DenseOfRowArrays(data);
            }
            // Tokens other than an array start read as null.
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Matrix<double>).IsAssignableFrom(objectType);
        }
    }
}
