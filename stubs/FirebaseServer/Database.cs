// Stand-in for the Firebase Realtime Database REST API: an in-memory JSON tree kept in insertion order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirebaseServer
{
    internal class Database
    {
        private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";

        private readonly object gate = new object();
        private readonly Random random = new Random();
        private readonly int[] lastRandomChars = new int[12];
        private long lastPushTime;
        private JToken root;

        public void Handle(HttpListenerRequest request, HttpListenerResponse response, string rawPath, Dictionary<string, string> query)
        {
            var path = rawPath.Substring(0, rawPath.Length - ".json".Length)
                .Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString)
                .ToArray();

            string answer;
            // Only GET, PUT, POST and DELETE are served; PATCH, which the Realtime Database REST
            // API uses for partial updates, gets 405 from this stub.
            switch (request.HttpMethod)
            {
                case "GET":
                    lock (gate)
                        answer = Serialize(Filter(Find(path), query));
                    break;
                case "PUT":
                    // Values are stored as sent. A server value placeholder such as
                    // {".sv":"timestamp"} is kept literally, whereas the real database replaces it
                    // with the server time.
                    var value = Parse(Encoding.UTF8.GetString(Server.ReadBody(request)));
                    lock (gate)
                        root = With(root, path, 0, value.Type == JTokenType.Null ? null : value);
                    answer = Serialize(value);
                    break;
                case "POST":
                    var child = Parse(Encoding.UTF8.GetString(Server.ReadBody(request)));
                    lock (gate)
                    {
                        var key = NewPushId();
                        root = With(root, path.Append(key).ToArray(), 0, child);
                        answer = new JObject { ["name"] = key }.ToString(Formatting.None);
                    }
                    break;
                case "DELETE":
                    lock (gate)
                        root = With(root, path, 0, null);
                    answer = "null";
                    break;
                default:
                    Server.WriteText(response, 405, "text/plain", "Method not allowed");
                    return;
            }
            Server.WriteText(response, 200, "application/json", answer);
        }

        private static JToken Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        private static string Serialize(JToken token)
        {
            return token == null ? "null" : token.ToString(Formatting.None);
        }

        private JToken Find(string[] path)
        {
            var node = root;
            foreach (var name in path)
                node = (node as JObject)?[name];
            return node;
        }

        // orderBy="Field"&equalTo=<JSON value> keeps only the children whose Field equals the value.
        private static JToken Filter(JToken node, Dictionary<string, string> query)
        {
            // Only the orderBy plus equalTo pair is honored. startAt, endAt, limitToFirst and
            // limitToLast are ignored here, while the real REST API applies them.
            if (!query.TryGetValue("orderBy", out var orderBy) || !query.TryGetValue("equalTo", out var equalTo))
                return node;

            var field = (string)Parse(orderBy);
            var wanted = Parse(equalTo);
            var result = new JObject();
            if (node is JObject children)
            {
                foreach (var child in children.Properties())
                {
                    if (JToken.DeepEquals((child.Value as JObject)?[field], wanted))
                        result[child.Name] = child.Value.DeepClone();
                }
            }
            return result;
        }

        // Returns node with the value at path[i..] replaced (null removes it); objects left empty are dropped.
        private static JToken With(JToken node, string[] path, int i, JToken value)
        {
            if (i == path.Length)
                return value;
            if (value == null && !(node is JObject))
                return node;

            var obj = node as JObject ?? new JObject();
            var existing = obj[path[i]];
            var child = With(existing, path, i + 1, value);
            if (child == null)
                obj.Remove(path[i]);
            else if (!ReferenceEquals(child, existing))
                obj[path[i]] = child;
            return obj.Count == 0 ? null : obj;
        }

        // Firebase push id: 8 characters of millisecond time, then 12 random ones bumped by one within the same millisecond.
        private string NewPushId()
        {
            var now = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), lastPushTime);
            var sameTime = now == lastPushTime;
            lastPushTime = now;

            var id = new char[20];
            for (var i = 7; i >= 0; i--)
            {
                id[i] = PushChars[(int)(now % 64)];
                now /= 64;
            }

            if (!sameTime)
            {
                for (var i = 0; i < 12; i++)
                    lastRandomChars[i] = random.Next(64);
            }
            else
            {
                var i = 11;
                for (; i >= 0 && lastRandomChars[i] == 63; i--)
                    lastRandomChars[i] = 0;
                lastRandomChars[i]++;
            }

            for (var i = 0; i < 12; i++)
                id[8 + i] = PushChars[lastRandomChars[i]];
            return new string(id);
        }
    }
}
