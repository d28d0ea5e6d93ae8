/*
 * Flattens any request object into form fields by round-tripping it through JSON. The JsonProperty
 * names therefore become the field names that WebClient and the multipart helper post.
 */
namespace Valkyrie.WebApiProvider.Extensions
{
    using System.Collections.Specialized;
    using Newtonsoft.Json;

    public static class NameValueCollectionExt
    {
        public static NameValueCollection ToNameValueCollection(this object obj)
        {
            // A null object serializes to JSON null, which gives a null dictionary and an
            // exception on Count. Nested arrays or objects stay JSON tokens, and their ToString
            // yields their JSON text.
            var dictionary = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(JsonConvert.SerializeObject(obj));
            var nameValueCollection = new NameValueCollection(dictionary.Count);

            foreach (var keyValuePair in dictionary)
            {
                var stringValue = string.Empty;
                // Null values become empty strings, so the field is still posted.
                if (keyValuePair.Value != null)
                {
                    stringValue = keyValuePair.Value.ToString();
                }

                nameValueCollection.Add(keyValuePair.Key, stringValue);
            }

            return nameValueCollection;
        }
    }
}
