/*
 * Runs the sync client against a separate order service started once for the test class. The
 * fixture writes three orders to a temporary JSON file, starts the service's program under mono
 * with a free port and that file, and waits for its first console line before any test runs. The
 * tests call Sync for one document type over HTTP, then check what it returns or what the service
 * wrote back to the file. All tests share one fixture and file, so each changes only orders the
 * others do not check: order 3 is the only purchase order, and order 2 is the only one removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ApiSync;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.ApiSync
{
    public sealed class OrderServiceFixture : IDisposable
    {
        public readonly string File = Path.GetTempFileName();
        public readonly string Url;
        private readonly Process _process;

        public OrderServiceFixture()
        {
            System.IO.File.WriteAllText(File, @"[
 { ""Id"": ""1"", ""Guid"": ""11111111-1111-1111-1111-111111111111"", ""Type"": ""SalesOrder"", ""Symbol"": ""ZO/1"",
   ""Lines"": [ { ""Article"": { ""Symbol"": ""BL-1"" }, ""Quantity"": 2.5, ""Price"": 10 } ] },
 { ""Id"": ""2"", ""Guid"": ""22222222-2222-2222-2222-222222222222"", ""Type"": ""SalesOrder"", ""Symbol"": ""ZO/2"", ""Lines"": [] },
 { ""Id"": ""3"", ""Guid"": ""33333333-3333-3333-3333-333333333333"", ""Type"": ""PurchaseOrder"", ""Symbol"": ""ZD/1"", ""Lines"": [] } ]");
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // that the child process can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            _process = Process.Start(new ProcessStartInfo("mono",
                "\"" + new Uri(typeof(OrderService.Program).Assembly.CodeBase).LocalPath + "\" " + port + " \"" + File + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The service's first output line marks it as started. A null line means it exited
            // first, and its error output becomes the exception text.
            if (_process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException(_process.StandardError.ReadToEnd());
        }

        /// <summary>
        /// Parsed from the file on every access, so each read shows the service's latest write
        /// rather than an earlier snapshot.
        /// </summary>
        public JArray Orders { get { return JArray.Parse(System.IO.File.ReadAllText(File)); } }

        public void Dispose()
        {
            // The service is killed before the file it writes to is deleted.
            _process.Kill();
            System.IO.File.Delete(File);
        }
    }

    public class SyncTests : IClassFixture<OrderServiceFixture>
    {
        private readonly OrderServiceFixture _service;

        public SyncTests(OrderServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void LoadsTheOrdersOfOneDocumentType()
        {
            var sync = new Sync(_service.Url, "token", DocumentType.SalesOrder);

            var docs = sync.Docs;

            Assert.True(sync.IsOk, sync.Result);
            Assert.Contains(docs, d => d.Symbol == "ZO/1");
            Assert.All(docs, d => Assert.StartsWith("ZO/", d.Symbol));
            // Through DocsArray the test reaches the lines of order 1. Its single line in the
            // fixture file has article BL-1 and quantity 2.5.
            var line = (JDocumentLine)sync.DocsArray.Cast<JDocument>().Single(d => d.Id == "1").LinesArray[0];
            Assert.Equal("BL-1", line.Article.Symbol);
            Assert.Equal(2.5, line.Quantity);
        }

        [Fact]
        public void UpdatesAnOrderAndItsProperty()
        {
            var sync = new Sync(_service.Url, "token", DocumentType.PurchaseOrder);
            var guid = "44444444-4444-4444-4444-444444444444";

            // Order 3 gets a new symbol and guid. The property calls after it pass no id and reach
            // the order by that new guid. Each passes Features|name=value, which ends up under the
            // order's Features object in the file.
            var result = sync.UpdateOrder("3", guid, "FZ/7/2026");
            sync.UpdateOrderProperty(null, guid, "Features|Marker=Pilne");
            // The value holds & and #, and the check below requires them to arrive unchanged in
            // the file.
            sync.UpdateOrderProperty(null, guid, "Features|Uwagi=A&B #2");

            Assert.True(result.Ok && sync.IsOk, sync.Result);
            var order = _service.Orders.Single(o => (string)o["Id"] == "3");
            Assert.Equal("FZ/7/2026", (string)order["Symbol"]);
            Assert.Equal(guid, (string)order["Guid"]);
            Assert.Equal("Pilne", (string)order["Features"]["Marker"]);
            Assert.Equal("A&B #2", (string)order["Features"]["Uwagi"]);
            Assert.False(sync.UpdateOrder("99", Guid.NewGuid().ToString(), "FZ/9/2026").Ok);   // no such order
        }

        [Fact]
        public void RemovesAnOrder()
        {
            var sync = new Sync(_service.Url, "token", DocumentType.SalesOrder);

            sync.RemoveOrder("22222222-2222-2222-2222-222222222222");

            // The removal is polled up to 50 times at 100 ms, about five seconds, before
            // asserting. A file write that lands after RemoveOrder returns therefore still passes.
            for (var i = 0; i < 50 && _service.Orders.Any(o => (string)o["Id"] == "2"); i++)
                Thread.Sleep(100);
            Assert.DoesNotContain(_service.Orders, o => (string)o["Id"] == "2");
            Assert.Contains(_service.Orders, o => (string)o["Id"] == "1");
        }

        [Fact]
        public void ReportsAServiceThatCannotBeReached()
        {
            // Nothing is expected to answer on port 9 of the loopback address. Docs must then come
            // back empty rather than throw, and both the sync result and UpdateOrder's
            // ErrorMessage must carry the connection error text.
            var sync = new Sync("http://127.0.0.1:9", "token", DocumentType.SalesOrder);

            Assert.Empty(sync.Docs);
            Assert.False(sync.IsOk);
            Assert.Contains("Błąd!.", sync.Result);
            var update = sync.UpdateOrder("1", Guid.NewGuid().ToString(), "X");
            Assert.False(update.Ok);
            Assert.Equal("Błąd podczas połącznia do serwera", update.ErrorMessage);
        }
    }
}
