using Microsoft.Extensions.DependencyInjection;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Example
{
    /// <summary>
    /// GETs each URL given on the command line through a client with requests caching, and prints
    /// the status code, the Content-Type and the body. A second run answers from ./responses/.
    /// </summary>
    internal static class Program
    {
        private static async Task Main(string[] args)
        {
            var services = new ServiceCollection();
            services.AddHttpClient("example").AddRequestsCaching();

            using ServiceProvider provider = services.BuildServiceProvider();
            HttpClient client = provider.GetRequiredService<IHttpClientFactory>().CreateClient("example");

            foreach (string url in args)
            {
                using HttpResponseMessage response = await client.GetAsync(url);
                Console.WriteLine($"{url}: {(int)response.StatusCode} {response.ReasonPhrase}");
                Console.WriteLine($"Content-Type: {response.Content.Headers.ContentType}");
                Console.WriteLine(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
