// Stand-in for the web server (IIS / xsp4, which doesn't start on Mono 6.8 here): serves an ASP.NET
// application folder on http://127.0.0.1:<port>/ through ApplicationHost.CreateApplicationHost,
// an HttpListener and an HttpWorkerRequest. When the application unloads its domain
// (HttpRuntime.UnloadAppDomain, a changed web.config or bin), the next request gets a new one.
// Usage: mono WebHost.exe <port> <application folder>   (WebHost.exe must lie in the folder's bin/)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    [Serializable]
    public class Request
    {
        public string Method, Path, Query, Protocol, RemoteAddress;
        public int Port;
        public string[][] Headers;
        public byte[] Body;
    }

    [Serializable]
    public class Response
    {
        public int Status = 200;
        public string StatusText = "OK";
        public List<string[]> Headers = new List<string[]>();
        public MemoryStream Body = new MemoryStream();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var folder = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("serving " + folder + " on http://127.0.0.1:" + port + "/");
            Host host = null;
            // Requests are taken and answered one at a time on this thread, so a slow page holds
            // up every later request; a real web server serves requests concurrently.
            while (true)
            {
                var context = listener.GetContext();
                var request = Read(context.Request, port);
                Response response = null;
                for (var attempt = 0; response == null && attempt < 2; attempt++)
                {
                    try
                    {
                        if (host == null)
                            host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
                        response = host.Process(request);
                    }
                    catch (AppDomainUnloadedException)
                    {
                        host = null;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        host = null;
                        response = new Response { Status = 500, StatusText = "Error" };
                    }
                }
                Write(context.Response, response ?? new Response { Status = 503, StatusText = "Restarting" });
            }
        }

        private static Request Read(HttpListenerRequest r, int port)
        {
            var body = new MemoryStream();
            r.InputStream.CopyTo(body);
            var url = r.RawUrl;
            var q = url.IndexOf('?');
            return new Request
            {
                Method = r.HttpMethod,
                Path = q < 0 ? url : url.Substring(0, q),
                Query = q < 0 ? "" : url.Substring(q + 1),
                Protocol = "HTTP/" + r.ProtocolVersion,
                RemoteAddress = r.RemoteEndPoint.Address.ToString(),
                Port = port,
                Headers = r.Headers.AllKeys.Select(k => new[] { k, r.Headers[k] }).ToArray(),
                Body = body.ToArray()
            };
        }

        private static void Write(HttpListenerResponse target, Response response)
        {
            target.StatusCode = response.Status;
            target.StatusDescription = response.StatusText;
            foreach (var header in response.Headers)
            {
                if (header[0] == "Content-Length" || header[0] == "Transfer-Encoding")
                    continue;
                if (header[0] == "Content-Type")
                    target.ContentType = header[1];
                else if (header[0] == "Location")
                    target.RedirectLocation = header[1];
                else
                    target.Headers.Add(header[0], header[1]);
            }
            var bytes = response.Body.ToArray();
            target.ContentLength64 = bytes.Length;
            target.OutputStream.Write(bytes, 0, bytes.Length);
            target.Close();
        }
    }

    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Response Process(Request request)
        {
            var response = new Response();
            var worker = new WorkerRequest(request, response);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            return response;
        }
    }

    public class WorkerRequest : SimpleWorkerRequest
    {
        private readonly Request _request;
        private readonly Response _response;
        public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

        public WorkerRequest(Request request, Response response)
            : base(Uri.UnescapeDataString(request.Path).TrimStart('/'), request.Query, TextWriter.Null)
        {
            _request = request;
            _response = response;
        }

        public override string GetHttpVerbName() { return _request.Method; }
        public override string GetUriPath() { return Uri.UnescapeDataString(_request.Path); }
        public override string GetRawUrl() { return _request.Path + (_request.Query.Length > 0 ? "?" + _request.Query : ""); }
        public override string GetQueryString() { return _request.Query; }
        public override string GetHttpVersion() { return _request.Protocol; }
        public override string GetRemoteAddress() { return _request.RemoteAddress; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return _request.Port; }
        public override string GetServerName() { return "127.0.0.1"; }

        public override string GetKnownRequestHeader(int index)
        {
            return Header(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return Header(name);
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return _request.Headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();
        }

        private string Header(string name)
        {
            return _request.Headers.Where(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase))
                .Select(h => h[1]).FirstOrDefault();
        }

        public override byte[] GetPreloadedEntityBody() { return _request.Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            _response.Status = statusCode;
            _response.StatusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            _response.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            _response.Headers.Add(new[] { name, value });
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            _response.Body.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length < 0 ? file.Length - offset : length];
                var read = file.Read(buffer, 0, buffer.Length);
                _response.Body.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Nothing is sent to the client here: all output stays in memory until the request ends,
        /// and a non-final flush only returns. A real server such as IIS sends flushed output to
        /// the client as it is flushed.
        /// </summary>
        public override void FlushResponse(bool finalFlush)
        {
            if (finalFlush)
                Done.Set();
        }

        public override void EndOfRequest()
        {
            Done.Set();
        }
    }
}
