namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models
{
    /// <summary>
    /// No code here reads this value. Content is always stored as bytes.
    /// </summary>
    internal enum CacheHttpResponseType
    {
        String,
        ByteArray,
    }
}
