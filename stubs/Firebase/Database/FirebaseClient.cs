// Stand-in for FirebaseClient of the FirebaseDatabase.net client (talks to stubs/FirebaseServer over Firebase's REST protocol).
using System;
using Firebase.Database.Query;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        private readonly string baseUrl;

        public FirebaseClient(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        public ChildQuery Child(string resourceName)
        {
            return new ChildQuery(this, null, resourceName);
        }

        // FIREBASE_DATABASE_EMULATOR_HOST (host:port) replaces the scheme and host of the base URL.
        internal string BuildUrl(string path, string queryString)
        {
            var root = baseUrl;
            var emulatorHost = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST");
            if (!string.IsNullOrEmpty(emulatorHost))
                root = "http://" + emulatorHost + new Uri(baseUrl).AbsolutePath;

            var url = root.TrimEnd('/') + "/" + path.Trim('/') + ".json";
            return queryString.Length == 0 ? url : url + "?" + queryString;
        }
    }
}
