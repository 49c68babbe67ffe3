/*
 * Registers a response cache on an HTTP client's handler pipeline and implements that cache. The
 * handler checks the cache before each request and returns a stored response on a hit. Otherwise
 * it sends the request and stores GET responses that have success codes. The cache derives a
 * file-safe key from the method and URI, serializes the response through the converter and hands
 * the bytes to the storage.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

using Tallenix.Libraries.CSharp.RequestsCaching.Abstractions;
using Tallenix.Libraries.CSharp.RequestsCaching.Implementations;
using Tallenix.Libraries.CSharp.RequestsCaching.Implementations.Converters;
using Tallenix.Libraries.CSharp.RequestsCaching.Implementations.Storages;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class Injections
    {
        public static void AddRequestsCaching(this IHttpClientBuilder clientBuilder)
        {
            // The handler type is added to this client's chain here, and the registrations below
            // let it be resolved together with its cache dependency.
            clientBuilder.AddHttpMessageHandler<HttpCacheHandler>();

            IServiceCollection services = clientBuilder.Services;

            // Transient registrations give each resolved handler its own cache, storage and
            // converter.
            services.AddTransient<IHttpCache, HttpCache>();
            services.AddTransient<IHttpCacheStorage, HttpCacheStorageOnDisk>();
            services.AddTransient<IHttpMessagesConverter, HttpMessagesConverter>();
            services.AddScoped<HttpCacheHandler>();
        }
    }
}

namespace Tallenix.Libraries.CSharp.RequestsCaching.Implementations
{
    internal class HttpCache : IHttpCache
    {
        private readonly IHttpMessagesConverter _converter;
        private readonly IHttpCacheStorage _storage;

        public HttpCache(
            IHttpMessagesConverter converter,
            IHttpCacheStorage storage
        )
        {
            _converter = converter;
            _storage = storage;
        }

        /// <summary>
        /// Only GET results with a success status code are stored, so an error is asked for again
        /// by the next identical request.
        /// </summary>
        bool IHttpCache.IsCacheable(HttpRequestMessage request, HttpResponseMessage response)
        {
            if (request.Method != HttpMethod.Get)
            {
                return false;
            }

            return response.IsSuccessStatusCode;
        }

        async Task<HttpResponseMessage?> IHttpCache.GetAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Abstractions.Models.CacheKey key = PrepareKey(request);
            byte[] bytes = await _storage.LoadAsync(key, cancellationToken);

            // A missing entry or an empty one counts as a miss, and the request is then sent
            // onward.
            if (bytes.IsNullOrEmpty())
            {
                return null;
            }

            Abstractions.Models.CacheContainer? container = _converter.Deserialize(bytes);

            // A stored JSON null or a missing response snapshot also ends as null, which is a
            // miss.
            return container?.BuildResponse();
        }

        async Task IHttpCache.SetAsync(HttpRequestMessage request, HttpResponseMessage response, CancellationToken cancellationToken)
        {
            Abstractions.Models.CacheKey key = PrepareKey(request);
            Abstractions.Models.CacheContainer prepared = await PrepareAsync(response);
            byte[] bytes = _converter.Serialize(prepared, cancellationToken);

            await _storage.SaveAsync(key, bytes, cancellationToken);
        }

        private static Abstractions.Models.CacheKey PrepareKey(HttpRequestMessage message)
        {
            string uri = $"{message.Method}:{message.RequestUri}";
            string filename = System.Text.RegularExpressions.Regex.Replace(uri, @"[^0-9a-zA-Z\._]", "~");
            return new Abstractions.Models.CacheKey(filename);
        }

        private static async Task<Abstractions.Models.CacheContainer> PrepareAsync(HttpResponseMessage response)
        {
            // The key here is recomputed from the response's own request, which must not be null.
            Abstractions.Models.CacheKey key = PrepareKey(response.RequestMessage!);
            // The body is read fully into memory so it can be stored as bytes.
            byte[] content = await response.Content.ReadAsByteArrayAsync();
            return new Abstractions.Models.CacheContainer(key, response, content);
        }
    }

    internal class HttpCacheHandler : DelegatingHandler
    {
        private readonly IHttpCache _cache;

        public HttpCacheHandler(
            IHttpCache cache)
        {
            _cache = cache;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage? cachedResponse = await _cache.GetAsync(request, cancellationToken);

            if (cachedResponse != null)
            {
                return cachedResponse;
            }

            // The request reaches the next handler only on a miss.
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            if (_cache.IsCacheable(request, response))
            {
                // Storing finishes before the response is returned to the caller.
                await _cache.SetAsync(request, response, cancellationToken);
            }

            return response;
        }
    }
}
