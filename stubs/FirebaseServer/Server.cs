// Stand-in for the Firebase servers: one HttpListener on 127.0.0.1 serving the Realtime Database and Storage REST paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FirebaseServer
{
    public static class Server
    {
        public static IDisposable Start(int port)
        {
            var listener = new HttpListener();
            // Plain HTTP on the loopback address only, whereas the Firebase services are reached
            // over HTTPS.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();

            var database = new Database();
            var storage = new Storage();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        break;
                    }
                    catch (HttpListenerException)
                    {
                        continue;
                    }
                    _ = Task.Run(() => Handle(context, database, storage));
                }
            });
            return listener;
        }

        private static void Handle(HttpListenerContext context, Database database, Storage storage)
        {
            var response = context.Response;
            try
            {
                var rawUrl = context.Request.RawUrl ?? "/";
                var queryStart = rawUrl.IndexOf('?');
                var rawPath = queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart);
                var query = ParseQuery(queryStart < 0 ? "" : rawUrl.Substring(queryStart + 1));

                if (rawPath.StartsWith("/v0/b/", StringComparison.Ordinal))
                    storage.Handle(context.Request, response, rawPath, query);
                else if (rawPath.EndsWith(".json", StringComparison.Ordinal))
                    database.Handle(context.Request, response, rawPath, query);
                else
                    WriteText(response, 404, "text/plain", "Not found");
            }
            catch (JsonException e)
            {
                // Errors go back as plain text here, whereas Firebase's REST API answers errors
                // with a JSON body holding an "error" field.
                WriteText(response, 400, "text/plain", "Bad JSON: " + e.Message);
            }
            catch (Exception e)
            {
                WriteText(response, 500, "text/plain", e.ToString());
            }
            finally
            {
                response.Close();
            }
        }

        internal static Dictionary<string, string> ParseQuery(string queryString)
        {
            var query = new Dictionary<string, string>();
            foreach (var pair in queryString.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            return query;
        }

        internal static byte[] ReadBody(HttpListenerRequest request)
        {
            using var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            return buffer.ToArray();
        }

        internal static void WriteText(HttpListenerResponse response, int status, string contentType, string text)
        {
            WriteBytes(response, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        internal static void WriteBytes(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
