using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using EVBEBEX.Integration.Http;
using EVBEBEX.Integration.Rest;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalreNor.Tests
{
    public class IntegrationHttpTests
    {
        public class Echo
        {
            public string Method { get; set; }
            public string Path { get; set; }
            public string Query { get; set; }
            public string Auth { get; set; }
            public string Agent { get; set; }
            public string Body { get; set; }
        }

        /// <summary>Answers every request with what it received as JSON; /fail answers 500.</summary>
        private sealed class EchoServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly string Url;

            public EchoServer()
            {
                Url = $"http://127.0.0.1:{TestHelpers.FreePort()}";
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext c;
                        // GetContextAsync throws once Dispose closes the listener, and that ends
                        // the loop.
                        try { c = await _listener.GetContextAsync(); } catch { return; }
                        var echo = new JObject
                        {
                            ["Method"] = c.Request.HttpMethod, ["Path"] = c.Request.Url.AbsolutePath, ["Query"] = c.Request.Url.Query,
                            ["Auth"] = c.Request.Headers["Authorization"], ["Agent"] = c.Request.Headers["User-Agent"],
                            ["Body"] = new StreamReader(c.Request.InputStream).ReadToEnd(),
                        };
                        var bytes = Encoding.UTF8.GetBytes(echo.ToString());
                        // Only the /fail path answers 500; every other path answers 200 with the
                        // echo.
                        c.Response.StatusCode = c.Request.Url.AbsolutePath == "/fail" ? 500 : 200;
                        c.Response.ContentType = "application/json";
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        // Closing the response sends it, so the next request can be handled.
                        c.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }

        private class Client : BaseRestClient
        {
            public override HttpClientBuilder GetHttpClientBuilder()
                => new HttpClientBuilder().AddTimeout(10).AddBearerToken("t0k").AddUserAgent("tests");
        }

        [Fact]
        public async Task RestClient_SendsEachVerb_AndReadsTheAnswer()
        {
            using (var server = new EchoServer())
            {
                var client = new Client();
                // The doubled and trailing slashes between base and path collapse to "/items". The
                // key "a b" is encoded as "a+b" and "x&y" as "x%26y".
                var url = new EVBEBEX.Integration.Rest.UriBuilder().SetBaseUrl(server.Url + "/").SetPath("/items/").SetParam("a b", 5).SetParam("q", "x&y");
                Assert.Equal(server.Url + "/items?a+b=5&q=x%26y", url.Build());

                var results = new[]
                {
                    await client.GetAsync(url), await client.PostAsync(url, new { Name = "n" }),
                    await client.PutAsync(url, new { Name = "m" }), await client.DeletesAsync(url),
                };
                // Read<Echo> parses each body into the Echo shape.
                var echoes = await Task.WhenAll(results.Select(r => r.Read<Echo>()));
                Assert.All(results, r => Assert.True(r.Succes));
                Assert.Equal(new[] { "GET", "POST", "PUT", "DELETE" }, echoes.Select(e => e.Method));
                // Each verb must carry the bearer token and user agent set in
                // GetHttpClientBuilder.
                Assert.All(echoes, e => Assert.Equal(("/items", "?a+b=5&q=x%26y", "Bearer t0k", "tests"), (e.Path, e.Query, e.Auth, e.Agent)));
                // The POST body is the object serialised as compact JSON.
                Assert.Equal("{\"Name\":\"n\"}", echoes[1].Body);

                // The "fail" path drops the query, so the server answers 500.
                var failed = await client.GetAsync(url.SetPath("fail").ClearParam());
                Assert.Equal((false, 500), (failed.Succes, failed.HttpCode));
                // Nobody listens on a fresh free port. The refusal comes back as HttpCode 0 with a
                // message, not as an exception.
                var refused = await client.GetAsync("http://127.0.0.1:" + TestHelpers.FreePort());
                Assert.Equal((false, 0), (refused.Succes, refused.HttpCode));
                Assert.NotNull(refused.Message);
            }
        }

        [Fact]
        public async Task ServiceCallerAndWebClient_CallTheServiceWithTheirHeaders()
        {
            using (var server = new EchoServer())
            using (var caller = new HttpServiceCaller())
            {
                // A path without a leading slash is joined to the base with one slash.
                var uri = new EVBEBEX.Integration.Http.UriBuilder().SetBaseUrl(server.Url).SetPath("calls").SetParam("n", 1).Build();
                Assert.Equal(server.Url + "/calls?n=1", uri.ToString());
                // With no path the URI ends in a single slash.
                Assert.Equal(server.Url + "/", new EVBEBEX.Integration.Http.UriBuilder().SetBaseUrl(server.Url).Build().ToString());

                // The call must still go through with a whitespace-only header value.
                var options = new HttpClientOptions { EndPoint = uri }.AddHeader("Authorization", "Basic abc").AddHeader("X-Empty", " ");
                var text = await caller.CallService(options, client => client.GetStringAsync(uri));
                Assert.Equal("Basic abc", JObject.Parse(text)["Auth"].ToString());

                // A second call with other headers, made while the first is still under way,
                // does not change the first call's headers.
                var slow = caller.CallService(new HttpClientOptions { EndPoint = uri }.AddHeader("Authorization", "Basic one"), async client => { await Task.Delay(300); return await client.GetStringAsync(uri); });
                var fast = caller.CallService(new HttpClientOptions { EndPoint = uri }.AddHeader("Authorization", "Basic two"), client => client.GetStringAsync(uri));
                Assert.Equal(new[] { "Basic one", "Basic two" }, (await Task.WhenAll(slow, fast)).Select(t => JObject.Parse(t)["Auth"].ToString()));

                using (var web = new WebClientBuilder().AddUserAgent("agent").AddBearerToken("k").Build())
                {
                    var result = WebResult.Build(true, web.DownloadString(uri));
                    Assert.True(result.TryRead<Echo>(out var echo));
                    Assert.Equal(("agent", "Bearer k", "GET"), (echo.Agent, echo.Auth, echo.Method));
                    // Unlike the REST client, WebClient throws on a 500, and the response is read
                    // from the exception.
                    var failure = Assert.Throws<WebException>(() => web.DownloadString(server.Url + "/fail"));
                    Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)failure.Response).StatusCode);
                }
                // Text that is not JSON makes TryRead return false and set Message.
                var broken = WebResult.Build(true, "{not json");
                Assert.False(broken.TryRead<Echo>(out _));
                Assert.NotNull(broken.Message);
            }
        }
    }
}
