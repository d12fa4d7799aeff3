// Stand-in for the query classes of the FirebaseDatabase.net client (talks to stubs/FirebaseServer over Firebase's REST protocol).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database.Query
{
    public abstract class FirebaseQuery
    {
        internal FirebaseQuery(FirebaseClient client)
        {
            Client = client;
        }

        internal FirebaseClient Client { get; }

        internal abstract string Path { get; }

        internal abstract string QueryString { get; }

        internal string Url => Client.BuildUrl(Path, QueryString);

        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>(TimeSpan? timeout = null)
        {
            var body = await FirebaseHttp.SendAsync(HttpMethod.Get, Url, timeout: timeout);
            var items = new List<FirebaseObject<T>>();
            // Only a JSON object gives items here, so an array body yields an empty list, unlike
            // the library, which also reads arrays and keys their elements by index.
            if (JsonConvert.DeserializeObject<JToken>(body, FirebaseHttp.JsonSettings) is JObject children)
            {
                var serializer = JsonSerializer.Create(FirebaseHttp.JsonSettings);
                foreach (var child in children.Properties())
                    items.Add(new FirebaseObject<T>(child.Name, child.Value.ToObject<T>(serializer)));
            }
            return items;
        }

        public async Task<T> OnceSingleAsync<T>(TimeSpan? timeout = null)
        {
            var body = await FirebaseHttp.SendAsync(HttpMethod.Get, Url, timeout: timeout);
            return JsonConvert.DeserializeObject<T>(body, FirebaseHttp.JsonSettings);
        }

        public async Task DeleteAsync()
        {
            await FirebaseHttp.SendAsync(HttpMethod.Delete, Url);
        }
    }

    public class ChildQuery : FirebaseQuery
    {
        private readonly ChildQuery parent;
        private readonly string name;

        internal ChildQuery(FirebaseClient client, ChildQuery parent, string name) : base(client)
        {
            this.parent = parent;
            this.name = name;
        }

        internal override string Path => parent == null ? name : parent.Path + "/" + name;

        internal override string QueryString => "";
    }

    public abstract class ParameterQuery : FirebaseQuery
    {
        private readonly FirebaseQuery parent;
        private readonly string parameter;
        private readonly string jsonValue;

        internal ParameterQuery(FirebaseQuery parent, string parameter, string jsonValue) : base(parent.Client)
        {
            this.parent = parent;
            this.parameter = parameter;
            this.jsonValue = jsonValue;
        }

        internal override string Path => parent.Path;

        internal override string QueryString
        {
            get
            {
                var own = parameter + "=" + Uri.EscapeDataString(jsonValue);
                return parent.QueryString.Length == 0 ? own : parent.QueryString + "&" + own;
            }
        }
    }

    public class OrderQuery : ParameterQuery
    {
        internal OrderQuery(ChildQuery parent, string propertyName)
            : base(parent, "orderBy", JsonConvert.SerializeObject(propertyName))
        {
        }
    }

    public class FilterQuery : ParameterQuery
    {
        internal FilterQuery(ParameterQuery parent, string parameter, string jsonValue)
            : base(parent, parameter, jsonValue)
        {
        }
    }

    public static class QueryExtensions
    {
        public static ChildQuery Child(this ChildQuery query, string path)
        {
            return new ChildQuery(query.Client, query, path);
        }

        public static OrderQuery OrderBy(this ChildQuery child, string propertyName)
        {
            return new OrderQuery(child, propertyName);
        }

        public static FilterQuery EqualTo(this ParameterQuery child, string value)
        {
            return new FilterQuery(child, "equalTo", JsonConvert.SerializeObject(value));
        }

        public static FilterQuery EqualTo(this ParameterQuery child, long value)
        {
            return new FilterQuery(child, "equalTo", JsonConvert.SerializeObject(value));
        }

        public static async Task PutAsync<T>(this FirebaseQuery query, T obj)
        {
            await FirebaseHttp.SendAsync(HttpMethod.Put, query.Url, JsonContent(obj));
        }

        // Always POSTs and takes the key the server answers; generateKeyOffline is ignored.
        public static async Task<FirebaseObject<T>> PostAsync<T>(this FirebaseQuery query, T obj, bool generateKeyOffline = true)
        {
            var body = await FirebaseHttp.SendAsync(HttpMethod.Post, query.Url, JsonContent(obj));
            var key = (string)JObject.Parse(body)["name"];
            return new FirebaseObject<T>(key, obj);
        }

        private static HttpContent JsonContent<T>(T obj)
        {
            return new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
        }
    }
}
