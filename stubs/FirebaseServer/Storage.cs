// Stand-in for the Firebase Storage REST API: uploads, downloads and deletes of in-memory objects.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirebaseServer
{
    internal class Storage
    {
        private readonly object gate = new object();
        private readonly Dictionary<(string Bucket, string Name), (byte[] Data, JObject Metadata)> objects = new();

        // rawPath is /v0/b/<bucket>/o or /v0/b/<bucket>/o/<escaped name>, read from the raw URL so %2F stays in the name.
        public void Handle(HttpListenerRequest request, HttpListenerResponse response, string rawPath, Dictionary<string, string> query)
        {
            var parts = rawPath.Split('/', 6);
            if (parts.Length < 5 || parts[4] != "o")
            {
                Server.WriteText(response, 404, "text/plain", "Not found");
                return;
            }
            var bucket = Uri.UnescapeDataString(parts[3]);

            if (parts.Length == 5)
            {
                if (request.HttpMethod != "POST")
                    Server.WriteText(response, 405, "text/plain", "Method not allowed");
                else if (!query.TryGetValue("name", out var name) || name.Length == 0)
                    Server.WriteText(response, 400, "text/plain", "Missing name");
                else
                    Upload(request, response, bucket, name);
                return;
            }

            var key = (bucket, Uri.UnescapeDataString(parts[5]));
            (byte[] Data, JObject Metadata) stored;
            bool found;
            lock (gate)
            {
                found = objects.TryGetValue(key, out stored);
                if (found && request.HttpMethod == "DELETE")
                    objects.Remove(key);
            }

            if (request.HttpMethod != "GET" && request.HttpMethod != "DELETE")
                Server.WriteText(response, 405, "text/plain", "Method not allowed");
            else if (!found)
                Server.WriteText(response, 404, "text/plain", "Not found");
            else if (request.HttpMethod == "DELETE")
                response.StatusCode = 204;
            else if (query.TryGetValue("alt", out var alt) && alt == "media")
                Server.WriteBytes(response, 200, (string)stored.Metadata["contentType"], stored.Data);
            else
                Server.WriteText(response, 200, "application/json", stored.Metadata.ToString(Formatting.None));
        }

        private void Upload(HttpListenerRequest request, HttpListenerResponse response, string bucket, string name)
        {
            var data = Server.ReadBody(request);
            // Metadata holds just these five fields; real Firebase Storage metadata also carries
            // fields such as timeCreated, updated, md5Hash and generation.
            var metadata = new JObject
            {
                ["name"] = name,
                ["bucket"] = bucket,
                ["contentType"] = request.ContentType ?? "application/octet-stream",
                ["size"] = data.Length.ToString(),
                ["downloadTokens"] = Guid.NewGuid().ToString(),
            };
            lock (gate)
                objects[(bucket, name)] = (data, metadata);
            Server.WriteText(response, 200, "application/json", metadata.ToString(Formatting.None));
        }
    }
}
