using Tallenix.Libraries.CSharp.RequestsCaching.Abstractions;

using IO = System.IO;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Implementations.Storages
{
    internal class HttpCacheStorageOnDisk : IHttpCacheStorage
    {
        private readonly string _root;

        /// <summary>
        /// The root is relative to the process's current working directory, not the application's
        /// base directory.
        /// </summary>
        public HttpCacheStorageOnDisk()
        {
            _root = "./responses/";
        }

        async Task<byte[]?> IHttpCacheStorage.LoadAsync(Abstractions.Models.CacheKey key, CancellationToken cancellationToken)
        {
            string path = PreparePath(key);

            // A missing file is a cache miss. There is no expiry, so once a file is written it
            // serves every later identical request.
            if (!IO.File.Exists(path))
            {
                return null;
            }

            return await IO.File.ReadAllBytesAsync(path, cancellationToken);
        }

        async Task IHttpCacheStorage.SaveAsync(Abstractions.Models.CacheKey key, byte[] bytes, CancellationToken cancellationToken)
        {
            string path = PreparePath(key);
            string temporary = IO.Path.Combine(_root, IO.Path.GetRandomFileName());
            // The bytes go to a file of their own that then replaces any existing file for the key,
            // so a reader sees a whole file and concurrent writers of one key don't collide.
            try
            {
                await IO.File.WriteAllBytesAsync(temporary, bytes, cancellationToken);
                IO.File.Move(temporary, path, true);
            }
            catch (IO.PathTooLongException)
            {
                // A key longer than the file system allows is not stored, and the response is
                // still returned.
                IO.File.Delete(temporary);
            }
        }

        private string PreparePath(Abstractions.Models.CacheKey key)
        {
            // The directory is created on every call because the root may have been deleted while
            // the process runs.
            _ = IO.Directory.CreateDirectory(_root);
            return IO.Path.Combine(_root, key.Raw);
        }
    }
}
