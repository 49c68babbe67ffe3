/*
 * Serializable snapshot of a request that Convert rebuilds into a new HttpRequestMessage when a
 * cached response is restored, so the restored response carries its request details again.
 */
namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models
{
    internal class CacheHttpRequestMessage
    {
        public HttpMethod Method { get; init; } = HttpMethod.Get;
        public Uri? RequestUri { get; init; }
        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> Headers { get; init; } = Array.Empty<KeyValuePair<string, IEnumerable<string>>>();
        public IDictionary<string, object?> Options { get; init; } = new Dictionary<string, object?>();
        /// <summary>
        /// The default of 0.0 is used only when no version was stored.
        /// </summary>
        public Version Version { get; init; } = new Version();
        public HttpVersionPolicy VersionPolicy { get; init; }


        public HttpRequestMessage Convert()
        {
            var message = new HttpRequestMessage()
            {
                Method = this.Method,
                RequestUri = this.RequestUri,
                Version = this.Version,
                VersionPolicy = this.VersionPolicy,
            };

            foreach (KeyValuePair<string, IEnumerable<string>> kvp in this.Headers)
            {
                message.Headers.Add(kvp.Key, kvp.Value);
            }

            // Each option is set under an object-typed key of the same name, so restored values
            // are read back under that name as type object.
            foreach (KeyValuePair<string, object?> kvp in this.Options)
            {
                HttpRequestOptionsKey<object?> k = new(kvp.Key);
                message.Options.Set(k, kvp.Value);
            }

            return message;
        }
    }
}
