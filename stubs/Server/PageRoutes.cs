// Stand-in for the district service's server-driven pages, generated from the "mobileui" part of
// data.json: icon grids (GridOptions JSON), XAML pages and views (a page's toolbar items go in its
// PageInfo header), form posts answered with a XAML page built from what was posted, and, outside
// /api/, the web pages the in-app browser opens and blank icon images.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace StandIn.Server
{
    public static class PageRoutes
    {
        private static readonly XNamespace Forms = "http://xamarin.com/schemas/2014/forms";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        private static readonly XNamespace App = "clr-namespace:ParentConnectionMobile;assembly=ParentConnectionMobile";
        private static readonly XNamespace AppForms = "clr-namespace:Xamarin.Forms;assembly=ParentConnectionMobile";

        public static void Map(WebApplication app, RouteGroupBuilder api, DistrictService service)
        {
            var data = service.Data["mobileui"];
            api.MapGet("/GetGridOptions", (HttpContext http, string id) => Answer(http, service, Grid(http.Request, data["grids"][id]).ToJsonString(), "application/json"));
            api.MapGet("/GetPage", (HttpContext http, string id) =>
            {
                var page = data["pages"][id];
                if (page["toolbar"] != null)
                    http.Response.Headers["PageInfo"] = new JsonObject { ["toolbaritems"] = page["toolbar"].DeepClone() }.ToJsonString();
                return Answer(http, service, (page["fields"] != null ? Form(id, page) : ContentPage(page)).ToString(), "application/xaml");
            });
            api.MapGet("/GetView", (HttpContext http, string id) => Answer(http, service, View(data["views"][id]).ToString(), "application/xaml"));
            api.MapPost("/SubmitForm", async (HttpContext http, string id) => Results.Text(Submitted(data["pages"][id], await http.Request.ReadFormAsync()).ToString(), "application/xaml"));
            app.MapGet("/web/{id}", (string id) => Results.Content(WebPage(data["web"][id]), "text/html"));
            app.MapGet("/icons/{name}", (string name) => Results.Content("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"70\" height=\"70\"><rect width=\"70\" height=\"70\" fill=\"#cccccc\"/></svg>", "image/svg+xml"));
        }

        /// <summary>
        /// The grid as GridOptions: its settings as they are, and each icon with an href from its
        /// "href", its "web" page on this server or its "map" place, and an image on this server.
        /// </summary>
        private static JsonObject Grid(HttpRequest request, JsonNode grid)
        {
            var root = new Uri($"{request.Scheme}://{request.Host}/");
            var options = grid.DeepClone().AsObject();
            options.Remove("icons");
            options["items"] = new JsonArray(grid["icons"].AsArray().Select(icon => (JsonNode)new JsonObject
            {
                ["Name"] = (string)icon["name"],
                ["Href"] = icon["web"] != null ? new Uri(root, "web/" + (string)icon["web"]).AbsoluteUri : icon["map"] != null ? MapHref((string)icon["name"], icon["map"]) : (string)icon["href"],
                ["IconUrl"] = new Uri(root, "icons/" + (string)icon["icon"]).AbsoluteUri,
            }).ToArray());
            return options;
        }

        private static string MapHref(string title, JsonNode map)
        {
            var href = "map:?addr=" + HttpUtility.UrlEncode((string)map["addr"]) + "&title=" + HttpUtility.UrlEncode(title);
            if (map["ll"] != null)
                href += "&ll=" + HttpUtility.UrlEncode(string.Join(",", map["ll"].AsArray().Select(c => ((double)c).ToString(CultureInfo.InvariantCulture))));
            if (map["zoom"] != null)
                href += "&zoom=" + (int)map["zoom"];
            return href;
        }

        /// <summary>A page whose content is its view, with its scripts ("OnAppearing" as OnAppearingScript...).</summary>
        private static XElement ContentPage(JsonNode page)
        {
            var xaml = new XElement(App + "DynamicContentPage", new XAttribute("Title", (string)page["title"]), new XAttribute("Source", "GetView?id=" + (string)page["view"]));
            foreach (var script in page["scripts"].AsObject())
                xaml.Add(new XAttribute(script.Key + "Script", (string)script.Value));
            return xaml;
        }

        /// <summary>
        /// A form of entries and switches named as its fields, an empty label named "note" for its
        /// scripts, and a submit button; it posts to SubmitForm.
        /// </summary>
        private static XElement Form(string id, JsonNode page)
        {
            var layout = new XElement(Forms + "StackLayout", new XAttribute("Padding", "10"), Label((string)page["intro"]));
            foreach (var field in page["fields"].AsArray())
            {
                var name = (string)field["name"];
                if ((bool?)field["switch"] == true)
                    layout.Add(new XElement(Forms + "StackLayout", new XAttribute("Orientation", "Horizontal"), Label((string)field["label"]),
                        new XElement(AppForms + "FormSwitch", new XAttribute(X + "Name", name), new XAttribute("Name", name))));
                else
                    layout.Add(new XElement(AppForms + "FormEntry", new XAttribute(X + "Name", name), new XAttribute("Name", name), new XAttribute("Placeholder", (string)field["label"])));
            }
            layout.Add(new XElement(Forms + "Label", new XAttribute(X + "Name", "note")));
            layout.Add(new XElement(AppForms + "SubmitButton", new XAttribute("Name", "submit"), new XAttribute("Text", (string)page["submit"])));
            return new XElement(AppForms + "Form", new XAttribute(XNamespace.Xmlns + "f", Forms), new XAttribute(XNamespace.Xmlns + "x", X),
                new XAttribute("Title", (string)page["title"]), new XAttribute("Action", "SubmitForm?id=" + id), new XAttribute("OnSubmit", (string)page["onsubmit"]),
                new XElement(Forms + "ScrollView", layout));
        }

        /// <summary>A heading, a "status" label when the view has one, its lines and a view it includes.</summary>
        private static XElement View(JsonNode view)
        {
            var layout = new XElement(Forms + "StackLayout", new XAttribute(XNamespace.Xmlns + "x", X), new XAttribute(XNamespace.Xmlns + "app", App), new XAttribute("Padding", "10"),
                new XElement(Forms + "Label", new XAttribute("Text", (string)view["heading"]), new XAttribute("FontAttributes", "Bold")));
            if (view["status"] != null)
                layout.Add(new XElement(Forms + "Label", new XAttribute(X + "Name", "status"), new XAttribute("Text", (string)view["status"])));
            foreach (var line in view["lines"].AsArray())
                layout.Add(Label((string)line));
            if (view["include"] != null)
                layout.Add(new XElement(App + "DynamicContentView", new XAttribute("Source", "GetView?id=" + (string)view["include"])));
            return layout;
        }

        /// <summary>
        /// The answer to a posted form: each required field left empty refused, else every field
        /// with the value posted.
        /// </summary>
        private static XElement Submitted(JsonNode page, IFormCollection form)
        {
            var fields = page["fields"].AsArray();
            var missing = fields.Where(f => (bool?)f["required"] == true && string.IsNullOrWhiteSpace(form[(string)f["name"]])).ToList();
            var layout = new XElement(Forms + "StackLayout", new XAttribute("Padding", "10"));
            if (missing.Count > 0)
                layout.Add(missing.Select(f => Label((string)f["label"] + " " + (string)page["refused"])));
            else
                layout.Add(Label((string)page["answer"]), fields.Select(f => Label((string)f["label"] + ": " + form[(string)f["name"]])));
            return new XElement(Forms + "ContentPage", new XAttribute("Title", (string)page["title"]), new XElement(Forms + "ScrollView", layout));
        }

        private static XElement Label(string text)
        {
            return new XElement(Forms + "Label", new XAttribute("Text", text));
        }

        private static string WebPage(JsonNode page)
        {
            var body = new XElement("body", new XElement("h1", (string)page["title"]), page["text"].AsArray().Select(text => new XElement("p", (string)text)));
            foreach (var link in page["links"].AsObject())
                body.Add(new XElement("p", new XElement("a", new XAttribute("href", link.Key), (string)link.Value)));
            return "<!DOCTYPE html>\n" + new XElement("html", new XElement("head", new XElement("title", (string)page["title"])), body);
        }

        /// <summary>
        /// Answers with a CacheKey made from the body and the service's TTL; a request that already
        /// holds that key gets 304 Not Modified.
        /// </summary>
        private static IResult Answer(HttpContext http, DistrictService service, string body, string contentType)
        {
            var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(body))).Substring(0, 16);
            http.Response.Headers["CacheKey"] = key;
            http.Response.Headers["CacheTTL"] = service.CacheTTL.ToString();
            if (http.Request.Headers["CacheKey"] == key)
                return Results.StatusCode(StatusCodes.Status304NotModified);
            return Results.Text(body, contentType);
        }
    }
}
