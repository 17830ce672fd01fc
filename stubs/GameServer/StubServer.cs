// Stand-in for the game server: a minimal HTTP/1.1 server on 127.0.0.1 that answers each request with the
// response file kept for its path, and logs every request. It holds none of the server's logic.
//
// Response files: <dataDir>/<request path>.json (query ignored), e.g. /api/profile -> api/profile.json.
// A file is the plain body (status 200), or a raw reply: a first line "HTTP <status>", header lines
// "Name: value", an empty line, then the body. <dataDir>/_headers.txt holds header lines added to every
// reply (e.g. X-API-Version, X-Balance-Version). The header "X-Stub-Delay: <ms>" is not sent: it delays
// the reply (to stand for a slow server). A path with no file gets 404 {"code":-1}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public class StubServer
    {
        public class Request
        {
            public string Method, Path, Query, Body;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public override string ToString() => Method + " " + Path + Query + (string.IsNullOrEmpty(Body) ? "" : " " + Body);
        }

        public readonly string DataDir;
        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        public bool LogToConsole = true;
        readonly List<Request> requests = new List<Request>();
        TcpListener listener;
        CancellationTokenSource cts;

        public StubServer(string dataDir, int port = 0)
        {
            DataDir = Path.GetFullPath(dataDir);
            Port = port;
        }

        /// <summary>A copy of the requests received so far, oldest first.</summary>
        public List<Request> Requests { get { lock (requests) return new List<Request>(requests); } }

        public void ClearRequests() { lock (requests) requests.Clear(); }

        public StubServer Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            cts = new CancellationTokenSource();
            Task.Run(AcceptLoop);
            return this;
        }

        public void Stop()
        {
            cts?.Cancel();
            listener?.Stop();
        }

        /// <summary>Writes the response file for a path (a test's way of filling the data folder).</summary>
        public void SetResponse(string path, string body, int status = 200, params string[] headers)
        {
            var file = FileFor(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var head = status == 200 && headers.Length == 0 ? "" : "HTTP " + status + "\n" + string.Concat(Array.ConvertAll(headers, h => h + "\n")) + "\n";
            File.WriteAllText(file, head + body);
        }

        string FileFor(string path) => Path.Combine(DataDir, path.Trim('/') + ".json");

        async Task AcceptLoop()
        {
            while (!cts.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(cts.Token); }
                catch { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        async Task Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var req = await ReadRequest(stream);
                    if (req == null) return;
                    // The reply is read before the request is logged, so a test that changes a file
                    // once it sees a request changes only the later replies.
                    var reply = ReadReply(req.Path);
                    lock (requests) requests.Add(req);
                    if (LogToConsole) Console.WriteLine("[server] " + req + " -> " + reply.status);
                    await WriteReply(stream, reply);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            }
        }

        static async Task<Request> ReadRequest(NetworkStream stream)
        {
            var buf = new List<byte>();
            var one = new byte[1];
            // headers end with an empty line
            while (buf.Count < 4 || !(buf[^4] == '\r' && buf[^3] == '\n' && buf[^2] == '\r' && buf[^1] == '\n'))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0) return null;
                buf.Add(one[0]);
            }
            var lines = Encoding.ASCII.GetString(buf.ToArray()).Split("\r\n");
            var first = lines[0].Split(' ');
            var target = first.Length > 1 ? first[1] : "/";
            var q = target.IndexOf('?');
            var req = new Request { Method = first[0], Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q)), Query = q < 0 ? "" : target.Substring(q) };
            for (var i = 1; i < lines.Length; i++)
            {
                var c = lines[i].IndexOf(':');
                if (c > 0) req.Headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
            }
            var body = new byte[req.Headers.TryGetValue("Content-Length", out var len) ? int.Parse(len) : 0];
            for (var read = 0; read < body.Length;)
            {
                var n = await stream.ReadAsync(body, read, body.Length - read);
                if (n == 0) break;
                read += n;
            }
            req.Body = Encoding.UTF8.GetString(body);
            return req;
        }

        (int status, Dictionary<string, string> headers, string body) ReadReply(string path)
        {
            var status = 404;
            var body = "{\"code\":-1}";
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var common = Path.Combine(DataDir, "_headers.txt");
            if (File.Exists(common)) ReadHeaders(File.ReadAllLines(common), 0, headers);
            var file = FileFor(path);
            if (File.Exists(file))
            {
                status = 200;
                body = File.ReadAllText(file);
                if (body.StartsWith("HTTP "))
                {
                    var lines = body.Replace("\r\n", "\n").Split('\n');
                    status = int.Parse(lines[0].Substring(5).Trim());
                    var end = ReadHeaders(lines, 1, headers);
                    body = string.Join("\n", lines, Math.Min(end + 1, lines.Length), Math.Max(0, lines.Length - end - 1));
                }
            }
            return (status, headers, body);
        }

        async Task WriteReply(NetworkStream stream, (int status, Dictionary<string, string> headers, string body) reply)
        {
            var (status, headers, body) = reply;
            if (headers.Remove("X-Stub-Delay", out var delay)) await Task.Delay(int.Parse(delay), cts.Token);
            var data = Encoding.UTF8.GetBytes(body);
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(status).Append(' ').Append(((HttpStatusCode)status).ToString()).Append("\r\n");
            foreach (var h in headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            sb.Append("Content-Type: application/json; charset=utf-8\r\nContent-Length: ").Append(data.Length).Append("\r\nConnection: close\r\n\r\n");
            var head = Encoding.ASCII.GetBytes(sb.ToString());
            await stream.WriteAsync(head, 0, head.Length);
            await stream.WriteAsync(data, 0, data.Length);
            await stream.FlushAsync();
        }

        /// <summary>Reads "Name: value" lines from index start up to the first empty line; returns that line's index.</summary>
        static int ReadHeaders(string[] lines, int start, Dictionary<string, string> headers)
        {
            var i = start;
            for (; i < lines.Length && lines[i].Trim().Length > 0; i++)
            {
                var c = lines[i].IndexOf(':');
                if (c > 0) headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
            }
            return i;
        }
    }
}
