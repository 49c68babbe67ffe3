/*
 * Contract for an HTTP response cache: decide whether a request and response pair may be stored,
 * look up a stored response, and store one.
 */
using Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions
{
    internal interface IHttpCache
    {
        bool IsCacheable(HttpRequestMessage request, HttpResponseMessage response);
        Task<HttpResponseMessage?> GetAsync(HttpRequestMessage request, CancellationToken cancellationToken);
        Task SetAsync(HttpRequestMessage request, HttpResponseMessage response, CancellationToken cancellationToken);
    }
}
