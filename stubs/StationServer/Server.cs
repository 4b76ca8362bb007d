// Replaces the weather station's server: serves the station's replies from files in a data folder
// on 127.0.0.1 and keeps the devices registered for push warnings in registrations.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace PogodaTorun.StationServer
{
    /// <summary>
    /// An HttpListener on http://127.0.0.1:port/ answering from the files in a data folder.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private record Registration(string Token, string System);

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataDir;
        private readonly string registrationsFile;
        private readonly Dictionary<string, Registration> registrations = new Dictionary<string, Registration>();

        /// <summary>The address the server answers on, e.g. "http://127.0.0.1:5080".</summary>
        public string BaseUrl { get; }

        private Server(string dataDir, int port)
        {
            this.dataDir = Path.GetFullPath(dataDir);
            registrationsFile = Path.Combine(this.dataDir, "registrations.json");
            if (File.Exists(registrationsFile))
            {
                registrations = JsonSerializer.Deserialize<Dictionary<string, Registration>>(File.ReadAllText(registrationsFile));
            }
            BaseUrl = "http://127.0.0.1:" + (port == 0 ? FreePort() : port);
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/StationServer -- <dataDir> [port]");
                Environment.Exit(2);
            }
            var server = Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 5080);
            Console.WriteLine("listening on " + server.BaseUrl);
            // Ctrl+C and SIGTERM end the process.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts serving dataDir; port 0 picks a free port (see BaseUrl).</summary>
        public static Server Start(string dataDir, int port)
        {
            return new Server(dataDir, port);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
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
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = request.Url.AbsolutePath;
                string segment = path.Substring(path.LastIndexOf('/') + 1);
                if (request.HttpMethod == "POST" && path.EndsWith("notification-2/register.php"))
                {
                    string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    string reply = Register(HttpUtility.ParseQueryString(body));
                    Reply(response, reply.StartsWith("Success") ? 200 : 400, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(reply));
                }
                else if (request.HttpMethod == "GET" && segment.EndsWith(".php"))
                {
                    SendFile(response, Path.Combine(dataDir, segment.Substring(0, segment.Length - 4) + ".txt"));
                }
                else if (request.HttpMethod == "GET")
                {
                    SendFile(response, Path.Combine(dataDir, Uri.UnescapeDataString(path).TrimStart('/')));
                }
                else
                {
                    Reply(response, 405, "text/plain", Encoding.UTF8.GetBytes("Method not allowed"));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                response.Abort();
            }
        }

        private void SendFile(HttpListenerResponse response, string file)
        {
            file = Path.GetFullPath(file);
            if (!file.StartsWith(dataDir + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                Reply(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                return;
            }
            string type = Path.GetExtension(file).ToLowerInvariant() switch
            {
                ".txt" => "text/plain; charset=utf-8",
                ".mp3" => "audio/mpeg",
                ".json" => "application/json",
                _ => "application/octet-stream",
            };
            Reply(response, 200, type, File.ReadAllBytes(file));
        }

        private static void Reply(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>Applies Register or Unregister; the reply holds "Success" only when applied.</summary>
        private string Register(System.Collections.Specialized.NameValueCollection form)
        {
            string action = form["Action"], deviceId = form["DeviceId"], token = form["DeviceToken"];
            if (action != "Register" && action != "Unregister")
                return "Unknown Action";
            if (string.IsNullOrEmpty(deviceId))
                return "No DeviceId";
            lock (registrations)
            {
                if (action == "Register")
                {
                    if (string.IsNullOrEmpty(token))
                        return "No DeviceToken";
                    registrations[deviceId] = new Registration(token, form["System"]);
                }
                else if (!registrations.Remove(deviceId))
                {
                    return "Device not registered";
                }
                File.WriteAllText(registrationsFile, JsonSerializer.Serialize(registrations, new JsonSerializerOptions { WriteIndented = true }));
            }
            return "Success";
        }
    }
}
