/*
 * Turns a cache container into bytes for storage and back again, where reading may give null.
 */
using Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions
{
    internal interface IHttpMessagesConverter
    {
        byte[] Serialize(CacheContainer container, CancellationToken cancellationToken);
        CacheContainer? Deserialize(byte[] bytes);
    }
}
