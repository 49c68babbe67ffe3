/*
 * Exercises AddRequestsCaching end to end. Each test builds clients through a fresh service
 * collection whose primary handler is one shared CountingServer, so the server's Received list
 * shows exactly which requests got past the cache. PrepareStoredFile clears or seeds files in
 * ./responses/ first, so results do not depend on earlier runs. The tests expect a successful GET
 * to be written to disk and replayed by a new client with its status, reason, version, headers and
 * body. Error answers, overlong keys, empty or null files and POSTs are expected to reach the
 * server every time.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tallenix.Libraries.CSharp.RequestsCaching.Tests
{
    /// <summary>
    /// Goes through AddRequestsCaching as a caller does. The primary handler stands for the server:
    /// it records each request that reaches it and answers with what the test gave it. Stored files
    /// land in ./responses/ of the test run's working directory.
    /// </summary>
    public class RequestsCachingTests
    {
        private const string ClientName = "cached";

        [Fact]
        public async Task GetIsStoredAndReplayedFromDiskInALaterRun()
        {
            var json = new Uri("http://cache.test/stored/page.json?id=1");
            var image = new Uri("http://cache.test/stored/image.png");
            byte[] imageBytes = { 0x89, 0x50, 0x4E, 0x47, 0xFF, 0x00, 0xC3, 0x28 };
            string jsonFile = PrepareStoredFile("GET~http~~~cache.test~stored~page.json~id~1", null);
            // The returned path is not needed; the call only removes any file left for the image,
            // so the first run must reach the server.
            PrepareStoredFile("GET~http~~~cache.test~stored~image.png", null);
            var server = new CountingServer(request => request.RequestUri == json
                ? Answer(HttpStatusCode.OK, "Fine", "{\"a\":1}", "application/json", "json")
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(imageBytes) });

            HttpClient firstRun = CreateClient(server);
            // Set so the assert below can check that the Authorization value is kept out of the
            // stored file.
            firstRun.DefaultRequestHeaders.Authorization = new("Bearer", "secret-token");
            Assert.Equal("{\"a\":1}", await firstRun.GetStringAsync(json));
            Assert.Equal(imageBytes, await firstRun.GetByteArrayAsync(image));
            Assert.DoesNotContain("secret-token", File.ReadAllText(jsonFile));

            // This second provider and client share only ./responses/ and the server with the
            // first, so anything answered without reaching the server came from disk.
            HttpClient laterRun = CreateClient(server);
            HttpResponseMessage replayedJson = await laterRun.GetAsync(json);
            byte[] replayedImage = await laterRun.GetByteArrayAsync(image);

            // Each URL reached the server once, during the first run, so both answers of the later
            // run were replayed.
            Assert.Equal(new[] { json, image }, server.Received);
            Assert.Equal(HttpStatusCode.OK, replayedJson.StatusCode);
            Assert.Equal("Fine", replayedJson.ReasonPhrase);
            // Answer sets 2.0 while HttpResponseMessage defaults to 1.1, so this shows the version
            // was kept in storage.
            Assert.Equal(HttpVersion.Version20, replayedJson.Version);
            Assert.Equal(json, replayedJson.RequestMessage!.RequestUri);
            Assert.Equal("{\"a\":1}", await replayedJson.Content.ReadAsStringAsync());
            Assert.Equal("json", replayedJson.Headers.GetValues("X-Origin").Single());
            // StringContent with UTF8 adds the charset parameter, and the replay must keep the
            // whole header value.
            Assert.Equal("application/json; charset=utf-8", replayedJson.Content.Headers.ContentType!.ToString());
            Assert.Equal(imageBytes, replayedImage);
        }

        [Fact]
        public async Task GetWithAnErrorOrAnOverlongKeyIsNotStoredAndStillAnswers()
        {
            var missing = new Uri("http://cache.test/unstored/missing");
            // The 300 extra characters make a key the cache is expected not to store, yet the
            // request must still be answered.
            var overlong = new Uri("http://cache.test/unstored/page?q=" + new string('q', 300));
            string missingFile = PrepareStoredFile("GET~http~~~cache.test~unstored~missing", null);
            var server = new CountingServer(request => request.RequestUri == missing
                ? Answer(HttpStatusCode.NotFound, "Not Here", "<p>gone</p>", "text/html", "html")
                : Answer(HttpStatusCode.OK, "OK", "long", "text/plain", "server"));

            HttpClient client = CreateClient(server);
            HttpResponseMessage firstMissing = await client.GetAsync(missing);
            Assert.Equal("<p>gone</p>", await firstMissing.Content.ReadAsStringAsync());
            // A 404 leaves no file, so the second GET below reaches the server again.
            Assert.False(File.Exists(missingFile));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(missing)).StatusCode);
            Assert.Equal("long", await client.GetStringAsync(overlong));

            Assert.Equal(new[] { missing, missing, overlong }, server.Received);
        }

        [Fact]
        public async Task EmptyOrNullStoredFileIsAMiss()
        {
            var empty = new Uri("http://cache.test/miss/empty");
            var jsonNull = new Uri("http://cache.test/miss/null");
            // An empty file and one holding the JSON literal null must both count as misses and
            // fall through to the server.
            PrepareStoredFile("GET~http~~~cache.test~miss~empty", string.Empty);
            PrepareStoredFile("GET~http~~~cache.test~miss~null", "null");
            var server = new CountingServer(request => Answer(HttpStatusCode.OK, "OK", "fresh", "text/plain", "server"));

            HttpClient client = CreateClient(server);

            Assert.Equal("fresh", await client.GetStringAsync(empty));
            Assert.Equal("fresh", await client.GetStringAsync(jsonNull));
            Assert.Equal(new[] { empty, jsonNull }, server.Received);
        }

        [Fact]
        public async Task PostPassesThroughEveryTimeAndIsNotStored()
        {
            var posted = new Uri("http://cache.test/posted");
            string postFile = PrepareStoredFile("POST~http~~~cache.test~posted", null);
            var server = new CountingServer(request => Answer(HttpStatusCode.Created, "Created", "made", "text/plain", "server"));

            // Separate clients are used, so the second POST would skip the server only if an
            // answer had been stored.
            await CreateClient(server).PostAsync(posted, new StringContent("one"));
            await CreateClient(server).PostAsync(posted, new StringContent("two"));

            Assert.Equal(new[] { posted, posted }, server.Received);
            Assert.False(File.Exists(postFile));
        }

        private static HttpClient CreateClient(CountingServer server)
        {
            var services = new ServiceCollection();
            IHttpClientBuilder builder = services.AddHttpClient(ClientName)
                .ConfigurePrimaryHttpMessageHandler(() => server);
            builder.AddRequestsCaching();

            return services.BuildServiceProvider()
                .GetRequiredService<IHttpClientFactory>()
                .CreateClient(ClientName);
        }

        /// <summary>
        /// Deletes what an earlier test run stored under the key, then writes the given content
        /// there, if any.
        /// </summary>
        private static string PrepareStoredFile(string key, string? content)
        {
            // CreateDirectory also returns an existing directory, and the path is relative to the
            // working directory, where the cache is expected to write.
            string path = Path.Combine(Directory.CreateDirectory("responses").FullName, key);
            File.Delete(path);

            // Null leaves no file at all, while string.Empty writes an empty one; the tests use
            // both.
            if (content != null)
            {
                File.WriteAllText(path, content);
            }

            return path;
        }

        private static HttpResponseMessage Answer(HttpStatusCode status, string reason, string body, string mediaType, string origin)
        {
            var response = new HttpResponseMessage(status)
            {
                Version = HttpVersion.Version20,
                ReasonPhrase = reason,
                Content = new StringContent(body, System.Text.Encoding.UTF8, mediaType),
            };
            // A response header lets the replay assert show that headers outside the content
            // survive storage.
            response.Headers.Add("X-Origin", origin);
            return response;
        }

        private class CountingServer : HttpMessageHandler
        {
            private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;

            public CountingServer(Func<HttpRequestMessage, HttpResponseMessage> answer)
            {
                _answer = answer;
            }

            /// <summary>
            /// Holds request URIs in arrival order; the asserts compare whole sequences, so counts
            /// and order both matter.
            /// </summary>
            public List<Uri> Received { get; } = new();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                this.Received.Add(request.RequestUri!);
                HttpResponseMessage response = _answer(request);
                // Linked so callers can read RequestMessage, as the replay assert does for the
                // replayed response.
                response.RequestMessage = request;
                return Task.FromResult(response);
            }
        }
    }
}
