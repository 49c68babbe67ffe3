/*
 * Stores cache containers as UTF-8 encoded JSON text through Newtonsoft.Json, with the body bytes
 * written as a base64 string, and reads them back the same way.
 */
using System.Text;
using Newtonsoft.Json;

using Tallenix.Libraries.CSharp.RequestsCaching.Abstractions;
using Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Implementations.Converters
{
    internal class HttpMessagesConverter : IHttpMessagesConverter
    {
        private readonly Encoding _encoding;

        public HttpMessagesConverter()
        {
            _encoding = Encoding.UTF8;
        }

        byte[] IHttpMessagesConverter.Serialize(CacheContainer container, CancellationToken cancellationToken)
        {
            string serialized = JsonConvert.SerializeObject(container);
            return _encoding.GetBytes(serialized);
        }

        CacheContainer? IHttpMessagesConverter.Deserialize(byte[] bytes)
        {
            string serialized = _encoding.GetString(bytes);
            // A stored JSON null gives a null container, which the cache treats as a miss.
            return JsonConvert.DeserializeObject<CacheContainer>(serialized);
        }
    }
}
