/*
 * Newtonsoft converter that reads a field sent either as an array or as a single value into a T[].
 * For example, [1,2] becomes a two-element array and 5 becomes [5].
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Valkyrie.WebApiProvider.Helpers
{
    public class ObjectToArrayConverter<T> : CustomCreationConverter<T[]>
    {
        public override T[] Create(Type objectType)
        {
            return new T[0];
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                return serializer.Deserialize(reader, objectType);
            }
            else
            {
                // Any non-array token lands here, a JSON null included, and becomes a one-element
                // array; null gives one default(T).
                T result = serializer.Deserialize<T>(reader);
                return new T[] { result };
            }
        }
    }
}
