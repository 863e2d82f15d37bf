/*
 * Tests the API client against one server fixture that xUnit shares across every test in the
 * class. They cover loading districts and picking the nearest one, the on-disk response cache and
 * its parsing, errors that reach the caller, request signing, and splitting form URIs. Each test
 * builds its own client from the fixture. Cache tests take a fresh cache path so their files stay
 * apart. Server hit counts taken before and after a call tell a network fetch from a cache answer;
 * they are compared against a baseline because the counters are shared across the tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Galmeza.WebAPIClient;
using Galmeza.WebAPIClient.Encryption;
using Telranix.Grades;
using Telranix.Grades.Models;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    public class APIClientTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// The one fixture instance xUnit hands to every test instance of this class, so its server
        /// and hit counters persist across tests.
        /// </summary>
        private readonly StandInServer p_server;

        public APIClientTests(StandInServer server)
        {
            p_server = server;
        }

        /// <summary>
        /// Reads the server's count of requests for "/api/" plus the path, giving 0 for a path not
        /// yet requested so a baseline can be taken before the first call.
        /// </summary>
        private int Hits(string path) => p_server.Service.Hits.TryGetValue("/api/" + path, out var n) ? n : 0;

        [Fact]
        public async Task LoadsTheDistrictListAndFindsTheNearest()
        {
            var districts = new Districts();
            await districts.LoadDistrictsAsync(p_server.NewClient());

            // The keys come back in the order the server lists them, which the index-based asserts
            // below depend on.
            Assert.Equal(new[] { "riverbend", "cedarhills", "lonepine" }, districts.Select(d => d.Key));
            var url = districts[0].Urls[0];
            Assert.Equal(LoginTypes.Parent, url.LoginType);
            Assert.Equal(typeof(Telranix.Grades.GradeSpeed.GradeSpeedAPI), url.GradeAPIType);
            // The portal URL is the site root with "api/" replaced, so a root ending ".../api/"
            // gives ".../gradespeed/".
            Assert.Equal(p_server.SiteRoot.Replace("api/", "gradespeed/"), url.Url);
            Assert.Equal(2, districts[0].Locations.Count);
            Assert.Equal("Cedar Hills CISD", districts[1].ShortName);

            Assert.Equal(1, districts.GetNearest(new LatLong(32.9, -96.9), false));
            Assert.Equal(0, districts.GetNearest(new LatLong(30.31, -97.76), false));
            // The same coordinates give index 1 with the flag false and 2 with it true, so both
            // settings are pinned down.
            Assert.Equal(2, districts.GetNearest(new LatLong(32.9, -96.9), true));
        }

        [Fact]
        public async Task CachedResponseServesWithinTTLAndWithoutNetwork()
        {
            // A fresh cache directory keeps this test's cached file from being found by, or left
            // for, other tests.
            var cachePath = StandInServer.NewCachePath();
            var client = p_server.NewClient(cachePath);
            var before = Hits("GetCachedDistricts");

            var first = await client.GetAsync("GetCachedDistricts");
            var second = await client.GetAsync("GetCachedDistricts");
            // Only one request reached the server across two calls, so the second was answered
            // from the cache file.
            Assert.Equal(before + 1, Hits("GetCachedDistricts"));
            Assert.Equal(first.ResponseString, second.ResponseString);
            Assert.Equal(first.CacheKey, second.CacheKey);

            // Past its TTL the cache is asked about again: the server answers 304 for the same key,
            // and the cached copy is used with its TTL restarted.
            var cached = new CachedHttpResponse(cachePath, "en-US", client.RelativeUri("GetCachedDistricts"));
            // Backdating the file's write time by a day makes CacheWithinTTL false, showing the
            // TTL is judged from the write time and is shorter than a day.
            File.SetLastWriteTimeUtc(cached.FileName, DateTime.UtcNow.AddDays(-1));
            Assert.False(cached.CacheWithinTTL());
            var revalidated = await client.GetAsync("GetCachedDistricts");
            // Revalidation does go to the server, raising the count by one, yet the body comes
            // from the cached copy.
            Assert.Equal(before + 2, Hits("GetCachedDistricts"));
            Assert.Equal(first.ResponseString, revalidated.ResponseString);
            Assert.True(cached.CacheWithinTTL());

            File.SetLastWriteTimeUtc(cached.FileName, DateTime.UtcNow.AddDays(-1));
            // With reachability reported false, an expired cache file is still served and no
            // request is made, as the unchanged count on the next line shows.
            client.NetworkReachabilityDelegate = () => false;
            var offline = await client.GetAsync("GetCachedDistricts");
            Assert.Equal(before + 2, Hits("GetCachedDistricts"));
            Assert.Equal(first.ResponseString, offline.ResponseString);
        }

        [Fact]
        public async Task CacheFileSplitsAtTheFirstBlankLine()
        {
            var cachePath = StandInServer.NewCachePath();
            var client = p_server.NewClient(cachePath);
            await client.GetAsync("GetCachedDistricts");
            var uri = client.RelativeUri("GetCachedDistricts");
            // The cache file's name depends on the cache path, the culture string and the request
            // URI, so the same three values locate the file written by the client.
            var fileName = new CachedHttpResponse(cachePath, "en-US", uri).FileName;

            // Headers written with CRLF, as on Windows, before a body with two LFs in a row.
            File.WriteAllText(fileName, "GET " + uri.AbsoluteUri + "\r\nCacheKey: k1\r\n\r\nline one\n\nline two");
            // The split happens only at the first blank line, here a CRLF pair, so the body's own
            // "\n\n" is kept intact.
            Assert.Equal("line one\n\nline two", new CachedHttpResponse(cachePath, "en-US", uri).ResponseString);

            // The blank line falls across the first 1024 bytes' end.
            var headers = "GET " + uri.AbsoluteUri + "\nCacheKey: k1\nPad: ";
            // With single-byte characters the prefix plus padding is exactly 1023 characters, so
            // the first "\n" is byte 1024 and the second is byte 1025, one on each side of the
            // 1024 mark.
            File.WriteAllText(fileName, headers + new string('a', 1023 - headers.Length) + "\n\nbody");
            var cached = new CachedHttpResponse(cachePath, "en-US", uri);
            Assert.True(cached.Exists);
            Assert.Equal("body", cached.ResponseString);
        }

        [Fact]
        public async Task WithoutCacheTheErrorReachesTheCaller()
        {
            var offline = p_server.NewClient();
            offline.NetworkReachabilityDelegate = () => false;
            // This client has no cache path and is told the network is unreachable, so the failure
            // is thrown rather than answered from disk.
            await Assert.ThrowsAsync<HttpRequestException>(() => offline.GetAsync("GetCachedDistricts"));

            var unsigned = p_server.NewClient();
            unsigned.PublicKey = "";
            // An empty public key is refused by the server, and the 401 status is carried on the
            // exception's StatusCode.
            var error = await Assert.ThrowsAsync<HttpRequestException>(() => unsigned.GetAsync("GetCachedDistricts"));
            Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
        }

        [Fact]
        public async Task SignatureDecryptsToTheSignedRequestText()
        {
            var client = p_server.NewClient();
            // A POST with a form body, so both the path hash and the body hash appear in the
            // signed text.
            var request = new AuthenticatedHttpRequest(client, HttpMethod.Post, "Form?x=1", new BinaryHttpRequestData("application/x-www-form-urlencoded", "a=1&b=2").GetContent());

            // A phone set to German still signs the date as the server reads it.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var headers = await request.GetRequestHeaders();
            Assert.Equal("test-public-key", headers["authid"]);
            Assert.Equal("device-1", headers["deviceid"]);
            // The signature is the request text encrypted for the test key pair, so decrypting
            // with the private key recovers it.
            var text = new EncryptionBase(new PrivateKeyPair(TestKeys.PrivateKey)).Decrypt(headers["signature"]);
            Assert.StartsWith("requestDateUtc=", text);
            // The first field is URL-encoded and parsed with an invariant, fixed format; a date
            // written in German order would fail ParseExact here.
            var signed = DateTime.ParseExact(WebUtility.UrlDecode(text.Split('&')[0].Substring("requestDateUtc=".Length)), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange(signed, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
            // Both hashes are MD5 in Base64, then URL-encoded because Base64 can contain '+', '/'
            // and '='. The path is hashed as the full "/api/..." path, not the relative one passed
            // in.
            Assert.EndsWith("&requestPathHash=" + WebUtility.UrlEncode(Hash.GetMD5HashBase64("/api/Form?x=1")) +
                "&requestBodyHash=" + WebUtility.UrlEncode(Hash.GetMD5HashBase64(System.Text.Encoding.UTF8.GetBytes("a=1&b=2"))), text);

            var outside = new AuthenticatedHttpRequest(client, HttpMethod.Get, "http://elsewhere.test/x", null);
            // A request to a host outside the site root gets no authentication headers at all.
            Assert.Empty(await outside.GetRequestHeaders());

            // With a key that cannot encrypt (a weak one), the request text is not sent in the clear.
            client.PrivateKey = new string('A', 32) + "AAAAAAAAAAA=";
            // The header key is still present, but its value is null.
            Assert.Null((await new AuthenticatedHttpRequest(client, HttpMethod.Get, "GetCachedDistricts", null).GetRequestHeaders())["signature"]);
        }

        [Fact]
        public void FormsUriSplitsProtocolPathAndQuery()
        {
            var web = new FormsUri("http://host/a/b?x=1&y=a%20b");
            Assert.Equal("http://", web.Protocol);
            // PathAndQuery is everything after the protocol; Path and Query below split it at the
            // '?', and Query keeps the '?'.
            Assert.Equal("host/a/b?x=1&y=a%20b", web.PathAndQuery);
            Assert.Equal("host/a/b", web.Path);
            Assert.Equal("?x=1&y=a%20b", web.Query);
            // QueryString values are URL-decoded, so "%20" comes back as a space.
            Assert.Equal("a b", web.QueryString["y"]);

            var app = new FormsUri("browser:page");
            // A scheme without "//" keeps just its colon as the protocol.
            Assert.Equal("browser:", app.Protocol);
            Assert.Equal("page", app.Path);
            Assert.Equal("", app.Query);

            var plain = new FormsUri("page?x");
            Assert.Equal("", plain.Protocol);
            Assert.Equal("page", plain.Path);
            // A query key without '=' maps to an empty string, not null.
            Assert.Equal("", plain.QueryString["x"]);
        }
    }
}
