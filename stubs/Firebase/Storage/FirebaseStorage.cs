// Stand-in for the FirebaseStorage.net client (talks to stubs/FirebaseServer over Firebase Storage's REST protocol).
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Storage
{
    public class FirebaseStorage
    {
        internal const string DownloadBase = "https://firebasestorage.googleapis.com";

        public FirebaseStorage(string storageBucket)
        {
            StorageBucket = storageBucket;
        }

        internal string StorageBucket { get; }

        public FirebaseStorageReference Child(string childRoot)
        {
            return new FirebaseStorageReference(this, childRoot);
        }

        // FIREBASE_STORAGE_EMULATOR_HOST (host:port) replaces the real storage host for every request.
        internal static string RequestBase
        {
            get
            {
                var emulatorHost = Environment.GetEnvironmentVariable("FIREBASE_STORAGE_EMULATOR_HOST");
                return string.IsNullOrEmpty(emulatorHost) ? DownloadBase : "http://" + emulatorHost;
            }
        }
    }

    public class FirebaseStorageReference
    {
        private readonly FirebaseStorage storage;
        private readonly string path;

        internal FirebaseStorageReference(FirebaseStorage storage, string path)
        {
            this.storage = storage;
            this.path = path;
        }

        public FirebaseStorageReference Child(string name)
        {
            return new FirebaseStorageReference(storage, path + "/" + name);
        }

        public FirebaseStorageTask PutAsync(Stream stream, CancellationToken cancellationToken = default, string mimeType = null)
        {
            return new FirebaseStorageTask(UploadAsync(stream, cancellationToken, mimeType));
        }

        public async Task DeleteAsync()
        {
            await FirebaseHttp.SendAsync(HttpMethod.Delete, FirebaseStorage.RequestBase + ObjectPath);
        }

        private string BucketPath => "/v0/b/" + storage.StorageBucket + "/o";

        private string ObjectPath => BucketPath + "/" + Uri.EscapeDataString(path);

        private async Task<string> UploadAsync(Stream stream, CancellationToken cancellationToken, string mimeType)
        {
            var content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue(mimeType ?? "application/octet-stream");

            var url = FirebaseStorage.RequestBase + BucketPath + "?name=" + Uri.EscapeDataString(path);
            var body = await FirebaseHttp.SendAsync(HttpMethod.Post, url, content, cancellationToken: cancellationToken);
            var token = (string)JObject.Parse(body)["downloadTokens"];
            return FirebaseStorage.DownloadBase + ObjectPath + "?alt=media&token=" + token;
        }
    }

    /// <summary>
    /// Only awaitable in this stub; FirebaseStorage.net's task also reports upload progress through
    /// a Progress property, which this stub lacks.
    /// </summary>
    public class FirebaseStorageTask
    {
        private readonly Task<string> uploadTask;

        internal FirebaseStorageTask(Task<string> uploadTask)
        {
            this.uploadTask = uploadTask;
        }

        public TaskAwaiter<string> GetAwaiter()
        {
            return uploadTask.GetAwaiter();
        }
    }
}
