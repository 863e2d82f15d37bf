using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galmeza.WebAPIClient;
using Microsoft.AspNetCore.Builder;
using StandIn.Server;
using Xunit;

namespace ParentConnectionMobile.Tests
{
    /// <summary>
    /// The stand-in district service, started in-process on a free loopback port.
    /// </summary>
    public sealed class StandInServer : IAsyncLifetime
    {
        public DistrictService Service { get; } = new DistrictService(null);
        public string SiteRoot { get; private set; }
        private WebApplication p_app;

        public async Task InitializeAsync()
        {
            p_app = Service.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await p_app.StartAsync();
            SiteRoot = p_app.Urls.First().TrimEnd('/') + "/api/";
        }

        public async Task DisposeAsync()
        {
            await p_app.DisposeAsync();
        }

        /// <summary>
        /// A client with its own empty cache folder, signed with a well-formed key.
        /// </summary>
        public APIClient NewClient(string cachePath = null)
        {
            var client = new APIClient(cachePath ?? NewCachePath());
            client.SiteRootUrl = SiteRoot;
            client.PublicKey = "test-public-key";
            client.PrivateKey = TestKeys.PrivateKey;
            client.DeviceId = "device-1";
            client.Language = "en-US";
            client.UserAgent = "Tests";
            return client;
        }

        public static string NewCachePath()
        {
            return Path.Combine(Path.GetTempPath(), "pcm-cache-" + Guid.NewGuid().ToString("N"));
        }
    }

    public static class TestKeys
    {
        // 32 Base64 characters of key and 12 of IV, the form PrivateKeyPair reads.
        public static readonly string PrivateKey =
            Convert.ToBase64String(Enumerable.Range(1, 24).Select(i => (byte)i).ToArray()) +
            Convert.ToBase64String(Enumerable.Range(100, 8).Select(i => (byte)i).ToArray());
    }
}
