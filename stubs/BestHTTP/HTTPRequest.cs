// Replacement for BestHTTP's HTTPRequest/HTTPResponse/HTTPManager: real HTTP over System.Net.Http.HttpClient.
// Requests run on a worker task; their state and callback are delivered on the engine's frame loop
// (UnityEngine.EngineLoop.Post), as BestHTTP delivers them from HTTPManager.OnUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch, Merge, Options }

    /// <summary>Order as in BestHTTP: every state before Finished is still in progress.</summary>
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public static class HTTPManager
    {
        /// <summary>Defaults given to every new request.</summary>
        public static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        public static TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);
        /// <summary>Requests sent whose callback has not run yet, for a host that steps frames faster than real time.</summary>
        public static readonly List<HTTPRequest> Pending = new List<HTTPRequest>();

        internal static readonly HttpRequestOptionsKey<HTTPRequest> RequestKey = new HttpRequestOptionsKey<HTTPRequest>("BestHTTP.Request");

        /// <summary>
        /// This client neither stores nor sends cookies, whereas BestHTTP keeps and sends cookies
        /// by default.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            UseCookies = false,
            // The connect timeout is per request, so each connection is opened here with the owner's limit.
            ConnectCallback = async (ctx, ct) =>
            {
                ctx.InitialRequestMessage.Options.TryGetValue(RequestKey, out var owner);
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                if (owner != null) cts.CancelAfter(owner.ConnectTimeout);
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    await socket.ConnectAsync(ctx.DnsEndPoint, cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested && owner != null)
                {
                    socket.Dispose();
                    owner.connectTimedOut = true;
                    throw;
                }
                catch { socket.Dispose(); throw; }
                owner?.StartReadTimer();
                return new NetworkStream(socket, true);
            }
        }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
    }

    public class HTTPRequest
    {
        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public byte[] RawData { get; set; }
        /// <summary>The reply's limit from the connection on; a new value set while the request runs counts from then.</summary>
        public TimeSpan Timeout { get => timeout; set { lock (this) { timeout = value; if (readTimerStarted) StartReadTimer(); } } }
        public TimeSpan ConnectTimeout { get; set; } = HTTPManager.ConnectTimeout;
        public HTTPRequestStates State { get; internal set; }
        public Exception Exception { get; internal set; }
        public HTTPResponse Response { get; internal set; }

        readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource cts;
        TimeSpan timeout = HTTPManager.RequestTimeout;
        bool readTimerStarted;
        internal volatile bool connectTimedOut;
        volatile bool readTimedOut, aborted;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public void AddHeader(string name, string value)
        {
            if (!headers.TryGetValue(name, out var list)) headers[name] = list = new List<string>();
            list.Add(value);
        }

        public void SetHeader(string name, string value) => headers[name] = new List<string> { value };

        public string GetFirstHeaderValue(string name) => headers.TryGetValue(name, out var l) && l.Count > 0 ? l[0] : null;

        public HTTPRequest Send()
        {
            if (aborted) return this;
            State = HTTPRequestStates.Queued;
            HTTPManager.Pending.Add(this);
            cts = new CancellationTokenSource();
            // Bounds the whole exchange until the connection is made; then the read timer takes over.
            cts.CancelAfter(ConnectTimeout + Timeout);
            Task.Run(Run);
            return this;
        }

        internal void StartReadTimer()
        {
            lock (this)
            {
                readTimerStarted = true;
                try { cts.CancelAfter(timeout); } catch (ObjectDisposedException) { }
            }
        }

        /// <summary>The callback runs on the next frame with state Aborted and no response.</summary>
        public void Abort()
        {
            if (State >= HTTPRequestStates.Finished) return;
            aborted = true;
            State = HTTPRequestStates.Aborted;
            try { cts?.Cancel(); } catch (ObjectDisposedException) { }
            if (cts == null) Finish(HTTPRequestStates.Aborted, null, null);
        }

        async Task Run()
        {
            HTTPResponse response = null;
            HTTPRequestStates state;
            Exception error = null;
            if (!aborted) State = HTTPRequestStates.Processing;
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
                msg.Options.Set(HTTPManager.RequestKey, this);
                // Every request asks the server to close the connection afterwards, where BestHTTP
                // keeps connections alive by default.
                msg.Headers.ConnectionClose = true;
                if (RawData != null) msg.Content = new ByteArrayContent(RawData);
                foreach (var h in headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        msg.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var reg = cts.Token.Register(() => { if (!aborted && !connectTimedOut) readTimedOut = true; });
                using var resp = await HTTPManager.Client.SendAsync(msg, cts.Token).ConfigureAwait(false);
                var data = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                var hs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in resp.Headers.Concat(resp.Content.Headers)) hs[h.Key] = h.Value.ToList();
                response = new HTTPResponse((int)resp.StatusCode, resp.ReasonPhrase, data, hs);
                state = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                state = aborted ? HTTPRequestStates.Aborted
                    : connectTimedOut ? HTTPRequestStates.ConnectionTimedOut
                    : readTimedOut ? HTTPRequestStates.TimedOut
                    : HTTPRequestStates.Error;
                if (state == HTTPRequestStates.Error) error = e;
            }
            Finish(state, response, error);
        }

        void Finish(HTTPRequestStates state, HTTPResponse response, Exception error)
        {
            UnityEngine.EngineLoop.Post(() =>
            {
                if (aborted) { state = HTTPRequestStates.Aborted; response = null; }
                HTTPManager.Pending.Remove(this);
                State = state;
                Response = response;
                Exception = error;
                cts?.Dispose();
                Callback?.Invoke(this, response);
            });
        }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }
        public Dictionary<string, List<string>> Headers { get; private set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        string text;
        public string DataAsText => text ??= Data == null ? null : Encoding.UTF8.GetString(Data);

        public HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
            Headers = headers;
        }

        public List<string> GetHeaderValues(string name) => Headers != null && Headers.TryGetValue(name, out var l) ? l : null;
        public string GetFirstHeaderValue(string name) => GetHeaderValues(name)?.FirstOrDefault();
    }
}
