// Stand-in for the order service that ApiSync.Sync talks to (the real service can't be had here).
// An HTTP listener on 127.0.0.1:<port> holding the orders of a JSON file (an array of documents,
// each with Id, Guid and Type besides the JDocument fields). It answers, in the URL form that Sync
// builds (Api/<method>/<token>&apilevel=2&...): GetOrders (&type=<DocumentType name>),
// GetUpdateOrder (&oid=&fid=&pvs=<Property>|<value> or Features|<name>=<value>) and
// GetRemoveOrder (&fid=), and writes every change back to the file.
// Usage: mono OrderService.exe <port> <orders.json>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OrderService
{
    public static class Program
    {
        private static string _file;
        private static JArray _orders;

        public static void Main(string[] args)
        {
            _file = args[1];
            _orders = JArray.Parse(File.ReadAllText(_file));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("order service on " + listener.Prefixes.First());
            while (true)
            {
                var context = listener.GetContext();
                int status = 200;
                string body;
                try
                {
                    lock (_orders)
                        body = Answer(context.Request.RawUrl);
                }
                catch (Exception e)
                {
                    status = 400;
                    body = e.Message;
                }
                if (body == null)
                {
                    status = 404;
                    body = "not found";
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Answer(string rawUrl)
        {
            var path = rawUrl.TrimStart('/');
            if (path.Length == 0)
                return "\"ok\"";
            if (!path.StartsWith("Api/"))
                return null;
            path = path.Substring(4);
            var slash = path.IndexOf('/');
            var method = path.Substring(0, slash);
            var args = path.Substring(slash + 1).Split('&').Skip(1)
                .Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(a => a[0], a => Uri.UnescapeDataString(a.Length > 1 ? a[1] : ""));
            switch (method)
            {
                case "GetOrders":
                    return new JArray(_orders.Where(o => (string)o["Type"] == args["type"])).ToString();
                case "GetUpdateOrder":
                    var order = string.IsNullOrEmpty(args["oid"])
                        ? Find(args["fid"])
                        : _orders.FirstOrDefault(o => (string)o["Id"] == args["oid"]);
                    if (order == null)
                        return null;
                    order["Guid"] = args["fid"];
                    var pv = args["pvs"].Split(new[] { '|' }, 2);
                    if (pv[0] == "Features")
                    {
                        var feature = pv[1].Split(new[] { '=' }, 2);
                        if (order["Features"] == null)
                            order["Features"] = new JObject();
                        order["Features"][feature[0]] = feature[1];
                    }
                    else
                        order[pv[0]] = pv[1];
                    Store();
                    return order.ToString();
                case "GetRemoveOrder":
                    var removed = Find(args["fid"]);
                    if (removed == null)
                        return null;
                    removed.Remove();
                    Store();
                    return "true";
            }
            return null;
        }

        private static JToken Find(string guid)
        {
            return _orders.FirstOrDefault(o => string.Equals((string)o["Guid"], guid, StringComparison.OrdinalIgnoreCase));
        }

        private static void Store()
        {
            File.WriteAllText(_file, _orders.ToString(Formatting.Indented));
        }
    }
}
