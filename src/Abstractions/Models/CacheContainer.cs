/*
 * Pairs a cache key with a serializable snapshot of a response. The parameterless constructor lets
 * the JSON deserializer fill the properties, and BuildResponse turns the snapshot back into a live
 * response message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models
{
    internal class CacheContainer
    {
        public CacheContainer()
        {
            this.Key = default;
            this.Response = null!;
        }

        public CacheContainer(CacheKey key, HttpResponseMessage response, byte[] content)
        {
            this.Key = key;
            this.Response = CacheHttpResponseMessage.Build(response, content);
        }

        public CacheKey Key { get; set; }
        public CacheHttpResponseMessage Response { get; set; }

        internal HttpResponseMessage? BuildResponse() => Response?.Convert();
    }
}
