/*
 * Wraps an HTTP API that returns documents as JSON and accepts order updates and removals as GET
 * requests. Sync creates one HttpClient lazily and reuses it. Each network call first goes through
 * Connect, which clears Messages, so Messages only describes the latest operation. Failed probes
 * and non-success responses are added to Messages as failed Result entries, which IsOk and Result
 * then summarize. The J-prefixed classes give the JSON shape that Newtonsoft.Json fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace ApiSync
{
    public class Sync
    {
        const int ApiLevel = 2;
        private HttpClient _http;
        public readonly List<Result> Messages;
        public string ServiceUrl;
        public string Token;
        private DocumentType _type;

        public Sync(
            string serviceUrl,
            string token,
            DocumentType type)
            : this()
        {
            ServiceUrl = serviceUrl;
            Token = token;
            _type = type;
        }

        /// <summary>
        /// Messages is created here, and the other constructor chains to this one, so Messages is
        /// never null.
        /// </summary>
        public Sync()
        {
            Messages = new List<Result>();
            _type = DocumentType.SalesOrder;
        }

        /// <summary>
        /// Exposes the document type as an int: setting 4 selects SalesInvoice, and the cast does
        /// no range check.
        /// </summary>
        public int Type
        {
            get { return (int)_type; }
            set { _type = (DocumentType) value; }
        }

        /// <summary>
        /// All returns true on an empty list, so IsOk holds whenever no message was recorded.
        /// </summary>
        public bool IsOk { get { return Messages.All(m => m.Ok); } }

        public string Result
        {
            // Joins entries with CRLF; failed entries get a fixed error prefix, and every entry
            // starts with a space.
            get { return string.Join("\r\n", Messages.Select(m => (m.Ok ? "" : "Błąd!. ") + " " + m.ErrorMessage)); } 
        }

        /// <summary>
        /// Docs and DocsArray cache nothing, so every read sends a new request.
        /// </summary>
        public JDocument[] Docs { get { return LoadDocs(_type); } }

        public ArrayList DocsArray
        {
            get { return new ArrayList(LoadDocs(_type)); }
        }

        private string BaseUrl
        {
            get
            {
                // Null ServiceUrl becomes "/"; otherwise exactly one trailing slash is ensured
                // before "Api/" is appended.
                var url = ServiceUrl ?? "";
                if (!url.EndsWith("/"))
                    url += "/";
                return url;
            }
        }

        private JDocument[] LoadDocs(DocumentType type)
        {
            if (!Connect()) return new JDocument[0];

            // The enum is concatenated by name, so SalesOrder yields "&type=SalesOrder".
            var cmd = Uri("GetOrders") + "&type=" + type;

            // Blocks synchronously on the async call via Result.
            var response = _http.GetAsync(cmd).Result;
            if (response.IsSuccessStatusCode)
                return
                    JsonConvert.DeserializeObject<JDocument[]>(response.Content.ReadAsStringAsync().Result);

            AddError("Błąd połączenia" + response);
            return new JDocument[0];
        }

        public bool Connect()
        {
            // Clearing here drops errors from earlier operations.
            Messages.Clear();
            // Once created, the client keeps its BaseAddress, so later changes to ServiceUrl have
            // no effect.
            if (_http != null)
                return true;

            // Probes ServiceUrl with WebClient first; only WebException is caught and recorded.
            if (!TestForOpenHttpPort(ServiceUrl)) return false;

            // Relative request paths resolve against the service root plus "Api/"; the timeout is
            // thirty minutes.
            _http = new HttpClient
            {
                BaseAddress = new Uri(BaseUrl + "Api/"),
                Timeout = TimeSpan.FromMinutes(30)
            };

            return true;
        }

        private bool TestForOpenHttpPort(string host)
        {
            var client = new WebClient();
            try
            {
                using (client.OpenRead(host))
                {
                }
                return true;
            }
            catch (WebException e)
            {
                AddError(e.Message);
                return false;
            }
        }

        private void AddError(string error)
        {
            Messages.Add(new Result(false, error));
        }

        private string Uri(string apiMethod)
        {
            // With Token "t", Uri("GetOrders") gives "GetOrders/t&apilevel=2"; Token is inserted
            // unescaped.
            return apiMethod + "/" + Token + "&apilevel=" + ApiLevel;
        }

        public Result UpdateOrderGuid(
            string id,
            Guid guid,
            string propValues)
        {
            var rv = new Result();
            if (!Connect())
            {
                rv.ErrorMessage = "Błąd podczas połącznia do serwera";
                rv.Ok = false;
                return rv;
            }

            // id and propValues are escaped (null becomes empty), and the Guid is formatted in its
            // default hyphenated form.
            var response =
                _http.GetAsync(
                    string.Format("{0}&oid={1}&fid={2}&pvs={3}",
                        Uri("GetUpdateOrder"),
                        System.Uri.EscapeDataString(id ?? ""), guid,
                        System.Uri.EscapeDataString(propValues ?? ""))).Result;

            if (!response.IsSuccessStatusCode)
            {
                AddError("Błąd połączenia " + response);
                // On failure the caller receives the same Result object that was added to
                // Messages.
                rv = Messages.Last();
            }

            return rv;
        }

        public Result UpdateOrder(string id, string guid, string docNumber)
        {
            // Builds the property string "Symbol|" plus docNumber; new Guid throws FormatException
            // for a malformed guid string.
            return UpdateOrderGuid(id, new Guid(guid), "Symbol|" + docNumber);
        }

        public Result UpdateOrderProperty(string id, string guid,
            string propValues)
        {
            return UpdateOrderGuid(id, new Guid(guid), propValues);
        }

        public void RemoveOrder(string guid)
        {
            // The response is disposed after its status is checked; if Connect fails, only its
            // recorded error remains.
            if (Connect())
                using (var response = _http.GetAsync(string.Format("{0}&fid={1}",
                        Uri("GetRemoveOrder"), guid)).Result)
                    if (!response.IsSuccessStatusCode)
                        AddError("Błąd połączenia " + response);
        }
    }

    public class JDocument
    {
        public string Id;
        public string Symbol;
        public string DefinitionSymbol;
        public DateTime IssueDate;
        public string Description;
        public string ForeignNumber;
        public string AddressName;
        public JContractor Contractor;
        public int Status;
        public DateTime Term;
        public string Currency;
        public IEnumerable<JDocumentLine> Lines;
        public string OrganizationUnit;

        /// <summary>
        /// ToList throws ArgumentNullException when Lines is null.
        /// </summary>
        public ArrayList LinesArray
        {
            get
            {
                return new ArrayList(Lines.ToList());
            }
        }
    }

    public class JDocumentLine
    {
        public JArticle Article;
        public string Description;
        public double Quantity;
        public decimal Price;
        public decimal Discount;
        public decimal Value;
        public string VatRate;
    }

    public class JArticle
    {
        public String Symbol;
        public String Name;
        public String Description;
        public String UnitOfMeasure;
        public String VatRate;
    }

    public class JContractor
    {
        public String Symbol;
        public String Name;
        public String VatRegNo;
        public string Currency;
        public decimal Discount;
        public int? Days;
        public JAddress Address;
        public string PriceLevel;
    }

    public class JAddress
    {
        public string Country;
        public string PostCode;
        public string Place;
        public string Street;
        public string HouseNo;
        public string ApartmentNo;
    }

    public sealed class Result
    {
        public bool Ok { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// With no arguments this builds a success result with no message.
        /// </summary>
        public Result(bool ok = true, string errorMessage = null)
        {
            Ok = ok;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// PurchaseOrder (3) equals Purchase | SalesOrder bitwise, so these values behave as plain
    /// numbers rather than separate flags.
    /// </summary>
    [Flags]
    public enum DocumentType
    {
        Unspecified = 0,
        Purchase = 1,
        SalesOrder = 2,
        PurchaseOrder = 3,
        SalesInvoice = 4,
        PurchaseInvoice = 5
    }
}
