/*
 * Implements ISerializer by passing the text to JsonConvert.DeserializeObject for the requested
 * type.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class MyJsonSerializer : ISerializer
    {
        public T DeserializeObject<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
