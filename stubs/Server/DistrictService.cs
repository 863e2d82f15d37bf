// Stand-in for the district web service: the routes the app calls under /api/, answered from
// data.json. Requests without an authid header are refused, as the real service does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public class DistrictService
    {
        /// <summary>How long, in seconds, the app may answer from its cache (the CacheTTL header).</summary>
        public int CacheTTL { get; set; } = 3600;

        /// <summary>Subscriptions made through ManageNotifications, as "appid|code|dev|token".</summary>
        public ConcurrentDictionary<string, bool> Subscriptions { get; } = new ConcurrentDictionary<string, bool>();

        /// <summary>Requests answered, by path, so a test can see whether the app asked at all.</summary>
        public ConcurrentDictionary<string, int> Hits { get; } = new ConcurrentDictionary<string, int>();

        public JsonObject Data { get; }

        /// <summary>False takes the grade portals down: their connections are dropped.</summary>
        public bool PortalsAvailable { get; set; } = true;

        /// <summary>The grade portals by path, such as "gradespeed/", once built.</summary>
        public Dictionary<string, Portal> Portals { get; } = new Dictionary<string, Portal>();

        public DistrictService(string dataPath)
        {
            Data = JsonNode.Parse(File.ReadAllText(dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
        }

        /// <summary>
        /// Builds the web application that answers from this service.
        /// </summary>
        public WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            Map(app);
            return app;
        }

        private void Map(WebApplication app)
        {
            app.Use(async (http, next) =>
            {
                if (!PortalsAvailable && !http.Request.Path.StartsWithSegments("/api"))
                {
                    http.Abort();
                    return;
                }
                await next();
            });

            var api = app.MapGroup("/api");
            api.AddEndpointFilter(async (context, next) =>
            {
                var http = context.HttpContext;
                Hits.AddOrUpdate(http.Request.Path.Value ?? "", 1, (_, n) => n + 1);
                if (string.IsNullOrEmpty(http.Request.Headers["authid"]))
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                return await next(context);
            });

            api.MapGet("/GetCachedDistricts", (HttpContext http) => Cached(http, CachedDistricts(http.Request)));
            api.MapGet("/ManageNotifications", (string appid, string code, string dev, string method, string token) =>
            {
                var key = string.Join("|", appid, code ?? "", dev, token);
                if (method == "subscribe")
                    Subscriptions[key] = true;
                else if (method == "unsubscribe")
                    Subscriptions.TryRemove(key, out _);
                else
                    return Results.BadRequest();
                return Results.Text("OK");
            });

            api.MapGet("/GetCachedAppInstances", (HttpContext http) => Cached(http, new JsonArray(Data["appinstances"].AsArray().Select(i => (JsonNode)AppInstance(i)).ToArray())));
            api.MapGet("/GetAppInstance", (string code) =>
            {
                var instance = Data["appinstances"].AsArray().FirstOrDefault(i => string.Equals((string)i["code"], code, StringComparison.OrdinalIgnoreCase));
                return Results.Text(instance == null ? "null" : AppInstance(instance).ToJsonString(), "application/json");
            });
            api.MapGet("/GetBrandedGradeInfo", (HttpContext http, string district) => Cached(http, BrandedGradeInfo(http.Request, district)));

            GradeSpeedPortal.Map(app, Portals["gradespeed/"] = new Portal(this, "gradespeed/", "GradeSpeedSession"));
            TxConnectPortal.Map(app, Portals["txconnect/"] = new Portal(this, "txconnect/", "TxConnectSession"));
            SkywardPortal.Map(app, Portals["skyward/"] = new Portal(this, "skyward/", "SkywardSession"));
            PageRoutes.Map(app, api, this);
        }

        private JsonObject District(string key)
        {
            return Data["districts"].AsArray().First(d => (string)d["key"] == key).AsObject();
        }

        private static JsonArray Coords(JsonObject district)
        {
            return new JsonArray(district["coords"].AsArray().Select(c => (JsonNode)new JsonObject
            {
                ["Latitude"] = (double)c[0],
                ["Longitude"] = (double)c[1],
            }).ToArray());
        }

        /// <summary>An organization as the app's AppInstance reads it, placed where its district is.</summary>
        private JsonObject AppInstance(JsonNode instance)
        {
            return new JsonObject
            {
                ["AppName"] = (string)instance["appName"],
                ["Code"] = (string)instance["code"],
                ["Coords"] = Coords(District((string)instance["district"])),
                ["HeaderFooterColor"] = (string)instance["headerFooterColor"],
                ["HeaderTextColor"] = (string)instance["headerTextColor"],
                ["HighlightColor"] = (string)instance["highlightColor"],
                ["StartHref"] = (string)instance["startHref"],
            };
        }

        /// <summary>
        /// A district with its portal urls, in the shape GradeInfoBase reads; the urls are made
        /// absolute on this server.
        /// </summary>
        private static JsonObject GradeInfo(HttpRequest request, JsonObject district, string title)
        {
            var root = new Uri($"{request.Scheme}://{request.Host}/");
            return new JsonObject
            {
                ["Title"] = title,
                ["DistrictName"] = (string)district["name"],
                ["DistrictKey"] = (string)district["key"],
                ["DistrictId"] = (string)district["id"],
                ["OpenEnrollment"] = (bool)district["openenrollment"],
                ["Urls"] = new JsonArray(district["urls"].AsArray().Select(u => (JsonNode)new JsonObject
                {
                    ["Name"] = (string)u["name"],
                    ["Key"] = (string)u["key"],
                    ["LoginType"] = (int)u["logintype"],
                    ["APIClassName"] = (string)u["apiclassname"],
                    ["Url"] = new Uri(root, (string)u["url"]).AbsoluteUri,
                }).ToArray()),
            };
        }

        /// <summary>
        /// The branded grades start of a district (the data file's branded one when none is asked
        /// for): its title and colours, and the test district whose accounts sign in elsewhere.
        /// </summary>
        private JsonObject BrandedGradeInfo(HttpRequest request, string key)
        {
            var branded = Data["branded"];
            var district = District(key ?? (string)branded["district"]);
            var info = GradeInfo(request, district, key == null || key == (string)branded["district"] ? (string)branded["title"] : "E-notes for " + (string)district["name"]);
            foreach (var colour in new[] { "HighlightColor", "StudentHeaderBackgroundColor", "StudentHeaderTextColor", "LoginMessageTextColor", "TextColor", "DetailTextColor", "EmailLinkTextColor", "ValueTextColor" })
                info[colour] = (string)branded[char.ToLower(colour[0]) + colour.Substring(1)];
            var test = branded["testDistrict"];
            if (test != null)
            {
                var testInfo = GradeInfo(request, District((string)test["district"]), null);
                testInfo["Schools"] = new JsonArray(test["schools"].AsArray().Select(s => (JsonNode)new JsonObject
                {
                    ["Name"] = (string)s["name"],
                    ["SchoolId"] = (string)s["schoolId"],
                    ["AltNames"] = new JsonArray(s["altNames"].AsArray().Select(n => (JsonNode)(string)n).ToArray()),
                }).ToArray());
                testInfo["Accounts"] = new JsonArray(test["accounts"].AsArray().Select(a => (JsonNode)new JsonObject
                {
                    ["Username"] = (string)a["username"],
                    ["Password"] = (string)a["password"],
                }).ToArray());
                info["TestDistrict"] = testInfo;
            }
            return info;
        }

        /// <summary>
        /// The districts in the shape the app reads, with portal urls made absolute on this server.
        /// </summary>
        private JsonArray CachedDistricts(HttpRequest request)
        {
            var root = new Uri($"{request.Scheme}://{request.Host}/");
            var districts = new JsonArray();
            foreach (var d in Data["districts"].AsArray())
            {
                var urls = new JsonArray();
                foreach (var u in d["urls"].AsArray())
                {
                    urls.Add(new JsonObject
                    {
                        ["name"] = (string)u["name"],
                        ["key"] = (string)u["key"],
                        ["logintype"] = (int)u["logintype"],
                        ["apiclassname"] = (string)u["apiclassname"],
                        ["url"] = new Uri(root, (string)u["url"]).AbsoluteUri,
                    });
                }

                districts.Add(new JsonObject
                {
                    ["districtname"] = (string)d["name"],
                    ["districtkey"] = (string)d["key"],
                    ["districtid"] = (string)d["id"],
                    ["openenrollment"] = (bool)d["openenrollment"],
                    ["coords"] = Coords(d.AsObject()),
                    ["urls"] = urls,
                });
            }

            return districts;
        }

        /// <summary>
        /// Answers with a CacheKey made from the body and the TTL; a request that already holds
        /// that key gets 304 Not Modified.
        /// </summary>
        private IResult Cached(HttpContext http, JsonNode body)
        {
            var json = body.ToJsonString();
            var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json))).Substring(0, 16);
            http.Response.Headers["CacheKey"] = key;
            http.Response.Headers["CacheTTL"] = CacheTTL.ToString();
            if (http.Request.Headers["CacheKey"] == key)
                return Results.StatusCode(StatusCodes.Status304NotModified);
            return Results.Text(json, "application/json");
        }
    }
}
