// Stand-in for the Arduino IoT Cloud REST API (a server that cannot be reached here): a small HTTP
// server on loopback that serves the calls IoT_API.IoT makes, computed from data loaded from a
// JSON file (one API client, its things, their properties and each property's stored values).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace IoTCloud
{
    public class CloudServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly HashSet<string> tokens = new HashSet<string>();

        public string BaseAddress { get; }

        public CloudServer(string dataFile, int port)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            BaseAddress = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main(string[] args)
        {
            // Data file and port come from the command line
            string dataFile = args.Length > 0 ? args[0] : "sample-data.json";
            int port = args.Length > 1 ? int.Parse(args[1]) : 5080;
            using (var server = new CloudServer(dataFile, port))
            {
                Console.WriteLine($"IoT Cloud stand-in listening on {server.BaseAddress} (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // Every reply is computed from the data and the request
                int status;
                string body;
                try
                {
                    lock (data)
                    {
                        (status, body) = Answer(context.Request);
                    }
                }
                catch (Exception ex)
                {
                    (status, body) = Error(400, ex.Message);
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string) Answer(HttpListenerRequest request)
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string[] path = request.Url.AbsolutePath.TrimEnd('/').Split('/');
            string method = request.HttpMethod;
            var client = data["client"];

            // Token: the client's id and secret buy a fresh access token
            if (method == "POST" && request.Url.AbsolutePath == "/iot/v1/clients/token")
            {
                var form = body.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                    .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                if (!form.TryGetValue("grant_type", out var grant) || grant != "client_credentials" ||
                    !form.TryGetValue("client_id", out var id) || id != (string)client["id"] ||
                    !form.TryGetValue("client_secret", out var secret) || secret != (string)client["secret"])
                {
                    return Error(401, "invalid client credentials");
                }
                // Issued tokens are only added, never removed or aged, so a token stays valid for
                // as long as the server runs even though the reply says it expires in 300 seconds;
                // the Arduino IoT Cloud rejects a token after that time.
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return (200, new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 300 }.ToString());
            }

            // Every other call needs an issued token and the client's organization
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)) ||
                request.Headers["X-Organization"] != (string)client["organization"])
            {
                return Error(401, "unauthorized");
            }

            // /iot/v2/things
            if (path.Length < 4 || path[1] != "iot" || path[2] != "v2" || path[3] != "things")
            {
                return Error(404, "no such endpoint");
            }
            var things = (JArray)data["things"];
            if (path.Length == 4 && method == "GET")
            {
                return (200, new JArray(things.Select(t => Without(t, "properties"))).ToString());
            }

            // /iot/v2/things/{id}/properties
            var thing = things.FirstOrDefault(t => (string)t["id"] == path[4]);
            if (thing == null)
            {
                return Error(404, $"thing {path[4]} not found");
            }
            if (path.Length < 6 || path[5] != "properties")
            {
                return Error(404, "no such endpoint");
            }
            var properties = (JArray)thing["properties"];
            if (path.Length == 6 && method == "GET")
            {
                return (200, new JArray(properties.Select(p => Without(p, "values"))).ToString());
            }
            if (path.Length == 6 && method == "PUT")
            {
                var added = JObject.Parse(body);
                added["id"] = Guid.NewGuid().ToString();
                added["created_at"] = added["updated_at"] = DateTime.UtcNow;
                added["values"] = new JArray();
                properties.Add(added);
                return (200, Without(added, "values").ToString());
            }

            // /iot/v2/things/{id}/properties/{pid}/timeseries?from=...&to=...
            var property = path.Length > 6 ? properties.FirstOrDefault(p => (string)p["id"] == path[6]) : null;
            if (property == null)
            {
                return Error(404, "property not found");
            }
            if (path.Length != 8 || path[7] != "timeseries" || method != "GET")
            {
                return Error(404, "no such endpoint");
            }
            DateTime from = ParseTime(request.QueryString["from"]);
            DateTime to = ParseTime(request.QueryString["to"]);
            var points = property["values"]
                .Where(v => (DateTime)v["time"] >= from && (DateTime)v["time"] <= to)
                .OrderBy(v => (DateTime)v["time"])
                .Select(v => new JObject { ["time"] = v["time"], ["value"] = v["value"] });
            return (200, new JObject { ["data"] = new JArray(points) }.ToString());
        }

        private static DateTime ParseTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        private static JObject Without(JToken item, string member)
        {
            var copy = (JObject)item.DeepClone();
            copy.Remove(member);
            return copy;
        }

        private static (int, string) Error(int status, string message)
        {
            return (status, new JObject { ["error"] = message }.ToString());
        }
    }
}
