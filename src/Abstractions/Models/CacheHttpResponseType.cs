namespace Tallenix.Libraries.CSharp.RequestsCaching.Abstractions.Models
{
    /// <summary>
    /// No code here reads this value, and content is always stored as a string.
    /// </summary>
    internal enum CacheHttpResponseType
    {
        String,
        ByteArray,
    }
}
