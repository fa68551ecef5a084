using System.Linq;
using ZXing.OneD;

namespace Logistyka.Web.Models
{
    /// <summary>
    /// Code 93 symbol of a text (start, data, two check characters, stop and termination bar) as
    /// modules: '1' is a black bar, '0' a white space, each one module wide.
    /// </summary>
    public class Barcode93
    {
        public Barcode93(string data)
        {
            Data = data;
            EncodedData = new string(new Code93Writer().encode(data).Select(bar => bar ? '1' : '0').ToArray());
        }

        public string Data { get; }

        public string EncodedData { get; }
    }
}
