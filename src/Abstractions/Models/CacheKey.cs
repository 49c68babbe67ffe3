/*
 * Wraps the text that names one cache entry in storage.
 */
namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models
{
    internal struct CacheKey
    {
        public CacheKey(string raw)
        {
            Raw = raw;
        }

        public string Raw { get; }
    }
}
