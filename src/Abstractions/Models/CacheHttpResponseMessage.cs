/*
 * Captures a response as plain properties that the JSON serializer can write and read, and
 * rebuilds an equivalent response from them. Build copies the status, headers, version, reason
 * phrase, trailing headers, body bytes and a request snapshot without its Authorization and
 * Proxy-Authorization headers. Convert reverses this and puts the bytes into a ByteArrayContent.
 */
using System.Net;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models
{
    /// <summary>
    /// This holds the status, the headers, the body as bytes and a request snapshot, in a form
    /// Newtonsoft can round-trip.
    /// </summary>
    internal class CacheHttpResponseMessage
    {
        /// <summary>
        /// The defaults give an empty 200 response, so an object that the JSON leaves partly filled
        /// still converts.
        /// </summary>
        public CacheHttpResponseMessage()
        {
            StatusCode = HttpStatusCode.OK;
            Headers = Array.Empty<KeyValuePair<string, IEnumerable<string>>>();
            Version = new Version();
            ReasonPhrase = null;
            TrailingHeaders = Array.Empty<KeyValuePair<string, IEnumerable<string>>>();
            Content = Array.Empty<byte>();
            ContentHeaders = Array.Empty<KeyValuePair<string, IEnumerable<string>>>();
            RequestMessage = null;
        }

        public HttpStatusCode StatusCode { get; set; }
        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> Headers { get; set; }
        public Version Version { get; set; }
        public string? ReasonPhrase { get; set; }
        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> TrailingHeaders { get; set; }
        public byte[] Content { get; set; }
        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> ContentHeaders { get; set; }
        public CacheHttpRequestMessage? RequestMessage { get; set; }

        /// <summary>
        /// The header properties hold the live collections rather than copies, and the Where filter
        /// is deferred, so their values are read when the container is serialized, which SetAsync
        /// does right after building. The response's RequestMessage must be set, or its dereference
        /// throws.
        /// </summary>
        internal static CacheHttpResponseMessage Build(HttpResponseMessage response, byte[] content) => new()
        {
            StatusCode = response.StatusCode,
            Headers = response.Headers,
            Version = response.Version,
            ReasonPhrase = response.ReasonPhrase,
            TrailingHeaders = response.TrailingHeaders,
            Content = content,
            ContentHeaders = response.Content.Headers,
            RequestMessage = new CacheHttpRequestMessage()
            {
                Method = response.RequestMessage!.Method,
                Headers = response.RequestMessage!.Headers.Where(h => h.Key is not ("Authorization" or "Proxy-Authorization")),
                Options = response.RequestMessage!.Options,
                Version = response.RequestMessage!.Version,
                RequestUri = response.RequestMessage!.RequestUri,
                VersionPolicy = response.RequestMessage!.VersionPolicy,
            },
        };

        internal HttpResponseMessage Convert()
        {
            var message = new HttpResponseMessage(this.StatusCode);

            foreach (KeyValuePair<string, IEnumerable<string>> kvp in this.Headers)
            {
                message.Headers.Add(kvp.Key, kvp.Value);
            }

            message.Version = this.Version;
            message.ReasonPhrase = this.ReasonPhrase;

            foreach (KeyValuePair<string, IEnumerable<string>> kvp in this.TrailingHeaders)
            {
                message.TrailingHeaders.Add(kvp.Key, kvp.Value);
            }

            // A missing request snapshot leaves RequestMessage null.
            message.RequestMessage = this.RequestMessage?.Convert();

            // The stored bytes become the body, so reading the restored content gives exactly what
            // was cached.
            var content = new ByteArrayContent(this.Content);
            foreach (KeyValuePair<string, IEnumerable<string>> kvp in this.ContentHeaders)
            {
                // Headers the new content already holds are skipped, so none is added twice.
                if (!content.Headers.Contains(kvp.Key))
                {
                    content.Headers.Add(kvp.Key, kvp.Value);
                }
            }

            message.Content = content;

            return message;
        }
    }
}
