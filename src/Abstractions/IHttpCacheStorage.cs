/*
 * Keyed byte storage for cached responses, where loading may give null when nothing is stored.
 */
using Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions
{
    internal interface IHttpCacheStorage
    {
        Task<byte[]?> LoadAsync(CacheKey key, CancellationToken cancellationToken);
        Task SaveAsync(CacheKey key, byte[] bytes, CancellationToken cancellationToken);
    }
}
