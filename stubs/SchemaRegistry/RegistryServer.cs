// Stand-in for a schema registry server: artifacts, versions, content, content ids and global ids
// held in memory, served over HTTP on a loopback address. It answers only the calls the
// schema-registry client makes: search versions by content (POST) or by ids (GET), create an
// artifact, content by content id or global id, and a version's references and content.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SchemaRegistry
{
    /// <summary>
    /// An in-memory schema registry serving HTTP; tests start it in-process with <see cref="Start"/>.
    /// </summary>
    public sealed class RegistryServer : IDisposable
    {
        private sealed record Content(string Text, string Type, string Canonical);

        private sealed class Entry
        {
            public string GroupId, ArtifactId, Version, Name, ArtifactType;
            public long GlobalId, ContentId;
            public JsonArray References;

            public JsonObject ToJson() => new()
            {
                ["groupId"] = GroupId, ["artifactId"] = ArtifactId, ["version"] = Version, ["globalId"] = GlobalId,
                ["contentId"] = ContentId, ["name"] = Name, ["artifactType"] = ArtifactType
            };
        }

        private static readonly string[] IfExistsValues = ["FAIL", "CREATE_VERSION", "FIND_OR_CREATE_VERSION"];

        // Index + 1 is the global id (entries) or the content id (contents).
        private readonly List<Entry> entries = new();
        private readonly List<Content> contents = new();
        private readonly object sync = new();
        private readonly WebApplication app;

        private RegistryServer(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            app = builder.Build();
            app.Run(Handle);
        }

        /// <summary>
        /// Base URL for the registry client, e.g. http://127.0.0.1:41234/apis/registry/v3 (port 0 resolved).
        /// </summary>
        public string RegistryUrl { get; private set; }

        /// <summary>
        /// Starts a server on <paramref name="url"/> (port 0 picks a free port) and returns once it listens.
        /// </summary>
        public static RegistryServer Start(string url)
        {
            RegistryServer server = new(["--urls", url]);
            server.app.Start();
            server.RegistryUrl = server.app.Urls.First() + "/apis/registry/v3";
            return server;
        }

        /// <summary>
        /// Serves until Ctrl-C; <paramref name="args"/> are the web host's arguments, such as --urls.
        /// </summary>
        public static void Run(string[] args)
        {
            new RegistryServer(args).app.Run();
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        private async Task Handle(HttpContext ctx)
        {
            string raw = ctx.Features.Get<IHttpRequestFeature>().RawTarget;
            int query = raw.IndexOf('?');
            // Split before decoding: ids may carry an encoded '/'. Any prefix before the call's own path is accepted.
            string[] s = (query < 0 ? raw : raw[..query]).Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            string body = null;
            if (HttpMethods.IsPost(ctx.Request.Method))
            {
                using StreamReader reader = new(ctx.Request.Body);
                body = await reader.ReadToEndAsync();
            }

            IResult result;
            try
            {
                lock (sync)
                {
                    result = Route(ctx, s, body);
                }
            }
            catch (Exception ex) when (ex is System.Text.Json.JsonException or FormatException or OverflowException or InvalidOperationException)
            {
                result = Problem(ctx, 400, "BadRequestException", ex.Message);
            }

            await result.ExecuteAsync(ctx);
        }

        private IResult Route(HttpContext ctx, string[] s, string body)
        {
            int n = s.Length;
            bool get = HttpMethods.IsGet(ctx.Request.Method);
            if (n >= 2 && s[n - 2] == "search" && s[n - 1] == "versions" && (get || body != null))
            {
                return Search(ctx, body);
            }

            if (n >= 3 && s[n - 3] == "groups" && s[n - 1] == "artifacts" && body != null)
            {
                return Create(ctx, s[n - 2], body);
            }

            if (n >= 3 && s[n - 3] == "ids" && get && (s[n - 2] == "contentIds" || s[n - 2] == "globalIds"))
            {
                long id = long.Parse(s[n - 1]);
                Content content = s[n - 2] == "contentIds"
                    ? (id >= 1 && id <= contents.Count ? contents[(int)id - 1] : null)
                    : (id >= 1 && id <= entries.Count ? ContentOf(entries[(int)id - 1]) : null);
                return content == null
                    ? Problem(ctx, 404, "ContentNotFoundException", $"No content with {s[n - 2]} {id}")
                    : Results.Text(content.Text, content.Type);
            }

            if (n >= 7 && s[n - 7] == "groups" && s[n - 5] == "artifacts" && s[n - 3] == "versions" && get
                && (s[n - 1] == "references" || s[n - 1] == "content"))
            {
                List<Entry> versions = Versions(s[n - 6], s[n - 4]);
                Entry entry = s[n - 2] == "latest" ? versions.LastOrDefault() : versions.FirstOrDefault(v => v.Version == s[n - 2]);
                if (entry == null)
                {
                    return Problem(ctx, 404, "VersionNotFoundException", $"No version '{s[n - 2]}' of artifact {s[n - 6]}/{s[n - 4]}");
                }

                Content content = ContentOf(entry);
                return s[n - 1] == "content" ? Results.Text(content.Text, content.Type) : Json(entry.References);
            }

            return Problem(ctx, 404, "NotFoundException", $"No such call: {ctx.Request.Method} {ctx.Request.Path}");
        }

        private IResult Search(HttpContext ctx, string body)
        {
            IQueryCollection q = ctx.Request.Query;
            bool canonical = q["canonical"] == "true";
            string wanted = body == null ? null : canonical ? Canonicalize(body) : body;
            IEnumerable<Entry> hits = entries.Where(v => Is(q, "groupId", v.GroupId) && Is(q, "artifactId", v.ArtifactId)
                && Is(q, "artifactType", v.ArtifactType) && Is(q, "version", v.Version)
                && Is(q, "contentId", v.ContentId.ToString()) && Is(q, "globalId", v.GlobalId.ToString())
                && (wanted == null || wanted == Compared(ContentOf(v), canonical)));
            // Entries are kept in global id order, the only sort order the client asks for.
            List<Entry> found = (q["order"] == "desc" ? hits.Reverse() : hits).ToList();
            // With no limit, this stub returns every match, and it ignores offset. The registry's
            // version search returns 20 results by default and honours offset.
            int limit = q.ContainsKey("limit") ? int.Parse(q["limit"]) : found.Count;
            return Json(new JsonObject
            {
                ["count"] = found.Count,
                ["versions"] = new JsonArray(found.Take(limit).Select(v => (JsonNode)v.ToJson()).ToArray())
            });
        }

        private IResult Create(HttpContext ctx, string groupId, string body)
        {
            JsonNode request = JsonNode.Parse(body);
            JsonNode first = request["firstVersion"];
            JsonNode content = first?["content"];
            string artifactId = (string)request["artifactId"];
            string text = (string)content?["content"];
            string ifExists = ctx.Request.Query["ifExists"].FirstOrDefault() ?? "FAIL";
            if (artifactId == null || text == null || !IfExistsValues.Contains(ifExists))
            {
                return Problem(ctx, 400, "BadRequestException", "artifactId, firstVersion.content.content and a known ifExists are required");
            }

            List<Entry> versions = Versions(groupId, artifactId);
            if (versions.Count > 0 && ifExists == "FAIL")
            {
                return Problem(ctx, 409, "ArtifactAlreadyExistsException", $"Artifact {groupId}/{artifactId} already exists");
            }

            bool canonical = ctx.Request.Query["canonical"] == "true";
            string wanted = canonical ? Canonicalize(text) : text;
            Entry entry = ifExists == "FIND_OR_CREATE_VERSION"
                ? versions.LastOrDefault(v => Compared(ContentOf(v), canonical) == wanted)
                : null;
            if (entry == null)
            {
                string version = (string)first["version"] ?? (versions.Count + 1).ToString();
                if (versions.Any(v => v.Version == version))
                {
                    return Problem(ctx, 409, "VersionAlreadyExistsException", $"Version {version} of {groupId}/{artifactId} already exists");
                }

                Content stored = StoreContent(text, (string)content["contentType"] ?? "application/json");
                entry = new Entry
                {
                    GroupId = groupId, ArtifactId = artifactId, Version = version, Name = (string)first["name"],
                    ArtifactType = versions.Count > 0 ? versions[0].ArtifactType : (string)request["artifactType"],
                    GlobalId = entries.Count + 1, ContentId = contents.IndexOf(stored) + 1,
                    References = content["references"]?.DeepClone() as JsonArray ?? new JsonArray()
                };
                entries.Add(entry);
            }

            Entry head = versions.Count > 0 ? versions[0] : entry;
            return Json(new JsonObject
            {
                ["artifact"] = new JsonObject
                {
                    ["groupId"] = groupId, ["artifactId"] = artifactId, ["artifactType"] = head.ArtifactType, ["name"] = head.Name
                },
                ["version"] = entry.ToJson()
            });
        }

        private List<Entry> Versions(string groupId, string artifactId) =>
            entries.Where(v => v.GroupId == groupId && v.ArtifactId == artifactId).ToList();

        private Content ContentOf(Entry entry) => contents[(int)entry.ContentId - 1];

        // Identical text shares one content id.
        private Content StoreContent(string text, string type)
        {
            Content found = contents.FirstOrDefault(c => c.Text == text);
            if (found == null)
            {
                found = new Content(text, type, Canonicalize(text));
                contents.Add(found);
            }

            return found;
        }

        private static string Compared(Content content, bool canonical) => canonical ? content.Canonical : content.Text;

        private static bool Is(IQueryCollection q, string key, string value) => !q.TryGetValue(key, out var wanted) || wanted == value;

        // Canonical JSON: keys sorted at every level, no whitespace; text that is not JSON stays as it is.
        private static string Canonicalize(string text)
        {
            try
            {
                return Sorted(JsonNode.Parse(text))?.ToJsonString() ?? "null";
            }
            catch (System.Text.Json.JsonException)
            {
                return text;
            }
        }

        private static JsonNode Sorted(JsonNode node) => node switch
        {
            JsonObject o => new JsonObject(o.OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => KeyValuePair.Create(p.Key, Sorted(p.Value)))),
            JsonArray a => new JsonArray(a.Select(Sorted).ToArray()),
            _ => node?.DeepClone()
        };

        private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

        private static IResult Problem(HttpContext ctx, int status, string name, string detail) =>
            Results.Text(new JsonObject
            {
                ["type"] = "about:blank", ["title"] = ReasonPhrases.GetReasonPhrase(status), ["status"] = status,
                ["detail"] = detail, ["instance"] = ctx.Request.Path.Value, ["name"] = name
            }.ToJsonString(), "application/problem+json", statusCode: status);
    }
}
